namespace InsMan.Cmn
{
    /// <summary>
    /// ライセンス情報
    /// </summary>
    public class LiInfo
    {
        /// <summary>
        /// ライセンスID
        /// </summary>
        public int LicenseId { get; set; }

        /// <summary>
        /// ライセンスの製品
        /// </summary>
        public WebLiProductShape WebLiProductShape { get; set; }
    }
}

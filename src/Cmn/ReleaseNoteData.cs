namespace InsMan.Cmn
{
    /// <summary>
    /// リリースノート
    /// </summary>
    public class ReleaseNoteData
    {
        /// <summary>
        /// 製品
        /// </summary>
        public ProductShape ProductIdShape { get; set; }

        /// <summary>
        /// リリースノートのURL
        /// </summary>
        public string path { get; set; }

        /// <summary>
        /// リンクの表示テキスト
        /// </summary>
        public string text { get; set; }
    }
}

namespace InsMan.Cmn
{
    /// <summary>
    /// 企業別の動作
    /// </summary>
    public enum EnterpriseShape
    {
        /// <summary>
        /// 指定なし
        /// </summary>
        Non,

        /// <summary>
        /// SHN
        /// </summary>
        SHN,
    }
}

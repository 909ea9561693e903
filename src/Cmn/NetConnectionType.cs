namespace InsMan.Cmn
{
    /// <summary>
    /// インストール時の接続方式
    /// </summary>
    public enum NetConnectionType
    {
        /// <summary>
        /// オンライン
        /// </summary>
        Online,

        /// <summary>
        /// オフライン
        /// </summary>
        Offline,
    }
}

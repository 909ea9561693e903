namespace InsMan.Cmn
{
    /// <summary>
    /// インストールオプション
    /// </summary>
    public enum OptionInstall
    {
        /// <summary>
        /// オプションなし
        /// </summary>
        Non,
    }
}

namespace InsMan.Cmn
{
    /// <summary>
    /// installer.datの内容
    /// </summary>
    public class InstallerData
    {
        /// <summary>
        /// インストール時の接続方式
        /// </summary>
        public NetConnectionType NetType { get; set; }

        /// <summary>
        /// オプション
        /// </summary>
        public OptionInstall Option { get; set; }
    }
}

namespace InsMan.Cmn
{
    /// <summary>
    /// AD1の環境設定データのフォルダ（メンバー名がフォルダ名）
    /// </summary>
    public enum AD1SettingDir
    {
        /// <summary>
        /// システム設定
        /// </summary>
        SYSTEM,

        /// <summary>
        /// マスター
        /// </summary>
        MASTER,

        /// <summary>
        /// 部品
        /// </summary>
        BUHIN,

        /// <summary>
        /// テクスチャ
        /// </summary>
        TEXTURE,
    }
}

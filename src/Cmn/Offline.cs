namespace InsMan.Cmn
{
    /// <summary>
    /// オフラインインストールの状態
    /// </summary>
    public static class Offline
    {
        /// <summary>
        /// オフラインインストール中か（メディアからコピーする）
        /// </summary>
        public static bool OfflineMode { get; set; }
    }
}

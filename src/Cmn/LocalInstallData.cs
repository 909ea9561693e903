using System;

namespace InsMan.Cmn
{
    /// <summary>
    /// オフラインインストールのメディア情報
    /// </summary>
    public class LocalInstallData
    {
        /// <summary>
        /// 製品
        /// </summary>
        public ProductShape shape { get; set; }

        /// <summary>
        /// 保守期限
        /// </summary>
        public DateTime MaintenanceLimit { get; set; }

        /// <summary>
        /// zipファイルのあるメディアフォルダ
        /// </summary>
        public string mediaDir { get; set; }
    }
}

using System.Collections.Generic;

namespace InsMan.Cmn
{
    /// <summary>
    /// インストール対象の製品（インストール定義の1項目）
    /// </summary>
    public class InstallProduct
    {
        /// <summary>
        /// 製品
        /// </summary>
        public ProductShape ProductIdShape { get; set; }

        /// <summary>
        /// マスターのデータID
        /// </summary>
        public int DataIdShape { get; set; }

        /// <summary>
        /// 表示テキスト
        /// </summary>
        public string text { get; set; }

        /// <summary>
        /// インストールするデータ
        /// </summary>
        public List<InstallData> dataList { get; set; }

        /// <summary>
        /// インストール先フォルダ
        /// </summary>
        public string installTargetDir { get; set; }

        /// <summary>
        /// インストールに使ったライセンスID
        /// </summary>
        public int LicenseId { get; set; }
    }
}

using System.Collections.Generic;

namespace InsMan.Cmn
{
    /// <summary>
    /// インストールするデータ
    /// </summary>
    public class InstallData
    {
        /// <summary>
        /// zipファイルのパス（サーバー・メディアフォルダ・リソースフォルダからの相対パス）
        /// </summary>
        public List<string> dataPath { get; set; }

        /// <summary>
        /// 展開後のサイズ（バイト）
        /// </summary>
        public long size { get; set; }
    }
}

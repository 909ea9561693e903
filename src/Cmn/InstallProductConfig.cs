/*
 * Downloads the install definition list for a product number from {productNo}/InstallConfig.xml on
 * the server, and returns an empty list instead of null when the download or parsing fails.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace InsMan.Cmn
{
    /// <summary>
    /// 製品のインストール定義
    /// </summary>
    public class InstallProductConfig
    {
        /// <summary>
        /// サーバーから製品のインストール定義（InstallConfig.xml）をダウンロード
        /// </summary>
        public async Task<List<InstallProduct>> DownloadInstallConfigTaskAsync(int productNo)
        {
            return await Config.DownloadXmlTaskAsync<List<InstallProduct>>(string.Format("{0}/InstallConfig.xml", productNo)) ?? new List<InstallProduct>();
        }
    }
}

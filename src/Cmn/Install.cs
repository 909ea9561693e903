/*
 * Installs products. It builds the install list from the server definitions of licensed products,
 * fetches each product's zip files from the server, a media folder or the Resource folder beside
 * the executable, and extracts them into the install folder. Step is a progress counter shared
 * with callers; it is raised per fetch, per extraction and per copied AD1 folder. The stopwatches
 * are only started and stopped here, never reset, so they add up time across all zips. The
 * progress events pass on WebClient and Zip progress together with the product it belongs to. The
 * remaining methods check drive free space, copy AD1 setting folders, register uninstall data in
 * HKCU and run an external module, judging it by its exit code.
 */
using Ionic.Zip;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace InsMan.Cmn
{
    /// <summary>
    /// インストール処理
    /// </summary>
    public static class Install
    {
        /// <summary>
        /// インストールの種類
        /// </summary>
        public enum InstallMode
        {
            Non,
            New,
            Update,
        }

        public delegate void DownloadProgressChangedDelegate(object sender, DownloadProgressChangedEventArgs e, InstallProduct info);

        public delegate void ExtractProgressChangedDelegate(object sender, ExtractProgressEventArgs e, int nowCount, int maxCount, InstallProduct info);

        /// <summary>
        /// ダウンロードの進捗
        /// </summary>
        public static event DownloadProgressChangedDelegate OnDownloadProgressChanged = (sender, e, info) => { };

        /// <summary>
        /// 展開の進捗
        /// </summary>
        public static event ExtractProgressChangedDelegate OnExtractProgressChanged = (sender, e, nowCount, maxCount, info) => { };

        /// <summary>
        /// リソースのインストールで展開するzipのフォルダ
        /// </summary>
        private static readonly string ResourceDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource");

        /// <summary>
        /// 現在のステップ
        /// </summary>
        public static int Step { get; set; }

        /// <summary>
        /// インストール全体の時間
        /// </summary>
        public static Stopwatch InstallTimeCheck { get; } = new Stopwatch();

        /// <summary>
        /// 環境引継ぎの時間
        /// </summary>
        public static Stopwatch CopyTimeCheck { get; } = new Stopwatch();

        /// <summary>
        /// Adds up only fetch time across every zip, since it runs just around each fetch and this
        /// class never resets it.
        /// </summary>
        private static readonly Stopwatch DownloadTimeCheck = new Stopwatch();

        /// <summary>
        /// Adds up extraction time across all zips, covering downloaded, media-copied and
        /// Resource-folder zips alike.
        /// </summary>
        private static readonly Stopwatch ExtractTimeCheck = new Stopwatch();

        /// <summary>
        /// The hh format prints only the hours part of the elapsed time (0 to 23) and no days, so
        /// 25 hours shows as 01:00:00.
        /// </summary>
        private static string TimeToString(Stopwatch timeCheck) => timeCheck.Elapsed.ToString(@"hh\:mm\:ss");

        public static string InstallTimeToString() => TimeToString(InstallTimeCheck);

        public static string CopyTimeToString() => TimeToString(CopyTimeCheck);

        public static string DownloadTimeToString() => TimeToString(DownloadTimeCheck);

        public static string ExtractTimeToString() => TimeToString(ExtractTimeCheck);

        /// <summary>
        /// 選択した製品のインストールリストをダウンロード（ライセンスのない製品は除く）
        /// </summary>
        public static async Task<List<InstallProduct>> DownlaodAllInstallProductList(List<ProductShape> installProductShapeList, List<LiInfo> installLicenseList, string rootDir, OptionInstall optionType)
        {
            var installProductList = new List<InstallProduct>();
            var fileConfig = new InstallProductConfig();
            foreach (var shape in installProductShapeList)
            {
                // Licenses are matched by comparing the integer values of the two enums, so
                // WebLiProductShape and ProductShape must use the same numbers for the same
                // product.
                var liInfo = installLicenseList.Find(info => (int)info.WebLiProductShape == (int)shape);
                if (liInfo == null)
                {
                    Log.InstallStep(string.Format("{0}のライセンスがないためインストールしません", Config.ProductName(shape)));
                    continue;
                }
                // Downloads {shape number}/InstallConfig.xml. A failed download gives an empty
                // list, so that product adds nothing beyond the logged error.
                foreach (var product in await fileConfig.DownloadInstallConfigTaskAsync((int)shape))
                {
                    // Every item gets the shared root folder and its product's license, replacing
                    // whatever the server definition held.
                    product.installTargetDir = rootDir;
                    product.LicenseId = liInfo.LicenseId;
                    installProductList.Add(product);
                }
            }
            return installProductList;
        }

        /// <summary>
        /// zipをダウンロードして展開
        /// </summary>
        public static async Task<bool> DownloadAndCopyTaskAsync(InstallProduct installProduct, string installTargetDir)
        {
            // The fetch step downloads dataPath from the server into the temporary file and passes
            // WebClient progress on with this product attached.
            return await FetchAndExtractTaskAsync(installProduct, installTargetDir, async (dataPath, tmpFile) =>
            {
                using (var client = new WebClient())
                {
                    client.DownloadProgressChanged += (sender, e) => OnDownloadProgressChanged(sender, e, installProduct);
                    await client.DownloadFileTaskAsync(Config.ServerFileUrl(dataPath), tmpFile);
                }
            });
        }

        /// <summary>
        /// zipをメディアフォルダからコピーして展開
        /// </summary>
        public static async Task<bool> CopyTaskAsync(InstallProduct installProduct, string installTargetDir, List<LocalInstallData> localDataList)
        {
            // Media are matched by product shape. A null list and a missing entry both log an
            // error and return false before anything is fetched.
            var localData = localDataList?.Find(data => data.shape == installProduct.ProductIdShape);
            if (localData == null)
            {
                Log.InstallStep(string.Format("{0}のメディアがありません", Config.ProductName(installProduct.ProductIdShape)), true);
                return false;
            }
            // The fetch step copies the zip from the media folder into the temporary file on the
            // thread pool, so extraction then runs the same way as after a download.
            return await FetchAndExtractTaskAsync(installProduct, installTargetDir, (dataPath, tmpFile) =>
                Task.Run(() => System.IO.File.Copy(Path.Combine(localData.mediaDir, dataPath), tmpFile, true)));
        }

        /// <summary>
        /// zipごとに取得（Step+1）と展開（Step+1）、一時ファイルは削除
        /// </summary>
        private static async Task<bool> FetchAndExtractTaskAsync(InstallProduct installProduct, string installTargetDir, Func<string, string, Task> fetchTaskAsync)
        {
            // Each InstallData may list several zips. All are handled in order, and the first
            // failure ends the loop with false, leaving earlier zips extracted.
            foreach (var dataPath in installProduct.dataList.SelectMany(data => data.dataPath))
            {
                // The temporary zip goes into the install folder, named after the zip's file name
                // with Zip.DownloadTmpExtension appended. For example, 10/a.zip becomes a.zip plus
                // that extension.
                var tmpFile = Path.Combine(installTargetDir, Path.GetFileName(dataPath) + Zip.DownloadTmpExtension);
                try
                {
                    // Step rises by two per zip, once before fetching and once before extracting;
                    // the second rise happens even if the extraction then fails.
                    Step++;
                    Log.InstallStep(string.Format("取得開始:{0}", dataPath));
                    DownloadTimeCheck.Start();
                    await fetchTaskAsync(dataPath, tmpFile);
                    DownloadTimeCheck.Stop();
                    Step++;
                    await ExtractZipTaskAsync(tmpFile, installTargetDir, installProduct);
                }
                catch (Exception ex)
                {
                    Log.InstallStep(string.Format("{0}のインストールに失敗:{1}", dataPath, ex.Message), true);
                    return false;
                }
                finally
                {
                    // Stopping again here keeps a failed fetch from leaving the download stopwatch
                    // running. Stop on a stopped watch does nothing.
                    DownloadTimeCheck.Stop();
                    // The temporary zip is removed after both success and failure. File.Delete
                    // does nothing when the file does not exist.
                    System.IO.File.Delete(tmpFile);
                }
            }
            return true;
        }

        /// <summary>
        /// リソースフォルダのzipを展開
        /// </summary>
        public static async Task<bool> ExtractTaskAsync(InstallProduct installProduct, string installTargetDir)
        {
            foreach (var dataPath in installProduct.dataList.SelectMany(data => data.dataPath))
            {
                // These zips are read in place from the Resource folder, so each zip counts one
                // Step and nothing is deleted afterwards.
                Step++;
                try
                {
                    await ExtractZipTaskAsync(Path.Combine(ResourceDir, dataPath), installTargetDir, installProduct);
                }
                catch (Exception ex)
                {
                    Log.InstallStep(string.Format("{0}の展開に失敗:{1}", dataPath, ex.Message), true);
                    return false;
                }
            }
            return true;
        }

        private static async Task ExtractZipTaskAsync(string zipPath, string installTargetDir, InstallProduct installProduct)
        {
            ExtractTimeCheck.Start();
            try
            {
                // Zip reports only counts, so the lambda adds the product before raising
                // OnExtractProgressChanged.
                await Zip.ExtractTaskAsync(zipPath, installTargetDir, (sender, e, nowCount, maxCount) => OnExtractProgressChanged(sender, e, nowCount, maxCount, installProduct));
            }
            finally
            {
                // Stopping in finally ends the timing even when extraction throws.
                ExtractTimeCheck.Stop();
            }
        }

        /// <summary>
        /// Installation.exeをダウンロードして実行（正常終了でtrue）
        /// </summary>
        public static async Task<bool> DownloadAndCheckSecurityInstallation(InstallProduct installProduct)
        {
            // The exe is saved into the install folder, replacing any earlier copy. It is fetched
            // from {product number}/Installation.exe on the server.
            var exePath = Path.Combine(installProduct.installTargetDir, "Installation.exe");
            try
            {
                using (var client = new WebClient())
                {
                    await client.DownloadFileTaskAsync(Config.ServerFileUrl(string.Format("{0}/Installation.exe", (int)installProduct.ProductIdShape)), exePath);
                }
            }
            catch (Exception ex)
            {
                Log.InstallStep(string.Format("Installation.exeのダウンロードに失敗:{0}", ex.Message), true);
                return false;
            }
            // The result is the module's: true only when it exits with code 0.
            return await CallModule(exePath);
        }

        /// <summary>
        /// インストール先ドライブの空き容量チェック（不足するドライブごとに1行）
        /// </summary>
        public static async Task<StringBuilder> CheckInstallFreeSpaceTaskAsync(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            // The check runs on the thread pool because it walks folder trees and queries drives.
            return await Task.Run(() =>
            {
                var needSizes = new Dictionary<string, long>();
                void AddNeedSize(string dir, long size)
                {
                    var drive = Path.GetPathRoot(Path.GetFullPath(dir));
                    // Needs are keyed by drive root, so sizes for different folders on the same
                    // drive add up. For example, 300 MB for C:\A and 200 MB for C:\B need 500 MB
                    // on C:\.
                    needSizes[drive] = (needSizes.TryGetValue(drive, out long needSize) ? needSize : 0) + size;
                }
                // 引継ぎ元のフォルダは受け取る製品のインストール先で数える
                void AddOverwriteSize(string fromDir, params ProductShape[] shapes)
                {
                    // The copied settings count toward the drive of the first product in the list
                    // that has one of the given shapes. Nothing is counted when there is no such
                    // product or the source folder is empty or missing.
                    var product = installProductList.Find(p => shapes.Contains(p.ProductIdShape));
                    if (product == null || string.IsNullOrEmpty(fromDir) || !Directory.Exists(fromDir)) return;
                    AddNeedSize(product.installTargetDir, new DirectoryInfo(fromDir).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length));
                }

                foreach (var product in installProductList.Where(p => p.dataList != null))
                {
                    // Products without a data list are skipped. Each item's size is the extracted
                    // size taken from the definition.
                    AddNeedSize(product.installTargetDir, product.dataList.Sum(data => data.size));
                }
                if (overwritePaths != null)
                {
                    AddOverwriteSize(overwritePaths.pmagic, ProductShape.Designer);
                    AddOverwriteSize(overwritePaths.flesty, ProductShape.Flesty);
                    AddOverwriteSize(overwritePaths.reform, ProductShape.Reform);
                    AddOverwriteSize(overwritePaths.myhomepalette, ProductShape.MyHomePalette);
                    if (overwritePaths.ad != null)
                    {
                        // All three AD folders count toward As or Nenpinavi, whichever comes first
                        // in the list.
                        AddOverwriteSize(overwritePaths.ad.setting, ProductShape.As, ProductShape.Nenpinavi);
                        AddOverwriteSize(overwritePaths.ad.bukken, ProductShape.As, ProductShape.Nenpinavi);
                        AddOverwriteSize(overwritePaths.ad.bukkenSkip, ProductShape.As, ProductShape.Nenpinavi);
                    }
                }

                var errorMsgs = new StringBuilder();
                foreach (var need in needSizes)
                {
                    // Each key is a drive root such as C:\, which DriveInfo accepts directly.
                    var freeSize = new DriveInfo(need.Key).AvailableFreeSpace;
                    if (freeSize < need.Value)
                    {
                        // Each drive that is short adds one line, with sizes in whole megabytes
                        // (integer division by 1048576). An empty builder means every drive has
                        // enough space.
                        errorMsgs.AppendLine(string.Format("{0}の空き容量が不足しています（必要:{1}MB 空き:{2}MB）", need.Key, need.Value / 1048576, freeSize / 1048576));
                    }
                }
                return errorMsgs;
            });
        }

        /// <summary>
        /// AD1の環境設定データをコピー（フォルダごとにStep+1）
        /// </summary>
        public static async Task CopyAD1Setting(string installTargetDir, string settingDir)
        {
            // Copies one folder per AD1SettingDir member, in declaration order, using the member
            // name as the folder name under both settingDir and CGBK.
            foreach (var dirName in Enum.GetNames(typeof(AD1SettingDir)))
            {
                Step++;
                await CopyAD1Dir(installTargetDir, settingDir, dirName);
            }
        }

        /// <summary>
        /// AD1の案件システム設定をコピー
        /// </summary>
        public static async Task CopyAD1BukkenSysSetting(string installTargetDir, string settingDir)
        {
            await CopyAD1Dir(installTargetDir, settingDir, "BUKKENSYS");
        }

        /// <summary>
        /// AD1のリフレスト設定をコピー
        /// </summary>
        public static async Task CopyAD1Reflest(string installTargetDir, string settingDir)
        {
            await CopyAD1Dir(installTargetDir, settingDir, "REFLEST");
        }

        private static async Task CopyAD1Dir(string installTargetDir, string settingDir, string dirName)
        {
            // Copies settingDir\dirName to installTargetDir\CGBK\dirName with per-file progress. A
            // missing source folder is skipped, and the copy result is not checked here.
            await File.CopyDirectoryTaskAsyncProgress(Path.Combine(settingDir, dirName), Path.Combine(installTargetDir, "CGBK", dirName));
        }

        /// <summary>
        /// Windowsのアンインストール情報に登録
        /// </summary>
        public static void RegInstallInfoToWindows(string installTargetDir, InstallProduct installProduct, InstallMode installMode)
        {
            // The uninstall key is chosen by the shape the master gives for the data ID, not by
            // ProductIdShape.
            var productShape = Config.GetProductShape(installProduct.DataIdShape);
            using (var key = Registry.CurrentUser.CreateSubKey(Config.UninstallKeyPath(productShape)))
            {
                key.SetValue("DisplayName", Config.ProductName(productShape));
                key.SetValue("InstallLocation", installTargetDir);
                // Written as a DWORD, so Config.LoadInstalledLicenseId reads it back as an int.
                key.SetValue("LicenseId", installProduct.LicenseId, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// 修復インストールのリスト（インストール済みのデータIDの定義）
        /// </summary>
        public static void GetRepairProductDataList(ref List<InstallProduct> repairList, List<InstallProduct> downloadProduct, LiInfo liInfo, List<InstallProduct> installedList)
        {
            // Keeps only downloaded definitions whose data ID is already installed, gives each the
            // license's ID and appends it to the caller's list, which must not be null.
            foreach (var product in downloadProduct.Where(download => installedList.Exists(installed => installed.DataIdShape == download.DataIdShape)))
            {
                product.LicenseId = liInfo.LicenseId;
                repairList.Add(product);
            }
        }

        /// <summary>
        /// モジュールを実行して終了を待つ（終了コード0でtrue）
        /// </summary>
        public static async Task<bool> CallModule(string modulePath)
        {
            try
            {
                // With UseShellExecute false the exe is started directly, with its own folder as
                // the working directory.
                using (var process = Process.Start(new ProcessStartInfo(modulePath) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(modulePath) }))
                {
                    // WaitForExit blocks, so it runs on the thread pool and the awaiting caller's
                    // thread is not held.
                    await Task.Run(() => process.WaitForExit());
                    if (process.ExitCode == 0) return true;
                    // A non-zero exit code is logged and gives false. A failure to start is logged
                    // in the catch below and also gives false.
                    Log.InstallStep(string.Format("{0}の終了コード:{1}", modulePath, process.ExitCode), true);
                }
            }
            catch (Exception ex)
            {
                Log.InstallStep(string.Format("{0}を実行できません:{1}", modulePath, ex.Message), true);
            }
            return false;
        }
    }
}

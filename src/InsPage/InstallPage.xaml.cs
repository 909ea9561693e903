/*
 * Runs the installer's shared flow and the navigation signals that the install screens raise. A
 * run checks free space for new installs, then creates the target folders and clears temporary
 * files. Online runs fetch and check each product's installer. New installs then carry over old
 * data, and the As backup follows. Each product is copied or extracted, then registered, and the
 * run ends on a Finish page showing either the installed list or the failed product. Progress is
 * shared state: InstallDataCountMax is the total step count, and the static Install.Step is the
 * current step. The handlers attached to the static Install and File events turn these into the
 * percentage labels. Derived pages must set ProgressText and PercentageText before a run, and they
 * supply the input lock, start and end hooks.
 */
using InsMan.Cmn;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Navigation;
using static InsMan.Cmn.Install;

namespace InsMan.InsPage
{
    /// <summary>
    /// Base page for the install screens. Derived pages provide the label objects and override the
    /// virtual hooks, while the download, copy, registration and progress logic is kept here.
    /// </summary>
    public class InstallPage : Page
    {
        //押下時のイベント
        public event ClosePageDelegate OnClosePageNavigated = () => { };
        /// <summary>
        /// Each event starts with an empty handler, so the On... methods can raise it even when no
        /// screen has subscribed. InitEvent is the only place that replaces one of them with null.
        /// </summary>
        public event PageChangeDelegate OnPageChanged = (int a) => { };
        public event HomeDelegate OnHomeNavigated = () => { };
        public event NextPageDelegate OnNextPageNavigated = () => { };
        public event ShutdownDelegate OnShutdownNavigated = () => { };
        public event HiddenPageDelegate OnHiddenPageNavigated = () => { };

        // 次のページ
        public InstallPage NextPage { get; set; }

        // 前のページ
        public InstallPage PrevPage { get; set; }
        
        /// <summary>
        /// 処理進捗の表示テキスト
        /// </summary>
        protected LabelData ProgressText { get; set; }

        /// <summary>
        /// 処理進捗のパーセンテージ
        /// </summary>
        protected LabelData PercentageText { get; set; }
        
        /// <summary>
        /// 　情報表示欄
        /// </summary>
        protected LabelData InstallInfoText { get; set; }

        /// <summary>
        /// 　NEXTボタンの表示テキスト
        /// </summary>
        protected LabelData NextButtonLabel { get; set; }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        protected LabelData ErrorMessage { get; set; }
        
        /// <summary>
        /// インストール対象アイテムの数
        /// </summary>
        protected int InstallDataCountMax { get; set; }
        
        /// <summary>
        /// OKボタンを押したとき
        /// </summary>
        public void OnOk()
        {
            // Besides the OK button, this is also reached from the Finish page's close event,
            // which DispErrorPage and DispFinishPage wire to it. Closing the result page therefore
            // closes this flow as well.
            OnClosePageNavigated();
        }

        /// <summary>
        /// ShutDownボタンを押したとき
        /// </summary>
        public void OnShutdown()
        {
            OnShutdownNavigated();
        }

        /// <summary>
        /// Nextボタンを押したとき
        /// </summary>
        public void OnNext()
        {
            OnNextPageNavigated();
        }

        /// <summary>
        /// Backボタンを押したとき
        /// </summary>
        public void OnBack()
        {
            // Goes back through the page's WPF navigation journal only when it has an earlier
            // entry. On the first page of a journal this does nothing.
            if (NavigationService.CanGoBack) NavigationService.GoBack();
        }

        /// <summary>
        /// Homeボタンを押したとき
        /// </summary>
        public void OnHome()
        {
            OnHomeNavigated();
        }

        /// <summary>
        /// 戻る時の処理（画面を再表示したとき）
        /// </summary>
        public void OnChanged(int pageNo)
        {
            // The page number is passed through to subscribers unchanged. This class does not
            // interpret it.
            OnPageChanged(pageNo);
        }

        /// <summary>
        /// 非表示にした時の動作
        /// </summary>
        public void OnHidden()
        {
            OnHiddenPageNavigated();
        }
        
        /// <summary>
        /// 操作制御のエフェクト
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        protected BlurEffect CtrlEffect(bool enable)
        {
            // With enable true the radius is 0, so controls stay sharp. With enable false a
            // Gaussian blur of radius 5 marks them as locked. A new effect object is built on
            // every call.
            return new BlurEffect()
            {
                Radius = enable ? 0 : 5,
                KernelType = KernelType.Gaussian,
            };
        }

        /// <summary>
        /// 操作制限フラグを返却
        /// </summary>
        public virtual void EnableInputCtrl(bool enable)
        {
        }

        /// <summary>
        /// 本インストールかどうか
        /// </summary>
        /// <returns></returns>
        public virtual bool IsInstallNow()
        {
            // The base page never reports an actual install in progress. Derived pages that run
            // one override this.
            return false;
        }

        /// <summary>
        ///　リソースのインストール開始
        /// </summary>
        /// <returns></returns>
        public virtual void StartInstall()
        {

        }

        /// <summary>
        /// End hook paired with StartInstall. It is called on success and also from DispErrorPage,
        /// so overrides must cope with an install that stopped partway.
        /// </summary>
        public virtual void EndInstall()
        {

        }

        /// <summary>
        /// エラー画面の表示
        /// </summary>
        protected void DispErrorPage(InstallProduct errorProduct)
        {
            // Order matters. The page's end hook runs first, then the DeterWindowsSleepON taken at
            // the start of the run is matched by its OFF call. Input is unlocked last, before the
            // Finish page replaces this one.
            EndInstall();
            Cmn.WinCtrl.DeterWindowsSleepOFF();
            EnableInputCtrl(true);
            // The Finish page gets a one-item list holding only the product that failed, plus
            // whatever Log.GetAllError returns for this run.
            var page = new Finish
            {
                ErrorProductLsit = new List<InstallProduct>
                {
                    errorProduct,
                },
                ExceptionList = Cmn.Log.GetAllError(),
            };
            // Closing the error page raises this page's own close event through OnOk.
            page.OnClosePageNavigated += () =>
            {
                OnOk();
            };
            // The failure flow ends here. Callers return false right after this navigation, so no
            // later product is processed.
            NavigationService.Navigate(page);
        }

        /// <summary>
        /// 終了画面の表示
        /// </summary>
        protected void DispFinishPage(List<ProductShape> selectInstallProductShapeList, List<InstallProduct> installedProductList)
        {
            // The labels are set to done and 100% directly, whatever value the last progress event
            // left in them.
            ProgressText.Text = "完了";
            PercentageText.Text = "100%";
            var page = new Finish
            {
                InstalledProductList = installedProductList,
                SelectInstallProductShapeList = selectInstallProductShapeList,
            };
            page.OnClosePageNavigated += () =>
            {
                OnOk();
            };
            // The timing text is appended to the Finish page only in debug mode. Both blocks test
            // the same flag.
            if (Config.DebugMode)
            {
                page.DebugMsg += " DL時間:" + Install.DownloadTimeToString();
            }

            if (Config.DebugMode)
            {
                page.DebugMsg += " 展開時間:" + Install.ExtractTimeToString();
            }

            // The four timings are written to the install log on every run, in debug mode or not.
            // The false flag matches the other non-error log calls; the catch blocks pass true.
            Log.InstallStep(string.Format("インストール実測：ダウンロード {0}", Install.DownloadTimeToString()),false);
            Log.InstallStep(string.Format("インストール実測：解凍 {0}", Install.ExtractTimeToString()),false);
            Log.InstallStep(string.Format("インストール実測：環境引継ぎ {0}", Install.CopyTimeToString()),false);
            Log.InstallStep(string.Format("インストール実測：全体 {0}", Install.InstallTimeToString()),false);
            // Navigation to the result page is the last step of a successful run.
            NavigationService.Navigate(page);
        }
        
        /// <summary>
        /// プレマジの引継ぎ情報
        /// </summary>
        /// <returns></returns>
        private bool GetTakeOverPremagiInfo(out string[] dirNames, out string outputDirPath, List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            // The outputs are cleared first, so every false return leaves null for the folder list
            // and an empty path.
            dirNames = null;
            outputDirPath = string.Empty;
            // Carry-over needs both a pmagic source path and a Designer product in this install.
            // Without either, callers skip the template copies entirely.
            if (overwritePaths == null) return false;
            if (string.IsNullOrEmpty(overwritePaths.pmagic)) return false;

            var designeInstallProduct = installProductList.Find(p => p.ProductIdShape == ProductShape.Designer);
            if (designeInstallProduct == null) return false;
            // The first Designer product in list order gives the target root. The app subfolder is
            // added later by CopyInstalledPremagiData.
            outputDirPath = designeInstallProduct.installTargetDir;
            // These four fixed names are both the copy list and the step count.
            // DownloadDataTaskAsync adds their number to InstallDataCountMax, and
            // CopyInstalledPremagiData advances Install.Step once per name, so the two stay in
            // step.
            dirNames = new string[] { "MyTemplate", "Template", "Template（2階）", "Template（3階）" };
            return true;
        }
        
        /// <summary>
        /// インストール済みのフレスティデータを上書き
        /// </summary>
        private async Task<bool> CopyInstalledOldFlestyData(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            // No carry-over settings means nothing to copy. The caller does not act on this false.
            if (overwritePaths == null) return false;

            // Only the first Flesty product found by List.Find is used.
            var flestyProduct = installProductList.Find(p => p.ProductIdShape == ProductShape.Flesty);
            if (flestyProduct == null) return false;

            // The copy is skipped when no target directory is set, since the old folder would have
            // nowhere to go.
            if (string.IsNullOrEmpty(flestyProduct.installTargetDir)) return false;

            //アプリフォルダコピー
            Log.InstallStep(string.Format("みつもりフレスティの環境引継ぎ開始:{0}", overwritePaths.flesty));
            // The whole old application folder is copied over the new install directory. It has no
            // try block, so an exception here reaches the caller, unlike the system-file copy
            // below.
            await Cmn.File.CopyDirectoryTaskAsyncProgress(overwritePaths.flesty, flestyProduct.installTargetDir);

            //システムフォルダ
            if (!string.IsNullOrEmpty(overwritePaths.flestySystemFile) && System.IO.File.Exists(overwritePaths.flestySystemFile))
            {
                // The system file lands directly in the install directory under its own name. For
                // example, a source file named sys.ini becomes installTargetDir\sys.ini.
                var copyTo = Path.Combine(flestyProduct.installTargetDir, Path.GetFileName(overwritePaths.flestySystemFile));
                try
                {
                    // Creates the parent folder first, so the file copy does not depend on the
                    // folder copy above having created it.
                    Cmn.File.CreateDir(Path.GetDirectoryName(copyTo));
                    await Cmn.File.CopyFile(overwritePaths.flestySystemFile, copyTo);
                }
                catch (Exception ex)
                {
                    // A failed system-file copy is only logged with the error flag. The method
                    // still reports true after the completion log line.
                    Log.InstallStep(ex.Message, true);
                }
            }
            Log.InstallStep(string.Format("みつもりフレスティの環境引継ぎ完了:{0}", overwritePaths.flesty));
            return true;
        }

        /// <summary>
        /// A'sインストール前バックアップ処理
        /// </summary>
        /// <param name="installTargetDir"></param>
        /// <returns></returns>
        public async Task<bool> CopyAsBkupFiles(string installTargetDir, List<string> targetFilePaths)
        {

            // Each backup gets its own BACKUP_S subfolder named with the current time in
            // yyyyMMdd_HHmm form. Because the name only goes down to the minute, two runs within
            // the same minute share one folder.
            var backupDir = Path.Combine(installTargetDir, "BACKUP_S", DateTime.Now.ToString("yyyyMMdd_HHmm"));
            // The dated folder must exist before the target files are copied into it.
            Cmn.File.CreateDir(backupDir);
            // The result of CopyTargetFilesTaskAsync is passed straight back. BackupAsUserData
            // stops before its completion log when it is false.
            return await Cmn.File.CopyTargetFilesTaskAsync(installTargetDir, backupDir, targetFilePaths);
        }

        /// <summary>
        /// インストール済みのマイホーム版パレットデータを上書き
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CopyReformOrMyhomePaletteUserData(string installTargetDir, string overwriteDir, ProductShape productShape)
        {
            // An empty source means this product has nothing to carry over.
            if (string.IsNullOrEmpty(overwriteDir))  return false;

            try
            {
                // Source and target use the same app subfolder, so the source is expected to
                // mirror the install layout. For example, overwriteDir\app\UserData is copied to
                // installTargetDir\app\UserData.
                string appDirName = Config.InstallAppDirName(productShape);
                {
                    //プログラムの場所にある「UserData」フォルダと「UserData.mdb」を「コピー元」の「/bin/UserData」にコピー
                    var overWriteUserDataDir = Path.Combine(overwriteDir, appDirName , "UserData");
                    var installTargetUserDataDir = Path.Combine(installTargetDir, appDirName, "UserData");
                    // The UserData folder is copied before its matching .mdb file, and the Reform
                    // Data0 pair below follows the same folder-then-file order.
                    await Cmn.File.CopyDirectoryTaskAsyncProgress(overWriteUserDataDir, installTargetUserDataDir);

                    var overWriteMdbFilePath = Path.Combine(overwriteDir, appDirName, "UserData.mdb");
                    var copyToMdbFile = Path.Combine(installTargetDir, appDirName, "UserData.mdb");
                    // Ensures installTargetDir\app exists before the single-file copy of
                    // UserData.mdb.
                    Cmn.File.CreateDir(Path.GetDirectoryName(copyToMdbFile));
                    await Cmn.File.CopyFile(overWriteMdbFilePath, copyToMdbFile);
                }
                {
                    //リフォームシミュレーションの場合は「Data0」フォルダと「Data0.mdb」を「コピー元」の「/bin/Data0」にコピー
                    if (productShape == ProductShape.Reform)
                    {
                        {
                            // Only the Reform shape also carries over Data0 and Data0.mdb. The
                            // MyHomePalette shape stops after UserData.
                            var overWritedataDir = Path.Combine(overwriteDir, appDirName, "Data0");
                            var copytoDataDir = Path.Combine(installTargetDir, appDirName, "Data0");
                            await Cmn.File.CopyDirectoryTaskAsyncProgress(overWritedataDir, copytoDataDir);

                            var overWriteMdbFilePath = Path.Combine(overwriteDir, appDirName, "Data0.mdb");
                            var copyToMdbFile =  Path.Combine(installTargetDir, appDirName, "Data0.mdb");
                            Cmn.File.CreateDir(Path.GetDirectoryName(copyToMdbFile));
                            await Cmn.File.CopyFile(overWriteMdbFilePath, copyToMdbFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The first failing copy skips any copies after it, while files already copied
                // stay in place. The failure is logged with the error flag and reported as false.
                Log.InstallStep(ex.Message, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A'sバックアップ対象ファイルリストを取得
        /// </summary>
        /// <param name="filePaths"></param>
        /// <param name="installProductList"></param>
        /// <returns></returns>
        private bool GetBackupAsUserDataList(out List<string> filePaths, List<InstallProduct> installProductList)
        {
            // Starts as an empty list, so a missing As or Nenpinavi product returns false with an
            // empty list instead of null.
            filePaths = new List<string>();

            // Either the As or the Nenpinavi shape qualifies, and the first match in list order is
            // used. The other As-related helpers in this class use the same test.
            var asProduct = installProductList.Find(product => product.ProductIdShape == ProductShape.As || product.ProductIdShape == ProductShape.Nenpinavi);
            if (asProduct == null) return false;

            try
            {
                // The file list comes from Config for that product's install directory.
                Cmn.Config.GetAsBkupFilePaths(out filePaths, asProduct.installTargetDir);
            }
            catch (Exception ex)
            {
                // A lookup failure is logged as an error, and the method goes on to the count
                // check below.
                Log.InstallStep(ex.Message, true);
            }
            // True only when at least one file was found. DownloadDataTaskAsync then reserves one
            // extra progress step for the backup.
            return (0 < filePaths.Count);
        }

        /// <summary>
        /// A'sバックアップ対象ファイルのバックアップ
        /// </summary>
        /// <returns></returns>
        private async Task<bool> BackupAsUserData(List<InstallProduct> installProductList, List<string> targetFilePaths)
        {
            // The same product lookup as GetBackupAsUserDataList, so the backup targets the folder
            // the file list was built for.
            var asProduct = installProductList.Find(product => product.ProductIdShape == ProductShape.As || product.ProductIdShape == ProductShape.Nenpinavi);
            if (asProduct == null) return false;
            // A null or empty file list means GetBackupAsUserDataList reserved no step, so nothing
            // is copied and Install.Step is left alone.
            if (targetFilePaths == null) return false;
            if (targetFilePaths.Count <= 0) return false;

            Log.InstallStep(string.Format("A'sバックアップ対象ファイルのコピー開始"));
            // Advances the shared step once for the whole backup, matching the single step
            // reserved earlier. Copy progress from File.OnCopyProgressChanged is then drawn inside
            // this step.
            Install.Step++;
            // A failed copy returns false without the completion log line.
            if (!(await CopyAsBkupFiles(asProduct.installTargetDir, targetFilePaths)))
            {
                return false;
            }
            Log.InstallStep(string.Format("A'sバックアップ対象ファイルのコピー完了"));
            return true;
        }

        /// <summary>
        /// インストール済みのマイホーム版パレットデータを上書き
        /// </summary>
        /// <param name="installProductList"></param>
        /// <param name="overwritePaths"></param>
        /// <param name="optionType"></param>
        /// <returns></returns>
        private async Task<bool> CopyInstalledOldMyhomePaletteData(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths, OptionInstall optionType)
        {
            // No carry-over settings means neither Reform nor MyHomePalette data is copied.
            if (overwritePaths == null) return false;

            // Reform takes precedence. When a Reform product is in the list, the MyHomePalette
            // branch is never reached, even if that product is present too.
            var reformIntallProduct = installProductList.Find(p => p.ProductIdShape == ProductShape.Reform);
            if (reformIntallProduct != null)
            {
                // The Reform product has no target directory to copy into, so the method returns
                // false.
                if (string.IsNullOrEmpty(reformIntallProduct.installTargetDir)) return false;
                //アプリフォルダコピー
                Log.InstallStep(string.Format("リフォームシミュレーションの環境引継ぎ開始:{0}", overwritePaths.reform));
                // The copy result is not checked. Failures are logged inside
                // CopyReformOrMyhomePaletteUserData, and this branch still returns true.
                await CopyReformOrMyhomePaletteUserData(reformIntallProduct.installTargetDir, overwritePaths.reform, ProductShape.Reform);
                Log.InstallStep(string.Format("リフォームシミュレーションの環境引継ぎ完了:{0}", overwritePaths.reform));
                return true;
            }
            else
            {
                //マイホームパレットだったら
                var myhomePaletteIntallProduct = installProductList.Find(p => p.ProductIdShape == ProductShape.MyHomePalette);
                // Reached only when no Reform product is in the list, and this branch copies from
                // the myhomepalette source path instead of the reform one.
                if (myhomePaletteIntallProduct != null)
                {
                    if (string.IsNullOrEmpty(myhomePaletteIntallProduct.installTargetDir)) return false;
                    Log.InstallStep(string.Format("マイホームパレットの環境引継ぎ開始:{0}", overwritePaths.myhomepalette));
                    await CopyReformOrMyhomePaletteUserData(myhomePaletteIntallProduct.installTargetDir, overwritePaths.myhomepalette, ProductShape.MyHomePalette);
                    Log.InstallStep(string.Format("マイホームパレットの環境引継ぎ完了:{0}", overwritePaths.myhomepalette));
                    return true;
                }
            }
            // Neither a Reform nor a MyHomePalette product was found, so nothing was carried over.
            return false;
        }


        /// <summary>
        /// インストール済みのプレマジデータを上書き
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CopyInstalledPremagiData(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            // No carry-over settings means no template folders are copied.
            if (overwritePaths == null) return false;
            string installTargetDir = string.Empty;
            string[] overwriteTargetPMagicDirList;
            // On false the helper provides no folder list, so the loop below runs only when there
            // is a pmagic source and a Designer product.
            if (!GetTakeOverPremagiInfo(out overwriteTargetPMagicDirList, out installTargetDir, installProductList, overwritePaths))
            {
                return false;
            }
            Log.InstallStep(string.Format("プレマジの環境引継ぎ開始:{0}", overwritePaths.pmagic));
            // Targets sit under the Designer app folder. For example, pmagic\Template（2階） is
            // copied to installTargetDir\app\Template（2階）.
            var programDirName = Config.InstallAppDirName(ProductShape.Designer);
            foreach (var overwriteTargetPMagicDir in overwriteTargetPMagicDirList)
            {
                // One step per folder, matching the folder count added to InstallDataCountMax.
                // Each folder's copy progress is drawn against its own step.
                Install.Step++;
                var copyFromDir = Path.Combine(overwritePaths.pmagic, overwriteTargetPMagicDir);
                var copyToDir = Path.Combine(installTargetDir, programDirName , overwriteTargetPMagicDir);
                // The folders are copied one after another in array order. An exception here ends
                // the loop and reaches the caller.
                await Cmn.File.CopyDirectoryTaskAsyncProgress(copyFromDir, copyToDir);
            }
            Log.InstallStep(string.Format("プレマジの環境引継ぎ完了:{0}", overwritePaths.pmagic));
            return true;
        }
        
        /// <summary>
        /// インストール済みのデータをバックアップ
        /// </summary>
        private async Task<bool> CopyInstalledData(List<InstallProduct> installProductList)
        {
            // Only an As or Nenpinavi product has this database.
            var asProduct = installProductList.Find(pro => pro.ProductIdShape == ProductShape.As || pro.ProductIdShape == ProductShape.Nenpinavi);
            if (asProduct == null) return false;

            // The database to protect always sits at CGBK\DATA\D00_BUKKEN.mdb under the product's
            // install directory.
            var installedMdbPath = Path.Combine(asProduct.installTargetDir, "CGBK", "DATA", "D00_BUKKEN.mdb");
            // A first-time install with no existing database has nothing to back up.
            if (!System.IO.File.Exists(installedMdbPath)) return false;

            // A timestamp down to the second gives each run a distinct backup name, stored next to
            // the original file in the same folder.
            var bkupFileName = string.Format("D00_BUKKEN_BK{0}.mdb", DateTime.Now.ToString("yyyyMMddHHmmss"));
            var bkupMdbPath = Path.Combine(asProduct.installTargetDir, "CGBK", "DATA", bkupFileName);
            //元のｍｄｂファイルをバックアップ作成
            if (!await Cmn.File.CopyFile(installedMdbPath, bkupMdbPath))
            {
                // A failed copy returns false without a log line.
                return false;
            }
            Log.InstallStep(string.Format("インストール先の「D00_BUKKEN.mdb」をバックアップ「{0}」", bkupFileName));

            return true;
        }

        /// <summary>
        /// インストール済みのフレスティアシストデータを上書き
        /// </summary>
        private async Task<bool> CopyInstalledAD1Data(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            // Both the settings object and its ad part must be present before any As-side copy is
            // considered.
            if (overwritePaths == null) return false;
            if (overwritePaths.ad == null) return false;

            var asProduct = installProductList.Find(p => p.ProductIdShape == ProductShape.As || p.ProductIdShape == ProductShape.Nenpinavi);
            // All three copies below target the first As or Nenpinavi product's install directory.
            if (asProduct == null) return false;

            // The three sources are optional and independent, and an empty or null path skips that
            // part. The flags are computed once, so the step reservation and the copies below
            // always agree.
            bool CopyConfig = (!string.IsNullOrEmpty(overwritePaths.ad.setting));
            bool CopyBukken = (!string.IsNullOrEmpty(overwritePaths.ad.bukken));
            bool CopyBukkenSkip = (!string.IsNullOrEmpty(overwritePaths.ad.bukkenSkip));

            // The progress total is raised before copying: one step per AD1SettingDir name for the
            // settings, and one each for bukken and bukkenSkip. For example, settings plus bukken
            // with an enum of 5 names adds 6.
            if (CopyConfig)
            {
                //環境設定データの各フォルダ数
                InstallDataCountMax += System.Enum.GetNames(typeof(AD1SettingDir)).Count();
            }
            if (CopyBukken)
            {
                //1 案件データ
                InstallDataCountMax++;
            }
            if (CopyBukkenSkip)
            {
                //1 案件スキップデータ
                InstallDataCountMax++;
            }

            //環境設定データ 新規のみ
            if (CopyConfig)
            {
                // The settings copies run before the bukken copies, and the three Install calls
                // keep this order. Install.Step is not advanced here for the settings steps.
                Log.AD1SettingCopyStart();
                await Install.CopyAD1Setting(asProduct.installTargetDir, overwritePaths.ad.setting);
                await Install.CopyAD1BukkenSysSetting(asProduct.installTargetDir, overwritePaths.ad.setting);
                await Install.CopyAD1Reflest(asProduct.installTargetDir, overwritePaths.ad.setting);
                Log.AD1SettingCopyEnd();
            }

            //案件データ 新規のみ
            if (CopyBukken)
            {
                // The step is advanced before the copy, so its progress events are drawn against
                // the new step.
                Install.Step++;
                Log.AD1BukkenCopyStart();
                {
                    var fromDir = overwritePaths.ad.bukken;
                    // Bukken data is merged into CGBK\DATA. This is the folder whose
                    // D00_BUKKEN.mdb CopyInstalledData backs up earlier in the same run.
                    var toDir = Path.Combine(asProduct.installTargetDir, "CGBK", "DATA");
                    await Cmn.File.CopyDirectoryTaskAsyncProgress(fromDir, toDir);
                }
                Log.AD1BukkenCopyEnd();
            }
            //案件スキップデータ 新規のみ
            if (CopyBukkenSkip)
            {
                // The step is advanced before the copy, as for the bukken data.
                Install.Step++;
                Log.AD1BukkenSkipCopyStart();
                {
                    var fromDir = overwritePaths.ad.bukkenSkip;
                    // Skip data goes to installTargetDir\DATA, not to CGBK\DATA as the bukken data
                    // does.
                    var toDir = Path.Combine(asProduct.installTargetDir, "DATA");
                    await Cmn.File.CopyDirectoryTaskAsyncProgress(fromDir, toDir);
                }
                Log.AD1BukkenSkipCopyEnd();
            }

            // Returns true whenever an As or Nenpinavi product and the ad settings exist, even if
            // all three sources were empty.
            return true;
        }

    

        /// <summary>
        /// リソースのインストール開始
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ResourceInstallStart(List<ProductShape> installProductShapeList, List<InstallProduct> installProductList)
        {
            // Installs products whose data needs only extraction. There is no free-space check,
            // download, carry-over or backup, and the run ends with the SuccessEndProc hook
            // instead of CallFinalDisposal.
            EnableInputCtrl(false);

            if (installProductList == null) return false;

            // Clears the log's error cache, so an error page shows only this run's errors.
            Log.ClearCashError();
            Config.CheckDebugMode();

            EnableInputCtrl(false);
            Cmn.WinCtrl.DeterWindowsSleepON();

            //初期化
            PercentageText.Text = "0%";
            // Here each data path counts once, since extraction is the only transfer. For example,
            // products with 3 and 2 paths give 5 steps.
            InstallDataCountMax = installProductList.Where(pro => pro.dataList != null).Select(pro => pro.dataList.Select(data => data.dataPath.Count()).Sum()).Sum();

            // Install.Step is static and shared with Install and File. Resetting it to 0 makes
            // ConvTotalPercentage show 0% until the first step starts.
            Cmn.Install.Step = 0;
            // Download, extract and copy progress from the static events is routed to this page's
            // labels through these handlers.
            Cmn.Install.OnDownloadProgressChanged += DonwloadProgressChanged;
            Cmn.Install.OnExtractProgressChanged += ExtractProgressChanged;
            Cmn.File.OnCopyProgressChanged += CopyProgressChanged;

            // インストール開始
            StartInstall();

            // ログ開始
            Log.InstallStart();

            // InstallTimeCheck measures the whole run. It is stopped just before Log.InstallEnd,
            // which records the elapsed text.
            Cmn.Install.InstallTimeCheck.Start();

            // インストールフォルダ作成
            CreateInstallDirs(installProductList);

            //事前フォルダー消し
            await CleanUpInstallDir(installProductShapeList, installProductList);

            List<InstallProduct> installedProductList = new List<InstallProduct>();

            //リソースのインストール
            foreach (var installProduct in installProductList)
            {
                if (installProduct.dataList == null) continue;

                // The first failing product ends the run. The error page is shown, later products
                // are not extracted, and those already extracted stay on disk.
                if (!(await Install.ExtractTaskAsync(installProduct, installProduct.installTargetDir)))
                {
                    DispErrorPage(installProduct);
                    return false;
                }
                // Only successfully extracted products are registered and saved below.
                installedProductList.Add(installProduct);
            }
            
            //レジストリに反映
            foreach (var installProduct in installedProductList)
            {
                // The product shape is derived from the data ID, so data items of one product
                // resolve to that product's shape.
                var productShape = Config.GetProductShape(installProduct.DataIdShape);

                //マスターで登録してあるかでプログラム判定
                if (Config.IsProgramData(installProduct.DataIdShape))
                {
                    // Only items the master marks as program data get a registry install dir, a
                    // Windows install entry and installer.dat. Data-only items are just kept in
                    // the saved list.
                    Config.RegInstallTargetDir(installProduct.installTargetDir, productShape);

                    Install.RegInstallInfoToWindows(installProduct.installTargetDir, installProduct, InstallMode.Non);

                    //installer.dat作成
                    var installerData = MakeInstallerData(Offline.OfflineMode, productShape, OptionInstall.Non);
                    Config.SaveInstallerData(installProduct.installTargetDir, productShape, installerData);

                    // サイレントインストール用のファイルをコピー
                    if (Offline.OfflineMode)
                    {
                        // Offline installs also copy the silent-install module into each program's
                        // folder.
                        await CopySilentInstallModlue(installProduct.installTargetDir, productShape);
                    }
                }
            }

            // Saved after registration, so the product list on disk matches what was registered.
            Cmn.Config.SaveInstalledProductInfo(installedProductList);

            //成功したときの後処理
            await SuccessEndProc();

            // Same wind-down order as DispErrorPage: end hook, sleep block released, then input
            // unlocked.
            EndInstall();
            Cmn.WinCtrl.DeterWindowsSleepOFF();

            EnableInputCtrl(true);

            // The timer is stopped before the log reads the elapsed time, so the logged total
            // matches the one shown on the Finish page.
            Cmn.Install.InstallTimeCheck.Stop();

            Log.InstallEnd(Cmn.Install.InstallTimeToString());

            DispFinishPage(installProductShapeList, installedProductList);

            return true;
        }

        /// <summary>
        /// オフラインイントール開始
        /// </summary>
        /// <param name="installProductShapeList"></param>
        /// <param name="installProductList"></param>
        /// <param name="overwritePaths"></param>
        public async Task<bool> OfflineInstallStart(List<LocalInstallData> dataList,
            List<ProductShape> installProductShapeList,
            List<InstallProduct> installProductList,
            OverwriteSettingPaths overwritePaths)
        {
            // Offline path. No product list is downloaded, and the given local data feeds both the
            // copy step and the maintenance-limit save.
            return await DownloadDataTaskAsync(installProductShapeList, installProductList, overwritePaths, InstallMode.New, dataList, OptionInstall.Non);
        }

        /// <summary>
        /// イージーインストール開始
        /// </summary>
        /// <param name="installLicenseList"></param>
        /// <param name="overwritePaths"></param>
        /// <returns></returns>
        public async Task<bool> EasyInstallStart(List<ProductShape> installProductShapeList, List<LiInfo> installLicenseList, string rootDir, OverwriteSettingPaths overwritePaths, OptionInstall optionType)
        {
            // Input is locked while the product list is downloaded. DownloadDataTaskAsync then
            // locks it again, and unlocks it when it finishes or on its free-space exit.
            EnableInputCtrl(false);
            // The product list is built from the chosen shapes, licenses and root directory. A
            // null result makes DownloadDataTaskAsync return false at once.
            var installProductList = await Cmn.Install.DownlaodAllInstallProductList(installProductShapeList, installLicenseList, rootDir, optionType);
            return await DownloadDataTaskAsync(installProductShapeList, installProductList, overwritePaths, InstallMode.New, null, optionType);
        }

        /// <summary>
        /// インストールフォルダを作成
        /// </summary>
        /// <param name="installProductList"></param>
        public void CreateInstallDirs(List<InstallProduct> installProductList)
        {
            // Every product's target directory is created, including data-only items and items
            // with a null dataList.
            foreach (var installProduct in installProductList)
            {
                Cmn.File.CreateDir(installProduct.installTargetDir);
            }
        }

        private async Task CallFinalDisposal(List<InstallProduct> installedProductList)
        {
            // Only the first As or Nenpinavi product runs MergeBuhinIni.exe, from its app folder.
            // With none installed, nothing runs.
            var install = installedProductList.Find(p => p.ProductIdShape == ProductShape.As || p.ProductIdShape == ProductShape.Nenpinavi);
            if (install != null)
            {
                await Cmn.Install.CallModule(Path.Combine(install.installTargetDir, Config.InstallAppDirName(install.ProductIdShape), "MergeBuhinIni.exe"));
            }
        }

        /// <summary>
        /// インストール成功時の後処理
        /// </summary>
        /// <returns></returns>
        public virtual async Task SuccessEndProc()
        {
        }
        
        /// <summary>
        /// 事前インストールフォルダー消し
        /// </summary>
        /// <param name="installProductShapeList"></param>
        /// <param name="installProductList"></param>
        private async Task CleanUpInstallDir(List<ProductShape> installProductShapeList, List<InstallProduct> installProductList)
        {
            // Either list missing means no cleanup. The caller continues with the install anyway.
            if (installProductShapeList == null) return;
            if (installProductList == null) return;

            foreach (var shape in installProductShapeList)
            {
                // Shapes without a matching product are skipped. For each match, the temporary
                // files in its target directory are cleaned before any new data arrives.
                var install = installProductList.Find(p => p.ProductIdShape == shape);
                if (install != null)
                {
                    await Cmn.Zip.CleanUpTmpFileTaskAsync(install.installTargetDir);
                }
            }
        }

        /// <summary>
        /// インストールした保守期限を保存
        /// </summary>
        /// <param name="installTargetDir"></param>
        /// <param name="productShape"></param>
        /// <param name="localDataList"></param>
        /// <returns></returns>
        private static bool SaveInstalledMaintenanceLimit(string installTargetDir, ProductShape productShape, List<LocalInstallData> localDataList)
        {
            // A null local list or no entry for this shape means nothing is saved.
            // EasyInstallStart passes null, so that path never saves a limit.
            if (localDataList == null) return false;
            var data = localDataList.Find(d => d.shape == productShape);
            if (data == null) return false;
            // Returns whatever Config.SaveMaintenanceLimit reports. The install caller ignores the
            // result.
            return Cmn.Config.SaveMaintenanceLimit(data.MaintenanceLimit, installTargetDir, productShape);
        }

        /// <summary>
        /// リリースノートのリンクを追加
        /// </summary>
        /// <param name="link"></param>
        protected virtual void AddNewReleaseNoteLink(Hyperlink link)
        {
        }

        protected void MakeNewReleaseNoteLink(List<ProductShape> installProductShapeList, List<ReleaseNoteData> releaseNoteDataList)
        {
            foreach (var shape in installProductShapeList)
            {
                // Only the first release note for each selected shape is used. Shapes without a
                // note add no link.
                var releaseNote = releaseNoteDataList.Find(d => d.ProductIdShape == shape);
                if (releaseNote != null)
                {
                    // A blank path adds no link, since it could not form a URI.
                    if (!string.IsNullOrWhiteSpace(releaseNote.path))
                    {
                        // The Uri constructor requires an absolute address, and a relative path
                        // throws UriFormatException.
                        var hyperlink = new Hyperlink
                        {
                            NavigateUri = new Uri(releaseNote.path),
                        };
                        hyperlink.Inlines.Add(releaseNote.text);
                        // Clicks go to hyperlinkPrivacy_RequestNavigate, and the derived page
                        // decides where the link is shown.
                        hyperlink.RequestNavigate += hyperlinkPrivacy_RequestNavigate;
                        AddNewReleaseNoteLink(hyperlink);
                    }
                }
            }
        }
        
        /// <summary>
        /// プレマジの認証方式を復元
        /// </summary>
        /// <param name="activationType"></param>
        /// <param name="installProductShapeList"></param>
        /// <param name="installMode"></param>
        /// <returns></returns>
        private bool ResotrDesignerActivationType(string activationType, List<ProductShape> installProductShapeList, InstallMode installMode)
        {
            //プレマジの認証方式復元処理
            if (!(installProductShapeList.Exists(shape => shape == ProductShape.Designer))) return false;
            // The activation type is restored only on an Update that includes Designer, and only
            // when the saved type is USB, compared without case. No other type is written back.
            if (installMode != InstallMode.Update) return false;
            if (string.Compare(activationType, "USB", true) != 0) return false;
            // Returns the result of the registry write. DownloadDataTaskAsync does not check it.
            return Config.RegDesignerActivationType(activationType);
        }

        private bool BackupDesignerActivationType(out string activationType, List<ProductShape> installProductShapeList, InstallMode installMode)
        {
            // An empty type is kept when the checks below fail, and the restore step then rejects
            // it because it is not USB.
            activationType = string.Empty;

            //プレマジの認証方式バックアップ処理
            if (!(installProductShapeList.Exists(shape => shape == ProductShape.Designer))) return false;
            // The current type is read only for an Update that includes Designer.
            // DownloadDataTaskAsync holds the value across the install and passes it to
            // ResotrDesignerActivationType afterwards.
            if (installMode != InstallMode.Update) return false;
            return Config.ReadDesignerActivationType(out activationType);
        }

        /// <summary>
        /// ダウンロードからレジストリ登録まで
        /// </summary>
        /// <param name="installProductShapeList"></param>
        /// <param name="installProductList"></param>
        /// <param name="overwritePaths"></param>
        /// <param name="installMode"></param>
        /// <param name="localDataList"></param>
        /// <param name="optionType"></param>
        /// <returns></returns>
        public async Task<bool> DownloadDataTaskAsync(List<ProductShape> installProductShapeList, List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths, InstallMode installMode, List<LocalInstallData> localDataList, OptionInstall optionType)
        {
            // A null product list returns before the input lock or sleep block is taken.
            if (installProductList == null) return false;

            Log.ClearCashError();
            Config.CheckDebugMode();

            EnableInputCtrl(false);
            Cmn.WinCtrl.DeterWindowsSleepON();

            // 容量チェック
            if (!Config.DebugMode && installMode == InstallMode.New)
            {
                // Free space is checked only for new installs outside debug mode. The result text
                // is shown when an error label exists.
                var errorMsgs = await Cmn.Install.CheckInstallFreeSpaceTaskAsync(installProductList, overwritePaths);
                if (ErrorMessage != null) ErrorMessage.Text = errorMsgs.ToString();
                // Any message in the result aborts the run before anything is created or copied.
                if (0 < errorMsgs.Length)
                {
                    // This early exit releases the input lock and sleep block taken just above. No
                    // Finish page is shown, and the error text stays on this page.
                    EnableInputCtrl(true);
                    Cmn.WinCtrl.DeterWindowsSleepOFF();
                    return false;
                }
            }

            //初期化
            PercentageText.Text = "0%";
            // Each data path is counted twice, which gives one slot to the transfer (download or
            // copy) and one to the extraction. Example: two products with 3 and 2 paths give 10
            // steps. A product whose dataList is null is not counted, as the install loops skip it.
            InstallDataCountMax = installProductList.Where(pro => pro.dataList != null).Select(pro => pro.dataList.Select(data => data.dataPath.Count()).Sum()).Sum() * 2;
            string[] overwriteTargetPMagicDirList;
            string outputDirPath;
            if (installMode == InstallMode.New)
            {
                // New installs reserve one progress step per template folder. Other modes never
                // run the template copy, so they add nothing.
                if (GetTakeOverPremagiInfo(out overwriteTargetPMagicDirList, out outputDirPath, installProductList, overwritePaths))
                {
                    InstallDataCountMax += overwriteTargetPMagicDirList.Length;
                }
            }
            List<string> asBackupFileList;
            // The As backup step is reserved in every mode, because BackupAsUserData runs whatever
            // the installMode.
            if (GetBackupAsUserDataList(out asBackupFileList, installProductList))
            {
                InstallDataCountMax++;
            }

            // The shared step and the progress handlers are set only after the total is known, so
            // the first reported percentage uses the final InstallDataCountMax.
            Cmn.Install.Step = 0;
            Cmn.Install.OnDownloadProgressChanged += DonwloadProgressChanged;
            Cmn.Install.OnExtractProgressChanged += ExtractProgressChanged;
            Cmn.File.OnCopyProgressChanged += CopyProgressChanged;

            // インストール開始
            StartInstall();

            // ログ開始
            Log.InstallStart();

            // InstallTimeCheck covers everything from here to the end of registration, including
            // downloads.
            Cmn.Install.InstallTimeCheck.Start();

            // インストールフォルダ作成
            CreateInstallDirs(installProductList);

            //事前フォルダー消し
            await CleanUpInstallDir(installProductShapeList, installProductList);
            
            // Installationのダウンロードとセキュリティチェック
            if (!Offline.OfflineMode)
            {
                // Online only. Every product with data has its installer downloaded and checked
                // before any data is touched, and one failure shows the error page and stops the
                // run.
                Log.InstallStep("全てのInstallation.exeのダウンロードと実行チェックを開始");

                foreach (var installProduct in installProductList)
                {
                    if (installProduct.dataList == null) continue;

                    if (!(await Cmn.Install.DownloadAndCheckSecurityInstallation(installProduct)))
                    {
                        DispErrorPage(installProduct);
                        return false;
                    }
                }
                Log.InstallStep("全てのInstallation.exeのダウンロードと実行チェックを完了");

                //リリースノートの部分を作り直し
                var releaseNoteDataList = await Cmn.Config.DownloadReleaseNotesTaskAsync();
                // Release note links are rebuilt from the downloaded list and handed to
                // AddNewReleaseNoteLink, which the derived page overrides to place them.
                MakeNewReleaseNoteLink(installProductShapeList, releaseNoteDataList);
            }

            if (installMode == InstallMode.New)
            {
                // Carry-over is timed separately with CopyTimeCheck and logged as the environment
                // carry-over time. The mdb backup runs before AD1 data is merged into CGBK\DATA,
                // so it holds the database as it was beforehand.
                Cmn.Install.CopyTimeCheck.Start();
                //インストール済アプリ上書き
                await CopyInstalledData(installProductList);
                await CopyInstalledAD1Data(installProductList, overwritePaths);
                await CopyInstalledPremagiData(installProductList, overwritePaths);
                await CopyInstalledOldFlestyData(installProductList, overwritePaths);
                await CopyInstalledOldMyhomePaletteData(installProductList, overwritePaths, optionType);
                // The return values of the five copies are not checked. Each returns false when it
                // has nothing to do, and the run goes on.
                Cmn.Install.CopyTimeCheck.Stop();
            }

            string designerActivationType;
            // The type is read before new files are copied and written back after registration, so
            // a USB setting read now is restored once the update is in place.
            BackupDesignerActivationType(out designerActivationType, installProductShapeList, installMode);
            // Runs after carry-over and before the new files are copied, in every install mode.
            await BackupAsUserData(installProductList, asBackupFileList);

	        // インストールとコピー
	        List<InstallProduct> installedProductList = new List<InstallProduct>();
            foreach (var installProduct in installProductList)
            {
                if (installProduct.dataList == null) continue;

                var isInstall = false;
                // Offline installs copy from the local data list, and online installs download and
                // copy. Either way, false stops the run with the error page.
                if (Offline.OfflineMode)
                {
                    isInstall = await Cmn.Install.CopyTaskAsync(installProduct, installProduct.installTargetDir, localDataList);
                }
                else
                {
                    isInstall = await Cmn.Install.DownloadAndCopyTaskAsync(installProduct, installProduct.installTargetDir);
                }

                if (!isInstall)
                {
                    DispErrorPage(installProduct);
                    return false;
                }
                // Only products that finished copying are registered and saved below.
                installedProductList.Add(installProduct);
            }
            //レジストリに反映
            foreach (var installProduct in installedProductList)
            {
                // The shape is derived from the data ID, as in ResourceInstallStart.
                var productShape = Config.GetProductShape(installProduct.DataIdShape);

                //マスターで登録してあるかでプログラム判定
                if (Config.IsProgramData(installProduct.DataIdShape))
                {
                    //アップデートの時は変更しない
                    if (installMode != InstallMode.Update)
                    {
                        // On Update the existing registry install dir and Windows entry are left
                        // unchanged. Only New and other modes rewrite them.
                        Config.RegInstallTargetDir(installProduct.installTargetDir, productShape);

                        Install.RegInstallInfoToWindows(installProduct.installTargetDir, installProduct, installMode);
                    }
                    
                    //保守期限保存
                    SaveInstalledMaintenanceLimit(installProduct.installTargetDir, productShape, localDataList);

                    //installer.dat作成
                    var installerData = MakeInstallerData(Offline.OfflineMode, productShape, optionType);
                    // installer.dat records online or offline and, for Reform and MyHomePalette
                    // only, the chosen option.
                    Config.SaveInstallerData(installProduct.installTargetDir, productShape, installerData);

                    // サイレントインストール用のファイルをコピー
                    if (Offline.OfflineMode)
                    {
                        await CopySilentInstallModlue(installProduct.installTargetDir, productShape);
                    }
                }
            }

            // The product list is saved before the activation type is restored and before
            // MergeBuhinIni.exe runs.
            Cmn.Config.SaveInstalledProductInfo(installedProductList);
            ResotrDesignerActivationType(designerActivationType, installProductShapeList, installMode);
            // MergeBuhinIni.exe runs only after every product is registered and saved.
            await CallFinalDisposal(installedProductList);

            // Same wind-down order as DispErrorPage: end hook, sleep block released, then input
            // unlocked.
            EndInstall();
            Cmn.WinCtrl.DeterWindowsSleepOFF();

            EnableInputCtrl(true);

            Cmn.Install.InstallTimeCheck.Stop();

            Log.InstallEnd(Cmn.Install.InstallTimeToString());

            //新規規インストールの場合
            if (installMode == InstallMode.New)
            {
                // CPUInfo.Install runs only for new installs that are online, or offline with
                // Enterprise set to SHN.
                if (!Offline.OfflineMode || (Cmn.Config.Enterprise == EnterpriseShape.SHN))
                {
                    Cmn.CPUInfo.Install();
                }
            }
            DispFinishPage(installProductShapeList, installedProductList);
            return true;
        }

        /// <summary>
        /// サイレント起動インストールのモジュールコピー
        /// </summary>
        /// <param name="installTargetDir"></param>
        /// <returns></returns>
        public async Task<bool> CopySilentInstallModlue(string installTargetDir, ProductShape productShape)
        {
            // The source is DATA\File\shape name under the installer's own base directory. For
            // example, the Reform shape reads DATA\File\Reform.
            var appConfigDir = System.AppDomain.CurrentDomain.BaseDirectory;

            var shapeName = Enum.GetName(typeof(ProductShape), productShape);

            // The folder's contents are copied into the install directory, using the copy call
            // without progress reporting.
            await Cmn.File.CopyDirectoryTaskAsync(Path.Combine(appConfigDir, "DATA", "File", shapeName), installTargetDir);

            // Always returns true, so copy errors are not reflected here.
            return true;
        }

        /// <summary>
        /// installer.dat作成
        /// </summary>
        private InstallerData MakeInstallerData(bool offlineMode, ProductShape productShape, OptionInstall optionType)
        {
            // Only Reform and MyHomePalette keep the requested option, and every other shape
            // writes Non.
            OptionInstall op = OptionInstall.Non;
            if ((productShape == ProductShape.MyHomePalette) || (productShape == ProductShape.Reform))
            {
                op = optionType;
            }

            return new InstallerData()
            {
                NetType = (offlineMode) ? NetConnectionType.Offline : NetConnectionType.Online,
                Option = op,
            };
        }

        /// <summary>
        /// トータル進捗率計算
        /// </summary>
        /// <param name="percentage"></param>
        /// <param name="nowStep"></param>
        /// <param name="maxStep"></param>
        private void ConvTotalPercentage(ref int percentage, int nowStep, int maxStep)
        {
            // Maps a step-local percentage onto the overall bar: each of maxStep steps owns
            // 100/maxStep points, and step nowStep starts after nowStep-1 of them. For example,
            // maxStep 10, nowStep 3, percentage 50 gives fixStep 10, stepDbl 50/10 = 5 in integer
            // division, and a result of 20 + 5 = 25.
            double fixStep = 100d / maxStep;
            double stepDbl = (percentage == 0) ? 0 : (percentage / maxStep);

            double currentMaxStep = fixStep * (nowStep - 1);
            percentage = (int)(currentMaxStep + stepDbl);
            // Before the first Step++ the step is 0, which gives a negative base. That value is
            // raised to 0 here.
            if (percentage < 0) percentage = 0;
        }
        
        /// <summary>
        /// バックアップ作成中のProgress
        /// </summary>
        /// <param name="now"></param>
        /// <param name="max"></param>
        private void CopyProgressChanged(int now, int max)
        {
            // Reports past the end are capped, and a non-positive max shows 0. For example, now 30
            // and max 120 gives 25.
            if (max <= now) now = max;
            var tempPercentage = (max <= 0) ? 0 : (int)((double)now / max * 100);
            var stepPercentage = tempPercentage;

            ConvTotalPercentage(ref tempPercentage, Install.Step, InstallDataCountMax);

            PercentageText.Text = string.Format("{0}%", tempPercentage);

            StringBuilder progressMsg = new StringBuilder();
            progressMsg.Append("旧環境をバックアップ中...");
            // The text shows both the step-local percent and the step position. For example, 50%
            // (3/10) is half of the third of ten steps.
            progressMsg.AppendFormat(" {0}% ({1}/{2})", stepPercentage, Install.Step, InstallDataCountMax);

            ProgressText.Text = progressMsg.ToString();
        }

        /// <summary>
        /// インストール進捗表示で表示するメッセージ
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private string MakeInstallingMessage(InstallProduct info)
        {
            var msg = new StringBuilder();
            var shape = Config.GetProductShape(info.DataIdShape);
            // The ZuKei and Parts shapes omit the product name prefix, so only the item text is
            // shown.
            if (shape != ProductShape.ZuKei && shape != ProductShape.Parts)
            {
                msg.Append(Config.ProductName(info.DataIdShape));
                msg.Append(" ");
            }
            msg.Append(info.text);
            msg.Append(" ");
            return msg.ToString();
        }

        /// <summary>
        /// インストール中のProgress
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ExtractProgressChanged(object sender, Ionic.Zip.ExtractProgressEventArgs e, int nowCount, int maxCount, InstallProduct info)
        {
            // The percent comes from the entry counts the extractor reports, and a non-positive
            // max shows 0 instead of dividing.
            var tempPercentage = (maxCount <= 0) ? 0 : (int)((double)nowCount / maxCount * 100);
            var stepPercentage = tempPercentage;

            ConvTotalPercentage(ref tempPercentage, Install.Step, InstallDataCountMax);

            PercentageText.Text = string.Format("{0}%", tempPercentage);

            StringBuilder progressMsg = new StringBuilder();
            progressMsg.Append(MakeInstallingMessage(info));
            progressMsg.Append("インストール中...");
            progressMsg.AppendFormat(" {0}% ({1}/{2})", stepPercentage, Install.Step, InstallDataCountMax);

            ProgressText.Text = progressMsg.ToString();
        }

        /// <summary>
        /// ダウンロード中のProgress
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DonwloadProgressChanged(object sender, DownloadProgressChangedEventArgs e, InstallProduct info)
        {
            // Uses the percentage reported by the download progress event. Unlike the count-based
            // handlers, no guard on its range is needed.
            var tempPercentage = e.ProgressPercentage;
            var stepPercentage = tempPercentage;

            ConvTotalPercentage(ref tempPercentage, Install.Step, InstallDataCountMax);

            PercentageText.Text = string.Format("{0}%", tempPercentage);

            StringBuilder progressMsg = new StringBuilder();
            progressMsg.Append(MakeInstallingMessage(info));
            progressMsg.Append("ダウンロード中...");
            progressMsg.AppendFormat(" {0}% ({1}/{2})", stepPercentage, Install.Step, InstallDataCountMax);
            
            ProgressText.Text = progressMsg.ToString();
        }

        #region インストール前のProductList作成
        /// <summary>
        /// イベントの初期化
        /// </summary>
        public void InitEvent()
        {
            // Drops every handler, including the default empty one. After this, OnNext has only
            // the handlers added after this call, and it needs at least one because raising a null
            // event throws.
            OnNextPageNavigated = null;
        }

        public static async Task<List<InstallProduct>> MakeRepairProductDataList(ProductShape productShape, List<LiInfo> liInfoList, RepairMode mode)
        {
            //インストールされているかチェック
            int licenseId;
            // Returns null at the first check that fails: no recorded license for the shape, that
            // license missing from liInfoList, or no recorded install directory.
            if (!Config.LoadInstalledLicenseId(out licenseId, productShape)) return null;

            //同じライセンスIDかチェック
            var liInfo = liInfoList.Find(info =>
            {
                return info.LicenseId == licenseId;
            });
            if (liInfo == null) return null;

            string installDir;
            if (!Config.ReadInstallTargetDir(out installDir, productShape)) return null;
            
            //インストール済みのproductList読み込み
            List<InstallProduct> installedList;
            Cmn.Config.LoadInstalledProductInfo(out installedList, installDir, productShape, true);

            //定義ファイルのダウンロード
            var fileConfig = new InstallProductConfig();
            // The product definition is downloaded using the shape's integer value as its key.
            var downloadProduct = await fileConfig.DownloadInstallConfigTaskAsync((int)productShape);

            //再インストールリストの作成
            List<InstallProduct> repairList = new List<InstallProduct>();
            // Install.GetRepairProductDataList builds the repair list from the downloaded
            // definition, the matched license and the installed list.
            Install.GetRepairProductDataList(ref repairList, downloadProduct, liInfo, installedList);

            // 本当にプログラムのみのリストにする
            if (mode == RepairMode.ProgramOnly)
            {
                // In ProgramOnly mode, entries the master does not mark as program data are
                // dropped, so only program items are reinstalled.
                repairList.RemoveAll(p => !(Config.IsProgramData(p.DataIdShape)));
            }

            // Every repair entry targets the existing install directory, replacing whatever target
            // the definition set.
            foreach (var repair in repairList) repair.installTargetDir = installDir;
            Log.InstallStep(string.Format("{0}へを{1}をライセンスID「{2}」の設定で修復インストールを選択", installDir, Config.ProductName(productShape), liInfo.LicenseId));
            return repairList;
        }
        #endregion

        /// <summary>
        /// ハイパーリンクのクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void hyperlinkPrivacy_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Log.InstallStep("更新内容を開く");
            try
            {
                // The link is opened by starting its absolute URI. A failure to start is logged,
                // and nothing else happens.
                Process.Start(e.Uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Log.InstallStep(ex.Message);
            }
            // Marks the routed event handled, so the hosting navigation frame does not also
            // navigate to the link.
            e.Handled = true;
        }
    }
}

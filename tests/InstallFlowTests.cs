/*
 * Exercises the install flows in InsMan.Cmn end to end against real folders, the local
 * DownloadServer and the current user's registry. Each test writes its inputs with TestData and,
 * when it downloads, points Config.ServerUrl at a fresh server. It then checks the files,
 * counters, events and errors the flow leaves behind. Tests that use static state such as
 * Install.Step or the progress events reset it or unsubscribe their handlers.
 */
using InsMan.Cmn;
using InsMan.Stubs;
using Microsoft.CSharp;
using Microsoft.Win32;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static InsMan.Cmn.Install;
using static InsMan.Tests.TestData;

namespace InsMan.Tests
{
    /// <summary>
    /// The install flows that InstallPage runs, through InsMan.Cmn as it calls them.
    /// </summary>
    public class InstallFlowTests
    {
        /// <summary>
        /// Serves install lists for products 100 and 101, with a license for MADRICAs only; the
        /// test expects only the As entry (data id 1) back, stamped with serverDir as its target
        /// and license 7.
        /// </summary>
        [Fact]
        public async Task EasyInstallListHoldsOnlyTheLicensedProducts()
        {
            var serverDir = NewDir();
            // The folder name 100 is the number of ProductShape.As, which the enum's comment gives
            // as the server product number.
            SaveXml(Path.Combine(serverDir, "100", "InstallConfig.xml"), new List<InstallProduct> { Product(ProductShape.As, 1, "As/a.zip") });
            SaveXml(Path.Combine(serverDir, "101", "InstallConfig.xml"), new List<InstallProduct> { Product(ProductShape.Flesty, 4, "Flesty/f.zip") });
            using (var server = new DownloadServer(serverDir))
            {
                Config.ServerUrl = server.Url;
                var licenses = new List<LiInfo> { new LiInfo { LicenseId = 7, WebLiProductShape = WebLiProductShape.MADRICAs } };

                var list = await Install.DownlaodAllInstallProductList(new List<ProductShape> { ProductShape.As, ProductShape.Flesty }, licenses, serverDir, OptionInstall.Non);

                var product = Assert.Single(list);
                Assert.Equal(1, product.DataIdShape);
                Assert.Equal(serverDir, product.installTargetDir);
                Assert.Equal(7, product.LicenseId);
            }
        }

        /// <summary>
        /// Two zips with one and two entries: the extract callbacks see 1, then 1 and 2, because
        /// the count restarts for each zip, and Step is expected to rise by 4 across both zips.
        /// </summary>
        [Fact]
        public async Task OnlineInstallDownloadsAndExtractsEachZip()
        {
            var serverDir = NewDir();
            var targetDir = NewDir();
            MakeZip(Path.Combine(serverDir, "As", "a.zip"), "CGBK/a.txt");
            MakeZip(Path.Combine(serverDir, "As", "b.zip"), "b.txt", "sub/c.txt");
            var extracted = new List<int>();
            ExtractProgressChangedDelegate onExtract = (sender, e, nowCount, maxCount, info) => extracted.Add(nowCount);
            var downloaded = 0;
            DownloadProgressChangedDelegate onDownload = (sender, e, info) => downloaded++;
            Install.OnExtractProgressChanged += onExtract;
            Install.OnDownloadProgressChanged += onDownload;
            using (var server = new DownloadServer(serverDir))
            {
                Config.ServerUrl = server.Url;
                // Step is static, so it is reset to measure only this call's increments.
                Install.Step = 0;

                Assert.True(await Install.DownloadAndCopyTaskAsync(Product(ProductShape.As, 1, "As/a.zip", "As/b.zip"), targetDir));
                Assert.Equal(4, Install.Step);
                Assert.True(System.IO.File.Exists(Path.Combine(targetDir, "CGBK", "a.txt")));
                Assert.True(System.IO.File.Exists(Path.Combine(targetDir, "sub", "c.txt")));
                Assert.Equal(new[] { 1, 1, 2 }, extracted);
                Assert.NotEqual(0, downloaded);
                // Exactly the three extracted files remain, so no downloaded zip or temporary file
                // is left in the target.
                Assert.Equal(3, Directory.GetFiles(targetDir, "*", SearchOption.AllDirectories).Length);

                // Errors kept from earlier tests are cleared so the next check sees only this
                // failure.
                Log.ClearCashError();
                // The server answers 404 for a zip it lacks, so the call is expected to return
                // false and log an error naming the file.
                Assert.False(await Install.DownloadAndCopyTaskAsync(Product(ProductShape.As, 1, "As/none.zip"), targetDir));
                Assert.Contains(Log.GetAllError(), error => error.Contains("none.zip"));
            }
            // The events are static, so the handlers are removed to keep them from firing in later
            // tests.
            Install.OnExtractProgressChanged -= onExtract;
            Install.OnDownloadProgressChanged -= onDownload;
        }

        /// <summary>
        /// Compiles a tiny program that exits with 0 and serves it as 100/Installation.exe; the
        /// check is expected to download it into the target and succeed, and to fail for product
        /// 101, whose folder the server lacks.
        /// </summary>
        [Fact]
        public async Task SecurityCheckRunsTheDownloadedInstallation()
        {
            var serverDir = NewDir();
            var targetDir = NewDir();
            var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(serverDir, "100", "Installation.exe") };
            Directory.CreateDirectory(Path.Combine(serverDir, "100"));
            Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(options, "class P { static int Main() { return 0; } }").Errors.HasErrors);
            using (var server = new DownloadServer(serverDir))
            {
                Config.ServerUrl = server.Url;
                var product = Product(ProductShape.As, 1);
                product.installTargetDir = targetDir;

                Assert.True(await Install.DownloadAndCheckSecurityInstallation(product));
                Assert.True(System.IO.File.Exists(Path.Combine(targetDir, "Installation.exe")));
                product.ProductIdShape = ProductShape.Flesty;
                Assert.False(await Install.DownloadAndCheckSecurityInstallation(product));
            }
        }

        /// <summary>
        /// The offline copy takes the zip from the media folder listed for the product; a product
        /// with no matching media entry is expected to fail.
        /// </summary>
        [Fact]
        public async Task OfflineInstallCopiesFromTheMediaFolder()
        {
            var mediaDir = NewDir();
            var targetDir = NewDir();
            MakeZip(Path.Combine(mediaDir, "As", "a.zip"), "a.txt");
            var localDataList = new List<LocalInstallData> { new LocalInstallData { shape = ProductShape.As, mediaDir = mediaDir } };

            Assert.True(await Install.CopyTaskAsync(Product(ProductShape.As, 1, "As/a.zip"), targetDir, localDataList));
            // Only a.txt is at the top of the target, so the zip itself is not left there.
            Assert.Equal(new[] { Path.Combine(targetDir, "a.txt") }, Directory.GetFiles(targetDir));
            Assert.False(await Install.CopyTaskAsync(Product(ProductShape.Flesty, 4, "As/a.zip"), targetDir, localDataList));
        }

        [Fact]
        public async Task ResourceInstallExtractsFromTheResourceFolder()
        {
            var targetDir = NewDir();
            // The random folder name from NewDir serves as a unique resource name, so this zip
            // under the Resource folder does not clash with other runs.
            var resourceName = Path.GetFileName(NewDir());
            MakeZip(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Resource", resourceName, "r.zip"), "r.txt");
            Install.Step = 0;

            Assert.True(await Install.ExtractTaskAsync(Product(ProductShape.ZuKei, 11, resourceName + "/r.zip"), targetDir));
            // One zip raises Step by one here, not by two as in the online flow.
            Assert.Equal(1, Install.Step);
            Assert.True(System.IO.File.Exists(Path.Combine(targetDir, "r.txt")));
        }

        /// <summary>
        /// Writes the target folder, the uninstall entry and the installed list for As into the
        /// real registry and disk, then reads them back. The finally block deletes both registry
        /// keys; the false argument avoids an exception when a key was never created.
        /// </summary>
        [Fact]
        public void RepairListTakesTheInstalledEntries()
        {
            var installDir = NewDir();
            var program = Product(ProductShape.As, 1);
            program.installTargetDir = installDir;
            program.LicenseId = 7;
            var otherProduct = Product(ProductShape.Flesty, 4);
            otherProduct.installTargetDir = installDir;
            try
            {
                Config.RegInstallTargetDir(installDir, ProductShape.As);
                Install.RegInstallInfoToWindows(installDir, program, InstallMode.New);
                Config.SaveInstalledProductInfo(new List<InstallProduct> { program, otherProduct });

                Assert.True(Config.LoadInstalledLicenseId(out int licenseId, ProductShape.As));
                Assert.Equal(7, licenseId);
                Assert.True(Config.ReadInstallTargetDir(out string readDir, ProductShape.As));
                Assert.Equal(installDir, readDir);
                Assert.True(Config.LoadInstalledProductInfo(out List<InstallProduct> installedList, readDir, ProductShape.As, true));
                // The saved list holds an As and a Flesty entry, but loading for As returns only
                // the As one.
                Assert.Equal(1, Assert.Single(installedList).DataIdShape);

                var repairList = new List<InstallProduct>();
                // Of the candidates 1 and 11, only the installed data id 1 is kept, and it takes
                // license 9 from the new LiInfo instead of the stored 7.
                Install.GetRepairProductDataList(ref repairList, new List<InstallProduct> { Product(ProductShape.As, 1), Product(ProductShape.As, 11) }, new LiInfo { LicenseId = 9 }, installedList);
                var repair = Assert.Single(repairList);
                Assert.Equal(1, repair.DataIdShape);
                Assert.Equal(9, repair.LicenseId);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\InsMan\As", false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\InsMan_As", false);
            }
        }

        /// <summary>
        /// Of three files, only CGBK/USER.INI is chosen for the As backup, and it keeps its
        /// relative path under the backup folder.
        /// </summary>
        [Fact]
        public async Task BackupAndCarryOverKeepRelativePaths()
        {
            var fromDir = NewDir();
            WriteFile(Path.Combine(fromDir, "CGBK", "USER.INI"));
            WriteFile(Path.Combine(fromDir, "sub", "x.txt"));
            WriteFile(Path.Combine(fromDir, "y.txt"));
            var backupDir = NewDir();

            Config.GetAsBkupFilePaths(out List<string> filePaths, fromDir);
            Assert.True(await Cmn.File.CopyTargetFilesTaskAsync(fromDir, backupDir, filePaths));
            Assert.Equal(new[] { Path.Combine(backupDir, "CGBK", "USER.INI") }, Directory.GetFiles(backupDir, "*", SearchOption.AllDirectories));

            var progress = new List<string>();
            Cmn.File.CopyProgressChangedDelegate onCopy = (now, max) => progress.Add(now + "/" + max);
            Cmn.File.OnCopyProgressChanged += onCopy;
            var copyDir = NewDir();
            Assert.True(await Cmn.File.CopyDirectoryTaskAsyncProgress(fromDir, copyDir));
            Cmn.File.OnCopyProgressChanged -= onCopy;
            // The full copy reports one step per file, so three files give 1/3, 2/3 and 3/3.
            Assert.Equal(new[] { "1/3", "2/3", "3/3" }, progress);
            Assert.True(System.IO.File.Exists(Path.Combine(copyDir, "sub", "x.txt")));
        }

        [Fact]
        public async Task FreeSpaceCheckNamesTheDriveThatLacksRoom()
        {
            var product = Product(ProductShape.As, 1, "As/a.zip");
            product.installTargetDir = NewDir();
            // A product with no data list is skipped, as the install loops skip it.
            var installProductList = new List<InstallProduct> { product, new InstallProduct { ProductIdShape = ProductShape.ZuKei } };
            // With the tiny size of 1 the result is empty, and the ZuKei product without a data
            // list must not break the check.
            Assert.Equal(0, (await Install.CheckInstallFreeSpaceTaskAsync(installProductList, null)).Length);

            // Half of long.MaxValue exceeds any drive, so the message must name the root of the
            // target's drive; this call also passes an empty OverwriteSettingPaths instead of
            // null.
            product.dataList[0].size = long.MaxValue / 2;
            Assert.Contains(Path.GetPathRoot(product.installTargetDir), (await Install.CheckInstallFreeSpaceTaskAsync(installProductList, new OverwriteSettingPaths())).ToString());
        }

        [Fact]
        public async Task ReleaseNotesComeFromTheServer()
        {
            var serverDir = NewDir();
            // The release note list is served as ReleaseNote.xml at the server root and is
            // expected back as the single Designer entry.
            SaveXml(Path.Combine(serverDir, "ReleaseNote.xml"), new List<ReleaseNoteData> { new ReleaseNoteData { ProductIdShape = ProductShape.Designer, path = "https://example.invalid/note", text = "更新内容" } });
            using (var server = new DownloadServer(serverDir))
            {
                Config.ServerUrl = server.Url;

                var note = Assert.Single(await Config.DownloadReleaseNotesTaskAsync());
                Assert.Equal(ProductShape.Designer, note.ProductIdShape);
                Assert.Equal("更新内容", note.text);
            }
        }
    }
}

/*
 * Checks smaller rules the install flows rest on: where the installer data and maintenance limit
 * files land, the Designer activation type's registry round trip, which temporary files the
 * cleanup deletes, and how CallModule fails on a missing program.
 */
using InsMan.Cmn;
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;
using static InsMan.Tests.TestData;

namespace InsMan.Tests
{
    /// <summary>
    /// The rules that the install flows rest on.
    /// </summary>
    public class InstallRuleTests
    {
        [Fact]
        public void InstallerDataAndMaintenanceLimitGoIntoTheAppFolder()
        {
            var installDir = NewDir();

            Assert.True(Config.SaveInstallerData(installDir, ProductShape.Designer, new InstallerData { NetType = NetConnectionType.Offline }));
            Assert.True(Config.SaveMaintenanceLimit(new DateTime(2027, 3, 31), installDir, ProductShape.Designer));

            // Both files go into the app subfolder that Config.InstallAppDirName names for
            // Designer, not into installDir itself.
            var appDir = Path.Combine(installDir, Config.InstallAppDirName(ProductShape.Designer));
            Assert.Contains("Offline", System.IO.File.ReadAllText(Path.Combine(appDir, "installer.dat")));
            // The connection type is written by name, and the limit as year-month-day text.
            Assert.Contains("2027-03-31", System.IO.File.ReadAllText(Path.Combine(appDir, "MaintenanceLimit.dat")));
        }

        [Fact]
        public void DesignerActivationTypeIsReadBack()
        {
            try
            {
                // Before registration the read must fail, so no value may be left over from an
                // earlier run; finally removes the key either way.
                Assert.False(Config.ReadDesignerActivationType(out string none));
                Assert.True(Config.RegDesignerActivationType("USB"));
                Assert.True(Config.ReadDesignerActivationType(out string activationType));
                Assert.Equal("USB", activationType);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\InsMan\Designer", false);
            }
        }

        [Fact]
        public async Task CleanUpRemovesOnlyTempFiles()
        {
            var installDir = NewDir();
            WriteFile(Path.Combine(installDir, "a.zip.dltmp"));
            WriteFile(Path.Combine(installDir, "sub", "DotNetZip-abcdefgh.tmp"));
            WriteFile(Path.Combine(installDir, "sub", "b.txt.PendingOverwrite"));
            WriteFile(Path.Combine(installDir, "sub", "keep.tmp"));

            await Zip.CleanUpTmpFileTaskAsync(installDir);

            // keep.tmp stays because it matches none of the patterns; each of the other three
            // matches one pattern, at the top or in a subfolder.
            Assert.Equal(new[] { Path.Combine(installDir, "sub", "keep.tmp") }, Directory.GetFiles(installDir, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task CallModuleOnAMissingExeFailsAndLogs()
        {
            Log.ClearCashError();

            // The folder exists but the exe does not, so the call returns false and the logged
            // error names the exe.
            Assert.False(await Install.CallModule(Path.Combine(NewDir(), "MergeBuhinIni.exe")));
            Assert.Contains(Log.GetAllError(), error => error.Contains("MergeBuhinIni.exe"));
        }
    }
}

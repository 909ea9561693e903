/*
 * Records the PROCESSOR_IDENTIFIER environment variable as the CPUInfo value under the installer's
 * HKCU key, and writes an empty string when the variable is unset.
 */
using Microsoft.Win32;
using System;

namespace InsMan.Cmn
{
    /// <summary>
    /// このPCのCPU情報
    /// </summary>
    public static class CPUInfo
    {
        /// <summary>
        /// CPUの識別情報をインストーラーのレジストリキーに記録
        /// </summary>
        public static void Install()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Config.RegKeyRoot))
            {
                key.SetValue("CPUInfo", Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? string.Empty);
            }
        }
    }
}

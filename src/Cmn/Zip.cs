/*
 * Extracts install zips on a background task with DotNetZip, overwriting existing files and
 * reporting progress per entry. It also deletes the temporary files that an interrupted download
 * or extraction leaves under an install folder. TmpFilePatterns builds on DownloadTmpExtension, so
 * the cleanup matches any file named with that suffix.
 */
using Ionic.Zip;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace InsMan.Cmn
{
    /// <summary>
    /// zipの展開と一時ファイルの削除
    /// </summary>
    public static class Zip
    {
        /// <summary>
        /// ダウンロード・コピー中のzipの拡張子
        /// </summary>
        internal const string DownloadTmpExtension = ".dltmp";

        /// <summary>
        /// 中断したダウンロード・展開が残す一時ファイル（DotNetZipの展開中ファイルを含む）
        /// </summary>
        private static readonly string[] TmpFilePatterns = { "*" + DownloadTmpExtension, "DotNetZip-*.tmp", "*.PendingOverwrite" };

        /// <summary>
        /// zipを上書き展開（エントリごとに展開数と全体数を通知）
        /// </summary>
        public static async Task ExtractTaskAsync(string zipPath, string extractDir, Action<object, ExtractProgressEventArgs, int, int> progressChanged)
        {
            await Task.Run(() =>
            {
                using (var zip = ZipFile.Read(zipPath))
                {
                    zip.ExtractProgress += (sender, e) =>
                    {
                        // Only the after-entry event is passed on, so the callback runs once per
                        // entry: for a two-entry zip it sees 1 of 2, then 2 of 2.
                        if (e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry) progressChanged(sender, e, e.EntriesExtracted, e.EntriesTotal);
                    };
                    // Runs inside the using so the zip file handle is released when extraction
                    // ends or throws; an exception surfaces through the awaited task.
                    zip.ExtractAll(extractDir, ExtractExistingFileAction.OverwriteSilently);
                }
            });
        }

        /// <summary>
        /// インストール先に残った一時ファイルを削除
        /// </summary>
        public static async Task CleanUpTmpFileTaskAsync(string installTargetDir)
        {
            await Task.Run(() =>
            {
                // A missing folder is not an error; there is simply nothing to clean.
                if (!Directory.Exists(installTargetDir)) return;
                // Each pattern is searched through all subfolders; a file such as keep.tmp, which
                // matches none of the three patterns, stays.
                foreach (var tmpFile in TmpFilePatterns.SelectMany(pattern => Directory.GetFiles(installTargetDir, pattern, SearchOption.AllDirectories)))
                {
                    System.IO.File.Delete(tmpFile);
                }
            });
        }
    }
}

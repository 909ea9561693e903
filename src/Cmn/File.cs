/*
 * Copies single files, whole folder trees or listed relative paths, running each File.Copy on the
 * thread pool and overwriting existing targets. Folder copies list every file under the source and
 * strip the source root to get relative paths. They then use the same loop as the listed-file
 * copy, which recreates each subfolder under the target. The loop stops at the first failed copy
 * and returns false, leaving already copied files in place. Only the progress variant raises
 * OnCopyProgressChanged, once after each file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace InsMan.Cmn
{
    /// <summary>
    /// ファイルとフォルダのコピー
    /// </summary>
    public static class File
    {
        public delegate void CopyProgressChangedDelegate(int now, int max);

        /// <summary>
        /// フォルダコピーの進捗（コピーしたファイル数と全体のファイル数）
        /// </summary>
        public static event CopyProgressChangedDelegate OnCopyProgressChanged = (now, max) => { };

        /// <summary>
        /// フォルダを作成
        /// </summary>
        public static void CreateDir(string dir)
        {
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// ファイルを上書きコピー
        /// </summary>
        public static async Task<bool> CopyFile(string fromFile, string toFile)
        {
            try
            {
                // Copy errors are logged and returned as false, so the calling loop can stop
                // without catching an exception.
                await Task.Run(() => System.IO.File.Copy(fromFile, toFile, true));
                return true;
            }
            catch (Exception ex)
            {
                Log.InstallStep(ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// フォルダをコピー（ファイルごとに進捗を通知）
        /// </summary>
        public static async Task<bool> CopyDirectoryTaskAsyncProgress(string fromDir, string toDir)
        {
            return await CopyDirectory(fromDir, toDir, true);
        }

        /// <summary>
        /// フォルダをコピー
        /// </summary>
        public static async Task<bool> CopyDirectoryTaskAsync(string fromDir, string toDir)
        {
            return await CopyDirectory(fromDir, toDir, false);
        }

        /// <summary>
        /// 指定したファイルをコピー（コピー元フォルダからの相対パスのまま）
        /// </summary>
        public static async Task<bool> CopyTargetFilesTaskAsync(string fromRootDir, string toRootDir, List<string> targetFilePaths)
        {
            return await CopyFiles(fromRootDir, toRootDir, targetFilePaths, false);
        }

        private static async Task<bool> CopyDirectory(string fromDir, string toDir, bool raiseProgress)
        {
            // 引継ぎ元がないときはコピーしない
            if (!Directory.Exists(fromDir)) return false;
            // The root is made a full path with no trailing separators so the Substring below cuts
            // exactly the root plus one separator. For root C:\A, the file C:\A\B\c.txt becomes
            // B\c.txt.
            var fromRootDir = Path.GetFullPath(fromDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var filePaths = Directory.GetFiles(fromRootDir, "*", SearchOption.AllDirectories).Select(path => path.Substring(fromRootDir.Length + 1)).ToList();
            return await CopyFiles(fromRootDir, toDir, filePaths, raiseProgress);
        }

        private static async Task<bool> CopyFiles(string fromRootDir, string toRootDir, List<string> filePaths, bool raiseProgress)
        {
            for (var i = 0; i < filePaths.Count; i++)
            {
                var toFile = Path.Combine(toRootDir, filePaths[i]);
                // The file's parent folder is created before each copy, because File.Copy does not
                // create folders.
                CreateDir(Path.GetDirectoryName(toFile));
                if (!await CopyFile(Path.Combine(fromRootDir, filePaths[i]), toFile)) return false;
                // now counts finished files from 1 to max. An empty file list raises no progress
                // and returns true.
                if (raiseProgress) OnCopyProgressChanged(i + 1, filePaths.Count);
            }
            return true;
        }
    }
}

/*
 * Appends timestamped install progress lines to install.log in an InsMan folder under the user's
 * temp path, and keeps error messages in memory until ClearCashError empties them. InstallStep is
 * the only entry point that records errors; the others write fixed messages, or the given time for
 * InstallEnd. GetAllError hands out a copy of the kept errors. One lock object, the error list,
 * guards both list access and file appends, so lines from concurrent install tasks do not
 * interleave.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace InsMan.Cmn
{
    /// <summary>
    /// インストールログ
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// ログファイルのパス
        /// </summary>
        private static readonly string LogFilePath = Path.Combine(Path.GetTempPath(), "InsMan", "install.log");

        /// <summary>
        /// ClearCashErrorまで保持するエラー
        /// </summary>
        private static readonly List<string> errorList = new List<string>();

        /// <summary>
        /// インストール開始
        /// </summary>
        public static void InstallStart()
        {
            Write("インストール開始");
        }

        /// <summary>
        /// インストールの経過（エラーは保持する）
        /// </summary>
        public static void InstallStep(string message, bool isError = false)
        {
            // The error is kept before it is written, so a failing file append still leaves it in
            // the list for GetAllError.
            lock (errorList)
            {
                if (isError) errorList.Add(message);
            }
            Write(isError ? "[ERROR] " + message : message);
        }

        /// <summary>
        /// インストール終了
        /// </summary>
        public static void InstallEnd(string time)
        {
            Write(string.Format("インストール終了 {0}", time));
        }

        public static void AD1SettingCopyStart()
        {
            Write("AD1環境設定データのコピー開始");
        }

        public static void AD1SettingCopyEnd()
        {
            Write("AD1環境設定データのコピー完了");
        }

        public static void AD1BukkenCopyStart()
        {
            Write("AD1案件データのコピー開始");
        }

        public static void AD1BukkenCopyEnd()
        {
            Write("AD1案件データのコピー完了");
        }

        public static void AD1BukkenSkipCopyStart()
        {
            Write("AD1案件スキップデータのコピー開始");
        }

        public static void AD1BukkenSkipCopyEnd()
        {
            Write("AD1案件スキップデータのコピー完了");
        }

        /// <summary>
        /// 保持したエラーを消去
        /// </summary>
        public static void ClearCashError()
        {
            lock (errorList)
            {
                errorList.Clear();
            }
        }

        /// <summary>
        /// 保持したエラーをすべて返却
        /// </summary>
        public static List<string> GetAllError()
        {
            lock (errorList)
            {
                // Returns a copy so callers can enumerate it while other threads keep adding
                // errors; the copy is empty when none were kept.
                return new List<string>(errorList);
            }
        }

        /// <summary>
        /// 日時つきでログファイルへ追記
        /// </summary>
        private static void Write(string message)
        {
            // The error list doubles as the lock so appends from parallel tasks are serialized;
            // CreateDirectory does nothing when the folder already exists.
            lock (errorList)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                // Each line reads "yyyy/MM/dd HH:mm:ss message" in local time and ends with the
                // platform newline.
                System.IO.File.AppendAllText(LogFilePath, string.Format("{0:yyyy/MM/dd HH:mm:ss} {1}{2}", DateTime.Now, message, Environment.NewLine));
            }
        }
    }
}

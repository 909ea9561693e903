/*
 * Gives static access to the installer's settings. These are the app.config values, the
 * DATA/Master.xml master that maps data IDs and product shapes to names and app folders,
 * per-product HKCU registry values, XML files kept in each product's app folder, and XML downloads
 * from the server. File paths in a product folder are built as install folder plus the master's
 * appDir plus the file name, so those methods load the master first and throw if it cannot be
 * read. Registry writes go under Software\InsMan\<shape>, while the license ID is read back from
 * the Windows Uninstall key that Install.RegInstallInfoToWindows writes. Save, load and download
 * helpers log their own failures through Log.InstallStep and report false or null instead of
 * throwing.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace InsMan.Cmn
{
    /// <summary>
    /// 設定、マスター、レジストリ、製品フォルダのファイル
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// インストーラーのレジストリキー（HKCU）
        /// </summary>
        internal const string RegKeyRoot = @"Software\InsMan";

        /// <summary>
        /// インストール済み製品情報のファイル名
        /// </summary>
        private const string InstalledProductFileName = "InstalledProduct.xml";

        /// <summary>
        /// A'sのバックアップ対象ファイル（インストール先からの相対パス）
        /// </summary>
        private static readonly string[] AsBkupFileNames =
        {
            Path.Combine("CGBK", "USER.INI"),
            Path.Combine("CGBK", "DATA", "USERBUHIN.mdb"),
            Path.Combine("CGBK", "DATA", "USERTEXTURE.mdb"),
        };

        /// <summary>
        /// Cached root of Master.xml. It stays null until the Master property first loads it, and
        /// this class never reloads it afterwards.
        /// </summary>
        private static XElement master;

        /// <summary>
        /// ダウンロードサーバーのURL
        /// </summary>
        public static string ServerUrl { get; set; } = ConfigurationManager.AppSettings["ServerUrl"];

        /// <summary>
        /// デバッグモード
        /// </summary>
        public static bool DebugMode { get; set; }

        /// <summary>
        /// 企業
        /// </summary>
        public static EnterpriseShape Enterprise { get; set; } = Enum.TryParse(ConfigurationManager.AppSettings["Enterprise"], out EnterpriseShape enterprise) ? enterprise : EnterpriseShape.Non;

        /// <summary>
        /// デバッグモードを設定から読み直す
        /// </summary>
        public static void CheckDebugMode()
        {
            // Rereads the appSettings section from disk, so a DebugMode value edited while the
            // program runs is seen instead of the cached one.
            ConfigurationManager.RefreshSection("appSettings");
            // A missing or unparsable value gives false. Only text that bool.TryParse accepts as
            // true, such as "true" or "True", turns debug mode on.
            DebugMode = bool.TryParse(ConfigurationManager.AppSettings["DebugMode"], out bool debugMode) && debugMode;
        }

        #region マスター
        /// <summary>
        /// マスター（DATA/Master.xml）
        /// </summary>
        private static XElement Master => master ?? (master = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DATA", "Master.xml")));

        /// <summary>
        /// Returns the first Data element whose id equals dataId, or null if there is none. The int
        /// cast throws if any Data element that is checked has no id attribute.
        /// </summary>
        private static XElement MasterData(int dataId) => Master.Elements("Data").FirstOrDefault(data => (int)data.Attribute("id") == dataId);

        /// <summary>
        /// Compares the shape attribute with the enum member name as an ordinal string, so the XML
        /// must spell the member exactly, case included. A missing attribute simply does not match.
        /// </summary>
        private static XElement MasterProduct(ProductShape productShape) => Master.Elements("Product").FirstOrDefault(product => (string)product.Attribute("shape") == productShape.ToString());

        /// <summary>
        /// データIDの製品
        /// </summary>
        public static ProductShape GetProductShape(int dataId)
        {
            var data = MasterData(dataId);
            // An unknown data ID maps to ProductShape.Non. A known one must have a shape attribute
            // naming a ProductShape member, or Enum.Parse throws.
            return (data == null) ? ProductShape.Non : (ProductShape)Enum.Parse(typeof(ProductShape), (string)data.Attribute("shape"));
        }

        /// <summary>
        /// プログラムのデータか
        /// </summary>
        public static bool IsProgramData(int dataId)
        {
            // The nullable bool cast gives null when the data ID or its program attribute is
            // missing, and that falls back to false. An attribute that is present must read true
            // or false, or the cast throws.
            return (bool?)MasterData(dataId)?.Attribute("program") ?? false;
        }

        /// <summary>
        /// データIDの製品名
        /// </summary>
        public static string ProductName(int dataId)
        {
            // Goes through the shape, so an unknown data ID gives the master's name for
            // ProductShape.Non, or the text "Non" if the master has no such product.
            return ProductName(GetProductShape(dataId));
        }

        /// <summary>
        /// 製品名
        /// </summary>
        public static string ProductName(ProductShape productShape)
        {
            // Falls back to the enum member name when the master has no matching product or that
            // product has no name attribute.
            return (string)MasterProduct(productShape)?.Attribute("name") ?? productShape.ToString();
        }

        /// <summary>
        /// インストール先でのアプリフォルダ名
        /// </summary>
        public static string InstallAppDirName(ProductShape productShape)
        {
            // An empty result makes AppFilePath put files straight into the install folder,
            // because Path.Combine skips an empty segment.
            return (string)MasterProduct(productShape)?.Attribute("appDir") ?? string.Empty;
        }
        #endregion

        #region レジストリ
        /// <summary>
        /// For example, ProductShape.Designer gives Software\InsMan\Designer, a subkey of the same
        /// root that CPUInfo writes to.
        /// </summary>
        private static string RegKeyPath(ProductShape productShape) => RegKeyRoot + @"\" + productShape;

        /// <summary>
        /// Windowsのアンインストール情報のキー（HKCU）
        /// </summary>
        internal static string UninstallKeyPath(ProductShape productShape) => @"Software\Microsoft\Windows\CurrentVersion\Uninstall\InsMan_" + productShape;

        /// <summary>
        /// Returns null when either the key or the value is absent, so callers treat both cases the
        /// same.
        /// </summary>
        private static object ReadRegValue(string keyPath, string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                return key?.GetValue(name);
            }
        }

        /// <summary>
        /// Creates the product subkey if needed and writes a string value. It returns true whenever
        /// it returns at all; a registry error comes out as an exception from CreateSubKey or
        /// SetValue, not as false.
        /// </summary>
        private static bool WriteRegValue(ProductShape productShape, string name, string value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RegKeyPath(productShape)))
            {
                key.SetValue(name, value);
            }
            return true;
        }

        /// <summary>
        /// インストール先をレジストリに登録
        /// </summary>
        public static bool RegInstallTargetDir(string installTargetDir, ProductShape productShape)
        {
            return WriteRegValue(productShape, "InstallTargetDir", installTargetDir);
        }

        /// <summary>
        /// 登録済みのインストール先
        /// </summary>
        public static bool ReadInstallTargetDir(out string installTargetDir, ProductShape productShape)
        {
            // The as-cast turns a value of any other registry type into null. An empty string also
            // counts as not registered.
            installTargetDir = ReadRegValue(RegKeyPath(productShape), "InstallTargetDir") as string;
            return !string.IsNullOrEmpty(installTargetDir);
        }

        /// <summary>
        /// インストールしたライセンスID（Install.RegInstallInfoToWindowsが登録したもの）
        /// </summary>
        public static bool LoadInstalledLicenseId(out int licenseId, ProductShape productShape)
        {
            var value = ReadRegValue(UninstallKeyPath(productShape), "LicenseId");
            // The license ID is written as a DWORD, which the registry API reads back as a boxed
            // int. A missing value or any other type gives 0 and false.
            licenseId = (value is int id) ? id : 0;
            return (value is int);
        }

        /// <summary>
        /// プレマジの認証方式を登録
        /// </summary>
        public static bool RegDesignerActivationType(string activationType)
        {
            // Stored under the Designer product's key, the same key that holds its
            // InstallTargetDir.
            return WriteRegValue(ProductShape.Designer, "ActivationType", activationType);
        }

        /// <summary>
        /// プレマジの認証方式を読み込み
        /// </summary>
        public static bool ReadDesignerActivationType(out string activationType)
        {
            // A missing value, or one of another type, reads as an empty string, so the out value
            // is never null.
            activationType = ReadRegValue(RegKeyPath(ProductShape.Designer), "ActivationType") as string ?? string.Empty;
            return !string.IsNullOrEmpty(activationType);
        }
        #endregion

        #region 製品フォルダのファイル
        /// <summary>
        /// For example, install folder C:\X with appDir App and file installer.dat gives
        /// C:\X\App\installer.dat. The master lookup here runs before the caller's try block, so a
        /// bad master throws to the caller.
        /// </summary>
        private static string AppFilePath(string installTargetDir, ProductShape productShape, string fileName) => Path.Combine(installTargetDir, InstallAppDirName(productShape), fileName);

        private static bool SaveXml<T>(string filePath, T value)
        {
            try
            {
                // The folder is created first because File.Create fails on a missing directory.
                // The file is then truncated and rewritten in full on every save.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                using (var stream = System.IO.File.Create(filePath))
                {
                    new XmlSerializer(typeof(T)).Serialize(stream, value);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, from creating the folder through serializing, is logged as an error
                // and reported as false.
                Log.InstallStep(ex.Message, true);
                return false;
            }
        }

        private static bool LoadXml<T>(string filePath, out T value)
        {
            // The out value is default(T), which is null for lists, whenever false is returned. A
            // missing file returns false without a log entry.
            value = default(T);
            if (!System.IO.File.Exists(filePath)) return false;
            try
            {
                using (var stream = System.IO.File.OpenRead(filePath))
                {
                    value = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.InstallStep(ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// installer.datを保存
        /// </summary>
        public static bool SaveInstallerData(string installTargetDir, ProductShape productShape, InstallerData installerData)
        {
            // Written with XmlSerializer, so the .dat file holds XML.
            return SaveXml(AppFilePath(installTargetDir, productShape, "installer.dat"), installerData);
        }

        /// <summary>
        /// 保守期限を保存
        /// </summary>
        public static bool SaveMaintenanceLimit(DateTime maintenanceLimit, string installTargetDir, ProductShape productShape)
        {
            // XmlSerializer writes the DateTime as a single XML dateTime element.
            return SaveXml(AppFilePath(installTargetDir, productShape, "MaintenanceLimit.dat"), maintenanceLimit);
        }

        /// <summary>
        /// インストールした製品情報を各製品のアプリフォルダに保存（同じ製品・データIDの項目は置き換え）
        /// </summary>
        public static void SaveInstalledProductInfo(List<InstallProduct> installedProductList)
        {
            // Groups by product shape and install folder and keeps the first item of each group.
            // Each product's file in a given folder is therefore read and written once, however
            // many data IDs the list holds for it.
            foreach (var product in installedProductList.GroupBy(p => new { p.ProductIdShape, p.installTargetDir }).Select(g => g.First()))
            {
                var filePath = AppFilePath(product.installTargetDir, product.ProductIdShape, InstalledProductFileName);
                List<InstallProduct> savedList;
                if (!LoadXml(filePath, out savedList)) savedList = new List<InstallProduct>();
                // Removes every saved entry whose product and data ID pair appears anywhere in the
                // incoming list, then appends the whole incoming list. For example, saved
                // {A,1},{A,2} plus incoming {A,2},{A,3} leaves {A,1},{A,2},{A,3}, with no
                // duplicate for data ID 2.
                savedList.RemoveAll(saved => installedProductList.Exists(p => p.ProductIdShape == saved.ProductIdShape && p.DataIdShape == saved.DataIdShape));
                savedList.AddRange(installedProductList);
                // The save result is not checked; a failed write shows only in the log.
                SaveXml(filePath, savedList);
            }
        }

        /// <summary>
        /// インストールした製品情報を読み込み（onlyThisProductの時はその製品の項目のみ）
        /// </summary>
        public static bool LoadInstalledProductInfo(out List<InstallProduct> installedList, string installTargetDir, ProductShape productShape, bool onlyThisProduct)
        {
            // A missing or unreadable file yields an empty list and false, so callers can loop
            // over the list without a null check.
            if (!LoadXml(AppFilePath(installTargetDir, productShape, InstalledProductFileName), out installedList))
            {
                installedList = new List<InstallProduct>();
                return false;
            }
            // The file can hold entries for other products, because SaveInstalledProductInfo
            // appends its whole list. This filter keeps only the requested shape.
            if (onlyThisProduct) installedList.RemoveAll(p => p.ProductIdShape != productShape);
            return true;
        }

        /// <summary>
        /// インストール先にあるA'sのバックアップ対象ファイル
        /// </summary>
        public static void GetAsBkupFilePaths(out List<string> filePaths, string installTargetDir)
        {
            // Returns the relative names, not full paths, of the backup files that exist, in array
            // order. This is the relative form that File.CopyTargetFilesTaskAsync takes.
            filePaths = AsBkupFileNames.Where(name => System.IO.File.Exists(Path.Combine(installTargetDir, name))).ToList();
        }
        #endregion

        #region ダウンロード
        /// <summary>
        /// サーバー上のファイルのURL
        /// </summary>
        internal static string ServerFileUrl(string relativePath) => ServerUrl.TrimEnd('/') + "/" + relativePath;

        /// <summary>
        /// サーバーのXMLファイルを読み込み（失敗時はnull）
        /// </summary>
        internal static async Task<T> DownloadXmlTaskAsync<T>(string relativePath) where T : class
        {
            // Any network, HTTP or XML format failure is logged with the relative path and turned
            // into null. The public callers replace that null with an empty list.
            try
            {
                // The client's encoding is set to UTF-8, so the downloaded text is decoded as
                // UTF-8 before XmlSerializer parses it.
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                using (var reader = new StringReader(await client.DownloadStringTaskAsync(ServerFileUrl(relativePath))))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Log.InstallStep(string.Format("{0}:{1}", relativePath, ex.Message), true);
                return null;
            }
        }

        /// <summary>
        /// リリースノートの一覧をダウンロード
        /// </summary>
        public static async Task<List<ReleaseNoteData>> DownloadReleaseNotesTaskAsync()
        {
            // An unreachable server or a malformed file therefore shows as an empty release-note
            // list.
            return await DownloadXmlTaskAsync<List<ReleaseNoteData>>("ReleaseNote.xml") ?? new List<ReleaseNoteData>();
        }
        #endregion
    }
}

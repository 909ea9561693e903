/*
 * Creates the inputs the tests read: unique folders under the temp path, zips whose entries hold
 * short text, plain files, XML written with XmlSerializer, and InstallProduct values with one data
 * entry.
 */
using InsMan.Cmn;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

// Install.Step, the events and the error log are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InsMan.Tests
{
    /// <summary>
    /// Folders, zips and XML files that the tests write.
    /// </summary>
    internal static class TestData
    {
        public static string NewDir()
        {
            // A GUID in N format gives a fresh folder on each call; nothing here removes the
            // folders afterwards.
            var dir = Path.Combine(Path.GetTempPath(), "InsManTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void MakeZip(string zipPath, params string[] entryNames)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            using (var zip = new ZipFile())
            {
                // Each entry's content is "data of " plus its name; a name with slashes becomes
                // subfolders when extracted.
                foreach (var name in entryNames) zip.AddEntry(name, "data of " + name);
                zip.Save(zipPath);
            }
        }

        public static void WriteFile(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The file's content is its own path, so every written file is non-empty.
            System.IO.File.WriteAllText(path, path);
        }

        public static void SaveXml<T>(string path, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = System.IO.File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        /// <summary>
        /// Every product gets one InstallData with the given paths and size 1, small enough that
        /// the free-space check passes until a test raises it.
        /// </summary>
        public static InstallProduct Product(ProductShape shape, int dataId, params string[] dataPaths)
        {
            return new InstallProduct
            {
                ProductIdShape = shape,
                DataIdShape = dataId,
                text = "test data",
                dataList = new List<InstallData> { new InstallData { dataPath = dataPaths.ToList(), size = 1 } },
            };
        }
    }
}

// Stand-in for Chilkat.Tar (a paid archive component): writes .tar.gz through SharpZipLib. Its licence
// check stays in force: UnlockComponent grants no code; only a test may set the component unlocked.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

[assembly: InternalsVisibleTo("OSTRepairWizard.Tests")]

namespace Chilkat
{
    public class Tar
    {
        /// <summary>Set by a test's own call only; no unlock code sets it.</summary>
        internal static bool UnlockedForTests;

        private readonly List<string> roots = new List<string>();

        public string WriteFormat { get; set; }

        /// <summary>The licence check: true only when unlocked; the code given is not accepted as a key.</summary>
        public bool UnlockComponent(string unlockCode)
        {
            return UnlockedForTests;
        }

        /// <summary>Adds a directory tree; its entries are named from the directory's own name down.</summary>
        public bool AddDirRoot(string dirPath)
        {
            if (!Directory.Exists(dirPath))
                return false;
            roots.Add(dirPath);
            return true;
        }

        /// <summary>Writes the added trees as a gzip-compressed tar file.</summary>
        public bool WriteTarGz(string tarGzPath)
        {
            if (!UnlockedForTests)
                return false;
            try
            {
                using (Stream file = File.Create(tarGzPath))
                using (GZipOutputStream gzip = new GZipOutputStream(file))
                using (TarOutputStream tar = new TarOutputStream(gzip, System.Text.Encoding.UTF8))
                {
                    foreach (string root in roots)
                    {
                        string trimmed = root.TrimEnd('\\', '/');
                        string name = trimmed.Substring(trimmed.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                        AddDirectory(tar, new DirectoryInfo(root), name);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void AddDirectory(TarOutputStream tar, DirectoryInfo directory, string entryName)
        {
            TarEntry dirEntry = TarEntry.CreateTarEntry(entryName + "/");
            dirEntry.TarHeader.TypeFlag = TarHeader.LF_DIR;
            dirEntry.TarHeader.Mode = 493;
            dirEntry.ModTime = directory.LastWriteTimeUtc;
            if (WriteFormat == "ustar")
                dirEntry.TarHeader.Version = "00";
            tar.PutNextEntry(dirEntry);
            tar.CloseEntry();
            foreach (FileInfo fileInfo in directory.GetFiles())
            {
                TarEntry entry = TarEntry.CreateTarEntry(entryName + "/" + fileInfo.Name);
                entry.Size = fileInfo.Length;
                entry.TarHeader.Mode = 420;
                entry.ModTime = fileInfo.LastWriteTimeUtc;
                if (WriteFormat == "ustar")
                    entry.TarHeader.Version = "00";
                tar.PutNextEntry(entry);
                using (Stream input = fileInfo.OpenRead())
                    input.CopyTo(tar);
                tar.CloseEntry();
            }
            foreach (DirectoryInfo sub in directory.GetDirectories())
                AddDirectory(tar, sub, entryName + "/" + sub.Name);
        }
    }
}

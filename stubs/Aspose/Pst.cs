// A plain stand-in for Aspose.Email's PST writer (Aspose.Email.Storage.Pst: PersonalStorage,
// FolderInfo). Writing a real Outlook PST has no served package, so this does not write one: the
// file at the given path is a plain record file of what the program adds, appended to (and so
// growing) as each folder and item is added. The read side (names, counts, subfolders, paths)
// answers from what was recorded; FromFile reads a written file back the same way. Only the
// members the program calls are here, and FromFile for reading the file back.
//
// File layout (UTF-8): the first line is "PST-STANDIN\t1". Then one record per change:
//   a header line "<KIND>\t<folder path>\t<value>\t<content length>", then <content length>
//   bytes of content, then "\n".
//   KIND is STORE (value = the store's new display name), FOLDER (folder path = the new folder,
//   value = its container class), MESSAGE (content = the message as MSG bytes), CONTACT (content =
//   vCard text) or APPOINTMENT (content = iCalendar text); for items, value is the item's id.
//   A folder path is the folder names from the root, each preceded by '\' (the root is "").
//   Tabs and line breaks in names and values are written as spaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Ansi,
        Unicode
    }

    /// <summary>The store's own properties (its display name).</summary>
    public class MessageStore
    {
        private readonly PersonalStorage storage;

        internal MessageStore(PersonalStorage storage)
        {
            this.storage = storage;
        }

        public string DisplayName { get; internal set; }

        public void ChangeDisplayName(string displayName)
        {
            DisplayName = displayName;
            storage.Append("STORE", string.Empty, displayName, null);
        }
    }

    public class PersonalStorage : IDisposable
    {
        private readonly string fileName;
        private bool disposed;
        private int lastId;

        private PersonalStorage(string fileName)
        {
            this.fileName = fileName;
            Store = new MessageStore(this);
            RootFolder = new FolderInfo(this, null, string.Empty, "IPF.Note");
        }

        /// <summary>Creates (or replaces) the file at the path.</summary>
        public static PersonalStorage Create(string fileName, FileFormatVersion version)
        {
            File.WriteAllText(fileName, "PST-STANDIN\t1\n", new UTF8Encoding(false));
            return new PersonalStorage(fileName);
        }

        /// <summary>Opens a file this stand-in wrote; what is added later is appended to it.</summary>
        public static PersonalStorage FromFile(string fileName)
        {
            PersonalStorage storage = new PersonalStorage(fileName);
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // item contents are skipped, not read, so a file past 2 GB reads back too
                ReadLine(stream);
                for (string line = ReadLine(stream); line != null; line = ReadLine(stream))
                {
                    string[] fields = line.Split('\t');
                    stream.Seek(long.Parse(fields[3]) + 1, SeekOrigin.Current);
                    if (fields[0] == "STORE")
                    {
                        storage.Store.DisplayName = fields[2];
                        continue;
                    }
                    FolderInfo folder = storage.RootFolder;
                    string[] names = fields[1].Split('\\');
                    for (int i = 1; i < names.Length; i++)
                        folder = folder.GetSubFolder(names[i]) ?? folder.Restore(names[i], fields[0] == "FOLDER" && i == names.Length - 1 ? fields[2] : null);
                    if (fields[0] != "FOLDER")
                    {
                        folder.ContentCount++;
                        storage.lastId = Math.Max(storage.lastId, Convert.ToInt32(fields[2], 16));
                    }
                }
            }
            return storage;
        }

        public MessageStore Store { get; private set; }

        public FolderInfo RootFolder { get; private set; }

        public void Dispose()
        {
            disposed = true;
        }

        internal string NextId()
        {
            lastId++;
            return lastId.ToString("X8");
        }

        internal void Append(string kind, string folderPath, string value, byte[] content)
        {
            if (disposed)
                throw new ObjectDisposedException(fileName);
            content = content ?? new byte[0];
            string header = kind + "\t" + Clean(folderPath) + "\t" + Clean(value) + "\t" + content.Length + "\n";
            using (FileStream stream = new FileStream(fileName, FileMode.Append, FileAccess.Write))
            {
                byte[] headerBytes = Encoding.UTF8.GetBytes(header);
                stream.Write(headerBytes, 0, headerBytes.Length);
                stream.Write(content, 0, content.Length);
                stream.WriteByte((byte)'\n');
            }
        }

        /// <summary>The UTF-8 line up to the next '\n' (not included), or null at the end of the file.</summary>
        private static string ReadLine(Stream stream)
        {
            List<byte> bytes = new List<byte>();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b == -1)
                    return bytes.Count > 0 ? Encoding.UTF8.GetString(bytes.ToArray()) : null;
                bytes.Add((byte)b);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        private static string Clean(string text)
        {
            return (text ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }
    }

    /// <summary>A folder of the store: its subfolders and the items added to it.</summary>
    public class FolderInfo
    {
        private readonly PersonalStorage storage;
        private readonly FolderInfo parent;
        private readonly List<FolderInfo> subFolders = new List<FolderInfo>();

        internal FolderInfo(PersonalStorage storage, FolderInfo parent, string displayName, string containerClass)
        {
            this.storage = storage;
            this.parent = parent;
            DisplayName = displayName;
            ContainerClass = containerClass;
        }

        public string DisplayName { get; private set; }

        public string ContainerClass { get; private set; }

        public int ContentCount { get; internal set; }

        public bool HasSubFolders { get { return subFolders.Count > 0; } }

        public List<FolderInfo> GetSubFolders()
        {
            return new List<FolderInfo>(subFolders);
        }

        /// <summary>The subfolder of that name (case ignored), or null.</summary>
        public FolderInfo GetSubFolder(string name)
        {
            foreach (FolderInfo folder in subFolders)
            {
                if (string.Equals(folder.DisplayName, name, StringComparison.OrdinalIgnoreCase))
                    return folder;
            }
            return null;
        }

        public FolderInfo AddSubFolder(string name)
        {
            return AddSubFolder(name, null);
        }

        /// <summary>Adds a subfolder; a name already used here throws. No class means a mail folder.</summary>
        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            if (GetSubFolder(name) != null)
                throw new InvalidOperationException("The folder \"" + name + "\" already exists.");
            FolderInfo folder = new FolderInfo(storage, this, name, string.IsNullOrEmpty(containerClass) ? "IPF.Note" : containerClass);
            storage.Append("FOLDER", folder.RetrieveFullPath(), folder.ContainerClass, null);
            subFolders.Add(folder);
            return folder;
        }

        /// <summary>A subfolder read back from the file (not recorded again).</summary>
        internal FolderInfo Restore(string name, string containerClass)
        {
            FolderInfo folder = new FolderInfo(storage, this, name, string.IsNullOrEmpty(containerClass) ? "IPF.Note" : containerClass);
            subFolders.Add(folder);
            return folder;
        }

        public string AddMessage(MapiMessage message)
        {
            return AddItem("MESSAGE", message.ToMsgBytes());
        }

        public string AddMapiMessageItem(IMapiMessageItem item)
        {
            if (item is MapiContact)
                return AddItem("CONTACT", ((MapiContact)item).ToVCardBytes());
            if (item is MapiCalendar)
                return AddItem("APPOINTMENT", ((MapiCalendar)item).ToIcsBytes());
            return AddMessage((MapiMessage)item);
        }

        /// <summary>The folder names from the root, each preceded by '\'.</summary>
        public string RetrieveFullPath()
        {
            if (parent == null)
                return string.Empty;
            return parent.RetrieveFullPath() + "\\" + DisplayName;
        }

        private string AddItem(string kind, byte[] content)
        {
            string id = storage.NextId();
            storage.Append(kind, RetrieveFullPath(), id, content);
            ContentCount++;
            return id;
        }
    }
}

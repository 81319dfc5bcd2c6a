/*
 * Builds a complete mailbox file in memory from a small object model (PstFile with folders,
 * messages, recipients, attachments and raw properties) and can write it to disk.
 * PstFileWriter.Build hands the model to MessagingWriter, which walks it once and turns the store,
 * the name-to-id map, the table templates, the folders and the messages into property and table
 * contexts. Pc and Tc lay those contexts out as heaps, and each heap, spilled value and subnode
 * list becomes a block through Ndb.AddData or Ndb.AddSubnodes, while each node is added to Ndb's
 * node list. Only after that does Ndb.Serialize place the blocks, build both B-trees over the
 * collected nodes and blocks, fill the allocation maps and the header, and return the bytes, so no
 * node or block can be added after it runs. The shared state is the set of id counters (folder,
 * message and subnode indexes in MessagingWriter, block and page ids in Ndb), and any requested
 * damage is applied last, over the finished bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace OSTRepairWizard.Tests
{
    // Test data: writes mailbox files in the published PST layout ([MS-PST]) so the tests have a
    // real file to hand to the program. Written to the format, not to the program's parser.
    //
    // Layers, as in the format:
    //   NDB  - header, AMap/PMap pages, data blocks (64-byte aligned, BLOCKTRAILER), subnode
    //          (SLBLOCK) and XBLOCK blocks, NBT/BBT B-tree pages (512 bytes, PAGETRAILER).
    //   LTP  - heap-on-node (HN), BTree-on-heap (BTH), property contexts (PC), table contexts (TC).
    //   Messaging - message store, name-to-id map, folders with hierarchy/contents/FAI tables,
    //          messages with recipient and attachment tables and attachment objects.
    // Written: Unicode (64-bit ids) and ANSI (32-bit ids, PstFile.Ansi) layouts; block encodings
    // none, permutative and cyclic (PstFile.CryptMethod); unlinked messages (blocks present, no NBT
    // entry); damaged messages and overwritten regions; other item kinds through MessageClass plus
    // PstMessage.Properties.

    internal sealed class PstFile
    {
        /// <summary>
        /// Values for CryptMethod: Ndb copies the chosen byte into the header's bCryptMethod, and
        /// Encode reads it to pick how data blocks are stored; any value other than 1 or 2 leaves
        /// data unencoded.
        /// </summary>
        public const byte CryptNone = 0, CryptPermute = 1, CryptCyclic = 2;
        /// <summary>
        /// Becomes the store's PidTagDisplayName in WriteStore; the root folder's own name comes
        /// from Root, not from here.
        /// </summary>
        public string DisplayName = "Personal Folders";
        /// <summary>The ANSI layout (32-bit ids, strings as PT_STRING8) instead of the Unicode one.</summary>
        public bool Ansi;
        /// <summary>bCryptMethod: how data blocks are encoded ([MS-PST] 5.1, 5.2).</summary>
        public byte CryptMethod = CryptNone;
        /// <summary>
        /// Named properties in the name-to-id map; entry i gets property id 0x8000 + i, the id the
        /// messages' properties use for it.
        /// </summary>
        public List<PstNamedProp> NamedProperties = new List<PstNamedProp>
        {
            new PstNamedProp(new Guid("00062008-0000-0000-C000-000000000046"), 0x8516),   // PidLidCommonStart
        };
        /// <summary>Regions (file offset, length) overwritten with junk after the file is written.</summary>
        public List<KeyValuePair<long, int>> Damage = new List<KeyValuePair<long, int>>();
        /// <summary>The root folder (NID 0x122). Its first subfolder is the IPM subtree.</summary>
        public PstFolder Root = new PstFolder("");
        /// <summary>Each message numbers its subnodes from the same start, as real files do.</summary>
        public bool ReuseSubnodeIds;
    }

    /// <summary>A named property: property set GUID and a numeric id or a name.</summary>
    internal sealed class PstNamedProp
    {
        /// <summary>
        /// Chooses the wGuid index in NameToIdMap: the two sets it checks map to 1 and 2, and any
        /// other GUID is appended to the GUID stream once and numbered from 3 in order of first
        /// use.
        /// </summary>
        public Guid PropertySet;
        /// <summary>
        /// Numeric id, written as dwPropertyID and used as the hash input whenever Name is null.
        /// </summary>
        public uint DispId;
        /// <summary>
        /// When set, the entry is a string name: NameToIdMap writes it to the string stream, stores
        /// its offset there as the id, and hashes its UTF-16 bytes with Crc, so DispId is not used.
        /// </summary>
        public string Name;

        /// <summary>
        /// Each constructor leaves the other form unset, so Name stays null for numeric entries,
        /// which is how NameToIdMap tells the two apart.
        /// </summary>
        public PstNamedProp(Guid propertySet, uint dispId) { PropertySet = propertySet; DispId = dispId; }
        public PstNamedProp(Guid propertySet, string name) { PropertySet = propertySet; Name = name; }
    }

    /// <summary>
    /// One folder of the model; WriteFolder writes it as a PC node plus hierarchy, contents and
    /// associated-contents table nodes, then recurses into Folders after its own messages.
    /// </summary>
    internal sealed class PstFolder
    {
        /// <summary>
        /// Written as PidTagDisplayName and again as a cell of the parent's hierarchy row;
        /// WriteStore also searches names to find the wastebasket and finder folders.
        /// </summary>
        public string Name;
        /// <summary>
        /// Null or empty leaves PidTagContainerClass out of both the folder's PC and its hierarchy
        /// row, where the column's existence bit then stays clear.
        /// </summary>
        public string ContainerClass;
        /// <summary>
        /// Order matters: AssignFolderNids numbers subfolders in list order, and the first
        /// subfolder of Root is taken as the IPM subtree.
        /// </summary>
        public List<PstFolder> Folders = new List<PstFolder>();
        /// <summary>
        /// Each message takes the next message NID when written; unlinked ones still take a NID and
        /// still count in PidTagContentCount.
        /// </summary>
        public List<PstMessage> Messages = new List<PstMessage>();

        public PstFolder(string name, string containerClass = null)
        {
            Name = name;
            ContainerClass = containerClass;
        }

        /// <summary>
        /// Returns the added folder so nested trees can be built in one expression.
        /// </summary>
        public PstFolder Add(PstFolder folder)
        {
            Folders.Add(folder);
            return folder;
        }
    }

    /// <summary>
    /// A recipient becomes a row of the message's recipient table and, by its Type, part of one
    /// display string.
    /// </summary>
    internal sealed class PstRecipient
    {
        /// <summary>
        /// Values of PidTagRecipientType; WriteMessage also uses them to build the To, Cc and Bcc
        /// display strings, so a recipient with any other value appears only in the recipient
        /// table.
        /// </summary>
        public const int To = 1, Cc = 2, Bcc = 3;
        public string Name;
        /// <summary>
        /// The first To recipient's Email becomes PidTagReceivedByEmailAddress; each recipient's
        /// Email goes into its recipient-table row with address type SMTP.
        /// </summary>
        public string Email;
        public int Type;

        public PstRecipient(string name, string email, int type)
        {
            Name = name;
            Email = email;
            Type = type;
        }
    }

    /// <summary>
    /// An attachment written by value: its own PC subnode under the message plus one row in the
    /// attachment table.
    /// </summary>
    internal sealed class PstAttachment
    {
        /// <summary>
        /// Supplies the display, short and long file names, and its extension from
        /// Path.GetExtension becomes PidTagAttachExtension, which is dropped when empty.
        /// </summary>
        public string FileName;
        /// <summary>
        /// Stored whole as PidTagAttachDataBinary; past 3580 bytes, or when the heap would not fit
        /// it, it moves to a subnode, and past 8176 bytes Ndb.AddData splits it under an XBLOCK.
        /// </summary>
        public byte[] Data;
        /// <summary>
        /// Written as PidTagAttachMimeTag.
        /// </summary>
        public string MimeType = "application/octet-stream";

        public PstAttachment(string fileName, byte[] data)
        {
            FileName = fileName;
            Data = data;
        }
    }

    /// <summary>
    /// Model of one item; WriteMessage turns its fields into a property list, then lets Properties
    /// replace any entry that has the same property id.
    /// </summary>
    internal sealed class PstMessage
    {
        /// <summary>
        /// Written as PidTagMessageClass and copied into the message-class cell of the folder's
        /// contents table.
        /// </summary>
        public string MessageClass = "IPM.Note";
        /// <summary>
        /// Null omits both PidTagSubject and PidTagConversationTopic, so the contents-table row
        /// then has no subject cell.
        /// </summary>
        public string Subject;
        /// <summary>
        /// A null SenderName drops all six sender properties, SenderEmail included, even when
        /// SenderEmail is set.
        /// </summary>
        public string SenderName;
        public string SenderEmail;
        /// <summary>
        /// This one value fills the submit, delivery, creation and last-modification times, each
        /// written as a UTC FILETIME.
        /// </summary>
        public DateTime SentTime = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        public List<PstRecipient> Recipients = new List<PstRecipient>();
        /// <summary>
        /// Null omits PidTagBody; the text is stored as UTF-16 like every string, unless the file
        /// is ANSI.
        /// </summary>
        public string Body;
        /// <summary>
        /// Stored as binary UTF-8 bytes under PidTagHtml rather than as a string, so the ANSI
        /// conversion never touches it.
        /// </summary>
        public string HtmlBody;
        /// <summary>
        /// A non-empty list sets flag 0x10 in PidTagMessageFlags and PidTagHasAttachments, and adds
        /// an attachment-table subnode.
        /// </summary>
        public List<PstAttachment> Attachments = new List<PstAttachment>();
        /// <summary>Written with no NBT entry and no contents-table row: a lost item.</summary>
        public bool Unlinked = false;
        /// <summary>The block of its property context is overwritten with junk.</summary>
        public bool Damaged = false;
        /// <summary>Further properties of the message's property context (contacts, tasks...).</summary>
        public List<PstProp> Properties = new List<PstProp>();
    }

    /// <summary>One MAPI property: id, type and value bytes (inline types hold 4 bytes).</summary>
    internal sealed class PstProp
    {
        /// <summary>
        /// Property type codes carried in the low 16 bits of a tag; PtString8 is what ForLayout and
        /// TagForLayout turn PtString into for ANSI files.
        /// </summary>
        public const ushort PtInt32 = 0x0003, PtBool = 0x000B, PtInt64 = 0x0014, PtString = 0x001F,
            PtString8 = 0x001E, PtTime = 0x0040, PtBinary = 0x0102, PtDouble = 0x0005;

        public ushort Id;
        public ushort Type;
        /// <summary>
        /// Raw value bytes: for strings the encoded text with no terminator, for inline types the
        /// bytes that end up in the 4-byte record field.
        /// </summary>
        public byte[] Value;

        public PstProp(ushort id, ushort type, byte[] value)
        {
            Id = id;
            Type = type;
            Value = value;
        }

        /// <summary>
        /// Full 32-bit tag with the id high and the type low, e.g. Str(0x3001, ...) gives
        /// 0x3001001F; Tc matches row cells to column tags by this value.
        /// </summary>
        public uint Tag { get { return ((uint)Id << 16) | Type; } }

        /// <summary>Fixed-size types of at most 4 bytes are held in the record itself.</summary>
        public bool IsInline { get { return Type == PtInt32 || Type == PtBool || Type == 0x0002; } }

        /// <summary>
        /// UTF-16LE bytes; ForLayout converts them when the file is ANSI.
        /// </summary>
        public static PstProp Str(ushort id, string s) { return new PstProp(id, PtString, Encoding.Unicode.GetBytes(s)); }
        public static PstProp Bin(ushort id, byte[] b) { return new PstProp(id, PtBinary, b); }
        public static PstProp Int(ushort id, int v) { return new PstProp(id, PtInt32, BitConverter.GetBytes(v)); }
        /// <summary>
        /// PtBool still carries four bytes (1 or 0 as an int): a PC keeps all four inline, a table
        /// row keeps only the first byte.
        /// </summary>
        public static PstProp Bool(ushort id, bool v) { return new PstProp(id, PtBool, BitConverter.GetBytes(v ? 1 : 0)); }
        /// <summary>
        /// Eight-byte FILETIME of the UTC value; it is too large to be inline, so in a PC it
        /// becomes a heap allocation.
        /// </summary>
        public static PstProp Time(ushort id, DateTime t) { return new PstProp(id, PtTime, BitConverter.GetBytes(t.ToFileTimeUtc())); }

        /// <summary>Size of the value in a table row.</summary>
        public static int RowSize(ushort type)
        {
            // Fixed-width types take their own size; every other type, strings and binaries
            // included, takes 4 bytes because the row holds an HNID to the value rather than the
            // value itself.
            switch (type)
            {
                case PtBool: return 1;
                case 0x0002: return 2;
                case PtInt64: case PtTime: case PtDouble: return 8;
                default: return 4;
            }
        }
    }

    /// <summary>
    /// Public entry points Write and Build, with the messaging, LTP and NDB layers nested inside as
    /// private classes and helpers.
    /// </summary>
    internal static class PstFileWriter
    {
        // NID types and fixed NIDs ([MS-PST] 2.2.2.1, 2.4.1)
        const uint NidTypeNormalFolder = 0x02, NidTypeNormalMessage = 0x04, NidTypeAttachment = 0x05,
            NidTypeHierarchyTable = 0x0D, NidTypeContentsTable = 0x0E, NidTypeAssocContentsTable = 0x0F,
            NidTypeLtp = 0x1F;
        /// <summary>
        /// Fixed node ids; each is already index &lt;&lt; 5 | type, e.g. 0x122 is index 9 with type
        /// 0x02, a normal folder.
        /// </summary>
        const uint NidMessageStore = 0x21, NidNameToIdMap = 0x61, NidRootFolder = 0x122,
            NidHierarchyTableTemplate = 0x60D, NidContentsTableTemplate = 0x60E,
            NidAssocContentsTableTemplate = 0x60F, NidAttachmentTable = 0x671, NidRecipientTable = 0x692;

        /// <summary>
        /// Replaces any existing file at path with the complete image returned by Build.
        /// </summary>
        public static void Write(string path, PstFile file)
        {
            File.WriteAllBytes(path, Build(file));
        }

        /// <summary>
        /// Order: model to nodes and blocks (WriteStore), then the placed and checksummed image
        /// (Serialize), then the requested damage on top, so checksums computed earlier no longer
        /// describe the damaged bytes.
        /// </summary>
        public static byte[] Build(PstFile file)
        {
            var ndb = new Ndb(file.CryptMethod, file.Ansi);
            var w = new MessagingWriter(ndb);
            w.WriteStore(file);
            byte[] bytes = ndb.Serialize();
            // Each junk byte is 0xA5 xor the low byte of its offset, so the pattern changes along
            // the region; an offset outside the image makes the loop throw.
            foreach (var d in file.Damage)
                for (long i = d.Key; i < d.Key + d.Value; i++)
                    bytes[i] = (byte)(0xA5 ^ i);
            return bytes;
        }

        #region Messaging layer

        /// <summary>
        /// Walks the model once and hands every node and block to the shared Ndb; it owns the
        /// folder, message and subnode counters, so all ids of one file must come from one
        /// instance.
        /// </summary>
        sealed class MessagingWriter
        {
            readonly Ndb ndb;
            uint nextFolderIndex = 0x401;     // rgnid defaults: folders from 0x400, messages from 0x10000
            uint nextMessageIndex = 0x10001;
            uint nextSubnodeIndex = 0x401;    // distinct across the file
            /// <summary>
            /// Fixed 16 bytes used as the store's record key and inside every entry id, which ties
            /// each entry id to this store.
            /// </summary>
            readonly byte[] storeUid = Guid.Parse("3f2504e0-4f89-11d3-9a0c-0305e82c3301").ToByteArray();

            public MessagingWriter(Ndb ndb) { this.ndb = ndb; }

            /// <summary>
            /// Index in the upper 27 bits, type in the low 5: Nid(0x401, 0x02) = 0x8022, the first
            /// subfolder's id.
            /// </summary>
            static uint Nid(uint index, uint type) { return (index << 5) | type; }

            /// <summary>
            /// 24-byte entry id: four zero bytes, the store's record key, then the NID in the last
            /// four bytes, e.g. NID 0x8022 puts 22 80 00 00 at bytes 20..23.
            /// </summary>
            byte[] EntryId(uint nid)
            {
                var b = new byte[24];
                Buffer.BlockCopy(storeUid, 0, b, 4, 16);
                Buffer.BlockCopy(BitConverter.GetBytes(nid), 0, b, 20, 4);
                return b;
            }

            /// <summary>
            /// Adds every node of the model to ndb but does not serialize; Build does that
            /// afterwards.
            /// </summary>
            public void WriteStore(PstFile file)
            {
                // Assign folder ids first so the store can point at the special folders.
                var nids = new Dictionary<PstFolder, uint>();
                // The root is fixed at 0x122 and is not numbered by AssignFolderNids, which starts
                // with its children.
                nids[file.Root] = NidRootFolder;
                AssignFolderNids(file.Root, nids);

                var store = new List<PstProp>
                {
                    PstProp.Bin(0x0FF9, storeUid),                   // PidTagRecordKey
                    PstProp.Str(0x3001, file.DisplayName),           // PidTagDisplayName
                };
                // The IPM subtree entry id and mask bit 0x01 exist only when Root has a subfolder;
                // with an empty Root neither named folder can be found either, so the mask is 0.
                if (file.Root.Folders.Count > 0)
                    store.Add(PstProp.Bin(0x35E0, EntryId(nids[file.Root.Folders[0]])));   // PidTagIpmSubTreeEntryId
                // Find searches depth-first by exact name, so the first folder named Deleted Items
                // anywhere below the root, not just under the IPM subtree, becomes the
                // wastebasket.
                PstFolder waste = Find(file.Root, "Deleted Items");
                if (waste != null)
                    store.Add(PstProp.Bin(0x35E3, EntryId(nids[waste])));                   // PidTagIpmWastebasketEntryId
                PstFolder finder = Find(file.Root, "Search Root");
                if (finder != null)
                    store.Add(PstProp.Bin(0x35E7, EntryId(nids[finder])));                  // PidTagFinderEntryId
                // Mask from the folders found: all three present gives 0x01 | 0x08 | 0x80 = 0x89.
                store.Add(PstProp.Int(0x35DF, (file.Root.Folders.Count > 0 ? 0x01 : 0)     // PidTagValidFolderMask: IPM subtree,
                    | (waste != null ? 0x08 : 0) | (finder != null ? 0x80 : 0)));            // wastebasket, finder
                // The store and the name map are PC nodes with parent 0; AddNode turns their large
                // values into subnodes.
                AddNode(NidMessageStore, 0, store);

                AddNode(NidNameToIdMap, 0, NameToIdMap(file.NamedProperties));

                // Empty table templates at fixed NIDs, one block each with no subnodes: a TC with
                // no rows still carries its column descriptions.
                ndb.AddNode(NidHierarchyTableTemplate, ndb.AddData(Tc.Build(HierarchyColumns, new List<Tc.Row>(), null, ndb.Ansi)), 0, 0);
                ndb.AddNode(NidContentsTableTemplate, ndb.AddData(Tc.Build(ContentsColumns, new List<Tc.Row>(), null, ndb.Ansi)), 0, 0);
                ndb.AddNode(NidAssocContentsTableTemplate, ndb.AddData(Tc.Build(AssocColumns, new List<Tc.Row>(), null, ndb.Ansi)), 0, 0);
                ndb.AddNode(NidAttachmentTable, ndb.AddData(Tc.Build(AttachmentColumns, new List<Tc.Row>(), null, ndb.Ansi)), 0, 0);
                ndb.AddNode(NidRecipientTable, ndb.AddData(Tc.Build(RecipientColumns, new List<Tc.Row>(), null, ndb.Ansi)), 0, 0);

                // Set before WriteFolder because WriteMessage reads it for every message it
                // writes.
                reuseSubnodeIds = file.ReuseSubnodeIds;
                // Writing starts at the root and recurses, so message NIDs follow a depth-first
                // order of folders.
                WriteFolder(file.Root, NidRootFolder, nids);
            }

            bool reuseSubnodeIds;

            /// <summary>
            /// Name-to-id map ([MS-PST] 2.4.7): GUID stream, entry stream (NAMEID records), string
            /// stream and the hash buckets 0x1000.. holding the same records.
            /// </summary>
            static List<PstProp> NameToIdMap(List<PstNamedProp> named)
            {
                // Written as PidTagNameidBucketCount and used as the hash modulus, so bucket
                // properties fall in 0x1000..0x10FA.
                const int buckets = 251;
                var guids = new List<Guid>();
                var entries = new MemoryStream();
                var strings = new MemoryStream();
                var bucketData = new Dictionary<ushort, MemoryStream>();
                for (int i = 0; i < named.Count; i++)
                {
                    PstNamedProp n = named[i];
                    // wGuid: 1 PS_MAPI, 2 PS_PUBLIC_STRINGS, 3.. the GUID stream.
                    ushort guidIndex;
                    if (n.PropertySet == new Guid("00020328-0000-0000-C000-000000000046")) guidIndex = 1;
                    else if (n.PropertySet == new Guid("00020329-0000-0000-C000-000000000046")) guidIndex = 2;
                    else
                    {
                        // A GUID is stored once and repeats reuse its index: the first
                        // unrecognised set gets 3, the second 4.
                        if (!guids.Contains(n.PropertySet)) guids.Add(n.PropertySet);
                        guidIndex = (ushort)(3 + guids.IndexOf(n.PropertySet));
                    }
                    uint id;
                    uint hashBase;
                    bool isString = n.Name != null;
                    if (isString)
                    {
                        // A string entry's id is the byte offset of its length prefix in the
                        // string stream, so it depends on the names written before it.
                        id = (uint)strings.Length;                           // offset in the string stream
                        byte[] name = Encoding.Unicode.GetBytes(n.Name);
                        strings.Write(BitConverter.GetBytes(name.Length), 0, 4);
                        // Each name is stored as a 4-byte length and its UTF-16 bytes, padded to a
                        // multiple of 4: a 3-character name is 6 bytes, written as 4 + 6 = 10 and
                        // padded to 12.
                        strings.Write(name, 0, name.Length);
                        while (strings.Length % 4 != 0) strings.WriteByte(0);
                        // String names hash by Crc over their UTF-16 bytes; numeric ids hash as
                        // themselves.
                        hashBase = Crc(name, 0, name.Length);
                    }
                    else
                    {
                        id = n.DispId;
                        hashBase = n.DispId;
                    }
                    // The GUID index sits above a low bit that marks a string name: index 3 with a
                    // numeric id gives 6.
                    ushort wGuid = (ushort)((guidIndex << 1) | (isString ? 1 : 0));
                    var rec = new byte[8];
                    Buffer.BlockCopy(BitConverter.GetBytes(id), 0, rec, 0, 4);        // dwPropertyID
                    Buffer.BlockCopy(BitConverter.GetBytes(wGuid), 0, rec, 4, 2);     // wGuid | N
                    Buffer.BlockCopy(BitConverter.GetBytes((ushort)i), 0, rec, 6, 2); // wPropIdx
                    entries.Write(rec, 0, 8);
                    // Worked case, the default entry: DispId 0x8516 under GUID index 3 gives wGuid
                    // 6, 0x8516 ^ 6 = 0x8510 = 34064, and 34064 % 251 = 179, so bucket property
                    // 0x10B3.
                    ushort bucket = (ushort)(0x1000 + ((hashBase ^ wGuid) % buckets));
                    MemoryStream bs;
                    // Records that hash to one bucket are appended to the same stream; only
                    // buckets that receive a record are written.
                    if (!bucketData.TryGetValue(bucket, out bs)) bucketData[bucket] = bs = new MemoryStream();
                    bs.Write(rec, 0, 8);
                }
                // The stream properties take ids 0x0001..0x0004 in the name map's own PC.
                var props = new List<PstProp>
                {
                    PstProp.Int(0x0001, buckets),                                     // PidTagNameidBucketCount
                    PstProp.Bin(0x0002, guids.SelectMany(g => g.ToByteArray()).ToArray()), // PidTagNameidStreamGuid
                    PstProp.Bin(0x0003, entries.ToArray()),                           // PidTagNameidStreamEntry
                    PstProp.Bin(0x0004, strings.Length > 0 ? strings.ToArray() : new byte[4]), // PidTagNameidStreamString
                };
                // Buckets follow in whatever order the dictionary yields; Pc.Build sorts all
                // properties by id, so that order does not reach the file.
                foreach (var b in bucketData)
                    props.Add(PstProp.Bin(b.Key, b.Value.ToArray()));
                return props;
            }

            /// <summary>
            /// Depth-first, testing each child before descending into it and returning the first
            /// match or null; Root's own name is never compared.
            /// </summary>
            static PstFolder Find(PstFolder f, string name)
            {
                foreach (var c in f.Folders)
                {
                    if (c.Name == name) return c;
                    var r = Find(c, name);
                    if (r != null) return r;
                }
                return null;
            }

            /// <summary>
            /// Numbers folders depth-first in list order: Root→[A→[B], C] gives A 0x8022, B 0x8042,
            /// C 0x8062. The map is shared with WriteFolder, which needs the same ids for rows and
            /// nodes.
            /// </summary>
            void AssignFolderNids(PstFolder folder, Dictionary<PstFolder, uint> nids)
            {
                foreach (var c in folder.Folders)
                {
                    nids[c] = Nid(nextFolderIndex++, NidTypeNormalFolder);
                    AssignFolderNids(c, nids);
                }
            }

            /// <summary>A node whose data is a PC (values too big for the heap go to subnodes).</summary>
            void AddNode(uint nid, uint parent, List<PstProp> props)
            {
                // The list must be filled before AddSubnodes: Pc.Build adds an entry for each
                // value it moves out of the heap, and a list left empty gives subnode BID 0.
                var sub = new SubnodeList();
                byte[] pc = Pc.Build(props, v => AddValueSubnode(sub, v), ndb.Ansi);
                // The PC heap is one block; parent is 0 for the store and name map, or the parent
                // folder's NID for folders.
                ndb.AddNode(nid, ndb.AddData(pc), ndb.AddSubnodes(sub), parent);
            }

            /// <summary>
            /// Spilled values share the subnode counter and the LTP type, e.g. index 0x401 gives
            /// 0x803F.
            /// </summary>
            uint AddValueSubnode(SubnodeList sub, byte[] value)
            {
                uint nid = Nid(nextSubnodeIndex++, NidTypeLtp);
                sub.Add(nid, ndb.AddData(value), 0);
                return nid;
            }

            void WriteFolder(PstFolder folder, uint nid, Dictionary<PstFolder, uint> nids)
            {
                // Table nodes reuse the folder's index with other types: for the root (index 9)
                // the hierarchy, contents and associated tables are 0x12D, 0x12E and 0x12F.
                uint index = nid >> 5;
                // The root folder is its own parent; others were recorded by their parent below.
                uint parentNid;
                // The root has no entry and so names itself as parent; every other folder's entry
                // is added by its parent just before the recursive call.
                if (!folderParents.TryGetValue(nid, out parentNid)) parentNid = NidRootFolder;

                // PidTagContentCount counts every message in the list, unlinked ones included,
                // while the contents table below leaves unlinked ones out.
                var props = new List<PstProp>
                {
                    PstProp.Str(0x3001, folder.Name),                                   // PidTagDisplayName
                    PstProp.Int(0x3602, folder.Messages.Count),                         // PidTagContentCount
                    PstProp.Int(0x3603, 0),                                             // PidTagContentUnreadCount
                    PstProp.Bool(0x360A, folder.Folders.Count > 0),                     // PidTagSubfolders
                };
                if (!string.IsNullOrEmpty(folder.ContainerClass))
                    props.Add(PstProp.Str(0x3613, folder.ContainerClass));              // PidTagContainerClass
                AddNode(nid, parentNid, props);

                // Hierarchy table: one row per subfolder.
                var hierRows = new List<Tc.Row>();
                // Rows are keyed by the child's NID and repeat the child's folder properties, so
                // these cells must stay in step with the props list above.
                foreach (var c in folder.Folders)
                {
                    var cells = new List<PstProp>
                    {
                        PstProp.Str(0x3001, c.Name),
                        PstProp.Int(0x3602, c.Messages.Count),
                        PstProp.Int(0x3603, 0),
                        PstProp.Bool(0x360A, c.Folders.Count > 0),
                    };
                    if (!string.IsNullOrEmpty(c.ContainerClass))
                        cells.Add(PstProp.Str(0x3613, c.ContainerClass));
                    hierRows.Add(new Tc.Row(nids[c], cells));
                }
                // The hierarchy table is written even with no subfolders, as a TC with no rows.
                AddTableNode(Nid(index, NidTypeHierarchyTable), HierarchyColumns, hierRows);

                // Messages first (their nids go into the contents table).
                var contentRows = new List<Tc.Row>();
                // Messages are written before the contents table because each WriteMessage returns
                // the property list whose column tags fill the row.
                foreach (var m in folder.Messages)
                {
                    // The NID is taken before the Unlinked check, so an unlinked message still
                    // uses an index and the next message's NID skips past it.
                    uint mnid = Nid(nextMessageIndex++, NidTypeNormalMessage);
                    List<PstProp> mprops = WriteMessage(m, mnid, nid);
                    if (!m.Unlinked)
                        contentRows.Add(new Tc.Row(mnid, mprops.Where(p => ContentsColumns.Any(c => c.Tag == p.Tag)).ToList()));
                }
                AddTableNode(Nid(index, NidTypeContentsTable), ContentsColumns, contentRows);
                // The associated-contents table has no rows for any folder here.
                AddTableNode(Nid(index, NidTypeAssocContentsTable), AssocColumns, new List<Tc.Row>());

                // Children are written only after this folder's nodes, and each child's parent is
                // recorded just before its call because WriteFolder reads it first thing.
                foreach (var c in folder.Folders)
                {
                    folderParents[nids[c]] = nid;
                    WriteFolder(c, nids[c], nids);
                }
            }

            /// <summary>
            /// Child folder NID to parent folder NID, filled during WriteFolder's recursion.
            /// </summary>
            readonly Dictionary<uint, uint> folderParents = new Dictionary<uint, uint>();

            /// <summary>
            /// AddNode for a TC: values too large for the table heap become subnodes of the table
            /// node, and the node's parent is 0.
            /// </summary>
            void AddTableNode(uint nid, List<Tc.Column> columns, List<Tc.Row> rows)
            {
                var sub = new SubnodeList();
                byte[] tc = Tc.Build(columns, rows, v => AddValueSubnode(sub, v), ndb.Ansi);
                ndb.AddNode(nid, ndb.AddData(tc), ndb.AddSubnodes(sub), 0);
            }

            /// <summary>
            /// Builds the message's PC, recipient table, attachment table and attachment PCs as
            /// blocks under one subnode list, registers the node unless unlinked, and returns the
            /// properties so the caller can copy its contents-table cells.
            /// </summary>
            List<PstProp> WriteMessage(PstMessage m, uint nid, uint folderNid)
            {
                // With reuse on, each message numbers its subnodes from 0x401 again, so two
                // messages can both hold subnode 0x803F, each in its own SLBLOCK.
                if (reuseSubnodeIds) nextSubnodeIndex = 0x401;
                var sub = new SubnodeList();
                // Names are joined with "; " per recipient type in list order; an empty result
                // leaves that display property out.
                string to = string.Join("; ", m.Recipients.Where(r => r.Type == PstRecipient.To).Select(r => r.Name));
                string cc = string.Join("; ", m.Recipients.Where(r => r.Type == PstRecipient.Cc).Select(r => r.Name));
                string bcc = string.Join("; ", m.Recipients.Where(r => r.Type == PstRecipient.Bcc).Select(r => r.Name));
                // Only the first To recipient feeds the received-by properties; with no To
                // recipient they are left out.
                PstRecipient firstTo = m.Recipients.FirstOrDefault(r => r.Type == PstRecipient.To);

                var props = new List<PstProp>();
                props.Add(PstProp.Int(0x0017, 1));                                          // PidTagImportance
                props.Add(PstProp.Str(0x001A, m.MessageClass));                             // PidTagMessageClass
                if (m.Subject != null)
                {
                    props.Add(PstProp.Str(0x0037, m.Subject));                              // PidTagSubject
                    props.Add(PstProp.Str(0x0070, m.Subject));                              // PidTagConversationTopic
                }
                props.Add(PstProp.Time(0x0039, m.SentTime));                                // PidTagClientSubmitTime
                if (firstTo != null)
                {
                    props.Add(PstProp.Str(0x0040, firstTo.Name));                           // PidTagReceivedByName
                    props.Add(PstProp.Str(0x0075, "SMTP"));                                 // PidTagReceivedByAddressType
                    props.Add(PstProp.Str(0x0076, firstTo.Email));                          // PidTagReceivedByEmailAddress
                }
                if (m.SenderName != null)
                {
                    props.Add(PstProp.Str(0x0042, m.SenderName));                           // PidTagSentRepresentingName
                    props.Add(PstProp.Str(0x0064, "SMTP"));                                 // PidTagSentRepresentingAddressType
                    props.Add(PstProp.Str(0x0065, m.SenderEmail));                          // PidTagSentRepresentingEmailAddress
                    props.Add(PstProp.Str(0x0C1A, m.SenderName));                           // PidTagSenderName
                    props.Add(PstProp.Str(0x0C1E, "SMTP"));                                 // PidTagSenderAddressType
                    props.Add(PstProp.Str(0x0C1F, m.SenderEmail));                          // PidTagSenderEmailAddress
                }
                if (bcc.Length > 0) props.Add(PstProp.Str(0x0E02, bcc));                    // PidTagDisplayBcc
                if (cc.Length > 0) props.Add(PstProp.Str(0x0E03, cc));                      // PidTagDisplayCc
                if (to.Length > 0) props.Add(PstProp.Str(0x0E04, to));                      // PidTagDisplayTo
                props.Add(PstProp.Time(0x0E06, m.SentTime));                                // PidTagMessageDeliveryTime
                props.Add(PstProp.Int(0x0E07, 0x01 | (m.Attachments.Count > 0 ? 0x10 : 0))); // PidTagMessageFlags: read, has attachment
                props.Add(PstProp.Bool(0x0E1B, m.Attachments.Count > 0));                   // PidTagHasAttachments
                if (m.Body != null) props.Add(PstProp.Str(0x1000, m.Body));                 // PidTagBody
                if (m.HtmlBody != null) props.Add(PstProp.Bin(0x1013, Encoding.UTF8.GetBytes(m.HtmlBody))); // PidTagHtml
                props.Add(PstProp.Time(0x3007, m.SentTime));                                // PidTagCreationTime
                props.Add(PstProp.Time(0x3008, m.SentTime));                                // PidTagLastModificationTime
                props.Add(PstProp.Int(0x3FDE, 65001));                                      // PidTagInternetCodepage
                // An extra property replaces any earlier one with the same id, whatever its type,
                // including an earlier entry in Properties itself; Pc.Build sorts by id later, so
                // its position does not matter.
                foreach (var p in m.Properties)
                {
                    props.RemoveAll(x => x.Id == p.Id);
                    props.Add(p);
                }

                // Recipient table (always present on a message).
                var recRows = new List<Tc.Row>();
                // Row ids are the positions 0, 1, 2... in the recipient list, not NIDs.
                for (int i = 0; i < m.Recipients.Count; i++)
                {
                    PstRecipient r = m.Recipients[i];
                    recRows.Add(new Tc.Row((uint)i, new List<PstProp>
                    {
                        PstProp.Int(0x0C15, r.Type),                 // PidTagRecipientType
                        PstProp.Int(0x0FFE, 6),                      // PidTagObjectType: MAPI_MAILUSER
                        PstProp.Str(0x3001, r.Name),
                        PstProp.Str(0x3002, "SMTP"),                 // PidTagAddressType
                        PstProp.Str(0x3003, r.Email),                // PidTagEmailAddress
                        PstProp.Int(0x3900, 0),                      // PidTagDisplayType: DT_MAILUSER
                    }));
                }
                // The recipient table is added even with no recipients; its large cell values
                // spill into the message's own subnode list.
                sub.Add(NidRecipientTable, ndb.AddData(Tc.Build(RecipientColumns, recRows, v => AddValueSubnode(sub, v), ndb.Ansi)), 0);

                // Attachments: the attachment table plus one PC subnode per attachment.
                if (m.Attachments.Count > 0)
                {
                    var attRows = new List<Tc.Row>();
                    foreach (var a in m.Attachments)
                    {
                        // Attachment NIDs come from the same counter as spilled values, with type
                        // 0x05, e.g. index 0x402 gives 0x8045.
                        uint anid = Nid(nextSubnodeIndex++, NidTypeAttachment);
                        string ext = Path.GetExtension(a.FileName);
                        var aprops = new List<PstProp>
                        {
                            PstProp.Int(0x0E20, a.Data.Length),              // PidTagAttachSize
                            PstProp.Str(0x3001, a.FileName),                 // PidTagDisplayName
                            PstProp.Bin(0x3701, a.Data),                     // PidTagAttachDataBinary
                            PstProp.Str(0x3703, ext),                        // PidTagAttachExtension
                            PstProp.Str(0x3704, a.FileName),                 // PidTagAttachFilename
                            PstProp.Int(0x3705, 1),                          // PidTagAttachMethod: afByValue
                            PstProp.Str(0x3707, a.FileName),                 // PidTagAttachLongFilename
                            PstProp.Int(0x370B, -1),                         // PidTagRenderingPosition
                            PstProp.Str(0x370E, a.MimeType),                 // PidTagAttachMimeTag
                        };
                        // A name without an extension gives an empty string, and the property is
                        // then dropped rather than written empty.
                        if (ext.Length == 0) aprops.RemoveAll(p => p.Id == 0x3703);
                        var asub = new SubnodeList();
                        // Each attachment PC has its own subnode list, so attachment data over the
                        // heap limit becomes a subnode of the attachment, not of the message.
                        byte[] apc = Pc.Build(aprops, v => AddValueSubnode(asub, v), ndb.Ansi);
                        // The attachment PC and its subnodes form a single entry in the message's
                        // subnode list.
                        sub.Add(anid, ndb.AddData(apc), ndb.AddSubnodes(asub));
                        attRows.Add(new Tc.Row(anid, new List<PstProp>
                        {
                            PstProp.Int(0x0E20, a.Data.Length),
                            PstProp.Str(0x3704, a.FileName),
                            PstProp.Int(0x3705, 1),
                            PstProp.Int(0x370B, -1),
                        }));
                    }
                    // Rows repeat four attachment properties and are keyed by attachment NID.
                    sub.Add(NidAttachmentTable, ndb.AddData(Tc.Build(AttachmentColumns, attRows, v => AddValueSubnode(sub, v), ndb.Ansi)), 0);
                }

                // PidTagMessageSize: a close estimate (the PC is built once).
                int size = props.Sum(p => p.Value.Length) + m.Attachments.Sum(a => a.Data.Length);
                // The size is the sum of the value bytes of every property so far (4 per Int, 8
                // per Time, 2 per UTF-16 character) plus each attachment's data length; the size
                // property itself is not counted.
                props.Add(PstProp.Int(0x0E08, size));

                // Built last, after all table and attachment spills, because its own spilled
                // values join the same list that AddSubnodes turns into one SLBLOCK next.
                byte[] pc = Pc.Build(props, v => AddValueSubnode(sub, v), ndb.Ansi);
                // Block ids are taken here even for unlinked messages, so their blocks stay in the
                // file with no node referring to them.
                ulong bidPc = ndb.AddData(pc);
                ulong bidSub = ndb.AddSubnodes(sub);
                // This only records the BID; Serialize overwrites that block's whole slot after
                // writing it, trailer included.
                if (m.Damaged)
                    ndb.Damage(bidPc);
                // Unlinked messages get no NBT entry, so only their blocks remain.
                if (!m.Unlinked)
                    ndb.AddNode(nid, bidPc, bidSub, folderNid);
                return props;
            }

            static Tc.Column C(uint tag) { return new Tc.Column(tag); }

            /// <summary>
            /// Tc.Build adds the row id and row version columns in front of these.
            /// </summary>
            static readonly List<Tc.Column> HierarchyColumns = new List<Tc.Column>
            {
                C(0x3001001F), C(0x36020003), C(0x36030003), C(0x360A000B), C(0x3613001F),
            };
            /// <summary>
            /// WriteFolder copies only message properties whose full tag equals one of these, so a
            /// property with this id but another type gets no cell.
            /// </summary>
            static readonly List<Tc.Column> ContentsColumns = new List<Tc.Column>
            {
                C(0x00170003), C(0x001A001F), C(0x0037001F), C(0x00390040), C(0x0042001F),
                C(0x0E03001F), C(0x0E04001F), C(0x0E060040), C(0x0E070003), C(0x0E080003),
            };
            static readonly List<Tc.Column> AssocColumns = new List<Tc.Column>
            {
                C(0x001A001F), C(0x0E070003),
            };
            /// <summary>
            /// Tags here must match the types of the row cells, as Tc.Build finds a cell by its
            /// full tag.
            /// </summary>
            static readonly List<Tc.Column> AttachmentColumns = new List<Tc.Column>
            {
                C(0x0E200003), C(0x3704001F), C(0x37050003), C(0x370B0003),
            };
            static readonly List<Tc.Column> RecipientColumns = new List<Tc.Column>
            {
                C(0x0C150003), C(0x0FFE0003), C(0x3001001F), C(0x3002001F), C(0x3003001F), C(0x39000003),
            };
        }

        #endregion

        #region LTP layer: heap-on-node, BTH, PC, TC

        /// <summary>Largest value kept in a heap allocation ([MS-PST] 2.3.3.3: 3580 bytes).</summary>
        const int MaxHeapValue = 3580;
        /// <summary>
        /// 8176 data bytes plus the 16-byte Unicode trailer round up to exactly 8192, and with the
        /// 12-byte ANSI trailer they round up to 8192 as well.
        /// </summary>
        const int MaxBlockData = 8176;

        /// <summary>A heap-on-node in one block: HNHDR, allocations, HNPAGEMAP at the end.</summary>
        sealed class Heap
        {
            /// <summary>
            /// Client signature byte: 0xBC for a PC, 0x7C for a TC.
            /// </summary>
            readonly byte clientSig;
            /// <summary>
            /// Allocations are held by reference, so callers can fill an array after Add, as Pc and
            /// Tc do with headers, records and TCINFO, and Build still writes the final bytes.
            /// </summary>
            readonly List<byte[]> allocs = new List<byte[]>();

            public Heap(byte clientSig) { this.clientSig = clientSig; }

            /// <summary>Adds an allocation and returns its HID (hidType 0, index from 1, block 0).</summary>
            public uint Add(byte[] data)
            {
                allocs.Add(data);
                // The first allocation is HID 0x20, the second 0x40, and so on; hidType and block
                // index stay 0 because the heap is one block.
                return (uint)allocs.Count << 5;
            }

            /// <summary>
            /// Predicts Build's length with extra allocations: allocations of 8 and 80 bytes and
            /// nothing extra give 12 + 88 = 100, then 4 + 2 × 3 = 110 bytes.
            /// </summary>
            public int SizeWith(int extraAllocs, int extraBytes)
            {
                int data = 12 + allocs.Sum(a => a.Length) + extraBytes;
                // The same padding to an even length that Build adds before the page map.
                data += data & 1;
                return data + 4 + 2 * (allocs.Count + extraAllocs + 1);
            }

            /// <summary>
            /// Layout: the 12-byte HNHDR, allocations back to back, one pad byte if the length is
            /// odd, then the page map with cAlloc, cFree 0 and cAlloc + 1 offsets, the last marking
            /// where the final allocation ends.
            /// </summary>
            public byte[] Build(uint hidUserRoot)
            {
                var ms = new MemoryStream();
                var bw = new BinaryWriter(ms);
                bw.Write((ushort)0);             // ibHnpm, set below
                bw.Write((byte)0xEC);            // bSig
                bw.Write(clientSig);             // bClientSig
                bw.Write(hidUserRoot);
                bw.Write(0u);                    // rgbFillLevel
                var ib = new List<ushort>();
                foreach (var a in allocs)
                {
                    ib.Add((ushort)ms.Position);
                    bw.Write(a);
                }
                ib.Add((ushort)ms.Position);
                if ((ms.Position & 1) != 0) bw.Write((byte)0);
                // The page-map offset is known only now, so the first two bytes are patched in the
                // array below.
                ushort ibHnpm = (ushort)ms.Position;
                bw.Write((ushort)allocs.Count);  // cAlloc
                bw.Write((ushort)0);             // cFree
                foreach (var o in ib) bw.Write(o);
                byte[] result = ms.ToArray();
                Buffer.BlockCopy(BitConverter.GetBytes(ibHnpm), 0, result, 0, 2);
                // Pc.Build moves values out beforehand so its heap stays under this limit.
                if (result.Length > MaxBlockData)
                    throw new InvalidOperationException("heap larger than one block");
                return result;
            }
        }

        /// <summary>ANSI files hold strings as PT_STRING8 in the system code page.</summary>
        static PstProp ForLayout(PstProp p, bool ansi)
        {
            // Only PtString values in ANSI files change; everything else is returned as the same
            // instance.
            if (!ansi || p.Type != PstProp.PtString)
                return p;
            // Text is decoded from UTF-16 and re-encoded in code page 1252, so characters missing
            // from that code page become the encoding's replacement character.
            return new PstProp(p.Id, PstProp.PtString8, Encoding.GetEncoding(1252).GetBytes(Encoding.Unicode.GetString(p.Value)));
        }

        static uint TagForLayout(uint tag, bool ansi)
        {
            // The same swap for column tags, so ANSI string columns carry the type the cells now
            // have: 0x3001001F becomes 0x3001001E.
            return ansi && (tag & 0xFFFF) == PstProp.PtString ? (tag & 0xFFFF0000) | PstProp.PtString8 : tag;
        }

        /// <summary>
        /// hidRoot 0 means the tree has no records, as for a PC with no properties or a TC with no
        /// rows.
        /// </summary>
        static byte[] BthHeader(byte cbKey, byte cbEnt, uint hidRoot)
        {
            var b = new byte[8];
            b[0] = 0xB5;
            b[1] = cbKey;
            b[2] = cbEnt;
            b[3] = 0;                            // bIdxLevels: records only
            Buffer.BlockCopy(BitConverter.GetBytes(hidRoot), 0, b, 4, 4);
            return b;
        }

        /// <summary>Property context: a BTH of (wPropId, wPropType, dwValueHnid) records.</summary>
        static class Pc
        {
            /// <summary>
            /// Sorts properties by id, reserves the header and record allocations first so they get
            /// HIDs 0x20 and 0x40, decides which values leave the heap, then fills the records and
            /// header in place.
            /// </summary>
            public static byte[] Build(List<PstProp> props, Func<byte[], uint> toSubnode, bool ansi)
            {
                // OrderBy is stable, so two properties with one id both stay, in input order.
                props = props.Select(p => ForLayout(p, ansi)).OrderBy(p => p.Id).ToList();
                var heap = new Heap(0xBC);
                byte[] header = new byte[8];
                heap.Add(header);                                     // hid 0x20
                byte[] records = new byte[props.Count * 8];
                // With no properties there is no record allocation and the header's hidRoot is 0.
                uint hidRecords = props.Count > 0 ? heap.Add(records) : 0;   // hid 0x40

                // Values that go into the heap, largest moved out first when the block would overflow.
                var external = new HashSet<PstProp>(props.Where(p => !p.IsInline && p.Value.Length > MaxHeapValue));
                // Only variable-size values need heap space; inline ones live in the records
                // themselves.
                var inHeap = props.Where(p => !p.IsInline && !external.Contains(p)).ToList();
                // Worked case: three 3000-byte strings with header and records (8 + 24) give 12 +
                // 32 + 9000 = 9044, plus 4 + 2 × 6 = 9060 > 8176, so one moves out and the new
                // estimate, 6058, fits. Among equal sizes the first in id order leaves first.
                while (heap.SizeWith(inHeap.Count, inHeap.Sum(p => p.Value.Length)) > MaxBlockData)
                {
                    PstProp big = inHeap.OrderByDescending(p => p.Value.Length).First();
                    inHeap.Remove(big);
                    external.Add(big);
                }

                // Records follow the sorted order, so the BTH keys (property ids) ascend.
                for (int i = 0; i < props.Count; i++)
                {
                    PstProp p = props[i];
                    uint hnid;
                    if (p.IsInline)
                        hnid = BitConverter.ToUInt32(Pad4(p.Value), 0);
                    else if (external.Contains(p))
                        hnid = toSubnode(p.Value);
                    else
                        hnid = heap.Add(p.Value);
                    // Record layout: wPropId, wPropType, dwValueHnid; the type is the layout's,
                    // PtString8 in ANSI files.
                    Buffer.BlockCopy(BitConverter.GetBytes(p.Id), 0, records, i * 8, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(p.Type), 0, records, i * 8 + 2, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(hnid), 0, records, i * 8 + 4, 4);
                }
                Buffer.BlockCopy(BthHeader(2, 6, hidRecords), 0, header, 0, 8);
                // hidUserRoot 0x20 is the BTH header, the first allocation.
                return heap.Build(0x20);
            }

            /// <summary>
            /// Inline values fill four bytes: shorter ones are zero-padded, longer ones cut off.
            /// </summary>
            static byte[] Pad4(byte[] v)
            {
                var b = new byte[4];
                Buffer.BlockCopy(v, 0, b, 0, Math.Min(4, v.Length));
                return b;
            }
        }

        /// <summary>
        /// Table context. Heap allocations in the order Outlook writes them: row-index BTH header
        /// (0x20), TCINFO (0x40, hidUserRoot), row-index records (0x60), row matrix, then values.
        /// </summary>
        internal static class Tc
        {
            /// <summary>
            /// Ib and IBit are set during Build; Size follows the tag's type through RowSize.
            /// </summary>
            internal sealed class Column
            {
                public uint Tag;
                public ushort Type { get { return (ushort)(Tag & 0xFFFF); } }
                public int Size { get { return PstProp.RowSize(Type); } }
                public ushort Ib;
                public byte IBit;
                public Column(uint tag) { Tag = tag; }
            }

            /// <summary>
            /// RowId is the row's key in the row index: a NID for folder and message tables, a list
            /// position for recipients.
            /// </summary>
            internal sealed class Row
            {
                public uint RowId;
                public List<PstProp> Cells;
                public Row(uint rowId, List<PstProp> cells) { RowId = rowId; Cells = cells; }
            }

            /// <summary>
            /// Builds the TC in one heap: lays out columns, reserves allocations in a fixed order,
            /// fills each row's cells and existence bits, writes the row index, then completes the
            /// BTH header and TCINFO in place.
            /// </summary>
            public static byte[] Build(List<Column> userColumns, List<Row> rows, Func<byte[], uint> toSubnode, bool ansi)
            {
                // TCROWID: dwRowIndex is 4 bytes in Unicode files, 2 in ANSI ones.
                int cbRowIndex = ansi ? 2 : 4;
                // Cells and columns are converted on new lists, so the caller's rows and the
                // static column templates are left unchanged.
                rows = rows.Select(r => new Row(r.RowId, r.Cells.Select(c => ForLayout(c, ansi)).ToList())).ToList();
                userColumns = userColumns.Select(c => new Column(TagForLayout(c.Tag, ansi))).ToList();
                // Row layout: PidTagLtpRowId at 0, PidTagLtpRowVer at 4, then 8-, 4-, 2-, 1-byte columns, then the CEB.
                var cols = new List<Column> { new Column(0x67F20003), new Column(0x67F30003) };
                // OrderByDescending is stable, so columns of one size keep template order:
                // HierarchyColumns puts 0x3001, 0x3602, 0x3603, 0x3613 at 8, 12, 16, 20 and the
                // bool at 24, after row id at 0 and row version at 4.
                cols.AddRange(userColumns.Select(c => new Column(c.Tag)).OrderByDescending(c => c.Size == 8 ? 8 : c.Size));
                // ib walks across the row; ends record where the groups of 4-or-more-byte and
                // 2-or-more-byte columns stop.
                int ib = 0;
                int[] ends = new int[3];
                for (int i = 0; i < cols.Count; i++)
                {
                    cols[i].Ib = (ushort)ib;
                    cols[i].IBit = (byte)i;
                    ib += cols[i].Size;
                    if (cols[i].Size >= 4) ends[0] = ib;
                    if (cols[i].Size >= 2) ends[1] = ib;
                    ends[2] = ib;
                }
                // For HierarchyColumns: tci4b = 24, tci2b = 24, tci1b = 25.
                int tci4b = ends[0], tci2b = Math.Max(ends[0], ends[1]), tci1b = ib;
                // Cells plus one existence bit per column: HierarchyColumns' seven columns need
                // one byte, so 25 + 1 = 26; ContentsColumns give 8 + 2 × 8 + 8 × 4 = 56 bytes of
                // cells and twelve columns need two bytes, so 58.
                int rowSize = tci1b + (cols.Count + 7) / 8;

                var heap = new Heap(0x7C);
                byte[] bthHeader = new byte[8];
                heap.Add(bthHeader);                                                    // 0x20
                // TCINFO lists column descriptors sorted by tag, while the row offsets come from
                // the size order above.
                var descs = cols.OrderBy(c => c.Tag).ToList();
                byte[] tcinfo = new byte[22 + 8 * descs.Count];
                // Allocation order fixes the HIDs: BTH header 0x20, TCINFO 0x40, row index 0x60,
                // row matrix 0x80 when it fits; hidRowIndex in TCINFO below relies on the header
                // being 0x20.
                uint hidTcInfo = heap.Add(tcinfo);                                      // 0x40
                byte[] index = new byte[rows.Count * (4 + cbRowIndex)];
                // Each index record is the 4-byte row id followed by the row's position, 4 bytes
                // in Unicode and 2 in ANSI.
                uint hidIndex = rows.Count > 0 ? heap.Add(index) : 0;                  // 0x60
                byte[] matrix = new byte[rows.Count * rowSize];
                uint hnidRows = 0;
                // A matrix over 3580 bytes leaves hnidRows 0 here and is spilled after the rows
                // are filled, since AddData copies the parts of anything larger than one block at
                // once.
                if (rows.Count > 0)
                    hnidRows = matrix.Length <= MaxHeapValue ? heap.Add(matrix) : 0;    // 0x80 (else subnode, below)

                // The index goes in row-id order while the matrix keeps input order; each index
                // record points at a matrix position.
                var sorted = rows.OrderBy(r => r.RowId).ToList();
                for (int r = 0; r < rows.Count; r++)
                {
                    Row row = rows[r];
                    int baseOff = r * rowSize;
                    var ceb = new byte[(cols.Count + 7) / 8];
                    // Row id and row version are written for every row; a user column with no cell
                    // or an empty value is skipped, leaving zero bytes and a clear existence bit.
                    foreach (Column c in cols)
                    {
                        byte[] cell = null;
                        if (c.Tag == 0x67F20003) cell = BitConverter.GetBytes(row.RowId);
                        else if (c.Tag == 0x67F30003) cell = BitConverter.GetBytes(1);
                        else
                        {
                            PstProp p = row.Cells.FirstOrDefault(x => x.Tag == c.Tag);
                            if (p == null || p.Value.Length == 0) continue;
                            // Variable types hold a 4-byte HNID: a heap HID up to 3580 bytes, else
                            // a subnode NID. These allocations follow the matrix, so with the
                            // matrix in the heap their HIDs start at 0xA0.
                            if (c.Type == PstProp.PtString || c.Type == PstProp.PtString8 || c.Type == PstProp.PtBinary)
                                cell = BitConverter.GetBytes(p.Value.Length <= MaxHeapValue ? heap.Add(p.Value) : toSubnode(p.Value));
                            else
                                cell = p.Value;
                        }
                        // Fixed values are cut to the column width, e.g. a PtBool's four bytes
                        // leave one byte in the row.
                        Buffer.BlockCopy(cell, 0, matrix, baseOff + c.Ib, Math.Min(cell.Length, c.Size));
                        // Bits go high bit first: the column at IBit 9 sets 0x40 in the second
                        // byte.
                        ceb[c.IBit / 8] |= (byte)(0x80 >> (c.IBit % 8));
                    }
                    Buffer.BlockCopy(ceb, 0, matrix, baseOff + tci1b, ceb.Length);
                }
                for (int r = 0; r < sorted.Count; r++)
                {
                    int o = r * (4 + cbRowIndex);
                    Buffer.BlockCopy(BitConverter.GetBytes(sorted[r].RowId), 0, index, o, 4);
                    // The position is written with cbRowIndex bytes of the int; IndexOf compares
                    // by reference, so each row finds its own slot even when row ids repeat.
                    Buffer.BlockCopy(BitConverter.GetBytes(rows.IndexOf(sorted[r])), 0, index, o + 4, cbRowIndex);
                }
                // An empty table gets no matrix at all and hnidRows stays 0.
                if (rows.Count > 0 && hnidRows == 0)
                    hnidRows = toSubnode(matrix);

                // Row-index BTH: 4-byte keys and cbRowIndex-byte data, rooted at the index
                // records, or 0 with no rows.
                Buffer.BlockCopy(BthHeader(4, (byte)cbRowIndex, hidIndex), 0, bthHeader, 0, 8);
                tcinfo[0] = 0x7C;
                tcinfo[1] = (byte)cols.Count;
                Buffer.BlockCopy(BitConverter.GetBytes((ushort)tci4b), 0, tcinfo, 2, 2);
                Buffer.BlockCopy(BitConverter.GetBytes((ushort)tci2b), 0, tcinfo, 4, 2);
                Buffer.BlockCopy(BitConverter.GetBytes((ushort)tci1b), 0, tcinfo, 6, 2);
                // The fourth offset is the full row size, where the existence bits end.
                Buffer.BlockCopy(BitConverter.GetBytes((ushort)rowSize), 0, tcinfo, 8, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(0x20u), 0, tcinfo, 10, 4);          // hidRowIndex
                Buffer.BlockCopy(BitConverter.GetBytes(hnidRows), 0, tcinfo, 14, 4);       // hnidRows
                // hidIndex (deprecated) stays 0
                for (int i = 0; i < descs.Count; i++)
                {
                    int o = 22 + i * 8;
                    Buffer.BlockCopy(BitConverter.GetBytes(descs[i].Tag), 0, tcinfo, o, 4);
                    Buffer.BlockCopy(BitConverter.GetBytes(descs[i].Ib), 0, tcinfo, o + 4, 2);
                    tcinfo[o + 6] = (byte)descs[i].Size;
                    tcinfo[o + 7] = descs[i].IBit;
                }
                // hidUserRoot is TCINFO (0x40), the table's entry point.
                return heap.Build(hidTcInfo);
            }
        }

        #endregion

        #region NDB layer: blocks, subnodes, B-tree pages, header

        /// <summary>
        /// (nid, bidData, bidSub) entries collected while a node's PC, tables and attachments are
        /// built; AddSubnodes sorts them into one SLBLOCK.
        /// </summary>
        sealed class SubnodeList
        {
            public readonly List<Tuple<uint, ulong, ulong>> Entries = new List<Tuple<uint, ulong, ulong>>();
            public void Add(uint nid, ulong bidData, ulong bidSub) { Entries.Add(Tuple.Create(nid, bidData, bidSub)); }
        }

        /// <summary>
        /// Data as AddData received it, not yet encoded; Ib is set during Serialize's placement.
        /// </summary>
        sealed class Block
        {
            public ulong Bid;
            public byte[] Data;
            public long Ib;
        }

        /// <summary>
        /// One NBT leaf entry; Serialize sorts these by nid before building the B-tree.
        /// </summary>
        sealed class NbtEntry
        {
            public uint Nid;
            public ulong BidData, BidSub;
            public uint NidParent;
        }

        /// <summary>
        /// A B-tree page; FirstKey, Bid and Ib become this page's BTENTRY in its parent.
        /// </summary>
        sealed class Page
        {
            public byte Type;         // 0x80 BBT, 0x81 NBT
            public byte Level;
            /// <summary>
            /// Entry size in bytes; WritePage also derives cEntMax from it.
            /// </summary>
            public int CbEnt;
            public List<byte[]> Entries;
            public ulong FirstKey;
            public ulong Bid;
            public long Ib;
        }

        /// <summary>
        /// Collects blocks and nodes in memory; nothing is placed until Serialize, which must run
        /// after the last AddData, AddSubnodes and AddNode.
        /// </summary>
        sealed class Ndb
        {
            /// <summary>
            /// An AMap page every 0x3E000 bytes from 0x4400 and a PMap every 0x1F0000 from 0x4600;
            /// each AMap bit covers 64 bytes, and 496 bytes × 8 bits × 64 = 0x3E000 is one AMap's
            /// range.
            /// </summary>
            const long FirstAMap = 0x4400, AMapInterval = 0x3E000, FirstPMap = 0x4600, PMapInterval = 0x1F0000;
            const int PageSize = 512;
            /// <summary>
            /// Blocks are placed in the file in the order they were added.
            /// </summary>
            readonly List<Block> blocks = new List<Block>();
            readonly List<NbtEntry> nodes = new List<NbtEntry>();
            /// <summary>
            /// BIDs of blocks to overwrite after they are written, set through Damage.
            /// </summary>
            readonly HashSet<ulong> damaged = new HashSet<ulong>();
            readonly byte cryptMethod;
            /// <summary>ANSI: 32-bit ids, 12-byte block and page trailers, smaller entries.</summary>
            public readonly bool Ansi;
            /// <summary>
            /// Width of ids on disk: 8 bytes in Unicode files, 4 in ANSI ones.
            /// </summary>
            readonly int idSize;

            public Ndb(byte cryptMethod, bool ansi)
            {
                this.cryptMethod = cryptMethod;
                Ansi = ansi;
                idSize = ansi ? 4 : 8;
            }

            /// <summary>Writes an id (BID, IB, NID in subnode entries) in the layout's width.</summary>
            void PutId(byte[] to, int offset, ulong v)
            {
                // Copies the first idSize bytes of the 8-byte value, its low bytes on a
                // little-endian machine, so ANSI files keep only the low 32 bits of an id.
                Buffer.BlockCopy(BitConverter.GetBytes(v), 0, to, offset, idSize);
            }

            public void Damage(ulong bid) { damaged.Add(bid); }
            /// <summary>
            /// Both counters start at 1, so the first block id is 4, or 6 if that block is
            /// internal.
            /// </summary>
            ulong nextBidIndex = 1;
            ulong nextPageBid = 1;

            /// <summary>
            /// Block ids step by 4; bit 1 marks XBLOCKs and SLBLOCKs, which WriteBlock leaves
            /// unencoded.
            /// </summary>
            ulong NewBid(bool internalBlock)
            {
                return (nextBidIndex++ << 2) | (internalBlock ? 2UL : 0UL);
            }

            /// <summary>Stores data as one block, or as an XBLOCK over several when larger than a block.</summary>
            public ulong AddData(byte[] data)
            {
                // Up to 8176 bytes: one block holding this array by reference.
                if (data.Length <= MaxBlockData)
                {
                    var b = new Block { Bid = NewBid(false), Data = data };
                    blocks.Add(b);
                    return b.Bid;
                }
                // Larger data is cut into 8176-byte parts: 20000 bytes become 8176, 8176 and 3648,
                // each its own block, plus an XBLOCK listing their BIDs with lcbTotal 20000; the
                // parts take their BIDs before the XBLOCK.
                var bids = new List<ulong>();
                for (int o = 0; o < data.Length; o += MaxBlockData)
                {
                    var part = new byte[Math.Min(MaxBlockData, data.Length - o)];
                    Buffer.BlockCopy(data, o, part, 0, part.Length);
                    bids.Add(AddData(part));
                }
                var x = new byte[8 + idSize * bids.Count];
                x[0] = 0x01;                                                   // btype XBLOCK
                x[1] = 0x01;                                                   // cLevel
                Buffer.BlockCopy(BitConverter.GetBytes((ushort)bids.Count), 0, x, 2, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(data.Length), 0, x, 4, 4);  // lcbTotal
                for (int i = 0; i < bids.Count; i++)
                    PutId(x, 8 + idSize * i, bids[i]);
                var xb = new Block { Bid = NewBid(true), Data = x };
                blocks.Add(xb);
                return xb.Bid;
            }

            /// <summary>An SLBLOCK (level 0) over the entries sorted by nid; 0 when there are none.</summary>
            public ulong AddSubnodes(SubnodeList list)
            {
                // No entries give BID 0, meaning the node has no subnodes.
                if (list.Entries.Count == 0) return 0;
                var entries = list.Entries.OrderBy(e => e.Item1).ToList();
                // Unicode: 8-byte header (with dwPadding), SLENTRY 24; ANSI: 4-byte header, SLENTRY 12.
                int head = Ansi ? 4 : 8, cbEntry = 3 * idSize;
                // A Unicode entry is nid, bidData and bidSub at 8 bytes each, so three entries
                // make 8 + 72 = 80 bytes.
                var s = new byte[head + cbEntry * entries.Count];
                s[0] = 0x02;                                                   // btype SLBLOCK
                s[1] = 0x00;                                                   // cLevel
                Buffer.BlockCopy(BitConverter.GetBytes((ushort)entries.Count), 0, s, 2, 2);
                for (int i = 0; i < entries.Count; i++)
                {
                    PutId(s, head + cbEntry * i, entries[i].Item1);
                    PutId(s, head + cbEntry * i + idSize, entries[i].Item2);
                    PutId(s, head + cbEntry * i + 2 * idSize, entries[i].Item3);
                }
                var b = new Block { Bid = NewBid(true), Data = s };
                blocks.Add(b);
                return b.Bid;
            }

            /// <summary>
            /// Nodes are only listed here; Serialize builds the NBT from the whole list in nid
            /// order.
            /// </summary>
            public void AddNode(uint nid, ulong bidData, ulong bidSub, uint nidParent)
            {
                nodes.Add(new NbtEntry { Nid = nid, BidData = bidData, BidSub = bidSub, NidParent = nidParent });
            }

            /// <summary>
            /// True at 0x4400, 0x42400, ... for AMaps and 0x4600, 0x1F4600, ... for PMaps.
            /// </summary>
            static bool IsMapPage(long ib)
            {
                return (ib >= FirstAMap && (ib - FirstAMap) % AMapInterval == 0)
                    || (ib >= FirstPMap && (ib - FirstPMap) % PMapInterval == 0);
            }

            /// <summary>Next free offset at or after pos for size bytes, stepping over map pages.</summary>
            static long Place(long pos, int size, int align)
            {
                // Retries until a slot overlaps no map page.
                while (true)
                {
                    // Worked case: 0x43F0 rounded to 64 is 0x4400, an AMap, so the next try is
                    // 0x4600, a PMap, then 0x4800, which is free.
                    pos = (pos + align - 1) / align * align;
                    long clash = -1;
                    // Checks every 512-byte page from the one holding pos through the last one the
                    // slot touches.
                    for (long p = pos / PageSize * PageSize; p < pos + size; p += PageSize)
                        if (IsMapPage(p)) { clash = p; break; }
                    if (clash < 0) return pos;
                    pos = clash + PageSize;
                }
            }

            int TrailerSize { get { return Ansi ? 12 : 16; } }

            /// <summary>
            /// Data plus trailer, rounded up to 64: 100 bytes take 128 in both layouts, 8176 take
            /// 8192.
            /// </summary>
            int BlockSize(int cb) { return (cb + TrailerSize + 63) / 64 * 64; }

            /// <summary>
            /// Places blocks, then NBT pages, then BBT pages, sizes the file to whole AMap ranges,
            /// writes blocks, pages and maps, and writes the header last because its CRCs must
            /// cover the finished fields.
            /// </summary>
            public byte[] Serialize()
            {
                // Blocks start at 0x4800, past the header area and the first AMap and PMap pages.
                long pos = 0x4800;
                foreach (Block b in blocks)
                {
                    // Placement is sequential: each block takes the next 64-aligned offset after
                    // the previous slot that overlaps no map page.
                    b.Ib = Place(pos, BlockSize(b.Data.Length), 64);
                    pos = b.Ib + BlockSize(b.Data.Length);
                }

                // B-trees over the nodes and the blocks.
                // NBTENTRY: nid, bidData, bidSub, nidParent (Unicode 32 bytes, ANSI 16).
                var nbtLeaves = nodes.OrderBy(n => n.Nid).Select(n =>
                {
                    var e = new byte[Ansi ? 16 : 32];
                    PutId(e, 0, n.Nid);
                    PutId(e, idSize, n.BidData);
                    PutId(e, 2 * idSize, n.BidSub);
                    Buffer.BlockCopy(BitConverter.GetBytes(n.NidParent), 0, e, 3 * idSize, 4);
                    return Tuple.Create((ulong)n.Nid, e);
                }).ToList();
                // BBTENTRY: BREF (bid, ib), cb, cRef (Unicode 24 bytes with padding, ANSI 12).
                var bbtLeaves = blocks.OrderBy(b => b.Bid).Select(b =>
                {
                    var e = new byte[Ansi ? 12 : 24];
                    PutId(e, 0, b.Bid);
                    PutId(e, idSize, (ulong)b.Ib);
                    Buffer.BlockCopy(BitConverter.GetBytes((ushort)b.Data.Length), 0, e, 2 * idSize, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes((ushort)1), 0, e, 2 * idSize + 2, 2);   // cRef
                    return Tuple.Create(b.Bid, e);
                }).ToList();
                var pages = new List<Page>();
                // Entries per leaf follow from entry size: Unicode 488 / 32 = 15 NBT and 488 / 24
                // = 20 BBT, ANSI 496 / 16 = 31 and 496 / 12 = 41; the first leaf's length sets
                // this, so both lists must be non-empty.
                Page nbtRoot = BuildTree(0x81, nbtLeaves, EntriesSize / nbtLeaves[0].Item2.Length, pages, ref pos);
                Page bbtRoot = BuildTree(0x80, bbtLeaves, EntriesSize / bbtLeaves[0].Item2.Length, pages, ref pos);

                // The file ends where the last AMap's range ends.
                long amapCount = (pos - FirstAMap + AMapInterval - 1) / AMapInterval;
                // Worked case: pages ending at 0x10000 give (0x10000 − 0x4400 + 0x3DFFF) / 0x3E000
                // = 1 AMap and an end of file at 0x42400.
                if (amapCount < 1) amapCount = 1;
                long eof = FirstAMap + amapCount * AMapInterval;
                // 128 AMaps cover 128 × 0x3E000 = 0x1F00000 bytes, so an image that would end past
                // 0x1F04400 throws.
                if (amapCount > 128)
                    throw new NotSupportedException("files past the first 128 AMaps (FMap pages) are not written");
                // The whole image is one array, and unused space stays zero.
                var file = new byte[eof];

                foreach (Block b in blocks)
                {
                    // Damaged blocks are first written normally, then their whole slot, trailer
                    // included, is overwritten with 0x5A xor the low byte of each offset.
                    WriteBlock(file, b, cryptMethod);
                    if (damaged.Contains(b.Bid))
                        for (long i = b.Ib; i < b.Ib + BlockSize(b.Data.Length); i++)
                            file[i] = (byte)(0x5A ^ i);
                }
                // Pages come after the blocks, and Place kept both clear of map pages, so nothing
                // written here overlaps.
                foreach (Page p in pages)
                    WritePage(file, p);

                // PMap (deprecated; all bits set) and the AMaps (one bit a 64-byte unit, set when used).
                var pmap = new byte[MapBytes];
                // All PMap bits set; one PMap is written at each PMap offset below the end of
                // file.
                for (int i = 0; i < pmap.Length; i++) pmap[i] = 0xFF;
                for (long p = FirstPMap; p < eof; p += PMapInterval)
                    WriteMapPage(file, p, 0x83, pmap);
                // Total free bytes over all AMaps: 64 for every clear bit.
                long free = 0;
                for (long a = 0; a < amapCount; a++)
                {
                    long start = FirstAMap + a * AMapInterval;
                    var bits = new byte[MapBytes];
                    // Marks the AMap page itself, every PMap, every block slot and every page;
                    // MarkUsed ignores whatever lies outside this AMap's range.
                    MarkUsed(bits, start, start, PageSize);
                    for (long p = FirstPMap; p < eof; p += PMapInterval) MarkUsed(bits, start, p, PageSize);
                    foreach (Block b in blocks) MarkUsed(bits, start, b.Ib, BlockSize(b.Data.Length));
                    foreach (Page p in pages) MarkUsed(bits, start, p.Ib, PageSize);
                    foreach (byte x in bits)
                        for (int k = 0; k < 8; k++)
                            if ((x & (0x80 >> k)) == 0) free += 64;
                    WriteMapPage(file, start, 0x84, bits);
                }

                // ibAMapLast is the start of the last AMap, e.g. 0x4400 when there is only one.
                WriteHeader(file, eof, FirstAMap + (amapCount - 1) * AMapInterval, free, nbtRoot, bbtRoot);
                return file;
            }

            /// <summary>
            /// Unit = (ib − amapStart) / 64, high bit first: a block at 0x4800 under the AMap at
            /// 0x4400 is unit 16, byte 2, mask 0x80.
            /// </summary>
            static void MarkUsed(byte[] bits, long amapStart, long ib, int size)
            {
                for (long u = ib; u < ib + size; u += 64)
                {
                    long unit = (u - amapStart) / 64;
                    if (u < amapStart || unit >= bits.Length * 8) continue;
                    bits[unit / 8] |= (byte)(0x80 >> (int)(unit % 8));
                }
            }

            /// <summary>Bytes of entries in a B-tree page; bytes of map bits in an AMap/PMap page.</summary>
            int EntriesSize { get { return Ansi ? 496 : 488; } }
            /// <summary>
            /// Map bytes before the trailer in an AMap or PMap page.
            /// </summary>
            const int MapBytes = 496;

            /// <summary>
            /// Builds leaves of leafMax entries, then parent levels of BTENTRYs until one page
            /// remains, the root the header points to.
            /// </summary>
            Page BuildTree(byte type, List<Tuple<ulong, byte[]>> entries, int leafMax, List<Page> pages, ref long pos)
            {
                // BTENTRY: btkey, BREF (Unicode 24 bytes, ANSI 12).
                int cbBt = 3 * idSize, maxBt = EntriesSize / cbBt;
                var level = new List<Page>();
                // The i == 0 test forces one leaf even when there are no entries.
                for (int i = 0; i == 0 || i < entries.Count; i += leafMax)
                    level.Add(NewPage(type, 0, entries.Skip(i).Take(leafMax).ToList(), pages, ref pos));
                byte lvl = 0;
                // Worked case: 100 Unicode NBT entries make 7 leaves (six of 15, one of 10), and
                // one level-1 page holds all 7, so 8 pages with the root at level 1.
                while (level.Count > 1)
                {
                    lvl++;
                    var up = new List<Page>();
                    for (int i = 0; i < level.Count; i += maxBt)
                    {
                        var children = level.Skip(i).Take(maxBt).Select(c =>
                        {
                            var e = new byte[cbBt];
                            // BTENTRY: the child's first key, BID and offset, each idSize wide.
                            PutId(e, 0, c.FirstKey);
                            PutId(e, idSize, c.Bid);
                            PutId(e, 2 * idSize, (ulong)c.Ib);
                            return Tuple.Create(c.FirstKey, e);
                        }).ToList();
                        up.Add(NewPage(type, lvl, children, pages, ref pos));
                    }
                    level = up;
                }
                return level[0];
            }

            /// <summary>
            /// Pages take their own BID sequence (4, 8, 12, ...) and 512-aligned slots from Place,
            /// after all blocks.
            /// </summary>
            Page NewPage(byte type, byte lvl, List<Tuple<ulong, byte[]>> entries, List<Page> pages, ref long pos)
            {
                var p = new Page
                {
                    Type = type,
                    Level = lvl,
                    Entries = entries.Select(e => e.Item2).ToList(),
                    CbEnt = entries.Count > 0 ? entries[0].Item2.Length : (type == 0x81 ? 4 : 3) * idSize,
                    FirstKey = entries.Count > 0 ? entries[0].Item1 : 0,
                    Bid = nextPageBid++ << 2,
                    Ib = Place(pos, PageSize, PageSize),
                };
                pos = p.Ib + PageSize;
                pages.Add(p);
                return p;
            }

            /// <summary>
            /// Encodes data blocks (BID bit 1 clear) for the file's crypt method, copies the bytes
            /// to the block's offset and writes the trailer at the end of the 64-byte-rounded slot.
            /// </summary>
            void WriteBlock(byte[] file, Block b, byte cryptMethod)
            {
                // Only external (data) blocks are encoded; XBLOCKs and SLBLOCKs are stored as they are.
                byte[] data = (b.Bid & 2) == 0 ? Encode(b.Data, b.Bid, cryptMethod) : b.Data;
                int size = BlockSize(data.Length);
                Buffer.BlockCopy(data, 0, file, (int)b.Ib, data.Length);
                // BLOCKTRAILER: cb, wSig, then dwCRC and bid (Unicode) or bid and dwCRC (ANSI).
                int t = (int)b.Ib + size - TrailerSize;
                // The CRC and the size describe the stored, encoded bytes.
                byte[] crc = BitConverter.GetBytes(Crc(data, 0, data.Length));
                Buffer.BlockCopy(BitConverter.GetBytes((ushort)data.Length), 0, file, t, 2);
                // Mixes offset and BID through ComputeSig: block BID 4 at 0x4800 gives 0x4804.
                Buffer.BlockCopy(BitConverter.GetBytes(ComputeSig(b.Ib, b.Bid)), 0, file, t + 2, 2);
                Buffer.BlockCopy(crc, 0, file, Ansi ? t + 8 : t + 4, 4);
                PutId(file, Ansi ? t + 4 : t + 8, b.Bid);
            }

            /// <summary>
            /// Unicode: entries up to 488, the four count bytes at 488..491, the trailer at 496;
            /// ANSI: entries up to 496, counts at 496..499, trailer at 500.
            /// </summary>
            void WritePage(byte[] file, Page p)
            {
                int o = (int)p.Ib;
                int m = o + EntriesSize;
                for (int i = 0; i < p.Entries.Count; i++)
                    Buffer.BlockCopy(p.Entries[i], 0, file, o + i * p.CbEnt, p.CbEnt);
                file[m] = (byte)p.Entries.Count;             // cEnt
                // From entry size: 15 for Unicode NBT leaves, 20 for BBT leaves and intermediate
                // pages.
                file[m + 1] = (byte)(EntriesSize / p.CbEnt); // cEntMax
                file[m + 2] = (byte)p.CbEnt;                 // cbEnt
                file[m + 3] = p.Level;                       // cLevel
                WritePageTrailer(file, p.Ib, p.Type, ComputeSig(p.Ib, p.Bid), p.Bid);
            }

            /// <summary>
            /// Map bits from the page start, then a trailer with signature 0 and the page's offset
            /// as its BID.
            /// </summary>
            void WriteMapPage(byte[] file, long ib, byte type, byte[] bits)
            {
                Buffer.BlockCopy(bits, 0, file, (int)ib, bits.Length);
                WritePageTrailer(file, ib, type, 0, (ulong)ib);   // map pages: wSig 0, bid = ib
            }

            /// <summary>
            /// The CRC covers the page up to the trailer, so every byte before it must already be
            /// written.
            /// </summary>
            void WritePageTrailer(byte[] file, long ib, byte type, ushort sig, ulong bid)
            {
                // PAGETRAILER: ptype, ptypeRepeat, wSig, then dwCRC and bid (Unicode, at 496) or
                // bid and dwCRC (ANSI, at 500); the CRC covers the bytes before the trailer.
                int t = (int)ib + (Ansi ? 500 : 496);
                file[t] = type;
                file[t + 1] = type;
                Buffer.BlockCopy(BitConverter.GetBytes(sig), 0, file, t + 2, 2);
                byte[] crc = BitConverter.GetBytes(Crc(file, (int)ib, t - (int)ib));
                Buffer.BlockCopy(crc, 0, file, Ansi ? t + 8 : t + 4, 4);
                PutId(file, Ansi ? t + 4 : t + 8, bid);
            }

            /// <summary>
            /// For each NID type, the highest index in use plus one, but at least 0x400, or 0x10000
            /// for normal messages; the root's index 9 stays below 0x400, so folders 0x401..0x403
            /// give 0x404.
            /// </summary>
            uint[] NextNids()
            {
                var rgnid = new uint[32];
                for (uint t = 0; t < 32; t++)
                {
                    uint next = t == NidTypeNormalMessage ? 0x10000u : 0x400u;
                    foreach (NbtEntry n in nodes)
                        if ((n.Nid & 0x1F) == t) next = Math.Max(next, (n.Nid >> 5) + 1);
                    rgnid[t] = next;
                }
                return rgnid;
            }

            /// <summary>
            /// Writes the Unicode header into the image through a stream over the array, then both
            /// CRCs over the finished bytes.
            /// </summary>
            void WriteHeader(byte[] file, long eof, long lastAMap, long amapFree, Page nbtRoot, Page bbtRoot)
            {
                if (Ansi)
                {
                    WriteAnsiHeader(file, eof, lastAMap, amapFree, nbtRoot, bbtRoot);
                    return;
                }
                // The MemoryStream wraps the existing array, so writes land in the image from
                // offset 0 and cannot grow it.
                var h = new BinaryWriter(new MemoryStream(file));
                h.Write(Encoding.ASCII.GetBytes("!BDN"));        // dwMagic
                h.Write(0u);                                     // dwCRCPartial, below
                h.Write((ushort)0x4D53);                         // wMagicClient "SM"
                h.Write((ushort)23);                             // wVer: Unicode
                h.Write((ushort)19);                             // wVerClient
                h.Write((byte)1);                                // bPlatformCreate
                h.Write((byte)1);                                // bPlatformAccess
                h.Write(0u);                                     // dwReserved1
                h.Write(0u);                                     // dwReserved2
                h.Write(0UL);                                    // bidUnused
                // Stored as the next unused page BID, the counter shifted by 2 like every BID.
                h.Write(nextPageBid << 2);                       // bidNextP
                h.Write(1u);                                     // dwUnique
                // 32 values, one per NID type, from NextNids.
                foreach (uint next in NextNids())                // rgnid: next index per NID type
                    h.Write(next);
                h.Write(0UL);                                    // qwUnused
                // ROOT
                h.Write(0u);                                     // dwReserved
                h.Write((ulong)eof);                             // ibFileEof
                h.Write((ulong)lastAMap);                        // ibAMapLast
                h.Write((ulong)amapFree);                        // cbAMapFree
                h.Write(0UL);                                    // cbPMapFree
                h.Write(nbtRoot.Bid); h.Write((ulong)nbtRoot.Ib); // BREFNBT
                h.Write(bbtRoot.Bid); h.Write((ulong)bbtRoot.Ib); // BREFBBT
                h.Write((byte)2);                                // fAMapValid: VALID_AMAP2
                h.Write((byte)0);
                h.Write((ushort)0);
                h.Write(0u);                                     // dwAlign
                // 256 bytes of 0xFF.
                for (int i = 0; i < 256; i++) h.Write((byte)0xFF); // rgbFM, rgbFP
                h.Write((byte)0x80);                             // bSentinel
                h.Write(cryptMethod);                            // bCryptMethod
                h.Write((ushort)0);                              // rgbReserved
                // The next unused block BID; blocks and pages keep separate counters.
                h.Write(nextBidIndex << 2);                      // bidNextB
                h.Flush();
                // dwCRCPartial covers 471 bytes from offset 8 and dwCRCFull 516 bytes from offset
                // 8, stored at 524; both are computed after every other header field is written.
                Buffer.BlockCopy(BitConverter.GetBytes(Crc(file, 8, 471)), 0, file, 4, 4);      // dwCRCPartial
                Buffer.BlockCopy(BitConverter.GetBytes(Crc(file, 8, 516)), 0, file, 524, 4);    // dwCRCFull
            }

            /// <summary>
            /// The same fields with 4-byte ids and offsets, bidNextB moved ahead of bidNextP, and
            /// only the partial CRC.
            /// </summary>
            void WriteAnsiHeader(byte[] file, long eof, long lastAMap, long amapFree, Page nbtRoot, Page bbtRoot)
            {
                var h = new BinaryWriter(new MemoryStream(file));
                h.Write(Encoding.ASCII.GetBytes("!BDN"));        // dwMagic
                h.Write(0u);                                     // dwCRCPartial, below
                h.Write((ushort)0x4D53);                         // wMagicClient "SM"
                h.Write((ushort)14);                             // wVer: ANSI
                h.Write((ushort)19);                             // wVerClient
                h.Write((byte)1);                                // bPlatformCreate
                h.Write((byte)1);                                // bPlatformAccess
                h.Write(0u);                                     // dwReserved1
                h.Write(0u);                                     // dwReserved2
                h.Write((uint)(nextBidIndex << 2));              // bidNextB
                h.Write((uint)(nextPageBid << 2));               // bidNextP
                h.Write(1u);                                     // dwUnique
                foreach (uint next in NextNids())                // rgnid
                    h.Write(next);
                // ROOT
                h.Write(0u);                                     // dwReserved
                // Offsets and ids are cut to 32 bits.
                h.Write((uint)eof);                              // ibFileEof
                h.Write((uint)lastAMap);                         // ibAMapLast
                h.Write((uint)amapFree);                         // cbAMapFree
                h.Write(0u);                                     // cbPMapFree
                h.Write((uint)nbtRoot.Bid); h.Write((uint)nbtRoot.Ib); // BREFNBT
                h.Write((uint)bbtRoot.Bid); h.Write((uint)bbtRoot.Ib); // BREFBBT
                h.Write((byte)2);                                // fAMapValid
                h.Write((byte)0);
                h.Write((ushort)0);
                for (int i = 0; i < 256; i++) h.Write((byte)0xFF); // rgbFM, rgbFP
                h.Write((byte)0x80);                             // bSentinel
                h.Write(cryptMethod);                            // bCryptMethod
                h.Flush();
                Buffer.BlockCopy(BitConverter.GetBytes(Crc(file, 8, 471)), 0, file, 4, 4);      // dwCRCPartial
            }
        }

        /// <summary>Block data as stored for the file's bCryptMethod.</summary>
        static byte[] Encode(byte[] data, ulong bid, byte cryptMethod)
        {
            // Works on a copy, so Block.Data keeps the plain bytes; encoding keeps the length, so
            // cb in the BBT still matches.
            var e = (byte[])data.Clone();
            if (cryptMethod == PstFile.CryptPermute)
            {
                // [MS-PST] 5.1 CryptPermute, encoding direction: table R.
                for (int i = 0; i < e.Length; i++)
                    e[i] = MpbbR[e[i]];
            }
            else if (cryptMethod == PstFile.CryptCyclic)
            {
                // [MS-PST] 5.2 CryptCyclic with the low 32 bits of the block id as key.
                uint key = (uint)bid;
                // The key folded to 16 bits: BID 0x12345678 gives 0x1234 ^ 0x5678 = 0x444C; its
                // low byte is added before table R and its high byte around table S.
                ushort w = (ushort)(key ^ (key >> 16));
                for (int i = 0; i < e.Length; i++)
                {
                    byte b = e[i];
                    b = (byte)(b + (byte)w);
                    b = MpbbR[b];
                    b = (byte)(b + (byte)(w >> 8));
                    b = MpbbS[b];
                    b = (byte)(b - (byte)(w >> 8));
                    b = MpbbI[b];
                    b = (byte)(b - (byte)w);
                    e[i] = b;
                    // The key advances by one per byte, so equal bytes encode differently along
                    // the block.
                    w++;
                }
            }
            return e;
        }

        // mpbbCrypt of [MS-PST] 5.1: R and S; I is the inverse of R.
        static readonly byte[] MpbbR = Hex(
            "41361362A8216EBBF416CC047F64E85D1EF2CB2A74C55E35D295479E962D9A88" +
            "4C7D843FDBAC31B6485FF6C4D8398BE7233B388EC8C1DF25B120A546604E9CFB" +
            "AAD35651457C550007C92B9D859B09A08FADB30F63AB894BD7A7155A716642BF" +
            "264A6B98FAEA7753B270052CFD593A867ECE06EB827857C78D43AFB41CD45BCD" +
            "E2E9274FC3087280CFB0EFF5286DBE304D3492D50E3C2232E5E4F99FC2D10A81" +
            "12E1EE918376E397E6618A1779A4B7DC907A5C8C02A6CA69DE501A1193B95287" +
            "58FCED1D37491B6AE0293399BD6CD994F340546FF0C673B8D63E6518441FDD67" +
            "10F10C19ECAE03A1147BA90BFFF8A3C0A201F72EBC2468750DFEBA2FB5D0DA3D");
        /// <summary>
        /// In the shown code S is read only by the cyclic method, between the two high-byte steps.
        /// </summary>
        static readonly byte[] MpbbS = Hex(
            "14530F56B3C87A9CEB65481716159F02CC547C83000D0C0BA262A876DBD9EDC7" +
            "C5A4DCAC8574D6D0A79BAE9A967166C36399B8DD73928E847DA55ED15D93B157" +
            "5150808952944F4E0A6BBC8D7F6E47464140440111CB033FF7F4E1A98F3C3AF9" +
            "FBF0193082092EC99DA08649EE6F4D6DC42D813425871B88AAFC06A11238FD4C" +
            "4272641337246A757743FFE6B44B365CE4D8353D45B92CECB7312B290768A30E" +
            "697B189E2139BE281A5B78F523CA2AB0AF3EFE048CE7E5983295D3F64AE8A6EA" +
            "E9F3D52F7020F21F0567AD5510CECDE3273BDABAD7C226D4911DD21C2233F8FA" +
            "F15AEFCF90B68BB5BDC0BF08971E6CE261E0C6C159ABBB58DE5FDF60797EB28A");
        /// <summary>
        /// Built from R at type initialization, as inv[R[i]] = i.
        /// </summary>
        static readonly byte[] MpbbI = Inverse(MpbbR);

        /// <summary>
        /// Two hex digits per byte; an odd trailing digit is ignored.
        /// </summary>
        static byte[] Hex(string h)
        {
            var b = new byte[h.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = Convert.ToByte(h.Substring(i * 2, 2), 16);
            return b;
        }

        /// <summary>
        /// inv[t[i]] = i gives the reverse mapping; a value repeated in t keeps the last index that
        /// had it.
        /// </summary>
        static byte[] Inverse(byte[] t)
        {
            var inv = new byte[t.Length];
            for (int i = 0; i < t.Length; i++)
                inv[t[i]] = (byte)i;
            return inv;
        }

        /// <summary>
        /// Folds offset xor BID into 16 bits: ib 0x4800 and BID 4 give v = 0x4804, high part 0,
        /// signature 0x4804.
        /// </summary>
        static ushort ComputeSig(long ib, ulong bid)
        {
            ulong v = (ulong)ib ^ bid;
            return (ushort)((ushort)(v >> 16) ^ (ushort)v);
        }

        /// <summary>
        /// Byte-wise table for the reflected CRC-32 polynomial 0xEDB88320, shared by block, page
        /// and header CRCs and the name-map string hash.
        /// </summary>
        static readonly uint[] CrcTable = MakeCrcTable();

        static uint[] MakeCrcTable()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }

        /// <summary>[MS-PST] 5.3 ComputeCRC with a starting value of 0.</summary>
        static uint Crc(byte[] data, int offset, int count)
        {
            // No final inversion either, so an empty range gives 0 and results differ from the
            // common CRC-32 variant that starts and ends with 0xFFFFFFFF.
            uint crc = 0;
            for (int i = offset; i < offset + count; i++)
                crc = CrcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        #endregion
    }
}

/*
 * Builds sample mailboxes with PstFileWriter and scans them with the same reader, tree-builder and
 * optional storage-record steps the main window uses. The tests then check the folder tree, the
 * email count and the lost-descriptor tables that the scan leaves on the reader. Each test
 * instance works in its own temporary directory, created in the constructor and removed in
 * Dispose. The scan tests keep a MainWindow alive and clear its static stop flag before scanning.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OSTRepairWizard.RawReader;
using Xunit;

namespace OSTRepairWizard.Tests
{
    public class ScanTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID gives each test instance its own directory, so repeated or parallel runs do
        /// not share files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ostrepair-scan-" + Guid.NewGuid().ToString("N"));

        public ScanTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Cleanup errors are swallowed so that a file still held open cannot fail a test that
            // has already passed.
            try { Directory.Delete(dir, true); } catch { }
        }

        /// <summary>The steps MainWindow.FillTree takes for one picked file.</summary>
        static PSTRepairTreeBuilder Scan(string path, out PSTRepairReader pst)
        {
            if (Constants.Storagefile == true)
            {
                GUI.StorageFile.InitializeStore();
            }
            // The stream is closed when Scan returns, so callers read only what BuildTree and the
            // optional SaveRecord left on the reader, such as PstTree and the lost-item tables.
            using (FileStream file = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                PSTRepairFileReader objPstReader = new PSTRepairFileReader(file);
                PSTRepairReader objPstRepairReader = new PSTRepairReader(objPstReader);
                PSTRepairTreeBuilder objTreeBuilder = new PSTRepairTreeBuilder(ref objPstRepairReader);
                objPstRepairReader.PstTree = objTreeBuilder.BuildTree();
                if (Constants.Storagefile == true)
                {
                    GUI.StorageFile.SaveRecord(ref objPstRepairReader, "0");
                }
                pst = objPstRepairReader;
                return objTreeBuilder;
            }
        }

        [Fact]
        public void RawBlockIsReadAtTheGivenPosition()
        {
            string path = Path.Combine(dir, "raw.bin");
            byte[] data = Enumerable.Range(0, 2048).Select(k => (byte)(k * 7)).ToArray();
            File.WriteAllBytes(path, data);
            using (FileStream file = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                var reader = new PSTRepairFileReader(file);
                // Position is moved on purpose. ReadBlock must read from its offset argument,
                // 1024, and not from 100. The bytes there differ, because k*7 mod 256 differs for
                // any two offsets that differ mod 256.
                reader.Position = 100;
                Assert.Equal(data.Skip(1024).Take(16).ToArray(), reader.ReadBlock(1024, 16));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EntryPastTheItemCountOfALeafIndexPageIsKeptAsLost(bool ansi)
        {
            PstFile mailbox = SampleMailboxes.OneEmail();
            mailbox.Ansi = ansi;
            byte[] bytes = PstFileWriter.Build(mailbox);
            // The first leaf node page (trailer type 0x81, level 0) counts one entry less, so its
            // last entry is left in a free slot, as a deleted node's is.
            int trailer = ansi ? 500 : 496, counts = ansi ? 496 : 488, cbEnt = ansi ? 16 : 32;
            // Walks the file in 512-byte pages and takes the first one whose two trailer type
            // bytes are both 0x81 and whose level byte at counts+3 is zero.
            int page = Enumerable.Range(0, bytes.Length / 512).Select(p => p * 512)
                .First(p => bytes[p + trailer] == 0x81 && bytes[p + trailer + 1] == 0x81 && bytes[p + counts + 3] == 0);
            // The pre-decrement lowers the stored entry count in the array and yields the new
            // count, which indexes the old last entry. With 5 entries, the count becomes 4 and the
            // NID is read at offset 4*cbEnt.
            int nid = BitConverter.ToInt32(bytes, page + --bytes[page + counts] * cbEnt);
            string path = Path.Combine(dir, "mailbox.pst");
            File.WriteAllBytes(path, bytes);
            using (new MainWindow())
            {
                MainWindow.blStopButton = false;

                PSTRepairReader pst;
                Scan(path, out pst);

                // ANSI files put lost items in the 32-bit table and Unicode files in the 64-bit
                // one. The NID may sit under any key of that table.
                if (ansi)
                    Assert.Contains(pst._32Bit_LostDescriptorItems.Values, items => items.ContainsKey(nid));
                else
                    Assert.Contains(pst._64Bit_LostDescriptorItems.Values, items => items.ContainsKey(nid));
            }
        }

        [Fact]
        public void ScanShowsTheFolderTreeWithTheEmailCountedInItsFolder()
        {
            string path = Path.Combine(dir, "mailbox.pst");
            PstFileWriter.Write(path, SampleMailboxes.OneEmail());
            using (new MainWindow())
            {
                MainWindow.blStopButton = false;

                PSTRepairReader pst;
                PSTRepairTreeBuilder builder = Scan(path, out pst);

                TreeNode root = pst.PstTree;
                Assert.Equal(SampleMailboxes.StoreName, root.Text);
                TreeNode top = Assert.Single(root.Nodes.Cast<TreeNode>());
                Assert.Equal("Top of Personal Folders", top.Text);
                // Folders keep the order in which they were written, and Inbox shows its message
                // count in brackets.
                Assert.Equal(new[] { "Inbox (1)", "Sent Items", "Deleted Items" },
                    top.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                Assert.Equal(1, builder.emailsCount);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Aspose.Email.Storage.Pst;
using Xunit;
using Xunit.Abstractions;

namespace OSTRepairWizard.Tests
{
    /// <summary>
    /// Saving type 0, the new mailbox file (list index 0). Its dispatch in HandleNextClick sits behind the ModeName test
    /// on two hidden strings the blank resource can't tell apart, so each test starts ConvertToPst, the thread target that
    /// dispatch names, after setting what the save dialog sets on OK (its file name into the output box).
    /// </summary>
    public class PstExportTests
    {
        readonly ITestOutputHelper log;

        public PstExportTests(ITestOutputHelper log)
        {
            this.log = log;
        }

        /// <summary>
        /// Scans the source folder and gives each scanned file's tree and location the path Windows would list,
        /// backslashes to the file name (Mono lists "...\source/name"), as ConvertToPst names its folders and files
        /// after the text past the last backslash.
        /// </summary>
        static void Scan(ExportHarness h)
        {
            h.Scan();
            foreach (PSTRepairFileStructure f in h.Get<PSTRepairParentFormController>("parentFormController")._FilesList)
                f.location = f.pstFile.pstObj.PstTree.Text = h.Root + "\\source\\" + Path.GetFileName(f.location);
        }

        /// <summary>
        /// Output step: the first list entry and the output file picked as the save dialog does on OK; then runs ConvertToPst
        /// on a worker thread as HandleNextClick would, pumping the window until it ends (the harness closes its box).
        /// </summary>
        static void ExportToPst(ExportHarness h, string file)
        {
            while (h.Get<int>("CurrentStep") < 4) h.Next();
            h.Get<ComboBox>("OutputTypeComboBox").SelectedIndex = 0;
            h.Get<SaveFileDialog>("saveDialog").FileName = file;
            h.Get<TextBox>("OutputTextBox").Text = file;
            var thread = new Thread(() => typeof(MainWindow).GetMethod("ConvertToPst", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(h.Window, null));
            thread.Start();
            DateTime end = DateTime.Now.AddMinutes(9);
            while (thread.IsAlive && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Application.DoEvents();
            Assert.False(thread.IsAlive);
        }

        void Dump(FolderInfo folder, string indent)
        {
            log.WriteLine(indent + folder.DisplayName + " [" + folder.ContainerClass + "] " + folder.ContentCount);
            foreach (FolderInfo f in folder.GetSubFolders()) Dump(f, indent + "  ");
        }

        PersonalStorage Read(ExportHarness h, string file)
        {
            foreach (string m in h.Messages) log.WriteLine("box: " + m);
            foreach (string f in Directory.GetFiles(h.Root)) log.WriteLine(f);
            PersonalStorage pst = PersonalStorage.FromFile(file);
            log.WriteLine("store: " + pst.Store.DisplayName);
            Dump(pst.RootFolder, "");
            return pst;
        }

        [Fact]
        public void ExportWritesCheckedFoldersWithAllItemsIntoOneNewFile()
        {
            using (var h = new ExportHarness(SampleMailboxes.MailContactAndAppointment()))
            {
                string file = h.Root + "\\Mailbox.pst";
                Scan(h);
                h.Check("Inbox", "Contacts", "Calendar");
                ExportToPst(h, file);

                PersonalStorage pst = Read(h, file);
                Assert.Equal(file, pst.Store.DisplayName);
                FolderInfo source = Assert.Single(pst.RootFolder.GetSubFolders());
                Assert.Equal("mailbox", source.DisplayName);
                FolderInfo top = Assert.Single(source.GetSubFolders());
                Assert.Equal("Top of Personal Folders", top.DisplayName);
                Assert.Equal(new[] { "Calendar (1)", "Contacts (1)", "Inbox (1)" }, top.GetSubFolders().Select(f => f.DisplayName).OrderBy(n => n));
                Assert.All(top.GetSubFolders(), f => Assert.Equal(1, f.ContentCount));
                Assert.Equal("Contact", top.GetSubFolder("Contacts (1)").ContainerClass);
                Assert.Equal("Appointment", top.GetSubFolder("Calendar (1)").ContainerClass);
                // the items as recorded: the email as MSG (UTF-16 subject), the contact as vCard, the appointment as iCalendar
                byte[] data = File.ReadAllBytes(file);
                Assert.Contains("Quarterly report", Encoding.Unicode.GetString(data) + Encoding.Unicode.GetString(data, 1, data.Length - 1));
                string text = Encoding.UTF8.GetString(data);
                Assert.Contains("FN:Dana Contact", text);
                Assert.Contains("DTSTART:20240603T", text);
            }
        }

        [Fact]
        public void OneFilePerSourceWritesEachSourceFileIntoItsOwnFile()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                PstFileWriter.Write(Path.Combine(h.Source, "archive.ost"), SampleMailboxes.MailContactAndAppointment());
                string file = h.Root + "\\Mailbox.pst";
                Scan(h);
                h.Check("Inbox");
                h.Get<CheckBox>("filePerSourceCheckBox").Checked = true;
                ExportToPst(h, file);

                // each named after the chosen file (its last four characters off) and the source file, numbered from 0
                Assert.False(File.Exists(file));
                foreach (string source in new[] { "mailbox", "archive" })
                {
                    PersonalStorage pst = Read(h, h.Root + "\\Mailbox" + source + "0");
                    Assert.Equal(file + source + "0", pst.Store.DisplayName);
                    FolderInfo top = Assert.Single(pst.RootFolder.GetSubFolders());
                    Assert.Equal("Top of Personal Folders", top.DisplayName);
                    Assert.Equal(1, Assert.Single(top.GetSubFolders(), f => f.DisplayName == "Inbox (1)").ContentCount);
                }
            }
        }

        /// <summary>
        /// Split by size at the smallest entry, 2 GB: CheckPstSize compares the length of the file being written with it
        /// before each item. The generator writes files up to 32 MB, so the input is 70 copies of a source file whose one
        /// email carries 31 MB of attachments: 69 emails take the file past 2 GB, so the check before the 70th starts a new
        /// file, named and titled with the split number, where that email goes under its source's folder path.
        /// </summary>
        [Fact]
        public void SplitStartsANewFileOnceTheChosenSizeIsPassed()
        {
            PstFile mailbox = SampleMailboxes.OneEmail();
            byte[] part = new byte[7750000];
            new Random(1).NextBytes(part);
            for (int a = 0; a < 4; a++)
                mailbox.Root.Folders[0].Folders[0].Messages[0].Attachments.Add(new PstAttachment("part" + a + ".bin", part));
            using (var h = new ExportHarness(mailbox, "m00.ost"))
            {
                var sources = new List<string> { "m00" };
                for (int n = 1; n < 70; n++)
                {
                    sources.Add("m" + n.ToString("00"));
                    File.Copy(h.MailboxPath, Path.Combine(h.Source, sources[n] + ".ost"));
                }
                string file = h.Root + "\\Mailbox.pst";
                Scan(h);
                h.Check("Inbox");
                h.Get<CheckBox>("splitBySizeCheckBox").Checked = true;
                h.Get<ComboBox>("splitSizeComboBox").SelectedIndex = 0;
                ExportToPst(h, file);

                Assert.True(new FileInfo(file).Length > 2147483648L);
                // the sources in the tree's (sorted) order; the last one's folders were made before the check
                PersonalStorage first = Read(h, file);
                Assert.Equal(sources, first.RootFolder.GetSubFolders().Select(f => f.DisplayName));
                Assert.Equal(Enumerable.Repeat(1, 69).Concat(new[] { 0 }), first.RootFolder.GetSubFolders().Select(f => Inbox(f).ContentCount));
                PersonalStorage second = Read(h, h.Root + "\\Mailbox1");
                Assert.Equal(file + "1", second.Store.DisplayName);
                FolderInfo last = Assert.Single(second.RootFolder.GetSubFolders());
                Assert.Equal("m69", last.DisplayName);
                Assert.Equal(1, Inbox(last).ContentCount);
            }
        }

        static FolderInfo Inbox(FolderInfo source)
        {
            return Assert.Single(Assert.Single(source.GetSubFolders(), f => f.DisplayName == "Top of Personal Folders").GetSubFolders(), f => f.DisplayName == "Inbox (1)");
        }
    }
}

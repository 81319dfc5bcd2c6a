/*
 * Drives the real MainWindow through an ExportHarness built around sample mailboxes. The harness
 * reads the window's state by name, steps with Next, scans a source folder and exports. The tests
 * check the opening step and which source files the scan picks up. They also check how folders
 * appear in the tree and how checked nodes become selected paths and source files. Finally, they
 * confirm that one file's items do not leak into another file's export and that Next is refused
 * when nothing is checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace OSTRepairWizard.Tests
{
    /// <summary>The wizard's own steps on the real MainWindow: start, scan, folder choice.</summary>
    public class WindowTests
    {
        [Fact]
        public void StartOpensOnTheFirstStepAsAnUnregisteredTrial()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                // CurrentStep counts from 1 while tab indexes count from 0, so step 1 is tab 0.
                Assert.Equal(1, h.Get<int>("CurrentStep"));
                Assert.Equal(0, h.Get<TabControl>("MainTabs").SelectedIndex);
                Assert.False(h.Get<Button>("backButton").Enabled);
                Assert.True(h.Get<bool>("isTrialMode"));
                Assert.True(h.Get<bool>("restrictedMode"));
                Assert.True(h.Get<bool>("isDemoVersion"));
                Assert.Equal(15, h.Get<ComboBox>("OutputTypeComboBox").Items.Count);
                // The default output path joins the desktop folder, the save dialog's file name
                // and the .msg extension.
                Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + h.Get<SaveFileDialog>("saveDialog").FileName + ".msg",
                    h.Get<TextBox>("OutputTextBox").Text);
            }
        }

        [Fact]
        public void ScanFillsTheTreeWithEachFileAndItsFolders()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail(), "first.ost"))
            {
                string second = Path.Combine(h.Source, "second.ost");
                PstFileWriter.Write(second, SampleMailboxes.OneEmail());
                // other.pst sits in the same folder but is absent from the expected tree, so only
                // the .ost files count as scanned sources.
                PstFileWriter.Write(Path.Combine(h.Source, "other.pst"), SampleMailboxes.OneEmail());
                h.Scan();

                Assert.Equal(new[] { h.MailboxPath, second }, h.Tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                foreach (TreeNode file in h.Tree.Nodes)
                {
                    TreeNode top = Assert.Single(file.Nodes.Cast<TreeNode>());
                    Assert.Equal("Top of Personal Folders", top.Text);
                    // Unlike the direct scan in ScanTests, the window lists folders sorted by
                    // name, and Inbox still shows its count.
                    Assert.Equal(new[] { "Deleted Items", "Inbox (1)", "Sent Items" }, top.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                }
                // The names are sorted before comparing, so the order in which the scan adds files
                // does not matter to this test.
                Assert.Equal(new[] { "first.ost (1 Items)", "second.ost (1 Items)" },
                    h.Get<PSTRepairParentFormController>("parentFormController")._FilesList.Select(f => f.filename).OrderBy(n => n).ToArray());
                Assert.False(h.Get<GroupBox>("ProgressGroupBox").Visible);
                // The progress group and the stop button are hidden again once scanning has
                // finished.
                Assert.False(h.Get<Button>("StopButton").Visible);
            }
        }

        [Fact]
        public void ScanOfASubfolderKeepsEachFilesOwnItemsForTheExport()
        {
            PstFile first = SampleMailboxes.OneEmail();
            for (int n = 1; n <= 3; n++)
                first.Root.Folders[0].Folders[0].Messages.Insert(0, new PstMessage { Subject = "First " + n, Body = "Text " + n });
            using (var h = new ExportHarness(first, "first.ost"))
            {
                PstFile secondBox = SampleMailboxes.OneEmail();
                secondBox.Root.Folders[0].Folders[0].Messages[0].Subject = "Second report";
                string second = Path.Combine(h.Source, "sub", "second.ost");
                Directory.CreateDirectory(Path.GetDirectoryName(second));
                PstFileWriter.Write(second, secondBox);
                h.Scan();
                foreach (TreeNode file in h.Tree.Nodes) file.Checked = false;
                // Only the second file's top folder stays checked. That file lies in a subfolder
                // and holds a single email, so exactly one .eml with its subject shows the export
                // used that file's own items.
                h.Tree.Nodes.Cast<TreeNode>().Single(n => n.Text == second).Nodes[0].Checked = true;
                h.Export(2);

                string eml = Assert.Single(Directory.GetFiles(h.Output, "*.eml", SearchOption.AllDirectories));
                Assert.Equal("Second report", MimeKit.MimeMessage.Load(eml).Subject);
            }
        }

        [Fact]
        public void StoreFoldersBecomeTreeNodesEachUnderItsParent()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                var store = Aspose.Email.Storage.Pst.PersonalStorage.Create(Path.Combine(h.Root, "store.pst"), Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);
                store.RootFolder.AddSubFolder("Top").AddSubFolder("Inbox");
                // The root folder has no display name, so its node shows Empty DisplayName. Each
                // node text then gets a tab and its item count.
                h.Window.MakeTreeViewMenu(store.RootFolder, store, null, 0);

                // FullPath joins node texts with the tree's backslash separator, giving one entry
                // per folder level.
                Assert.Equal(new[] { "Empty DisplayName\t0 Items.", "Empty DisplayName\t0 Items.\\Top\t0 Items.", "Empty DisplayName\t0 Items.\\Top\t0 Items.\\Inbox\t0 Items." },
                    ExportHarness.All(h.Tree.Nodes).Select(n => n.FullPath).ToArray());
            }
        }

        [Fact]
        public void FolderPathGetsANodeForEachLevel()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                TreeNode store = h.Tree.Nodes.Add("store");
                // AddFolderPathNodes is private, so it is called by reflection. The expected paths
                // show one nested node added for each slash-separated part under the store node.
                typeof(MainWindow).GetMethod("AddFolderPathNodes", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(h.Window, new object[] { "Top/Inbox/Reports", store, PSTRepairItemType.Email });

                Assert.Equal(new[] { "store", "store\\Top", "store\\Top\\Inbox", "store\\Top\\Inbox\\Reports" },
                    ExportHarness.All(h.Tree.Nodes).Select(n => n.FullPath).ToArray());
            }
        }

        [Fact]
        public void FilesPickedWithFilesAreScanned()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail(), "picked.ost"))
            {
                h.Next();
                // The user types the file's full path in the open dialog and presses its Open button.
                var dialog = h.Get<OpenFileDialog>("openFileDialog1");
                ExportHarness.OpenDialogsIn(h.Source);
                // Showing the dialog blocks inside its modal loop, so a form timer, whose ticks
                // run on that loop, is what types into it.
                var timer = new Timer { Interval = 100 };
                timer.Tick += delegate
                {
                    const BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic;
                    // Each tick checks the dialog's private form and does nothing until that form
                    // is visible. Only then does it stop the timer and act.
                    var form = (Form)typeof(FileDialog).GetField("form", any).GetValue(dialog);
                    if (form == null || !form.Visible) return;
                    timer.Stop();
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", any).GetValue(dialog)).Text = h.MailboxPath;
                    ((Button)typeof(FileDialog).GetField("openSaveButton", any).GetValue(dialog)).PerformClick();
                };
                timer.Start();
                h.Get<Button>("browseFilesButton").PerformClick();
                timer.Dispose();
                // The directory box receives the folder that holds the picked file, not the file
                // path itself.
                Assert.Equal(h.Source, h.Get<TextBox>("DirectoryTextBox").Text);

                h.Next();
                // Next starts ScanWorker in the background, and the test waits until it is no
                // longer busy before it reads the tree.
                h.WaitWhile(() => h.Get<System.ComponentModel.BackgroundWorker>("ScanWorker").IsBusy);

                TreeNode file = Assert.Single(h.Tree.Nodes.Cast<TreeNode>());
                Assert.Equal(h.MailboxPath, file.Text);
                Assert.Equal("Top of Personal Folders", Assert.Single(file.Nodes.Cast<TreeNode>()).Text);
            }
        }

        [Fact]
        public void CheckedFoldersBecomeTheSelectedPaths()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail(), "first.ost"))
            {
                string second = Path.Combine(h.Source, "second.ost");
                PstFileWriter.Write(second, SampleMailboxes.OneEmail());
                h.Scan();

                foreach (TreeNode file in h.Tree.Nodes) file.Checked = false;
                // Checking the second file's top folder also selects its subfolders, as the four
                // expected paths show.
                h.Tree.Nodes[1].Nodes[0].Checked = true;
                h.Next();

                Assert.Equal(4, h.Get<int>("CurrentStep"));
                string top = second + "\\Top of Personal Folders";
                Assert.Equal(new[] { top, top + "\\Deleted Items", top + "\\Inbox (1)", top + "\\Sent Items" },
                    h.Get<List<string>>("ListSelectedPath").ToArray());
                // Only the file that holds a checked node becomes a source file for the export.
                Assert.Equal(new[] { second }, h.Get<List<string>>("srcMboxFiles").ToArray());
            }
        }

        [Fact]
        public void NextWithNothingCheckedIsRefused()
        {
            using (var h = new ExportHarness(SampleMailboxes.OneEmail()))
            {
                h.Scan();
                h.Tree.Nodes[0].Checked = false;
                // The assertion confirms that unchecking the single file node leaves no checked
                // node anywhere before Next is pressed.
                Assert.DoesNotContain(ExportHarness.All(h.Tree.Nodes), n => n.Checked);

                h.Next();

                // Next shows exactly one message and stays on step 3, which is tab index 2.
                Assert.Single(h.Messages);
                Assert.Equal(3, h.Get<int>("CurrentStep"));
                Assert.Equal(2, h.Get<TabControl>("MainTabs").SelectedIndex);
            }
        }
    }
}

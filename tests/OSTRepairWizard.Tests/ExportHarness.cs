// Drives the real MainWindow through its wizard steps like a user: scan a generated mailbox, check folders, export.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

// The window's state (MainWindow._MainWindowForm, the scan and export temp folders) is shared: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace OSTRepairWizard.Tests
{
    /// <summary>
    /// Usage: using (var h = new ExportHarness(SampleMailboxes.OneEmail())) { h.Scan(); h.Check("Inbox");
    /// h.Export(2, fileNameOption: 0); ... read files under h.Output ... }
    /// Scan and Export press the window's Next button; Export waits for the export thread, pumping the UI
    /// queue and closing the message boxes it shows (their texts are in h.Messages).
    /// </summary>
    internal sealed class ExportHarness : IDisposable
    {
        static readonly BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public readonly string Root = Path.Combine(Path.GetTempPath(), "ostrepair-export-" + Guid.NewGuid().ToString("N"));
        public readonly string Source, Output, MailboxPath;
        public readonly MainWindow Window;
        public readonly List<string> Messages = new List<string>();
        readonly System.Threading.Timer boxCloser;

        public ExportHarness(PstFile mailbox, string fileName = "mailbox.ost")
        {
            Source = Path.Combine(Root, "source");
            Output = Path.Combine(Root, "output");
            Directory.CreateDirectory(Source);
            MailboxPath = Path.Combine(Source, fileName);
            PstFileWriter.Write(MailboxPath, mailbox);
            MainWindow.blStopButton = false;
            Window = new MainWindow();
            MainWindow._MainWindowForm = Window;
            boxCloser = new System.Threading.Timer(CloseMessageBoxes, null, 200, 200);
            Window.Show();
            Pump();
        }

        public T Get<T>(string name) { return (T)typeof(MainWindow).GetField(name, Any).GetValue(Window); }

        public TreeView Tree { get { return Get<TreeView>("FolderTreeView"); } }

        /// <summary>
        /// Source step: folder mode, the source folder typed in; Next until the scan has filled the tree.
        /// windowsPath: the folder is typed with a backslash before "source", so the file path holds one as on
        /// Windows (bodies such as AppendToMboxFiles name their output after the text past the last backslash); Mono's
        /// FileInfo.FullName turns it into '/', so the scanned file's location gets the typed form back.
        /// </summary>
        public void Scan(bool windowsPath = false)
        {
            Get<TextBox>("DirectoryTextBox").Text = windowsPath ? Root + "\\source" : Source;
            while (Get<int>("CurrentStep") < 3) Next();
            var worker = Get<System.ComponentModel.BackgroundWorker>("ScanWorker");
            WaitWhile(() => worker.IsBusy);
            if (windowsPath)
                foreach (PSTRepairFileStructure f in Get<PSTRepairParentFormController>("parentFormController")._FilesList)
                    f.location = Root + "\\source/" + Path.GetFileName(f.location);
        }

        /// <summary>Checks only the tree nodes whose text starts with one of the names (their subtrees follow).</summary>
        public void Check(params string[] names)
        {
            foreach (TreeNode n in Tree.Nodes) n.Checked = false;
            foreach (TreeNode n in All(Tree.Nodes).ToList())
                if (names.Any(x => n.Text.StartsWith(x))) n.Checked = true;
        }

        /// <summary>
        /// Mono's file dialogs open in the folder they were last closed in, kept in the user's settings; one that is
        /// gone leaves them refusing every save or pick, so a test's dialog opens in its own folder.
        /// </summary>
        public static void OpenDialogsIn(string folder)
        {
            typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig").GetMethod("SetValue").Invoke(null, new object[] { "FileDialog", "LastFolder", folder });
        }

        public static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                yield return n;
                foreach (TreeNode c in All(n.Nodes)) yield return c;
            }
        }

        /// <summary>
        /// Output step: picks the output type and file-name format, types the output folder, Next starts the export
        /// (or, with body, starts that thread target directly) and waits for it to end.
        /// </summary>
        public void Export(int outputType, int fileNameOption = 0, string output = null, string body = null)
        {
            while (Get<int>("CurrentStep") < 4) Next();
            Get<ComboBox>("OutputTypeComboBox").SelectedIndex = outputType;
            var option = Get<ComboBox>("FileNameFormatComboBox");
            if (option.Items.Count > fileNameOption) option.SelectedIndex = fileNameOption;
            if (output != null || outputType != 14 || body != null) Get<TextBox>("OutputTextBox").Text = output ?? Output;
            Thread thread;
            if (body == null)
            {
                Next();
                thread = Get<Thread>("WorkerThread");
            }
            else
            {
                // the thread target HandleNextClick names for this type, started as it starts it
                thread = new Thread(() => typeof(MainWindow).GetMethod(body, Any).Invoke(Window, null));
                thread.Start();
            }
            if (thread != null) WaitWhile(() => thread.IsAlive);
        }

        public void Next()
        {
            typeof(MainWindow).GetMethod("HandleNextClick", Any).Invoke(Window, new object[] { Window, EventArgs.Empty });
            Pump();
        }

        public void WaitWhile(Func<bool> busy)
        {
            DateTime end = DateTime.Now.AddMinutes(2);
            while (busy() && DateTime.Now < end)
            {
                Pump();
                Thread.Sleep(20);
            }
            Pump();
            if (busy()) throw new TimeoutException("window still busy");
        }

        void Pump()
        {
            Application.DoEvents();
        }

        /// <summary>Closes any open message box on the thread that shows it, so a modal box blocks no thread.</summary>
        void CloseMessageBoxes(object state)
        {
            try
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!box.GetType().Name.Contains("MessageBox") || !box.IsHandleCreated) continue;
                    box.BeginInvoke((MethodInvoker)delegate
                    {
                        if (!box.Visible) return;
                        FieldInfo text = box.GetType().GetField("msgbox_text", Any);
                        lock (Messages) Messages.Add(box.Text + ": " + (text == null ? "" : text.GetValue(box)));
                        box.Close();
                    });
                }
            }
            catch { }
        }

        public void Dispose()
        {
            boxCloser.Dispose();
            try { Window.Dispose(); } catch { } // not Close: its closing handler asks to exit
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}

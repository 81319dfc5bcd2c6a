#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using StringResources;

#endregion

namespace OSTRepairWizard
{
    #region Main_Form

    public partial class MainWindow
    {
        #region Constructor / Deconstructor

        public MainWindow()
        {
            InitializeComponent();
            _MainWindowForm = this;
            ShowStep(CurrentStep);
        }

        /// <summary>
        ///     Dispose the controls.
        /// </summary>
        /// <param name="disposing">Whether or not all resources should be released.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (Components != null))
            {
                Components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Constructor / Deconstructor

        #region Windows Form Designer generated code

        private System.Windows.Forms.TabPage StartPage;
        private System.Windows.Forms.TabPage SourcePage;
        private System.Windows.Forms.TabPage FoldersPage;
        private System.Windows.Forms.TabPage OutputPage;
        private System.Windows.Forms.Button backButton;
        private System.Windows.Forms.Button browseFolderButton;
        private System.Windows.Forms.Button browseFilesButton;
        private System.Windows.Forms.LinkLabel releaseNotesLink;
        private System.Windows.Forms.LinkLabel documentationLink;
        private System.Windows.Forms.LinkLabel supportLink;
        private System.Windows.Forms.LinkLabel helpdeskLink;

        /// <summary>
        ///     One tab page a wizard step: start, source, folders, output. Back and Next sit below
        ///     the pages.
        /// </summary>
        private void InitializeComponent()
        {
            this.Components = new System.ComponentModel.Container();
            this.MainTabs = new System.Windows.Forms.TabControl();
            this.StartPage = new System.Windows.Forms.TabPage();
            this.SourcePage = new System.Windows.Forms.TabPage();
            this.FoldersPage = new System.Windows.Forms.TabPage();
            this.OutputPage = new System.Windows.Forms.TabPage();
            this.releaseNotesLink = new System.Windows.Forms.LinkLabel();
            this.documentationLink = new System.Windows.Forms.LinkLabel();
            this.supportLink = new System.Windows.Forms.LinkLabel();
            this.helpdeskLink = new System.Windows.Forms.LinkLabel();
            this.DirectoryTextBox = new System.Windows.Forms.TextBox();
            this.browseFolderButton = new System.Windows.Forms.Button();
            this.browseFilesButton = new System.Windows.Forms.Button();
            this.FolderTreeView = new System.Windows.Forms.TreeView();
            this.ProgressGroupBox = new System.Windows.Forms.GroupBox();
            this.lblStatusInfo = new System.Windows.Forms.Label();
            this.StopButton = new System.Windows.Forms.Button();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.OutputTypeComboBox = new System.Windows.Forms.ComboBox();
            this.FileNameFormatComboBox = new System.Windows.Forms.ComboBox();
            this.outputLabel = new System.Windows.Forms.Label();
            this.OutputTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.emailLabel = new System.Windows.Forms.Label();
            this.EmailTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.sourceCheckBox = new System.Windows.Forms.CheckBox();
            this.oneFolderCheckBox = new System.Windows.Forms.CheckBox();
            this.filePerSourceCheckBox = new System.Windows.Forms.CheckBox();
            this.splitBySizeCheckBox = new System.Windows.Forms.CheckBox();
            this.splitSizeComboBox = new System.Windows.Forms.ComboBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.statusLabel = new System.Windows.Forms.Label();
            this.backButton = new System.Windows.Forms.Button();
            this.ActionButton = new System.Windows.Forms.Button();
            this.saveDialog = new System.Windows.Forms.SaveFileDialog();
            this.folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.ScanWorker = new System.ComponentModel.BackgroundWorker();
            this.ProcessWorker = new System.ComponentModel.BackgroundWorker();
            this.MainTabs.SuspendLayout();
            this.SuspendLayout();
            //
            // MainTabs
            //
            this.MainTabs.Controls.Add(this.StartPage);
            this.MainTabs.Controls.Add(this.SourcePage);
            this.MainTabs.Controls.Add(this.FoldersPage);
            this.MainTabs.Controls.Add(this.OutputPage);
            this.MainTabs.Location = new System.Drawing.Point(8, 8);
            this.MainTabs.Size = new System.Drawing.Size(664, 420);
            // The steps are changed by Back and Next only, so the tab headers are kept out of
            // sight.
            this.MainTabs.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.MainTabs.ItemSize = new System.Drawing.Size(0, 1);
            this.MainTabs.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            //
            // StartPage
            //
            this.StartPage.Controls.Add(this.releaseNotesLink);
            this.StartPage.Controls.Add(this.documentationLink);
            this.StartPage.Controls.Add(this.supportLink);
            this.StartPage.Controls.Add(this.helpdeskLink);
            this.releaseNotesLink.Location = new System.Drawing.Point(16, 300);
            this.releaseNotesLink.AutoSize = true;
            this.releaseNotesLink.Text = "Release notes";
            this.releaseNotesLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnReleaseNotesLinkClicked);
            this.documentationLink.Location = new System.Drawing.Point(16, 324);
            this.documentationLink.AutoSize = true;
            this.documentationLink.Text = "Documentation";
            this.documentationLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnDocumentationLinkClicked);
            this.supportLink.Location = new System.Drawing.Point(16, 348);
            this.supportLink.AutoSize = true;
            this.supportLink.Text = "Support";
            this.supportLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnSupportLinkClicked);
            this.helpdeskLink.Location = new System.Drawing.Point(16, 372);
            this.helpdeskLink.AutoSize = true;
            this.helpdeskLink.Text = "Help desk";
            this.helpdeskLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblLink_LinkClicked);
            //
            // SourcePage
            //
            this.SourcePage.Controls.Add(this.DirectoryTextBox);
            this.SourcePage.Controls.Add(this.browseFolderButton);
            this.SourcePage.Controls.Add(this.browseFilesButton);
            this.DirectoryTextBox.Location = new System.Drawing.Point(16, 40);
            this.DirectoryTextBox.Size = new System.Drawing.Size(440, 20);
            this.browseFolderButton.Location = new System.Drawing.Point(464, 38);
            this.browseFolderButton.Size = new System.Drawing.Size(88, 24);
            this.browseFolderButton.Text = "Folder...";
            this.browseFolderButton.Click += new System.EventHandler(this.OnBrowseClicked);
            this.browseFilesButton.Location = new System.Drawing.Point(560, 38);
            this.browseFilesButton.Size = new System.Drawing.Size(88, 24);
            this.browseFilesButton.Text = "Files...";
            this.browseFilesButton.Click += new System.EventHandler(this.OnBrowseFilesClicked);
            //
            // FoldersPage
            //
            this.FoldersPage.Controls.Add(this.FolderTreeView);
            this.FoldersPage.Controls.Add(this.ProgressGroupBox);
            this.FolderTreeView.CheckBoxes = true;
            this.FolderTreeView.Location = new System.Drawing.Point(8, 8);
            this.FolderTreeView.Size = new System.Drawing.Size(640, 300);
            this.FolderTreeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.OnTreeNodeAfterCheck);
            this.ProgressGroupBox.Controls.Add(this.lblStatusInfo);
            this.ProgressGroupBox.Controls.Add(this.StopButton);
            this.ProgressGroupBox.Location = new System.Drawing.Point(8, 316);
            this.ProgressGroupBox.Size = new System.Drawing.Size(640, 72);
            this.ProgressGroupBox.Visible = false;
            this.lblStatusInfo.Location = new System.Drawing.Point(8, 24);
            this.lblStatusInfo.Size = new System.Drawing.Size(520, 40);
            this.StopButton.Location = new System.Drawing.Point(544, 24);
            this.StopButton.Size = new System.Drawing.Size(88, 24);
            this.StopButton.Text = "Stop";
            this.StopButton.Visible = false;
            this.StopButton.Click += new System.EventHandler(this.OnStopClicked);
            //
            // OutputPage
            //
            this.OutputPage.Controls.Add(this.mainPanel);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Controls.Add(this.OutputTypeComboBox);
            this.mainPanel.Controls.Add(this.FileNameFormatComboBox);
            this.mainPanel.Controls.Add(this.outputLabel);
            this.mainPanel.Controls.Add(this.OutputTextBox);
            this.mainPanel.Controls.Add(this.browseButton);
            this.mainPanel.Controls.Add(this.emailLabel);
            this.mainPanel.Controls.Add(this.EmailTextBox);
            this.mainPanel.Controls.Add(this.passwordLabel);
            this.mainPanel.Controls.Add(this.PasswordTextBox);
            this.mainPanel.Controls.Add(this.sourceCheckBox);
            this.mainPanel.Controls.Add(this.oneFolderCheckBox);
            this.mainPanel.Controls.Add(this.filePerSourceCheckBox);
            this.mainPanel.Controls.Add(this.splitBySizeCheckBox);
            this.mainPanel.Controls.Add(this.splitSizeComboBox);
            this.mainPanel.Controls.Add(this.progressBar);
            this.mainPanel.Controls.Add(this.statusLabel);
            this.OutputTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.OutputTypeComboBox.Location = new System.Drawing.Point(16, 16);
            this.OutputTypeComboBox.Size = new System.Drawing.Size(300, 21);
            // One item an output type; the index is OperationType and picks the export in
            // HandleNextClick.
            this.OutputTypeComboBox.Items.AddRange(new object[] {
            "PST",
            "MSG",
            "EML",
            "EML (.eml.eml)",
            "PDF",
            "MBOX (one a folder)",
            "HTML",
            "MHTML",
            "TXT",
            "DOCX",
            "RTF",
            "Office 365 mailbox",
            "Notes database (NSF)",
            "EML and VCS (tar.gz)",
            "MBOX (added to the mail profile)"});
            this.OutputTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.OnModeChanged);
            this.FileNameFormatComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FileNameFormatComboBox.Location = new System.Drawing.Point(332, 16);
            this.FileNameFormatComboBox.Size = new System.Drawing.Size(300, 21);
            // The file-name formats of BuildFileName, in the order of its cases.
            this.FileNameFormatComboBox.Items.AddRange(new object[] {
            "Subject_D-M-Y",
            "From_Subject_Y-M-D",
            "From_Subject_D-M-Y",
            "D-M-Y_From_Subject",
            "Y-M-D h_m_s_From_Subject",
            "Y-M-D-hm",
            "From_Y-M-D-hm",
            "M-D-Y_Subject_From",
            "Y-M-D_From_Subject",
            "Number"});
            this.FileNameFormatComboBox.SelectedIndexChanged += new System.EventHandler(this.OnFileNameFormatChanged);
            this.outputLabel.Location = new System.Drawing.Point(16, 56);
            this.outputLabel.Size = new System.Drawing.Size(120, 20);
            this.outputLabel.Text = "Output:";
            this.OutputTextBox.Location = new System.Drawing.Point(136, 56);
            this.OutputTextBox.Size = new System.Drawing.Size(400, 20);
            this.browseButton.Location = new System.Drawing.Point(544, 54);
            this.browseButton.Size = new System.Drawing.Size(88, 24);
            this.browseButton.Text = "Browse...";
            this.browseButton.Click += new System.EventHandler(this.OnBrowseOutputClicked);
            this.emailLabel.Location = new System.Drawing.Point(16, 88);
            this.emailLabel.Size = new System.Drawing.Size(120, 20);
            this.emailLabel.Text = "Email:";
            this.emailLabel.Visible = false;
            this.EmailTextBox.Location = new System.Drawing.Point(136, 88);
            this.EmailTextBox.Size = new System.Drawing.Size(400, 20);
            this.EmailTextBox.Visible = false;
            this.passwordLabel.Location = new System.Drawing.Point(16, 120);
            this.passwordLabel.Size = new System.Drawing.Size(120, 20);
            this.passwordLabel.Text = "Password:";
            this.passwordLabel.Visible = false;
            this.PasswordTextBox.Location = new System.Drawing.Point(136, 120);
            this.PasswordTextBox.Size = new System.Drawing.Size(400, 20);
            this.PasswordTextBox.PasswordChar = '*';
            this.PasswordTextBox.Visible = false;
            this.sourceCheckBox.Location = new System.Drawing.Point(16, 152);
            this.sourceCheckBox.Size = new System.Drawing.Size(300, 20);
            this.sourceCheckBox.Text = "Save next to the source";
            this.sourceCheckBox.CheckedChanged += new System.EventHandler(this.OnNextToSourceChanged);
            this.oneFolderCheckBox.Location = new System.Drawing.Point(332, 152);
            this.oneFolderCheckBox.Size = new System.Drawing.Size(300, 20);
            this.oneFolderCheckBox.Text = "All files in one folder";
            this.filePerSourceCheckBox.Location = new System.Drawing.Point(16, 184);
            this.filePerSourceCheckBox.Size = new System.Drawing.Size(300, 20);
            this.filePerSourceCheckBox.Text = "One file a source file";
            this.splitBySizeCheckBox.Location = new System.Drawing.Point(16, 216);
            this.splitBySizeCheckBox.Size = new System.Drawing.Size(300, 20);
            this.splitBySizeCheckBox.Text = "Split by size";
            this.splitBySizeCheckBox.CheckedChanged += new System.EventHandler(this.OnSplitBySizeChanged);
            this.splitSizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.splitSizeComboBox.Location = new System.Drawing.Point(332, 216);
            this.splitSizeComboBox.Size = new System.Drawing.Size(120, 21);
            // The size limits CheckPstSize knows, in the order of its selector.
            this.splitSizeComboBox.Items.AddRange(new object[] {
            "2 GB",
            "5 GB",
            "10 GB"});
            this.splitSizeComboBox.SelectedIndexChanged += new System.EventHandler(this.OnSplitSizeChanged);
            this.progressBar.Location = new System.Drawing.Point(16, 320);
            this.progressBar.Size = new System.Drawing.Size(616, 20);
            this.progressBar.Visible = false;
            this.statusLabel.Location = new System.Drawing.Point(16, 348);
            this.statusLabel.Size = new System.Drawing.Size(616, 20);
            this.statusLabel.Visible = false;
            //
            // backButton, ActionButton
            //
            this.backButton.Location = new System.Drawing.Point(488, 440);
            this.backButton.Size = new System.Drawing.Size(88, 26);
            this.backButton.Text = "Back";
            this.backButton.Click += new System.EventHandler(this.HandleBackClick);
            this.ActionButton.Location = new System.Drawing.Point(584, 440);
            this.ActionButton.Size = new System.Drawing.Size(88, 26);
            this.ActionButton.Text = "Next";
            this.ActionButton.Click += new System.EventHandler(this.HandleNextClick);
            //
            // dialogs and workers
            //
            this.openFileDialog1.Multiselect = true;
            this.openFileDialog1.Filter = "Outlook data files (*.ost;*.pst)|*.ost;*.pst|All files (*.*)|*.*";
            this.ScanWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.OnScanWorkerDoWork);
            this.ProcessWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.OnWorkerDoWork);
            //
            // MainWindow
            //
            this.ClientSize = new System.Drawing.Size(680, 476);
            this.Controls.Add(this.MainTabs);
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.ActionButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Load += new System.EventHandler(this.HandleFormLoad);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainWindow_FormClosing);
            this.MainTabs.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code

        #region Global_Event

        /// <summary>
        ///     Moves the wizard to the next step or starts the selected task.
        /// </summary>
        private void HandleNextClick(object sender, EventArgs e)
        {
            if ((CurrentStep + 1 == 3) && DirectoryTextBox.Text.Length == 0)
            {
                MainTabs.SelectedTab.Text = StringTable.GetString(1329);
                string msg3 = StringTable.GetString(1446);
                var dr3 = MessageBox.Show(msg3, messageCaption, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }
            else if (CurrentStep + 1 == 4)
            {
                List<string> obj = CollectCheckedPaths(FolderTreeView.Nodes);

                if (obj.Count == 0)
                {
                    string msg3 = StringTable.GetString(1521);
                    var dr3 = MessageBox.Show(msg3, messageCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                srcMboxFiles.Clear();
                strSourceDirectory = DirectoryTextBox.Text;
                ListSelectedPath = obj;

                for (int i = 0; i < ListSelectedPath.Count; i++)
                {
                    var temp = ListSelectedPath[i];
                    bool blTrue = true;
                    bool blFile = false;
                    //walk up the path until an existing file is found
                    while (blTrue)
                    {
                        if (File.Exists(temp))
                        {
                            blFile = true;
                            break;
                        }
                        var PosStr3 = temp.LastIndexOf('\\');
                        if (PosStr3 == -1)
                        {
                            blTrue = false;
                            break;
                        }
                        temp = temp.Substring(0, PosStr3);
                    } //while
                    //If file is yes ,then must add path
                    if (blFile)
                    {
                        bool blSame = false;
                        for (int j = 0; j < srcMboxFiles.Count; j++)
                        {
                            if (temp == srcMboxFiles[j].ToString())
                            {
                                blSame = true;
                                break;
                            }
                        }
                        if (!blSame)
                        {
                            srcMboxFiles.Add(temp);
                        }
                    } //file is true
                } //for
            }
            else if (CurrentStep + 1 >= 5)
            {
                try
                {
                    if (ActionButton.Text == StringTable.GetString(1685))
                    {
                        if (WorkerThread != null) WorkerThread.Suspend();
                        string msg4 = StringTable.GetString(1694);
                        var dr4 = MessageBox.Show(msg4, messageCaption, MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question);
                        CancelRequested = (dr4 == DialogResult.Yes);
                        if (WorkerThread != null) WorkerThread.Resume();
                    }
                    else
                    {
                        LastSourceDirectory = strSourceDirectory;
                        progressBar.Maximum = srcMboxFiles.Count;
                        if (srcMboxFiles.Count == 0)
                        {
                            string msg3 = StringTable.GetString(1757);
                            var dr3 = MessageBox.Show(msg3, messageCaption, MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            return;
                        }
                        if (OperationType == 11)
                        {
                            DateTime dt = DateTime.Now;
                            string _strDateTime = dt.ToString(StringTable.GetString(1794));
                            OutputTextBox.Text = _strDateTime;
                            ActionButton.Text = StringTable.GetString(1685);
                            EmailTextBox.Enabled = false;
                            PasswordTextBox.Enabled = false;
                            ProcessWorker.RunWorkerAsync();
                        }
                        else
                        {
                            if (OutputTextBox.Text.Trim() != string.Empty)
                            {
                                //check destination is created......
                                if (ModeName == StringTable.GetString(1827))
                                {
                                    if (!Directory.Exists(OutputTextBox.Text) && (OperationType != 14))
                                        Directory.CreateDirectory(OutputTextBox.Text);
                                    //Get Selected Index
                                    if ((OperationType == 2) || (OperationType == 3))
                                    {
                                        WorkerThread = new Thread(ExportToEml);
                                    }
                                    else if (OperationType == 1)
                                    {
                                        WorkerThread = new Thread(ExportToMsg);
                                    }
                                    else if (OperationType == 4)
                                    {
                                        WorkerThread = new Thread(ExportToPdf);
                                    }
                                    else if (OperationType == 5)
                                    {
                                        WorkerThread = new Thread(ExportToMbox);
                                    }
                                    else if ((OperationType == 6) || (OperationType == 7))
                                    {
                                        WorkerThread = new Thread(ExportToHtmlOrMhtml);
                                    }
                                    else if (OperationType == 8)
                                    {
                                        WorkerThread = new Thread(ExportToText);
                                    }
                                    else if (OperationType == 9)
                                    {
                                        WorkerThread = new Thread(ExportToDocx);
                                    }
                                    else if (OperationType == 10)
                                    {
                                        WorkerThread = new Thread(ExportToRtf);
                                    }
                                    else if (OperationType == 13)
                                    {
                                        DateTime dt = DateTime.Now;
                                        string _strDateTime = dt.ToString(StringTable.GetString(1844));
                                        TimestampedPath = OutputTextBox.Text;
                                        TimestampedPath = TimestampedPath + StringTable.GetString(706) + _strDateTime + StringTable.GetString(1865);

                                        OutputTextBox.Text = OutputTextBox.Text + StringTable.GetString(1874);

                                        DirectoryInfo dInfo = Directory.CreateDirectory(OutputTextBox.Text);

                                        WorkerThread = new Thread(ExportToTarGz);
                                    }
                                    else if (OperationType == 14)
                                    {
                                        FileNameFormatComboBox.Enabled = false;
                                        if (!IsReady)
                                        {
                                            string msg = StringTable.GetString(1889);
                                            var dr = MessageBox.Show(msg, messageCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                            return;
                                        }
                                        else
                                        {
                                            DateTime dt = DateTime.Now;
                                            string _strDateTime = dt.ToString(StringTable.GetString(1794));
                                            OutputFilePath = BaseOutputDirectory + StringTable.GetString(706) + StringTable.GetString(2077) + _strDateTime;
                                            FileStream fs = File.Create(OutputFilePath);
                                            fs.Close();
                                            OutputFilePath = BaseOutputDirectory + StringTable.GetString(706) + StringTable.GetString(2077) + _strDateTime + StringTable.GetString(2096);
                                            DirectoryInfo dInfo = Directory.CreateDirectory(OutputFilePath);

                                            OutputTextBox.Text = OutputFilePath;
                                            WorkerThread = new Thread(AppendToMboxFiles);
                                        }
                                    }
                                    //Execute Method .......
                                    if (WorkerThread != null)
                                    {
                                        ActionButton.Text = StringTable.GetString(1685);
                                        browseButton.Enabled = false;
                                        FileNameFormatComboBox.Enabled = false;
                                        OutputTypeComboBox.Enabled = false;
                                        WorkerThread.Start();
                                    }
                                }
                                else if (ModeName == StringTable.GetString(2105))
                                {
                                    if (OperationType == 0)
                                        WorkerThread = new Thread(ConvertToPst);
                                    else if (OperationType == 12)
                                        WorkerThread = new Thread(ConvertToNsf);

                                    if (WorkerThread != null)
                                    {
                                        ActionButton.Text = StringTable.GetString(1685);
                                        FileNameFormatComboBox.Enabled = false;
                                        OutputTypeComboBox.Enabled = false;
                                        WorkerThread.Start();
                                    }
                                }
                            }
                            else
                            {
                                string msg4 = StringTable.GetString(2118);
                                var dr4 = MessageBox.Show(msg4, messageCaption, MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);
                                return;
                            }
                        }
                    }
                } //main try
                catch (Exception ex)
                {
                    var dr5 = MessageBox.Show(ex.Message, messageCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }
            CurrentStep++;
            ShowStep(CurrentStep);

            if (CurrentStep == 3)
            {
                blStopButton = false;
                if (PstRootNode != null) PstRootNode.Nodes.Clear();
                if (FolderTreeView != null) FolderTreeView.Nodes.Clear();
                ProgressGroupBox.Visible = true;
                StopButton.Visible = true;
                ScanWorker.RunWorkerAsync();
            } //CurrentStep==3
        }

        /// <summary>
        ///     Stop Event
        /// </summary>
        private void HandleBackClick(object sender, EventArgs e)
        {
            if (WorkerThread != null)
            {
                if (WorkerThread != null)
                {
                    if (WorkerThread.IsAlive) WorkerThread.Suspend();
                }
                string msg1 = StringTable.GetString(2171);
                var dr1 = MessageBox.Show(msg1, messageCaption, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                if (WorkerThread != null)
                {
                    if (WorkerThread.IsAlive) WorkerThread.Resume();
                }
            }
            else
            {
                string msg1 = StringTable.GetString(2351);
                var dr1 = MessageBox.Show(msg1, messageCaption, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);
                if (dr1 == DialogResult.Yes)
                {
                    CurrentStep--;
                    ShowStep(CurrentStep);
                }
            }
        }

        private void OpenHelpLink(object sender, EventArgs e)
        {
            Process.Start(new ProcessStartInfo(StringTable.GetString(2446)));
        }

        #endregion Global_Event

        #region Global_Method

        private void BuildSourceTree()
        {
            PstRootNode = new TreeNode(Environment.MachineName, 0, 0);

            //First Level add
            TreeNode _trp_OST = new TreeNode(DirectoryTextBox.Text, 2, 2) {Tag = DirectoryTextBox.Text};
            _trp_OST.Text = DirectoryTextBox.Text;
            _trp_OST.Nodes.Add(StringTable.GetString(2521));
            PstRootNode.Nodes.Add(_trp_OST);
            this.Invoke(new MethodInvoker(AddRootNodeToTree));
        }

        /// <summary>
        ///     Collect the selected path and files.
        /// </summary>
        /// <param name="nodes">Collection of node objects.</param>
        /// <returns>List of collected paths and files.</returns>
        private List<string> CollectCheckedPaths(TreeNodeCollection nodes)
        {
            var ListPath = new List<string>();
            if (nodes != null)
            {
                foreach (TreeNode t in nodes)
                {
                    if (t.Checked)
                    {
                        var path = Environment.MachineName + StringTable.GetString(706);
                        var newPath = t.FullPath.Replace(path, "");
                        ListPath.Add(newPath);
                    }

                    ListPath.AddRange(CollectCheckedPaths(t.Nodes)); //Recursion
                }
            }
            return ListPath;
        }

        #endregion Global_Method

        /// <summary>
        ///     Shows the page of the given step (1 start, 2 source, 3 folders, 4 output). There is
        ///     no step before the first, so Back is off there.
        /// </summary>
        private void ShowStep(int step)
        {
            MainTabs.SelectedIndex = step - 1;
            backButton.Enabled = step > 1;
        }

        /// <summary>
        ///     Looks for this program's registration. The registration record and its check are not
        ///     part of this source, so none is found and the program runs as an unregistered trial:
        ///     the whole output list stays (InitializeOptions) and the demo limits of
        ///     ReadFolderStructureAdvance apply.
        /// </summary>
        private bool CheckRegisters()
        {
            bool blRegistered = false;
            restrictedMode = !blRegistered;
            isTrialMode = !blRegistered;
            isDemoVersion = !blRegistered;
            return blRegistered;
        }

        private void HandleNoOpClick(object sender, EventArgs e)
        {
        }

        private void HandleFormLoad(object sender, EventArgs e)
        {
            bool _flag = CheckRegisters();
            ApplyLicense();
            InitializeOptions();
        }
    }

    #endregion Main_Form
}

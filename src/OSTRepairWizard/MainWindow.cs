/*
 * A wizard form that collects a source directory, a mode and an output location, then reports
 * progress on the UI thread. Browsing stores the chosen directory in strSourceDirectory. The mode
 * combo's handler reads that directory and sets OperationType, ModeName, IsReady and
 * BaseOutputDirectory, which is the state other code can read. Checking a tree node passes its
 * state down to its child nodes. UpdateProgress can be called from any thread and marshals itself
 * onto the UI thread before it touches the progress bar or status label. Many of the event
 * handlers have empty bodies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using FolderSelect;
using StringResources;

namespace OSTRepairWizard
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox DirectoryTextBox;
        private System.Windows.Forms.GroupBox ProgressGroupBox;
        private System.Windows.Forms.CheckBox filePerSourceCheckBox;
        private System.Windows.Forms.ComboBox splitSizeComboBox;
        /// <summary>
        /// Cleared at the start of every browse attempt, even when the dialog is then cancelled.
        /// </summary>
        private List<FolderInfoClass> folderInfoList = new List<FolderInfoClass>();
        private string messageCaption;
        private System.ComponentModel.IContainer Components;
        private System.Windows.Forms.TabControl MainTabs;
        private System.Windows.Forms.Panel mainPanel;
        private System.Windows.Forms.TreeView FolderTreeView;
        private System.Windows.Forms.TextBox OutputTextBox;
        private System.Windows.Forms.TextBox EmailTextBox;
        private System.Windows.Forms.TextBox PasswordTextBox;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.Button ActionButton;
        private System.Windows.Forms.Button StopButton;
        private System.Windows.Forms.CheckBox sourceCheckBox;
        private System.Windows.Forms.CheckBox splitBySizeCheckBox;
        private System.Windows.Forms.CheckBox oneFolderCheckBox;
        private System.Windows.Forms.ComboBox OutputTypeComboBox;
        private System.Windows.Forms.ComboBox FileNameFormatComboBox;
        private System.Windows.Forms.Label outputLabel;
        private System.Windows.Forms.Label emailLabel;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label lblStatusInfo;
        private System.Windows.Forms.SaveFileDialog saveDialog;
        private System.Windows.Forms.FolderBrowserDialog folderDialog;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.ComponentModel.BackgroundWorker ScanWorker;
        private System.ComponentModel.BackgroundWorker ProcessWorker;
        public static MainWindow _MainWindowForm;
        public static bool blStopButton;

        private int CurrentStep = 1;
        /// <summary>
        /// Mirrors OutputTypeComboBox.SelectedIndex and is refreshed on every mode change, so it
        /// reads -1 when the combo has no selection.
        /// </summary>
        private int OperationType;
        /// <summary>
        /// Mirrors FileNameFormatComboBox.SelectedIndex, which is -1 when nothing is selected.
        /// </summary>
        private int fileNameFormat;
        private string ModeName;
        /// <summary>
        /// Cleared when mode 14 is chosen and set back to true only once a matching profile folder
        /// has been found under ApplicationData.
        /// </summary>
        private bool IsReady;
        private bool CancelRequested;
        private System.Threading.Thread WorkerThread;
        private System.Threading.Thread threadToBuildTree;
        /// <summary>
        /// Set only by mode 14, to the matched folder path plus a string-table suffix; other modes
        /// leave the previous value in place.
        /// </summary>
        private string BaseOutputDirectory;
        private string OutputFilePath;
        private string TimestampedPath;
        private string LastSourceDirectory;
        /// <summary>
        /// Stays empty until a browse succeeds; OnModeChanged cuts it at the last backslash to
        /// place output beside the source.
        /// </summary>
        private string strSourceDirectory = string.Empty;
        private string strFilePath;
        private string strRestorePath;
        private string strDateTime;
        private string emptyFilePath;
        /// <summary>
        /// Placed in front of every numeric status message in UpdateProgress; since it starts
        /// empty, those messages begin with the string-table text.
        /// </summary>
        private string progressErrorPrefix = string.Empty;
        private string SearchPattern = "*";
        private bool sourceSelected;
        private bool isFileMode;
        private bool isRestore;
        private bool blNewName;
        private bool restrictedMode;
        private bool isTrialMode;
        private bool isDemoVersion;
        private List<string> srcMboxFiles = new List<string>();
        private List<string> ListSelectedPath = new List<string>();
        private List<PSTRepairFileStructure> filesList;
        private PSTRepairParentFormController parentFormController = new PSTRepairParentFormController();
        private TreeNode PstRootNode;
        private TreeNode lastAddedNode;
        // Size-split selection read by CheckPstSize, and the walk state of the tree builders.
        private int splitSizeIndex;
        private string treeRootPath;
        private string parentFolderName;

        private void HandleHelpLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }
        private void HandleAboutLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }
        private void HandleNotesLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }

        /// <summary>
        /// The list is cleared before the dialog opens, so a cancelled browse still discards
        /// earlier folder data. Any exception, including one from the dialog itself, only hides the
        /// progress group box.
        /// </summary>
        private void OnBrowseClicked(object sender, EventArgs e)
        {
            try
            {
                folderInfoList.Clear();

                FolderSelect.FolderSelectDialog dialog = new FolderSelect.FolderSelectDialog();
                // On a confirmed choice, the same path goes into both the visible text box and
                // strSourceDirectory, and sourceSelected is reset so the new source counts as not
                // yet processed.
                if (dialog.ShowDialog(Handle))
                {
                    DirectoryTextBox.Text = dialog.FileName;
                    sourceSelected=false;
                    strSourceDirectory = dialog.FileName;

                }
            }
            catch
            {
                ProgressGroupBox.Visible = false;
            }
        }

        private void OnWindowLoad(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Expanding first makes every descendant visible before its state changes. Setting a
        /// child's Checked property raises AfterCheck again for that child. When this handler is
        /// attached to that event, the parent's state therefore spreads down one level per call
        /// until it reaches the leaves.
        /// </summary>
        private void OnTreeNodeAfterCheck(object sender, TreeViewEventArgs e)
        {
            e.Node.ExpandAll();
            if (e.Node.Checked)
            {
                CheckChildNodes(e.Node);
            }
            else
            {
                UncheckChildNodes(e.Node);
            }

        }

        private void OnTreeNodeDraw(object sender, DrawTreeNodeEventArgs e)
        {
            // Leaves all node drawing to the system renderer.
            e.DrawDefault = true;
        }

        /// <summary>
        /// Copies the parent's current Checked value to its direct children only. Because it copies
        /// rather than forcing true, it behaves exactly like UncheckChildNodes.
        /// </summary>
        private void CheckChildNodes(TreeNode treeNode)
        {
            foreach (TreeNode node in treeNode.Nodes)
            {
                node.Checked = treeNode.Checked;
            }
        }

        /// <summary>
        /// Identical to CheckChildNodes: each direct child takes the parent's current Checked
        /// value.
        /// </summary>
        private void UncheckChildNodes(TreeNode treeNode)
        {
            foreach (TreeNode node in treeNode.Nodes)
            {
                node.Checked = treeNode.Checked;
            }
        }

        private void OnFormShown(object sender, EventArgs e)
        {
        }

        private void OnPanelResize(object sender, EventArgs e)
        {
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
        }

        private void OnBackClicked(object sender, EventArgs e)
        {
        }

        private void OnNextClicked(object sender, EventArgs e)
        {
        }

        private void OnPanelPaintEvent(object sender, EventArgs e)
        {
        }

        private void OnStatusPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnCheckBoxChanged(object sender, EventArgs e)
        {
        }

        private void OnComboChanged(object sender, EventArgs e)
        {
        }

        private void OnProgressPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
        }

        private void OnGroupBoxPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnLabelPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnTextBoxPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnSourceChanged(object sender, EventArgs e)
        {
        }

        private void OnButtonPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnFormClosingRequested(object sender, CancelEventArgs e)
        {
        }

        private void OnShowHelp(object sender, EventArgs e)
        {
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
        }

        private void OnStartClicked(object sender, EventArgs e)
        {
        }

        private void OnResetClicked(object sender, EventArgs e)
        {
        }

        private void OnCancelClicked(object sender, EventArgs e)
        {
        }

        private void OnFooterPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnOptionToggled(object sender, EventArgs e)
        {
        }

        private void OnValidated(object sender, EventArgs e)
        {
        }

        private void OnEnabledChanged(object sender, EventArgs e)
        {
        }

        private void OnVisibleChanged(object sender, EventArgs e)
        {
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
        }

        private void OnKeyDown(object sender, EventArgs e)
        {
        }

        private void OnReleaseNotesLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Passes a string-table entry to Process.Start; any exception from starting the target
            // is not caught here.
            System.Diagnostics.Process.Start(new ProcessStartInfo(StringTable.GetString(6657)));
        }

        private void OnDocumentationLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(StringTable.GetString(7762)));
        }

        private void OnSupportLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(StringTable.GetString(2446)));
        }

        private void OnRefreshClicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the output section for the chosen mode. Index 0 writes a file on the desktop,
        /// 11 asks for an email and password, 12 writes a differently filtered file on the desktop,
        /// and 14 uses a folder found under ApplicationData. Every other index gets a timestamped
        /// desktop folder, or a folder next to the source. Size-split options stay enabled only for
        /// index 0. The one-folder option stays enabled only for indexes other than 0, 11, 12 and
        /// 14.
        /// </summary>
        private void OnModeChanged(object sender, EventArgs e)
        {
            // Resets shared controls before the branches run, so every branch starts from a
            // cleared output path, an enabled browse button and an unchecked source option.
            OutputTextBox.Text = "";
            browseButton.Enabled = true;
            sourceCheckBox.Checked = false;
            OperationType = OutputTypeComboBox.SelectedIndex;
            int index = OperationType;

            if (index == 0)
            {
                outputLabel.Visible = true;
                OutputTextBox.Visible = true;
                browseButton.Visible = true;
                emailLabel.Visible = false;
                EmailTextBox.Visible = false;
                passwordLabel.Visible = false;
                PasswordTextBox.Visible = false;
                sourceCheckBox.Visible = false;
                FileNameFormatComboBox.Enabled = false;
                // The save dialog opens on the desktop with a file name made of a string-table
                // prefix and the current time, formatted with a string-table pattern. The text box
                // shows the desktop path, a string-table separator, that name and a string-table
                // suffix.
                OutputTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                saveDialog.InitialDirectory = OutputTextBox.Text;
                ModeName = StringTable.GetString(2105);
                saveDialog.Filter = StringTable.GetString(7619);

                DateTime d = DateTime.Now;
                string currDateTime = d.ToString(StringTable.GetString(1794));

                string strFileName = StringTable.GetString(7821) + currDateTime;
                saveDialog.FileName = strFileName;

                OutputTextBox.Text = OutputTextBox.Text + StringTable.GetString(706) + strFileName + StringTable.GetString(7844);

                // Index 0 is the only mode that turns the size-split and per-source options back
                // on; the else branch below turns them off for every other index.
                splitBySizeCheckBox.Enabled = true;
                filePerSourceCheckBox.Enabled = true;
                splitSizeComboBox.Enabled = true;
                oneFolderCheckBox.Enabled = false;

            }

            else
            {
                // The one-folder check box is enabled here but turned off again for 11, 12 and 14, so
                // only the remaining indexes leave it usable.
                oneFolderCheckBox.Enabled = true;
                splitBySizeCheckBox.Enabled = false;
                filePerSourceCheckBox.Enabled = false;
                splitSizeComboBox.Enabled = false;
                if (index == 11)
                {
                    // Output path and browse are hidden here. OutputTextBox still holds the
                    // formatted current time, so code that reads its text gets a timestamp instead
                    // of a path.
                    ModeName = StringTable.GetString(1827);
                    sourceCheckBox.Visible = false;
                    emailLabel.Visible = true;
                    EmailTextBox.Visible = true;
                    passwordLabel.Visible = true;
                    PasswordTextBox.Visible = true;
                    outputLabel.Visible = false;
                    FileNameFormatComboBox.Enabled = false;
                    OutputTextBox.Visible = false;
                    browseButton.Visible = false;
                    DateTime d = DateTime.Now;
                    string currDateTime = d.ToString(StringTable.GetString(1794));
                    OutputTextBox.Text = currDateTime;
                    oneFolderCheckBox.Enabled = false;

                }
                else if (index == 12)
                {
                    // Follows index 0's desktop file setup, but with its own filter and suffix.
                    // The split options stay off because the else branch already disabled them.
                    OutputTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    saveDialog.InitialDirectory = OutputTextBox.Text;
                    saveDialog.Filter = StringTable.GetString(7853);
                    sourceCheckBox.Visible = false;
                    emailLabel.Visible = false;
                    EmailTextBox.Visible = false;
                    OutputTextBox.Visible = true;
                    browseButton.Visible = true;
                    passwordLabel.Visible = false;
                    PasswordTextBox.Visible = false;
                    outputLabel.Visible = true;
                    FileNameFormatComboBox.Enabled = false;
                    ModeName = StringTable.GetString(2105);
                    DateTime d = DateTime.Now;
                    string currDateTime = d.ToString(StringTable.GetString(1794));

                    string strFileName = StringTable.GetString(7821) + currDateTime;
                    saveDialog.FileName = strFileName;

                    OutputTextBox.Text = OutputTextBox.Text + StringTable.GetString(706) + strFileName + StringTable.GetString(7884);
                    oneFolderCheckBox.Enabled = false;
                }
                else
                {
                    OutputTextBox.Visible = true;
                    browseButton.Visible = true;
                    passwordLabel.Visible = false;
                    PasswordTextBox.Visible = false;
                    emailLabel.Visible = false;
                    EmailTextBox.Visible = false;
                    outputLabel.Visible = true;
                    FileNameFormatComboBox.Enabled = true;
                    if (index == 14)
                    {
                        oneFolderCheckBox.Enabled = false;
                        FileNameFormatComboBox.Enabled = false;
                        sourceCheckBox.Visible = false;
                        // IsReady is cleared before the lookup, so every early exit below leaves
                        // this mode not ready.
                        IsReady = false;
                        browseButton.Visible = false;
                        string s = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        s += StringTable.GetString(7893);
                        // If the ApplicationData subfolder is missing, a warning is shown and the
                        // method returns. The control changes made above remain, while ModeName
                        // and BaseOutputDirectory keep their earlier values.
                        if (!Directory.Exists(s))
                        {
                            string message = StringTable.GetString(1889);
                            MessageBoxButtons buttons = MessageBoxButtons.OK;

                            DialogResult result = System.Windows.Forms.MessageBox.Show(message, messageCaption, buttons, MessageBoxIcon.Warning);
                            return;

                        }
                        ModeName = StringTable.GetString(1827);
                        DirectoryInfo di = new DirectoryInfo(s);
                        string data = string.Empty;
                        // Takes the first subfolder whose name ends with a string-table suffix.
                        // EnumerateDirectories does not promise an order, so when several folders
                        // match, the one chosen depends on the file system.
                        foreach (var di1 in di.EnumerateDirectories())
                        {
                            if (di1.Name.EndsWith(StringTable.GetString(7936)))
                            {
                                data = di1.FullName;
                                break;
                            }
                        }
                        // An empty data string means no subfolder matched; the warning is shown
                        // and IsReady stays false.
                        if (data.Length>0)
                        {
                            IsReady = true;
                            data += StringTable.GetString(7953);
                            BaseOutputDirectory = data;
                            OutputTextBox.Text = BaseOutputDirectory;
                        }
                        else
                        {
                            string message = StringTable.GetString(7992);
                            MessageBoxButtons buttons = MessageBoxButtons.OK;

                            DialogResult result = System.Windows.Forms.MessageBox.Show(message, messageCaption, buttons, MessageBoxIcon.Warning);
                        }


                    }
                    else
                    {
                        // Indexes 5 and 13 hide the source-relative option and the file-name
                        // format choice. All other remaining indexes show both.
                        if (index==5 || index==13)
                        {
                            FileNameFormatComboBox.Enabled = false;
                            sourceCheckBox.Visible = false;
                        }
                        else
                        {
                            FileNameFormatComboBox.Enabled = true;
                            sourceCheckBox.Visible = true;
                        }

                        if (sourceCheckBox.Checked)
                        {
                            // Uses the source's parent directory as output; for example
                            // "C:\mail\box" becomes "C:\mail". A path with no backslash, including
                            // the empty string before any browse, is used whole. Browse is
                            // disabled because the output location follows the source.
                            int index1 = strSourceDirectory.ToString().LastIndexOf('\\');
                            if (index1 != -1)
                            {
                                OutputTextBox.Text = strSourceDirectory.Substring(0, index1);
                            }
                            else
                                OutputTextBox.Text = strSourceDirectory;
                            ModeName = StringTable.GetString(1827);
                            browseButton.Enabled = false;
                        }
                        else
                        {
                            // Output becomes a new name on the desktop: the desktop path, a
                            // string-table piece and the current time formatted with the
                            // string-table pattern.
                            DateTime d = DateTime.Now;
                            string currDateTime = d.ToString(StringTable.GetString(1794));

                            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                            desktopPath = desktopPath + StringTable.GetString(8160) + currDateTime;
                            OutputTextBox.Text = desktopPath;

                            ModeName = StringTable.GetString(1827);
                        }
                    }

                }
                
            }

        }
        private void OnFileNameFormatChanged(object sender, EventArgs e)
        {
            // Only stores the index; the combo change has no other effect here.
            fileNameFormat = FileNameFormatComboBox.SelectedIndex;
        }

        /// <summary>
        /// Takes a percentage or a status code. A positive value moves the bar, and -1, 0, 1 and
        /// other values each select a label text. -2 makes the bar and label visible but leaves the
        /// label text unchanged. The two blocks have separate try statements, so a bar value out of
        /// range, which ProgressBar rejects with an exception, is swallowed without stopping the
        /// label update.
        /// </summary>
        private void UpdateProgress(int value)
        {
            try
            {
                // Off the UI thread, this re-enters UpdateProgress through Invoke, which blocks
                // until the UI thread has run the whole method. The calling thread then reaches
                // the second block, where InvokeRequired is again true and marshals a second full
                // call. The UI-side body therefore runs twice, setting the same values both times.
                if (mainPanel.InvokeRequired)
                {
                    ProgressValueHandler d = new ProgressValueHandler(UpdateProgress);
                    object[] o = new object[] { value };
                    object res = Invoke(d, o);
                }
                else
                {
                    progressBar.Visible = true;
                    statusLabel.Visible = true;
                    // Zero and negative codes leave the bar where it is, so a status-only call
                    // does not reset progress.
                    if (value > 0)
                    {
                        progressBar.Value = value;
                    }
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (statusLabel.InvokeRequired)
                {
                    ProgressValueHandler d = new ProgressValueHandler(UpdateProgress);
                    object[] o = new object[] { value };
                    object res = Invoke(d, o);
                }
                else
                {
                    // -1 and 0 each show a fixed string-table message with no number and no
                    // prefix.
                    if (value == -1)
                    {
                        statusLabel.Visible = true;
                        statusLabel.Text = StringTable.GetString(8185);
                    }
                    else if (value == 0)
                    {
                        statusLabel.Visible = true;
                        statusLabel.Text = StringTable.GetString(8244);
                    }
                    else if(value==1)
                    {
                        statusLabel.Visible = true;                        
                        string str = string.Empty;
                        str = str + progressErrorPrefix + StringTable.GetString(8293) + value.ToString() + StringTable.GetString(8300);
                        statusLabel.Text = str;
                    }
                    else if(value!=-2)
                    {
                        statusLabel.Visible = true;
                        string str = string.Empty;
                        str = str + progressErrorPrefix + StringTable.GetString(8293) + value.ToString() + StringTable.GetString(8329);
                        statusLabel.Text = str;
                    }
                }
            }
            catch (Exception)
            {
            }

        }
    }

}

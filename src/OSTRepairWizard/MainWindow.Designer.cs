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
                            FirstInputTextBox.Enabled = false;
                            SecondInputTextBox.Enabled = false;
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
                                        WorkerThread = new Thread(OST_to_PST);
                                    }
                                    else if (OperationType == 1)
                                    {
                                        WorkerThread = new Thread(OST_to_Outlook_2013);
                                    }
                                    else if (OperationType == 4)
                                    {
                                        WorkerThread = new Thread(MBOX_to_Outlook_2011);
                                    }
                                    else if (OperationType == 5)
                                    {
                                        WorkerThread = new Thread(OST_to_EML);
                                    }
                                    else if ((OperationType == 6) || (OperationType == 7))
                                    {
                                        WorkerThread = new Thread(OST_to_Outlook_97_2000_2002_2003);
                                    }
                                    else if (OperationType == 8)
                                    {
                                        WorkerThread = new Thread(OST_to_MSG);
                                    }
                                    else if (OperationType == 9)
                                    {
                                        WorkerThread = new Thread(MBOX_to_OST);
                                    }
                                    else if (OperationType == 10)
                                    {
                                        WorkerThread = new Thread(MBOX_to_HTML);
                                    }
                                    else if (OperationType == 13)
                                    {
                                        DateTime dt = DateTime.Now;
                                        string _strDateTime = dt.ToString(StringTable.GetString(1844));
                                        TimestampedPath = OutputTextBox.Text;
                                        TimestampedPath = TimestampedPath + StringTable.GetString(706) + _strDateTime + StringTable.GetString(1865);

                                        OutputTextBox.Text = OutputTextBox.Text + StringTable.GetString(1874);

                                        DirectoryInfo dInfo = Directory.CreateDirectory(OutputTextBox.Text);

                                        WorkerThread = new Thread(PSTtoMIME);
                                    }
                                    else if (OperationType == 14)
                                    {
                                        OptionComboBox.Enabled = false;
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
                                            OutputFilePath = BaseOutputDirectory + StringTable.GetString(706) + StringTable.GetString(2077) + _strDateTime + StringTable.GetString(2096);
                                            DirectoryInfo dInfo = Directory.CreateDirectory(OutputFilePath);

                                            OutputTextBox.Text = OutputFilePath;
                                            WorkerThread = new Thread(Yahoo_to_OST);
                                        }
                                    }
                                    //Execute Method .......
                                    if (WorkerThread != null)
                                    {
                                        ActionButton.Text = StringTable.GetString(1685);
                                        browseButton.Enabled = false;
                                        OptionComboBox.Enabled = false;
                                        SecondaryComboBox.Enabled = false;
                                        WorkerThread.Start();
                                    }
                                }
                                else if (ModeName == StringTable.GetString(2105))
                                {
                                    if (OperationType == 0)
                                        WorkerThread = new Thread(OST_to_Gmail);
                                    else if (OperationType == 12)
                                        WorkerThread = new Thread(OST_to_Yahoo);

                                    if (WorkerThread != null)
                                    {
                                        ActionButton.Text = StringTable.GetString(1685);
                                        OptionComboBox.Enabled = false;
                                        SecondaryComboBox.Enabled = false;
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
                catch
                {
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

        private void HandleNoOpClick(object sender, EventArgs e)
        {
        }

        private void HandleFormLoad(object sender, EventArgs e)
        {
            bool _flag = CheckRegisters();
            ApplyLicense();
        }
    }

    #endregion Main_Form
}

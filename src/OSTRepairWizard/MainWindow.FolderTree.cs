/*
 * Builds the folder tree that a mail store scan shows. MakeTreeViewMenu walks a PersonalStorage
 * folder hierarchy, adds each folder through a UI-thread Invoke and reads the new node back from
 * lastAddedNode to use as the parent of its subfolders. MakeTreeViewMenuAdvance copies an existing
 * custom-node tree the same way through AddFolderPathNodes. Both recursions poll blStopButton,
 * which OnStopClicked sets, and swallow errors per node so one bad folder does not end the walk.
 * After the worker's FillTree returns, BindTree resets the stop state, then sorts, expands and
 * selects the tree on the UI thread.
 */
using Aspose.Email.Storage.Pst;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OSTRepairWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Copies treeNodes and its subtree under node. Children are visited with blNextParse
        /// false, so they are reached only through the child loop. A top-level call with true also
        /// walks the later siblings of treeNodes and puts them under the same parent node. nodepos
        /// is passed along but never read here.
        /// </summary>
        public void MakeTreeViewMenuAdvance(TreeNode treeNodes, TreeNode node, int nodepos, bool blNextParse)
        {
            try
            {
                // If the node is not a PSTRepairCustomTreeNode, the cast throws and the outer
                // catch ends this call. Nothing is added, and its later siblings are not walked.
                PSTRepairCustomTreeNode newNode = (PSTRepairCustomTreeNode)treeNodes;

                string text = treeNodes.Text;

                AddFolderPathNodes(text, node, newNode.itemsType);

                // The code takes lastAddedNode as the node that AddFolderPathNodes has just
                // created, and hangs every copied child under it.
                TreeNode treeNode = this.lastAddedNode;
                treeNode.Tag = newNode.treeItem.Identifier.ToString();

                try
                {
                    int count = treeNodes.Nodes.Count;
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            // The flag only breaks this loop. Nested calls check it again inside
                            // their own loops.
                            if (blStopButton)
                            {
                                break;
                            }

                            // An exception in one child's subtree is caught here, so the remaining
                            // children are still visited.
                            MakeTreeViewMenuAdvance(treeNodes.Nodes[i], treeNode, nodepos, false);
                        }
                        catch
                        {

                        }
                    }
                }
                catch
                {

                }

                try
                {
                    // Each sibling adds one more level of recursion, so a chain of n siblings
                    // nests n calls deep.
                    if (treeNodes.NextNode != null && blNextParse)
                        MakeTreeViewMenuAdvance(treeNodes.NextNode, node, nodepos, true);
                }
                catch
                {

                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Adds folderInfo as a node under node, then recurses into each subfolder with the new
        /// node as parent. For example, a folder "Inbox" with 12 items gets the label "Inbox\t12
        /// Items." and the image index 6 for both states.
        /// </summary>
        public void MakeTreeViewMenu(FolderInfo folderInfo, PersonalStorage pst, TreeNode node, int nodepos)
        {
            try
            {
                if (blStopButton)
                    return;

                object[] values = new object[] { folderInfo.DisplayName, "\t", folderInfo.ContentCount, " Items." };
                // An empty display name would give a label that starts with a tab, so a fixed
                // placeholder is used in its place.
                if (folderInfo.DisplayName.Length == 0)
                {
                    values = new object[] { "Empty DisplayName", "\t", folderInfo.ContentCount, " Items." };
                }

                // The folder's node is added under the incoming node; AddFolderNode leaves it in the field,
                // and every subfolder is given that node.
                this.FolderTreeView.Invoke(new Add(AddFolderNode), new object[] { node, string.Concat(values), 6, 6 });
                // Invoke blocks until AddFolderNode has run on the UI thread, so the field already
                // holds the node created for this folder.
                node = this.lastAddedNode;
                if (!folderInfo.HasSubFolders)
                {
                    // parentFolderName is one shared field that each folder overwrites. After the
                    // subfolder loop it holds the value set by the last folder visited, not this
                    // one.
                    parentFolderName = string.Empty;
                }
                else
                {
                    parentFolderName = folderInfo.DisplayName;
                    // A folder with this exact name is treated as having no parent name.
                    if (parentFolderName == "Root - Mailbox")
                    {
                        parentFolderName = string.Empty;
                    }

                    foreach (FolderInfo info in folderInfo.GetSubFolders())
                    {
                        try
                        {
                            // Stopping skips the remaining subfolders. Folders already added stay
                            // in the tree.
                            if (blStopButton)
                                break;

                            FolderInfo info2 = info;
                            MakeTreeViewMenu(info2, pst, node, nodepos);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch
            {

            }
        }

        public delegate void Add(TreeNode treeNodes, string strSource, int iImage, int yImage);

        public delegate void AddTree(TreeNode treeNodes, string strSource, int iImage, int yImage);

        public delegate void _FillTree();

        private delegate void SetStatusTextHandler(string Total);

        private delegate void FinishTreeHandler();

        private delegate void ScreenNumberHandler(int iScreenNo);

        private delegate void TotalCountHandler(int Total);

        private delegate void ProgressValueHandler(int Total);

        private delegate void RefreshTreeHandler();

        private delegate void ReloadTreeHandler();

        public delegate void DisplayStatusDelegate(string strStatus);

        /// <summary>
        /// Adds value to nodes with ParentFolder as the key, picks an icon from the folder name or
        /// container class, and records the name and the full path in folderInfoList. An empty
        /// value adds nothing and records nothing.
        /// </summary>
        public void AddNode(string ParentFolder, TreeNodeCollection nodes, string value, FolderInfo folderInfo)
        {
            try
            {
                if (value.Length > 0)
                {
                    TreeNode newNode = nodes.Add(ParentFolder, value);
                    // The checks run in order and the first match wins, so "Sent from Inbox" gets
                    // 3, not 4. A name that matches nothing keeps the collection's default image.
                    if ((value.ToLower().Trim().Contains("inbox")) || (folderInfo.ContainerClass.IndexOf("IPF.Note", 0) == 0))
                    {
                        // Add appends, so the last index is the node just created.
                        nodes[nodes.Count - 1].ImageIndex = 3;
                    }
                    else if (value.ToLower().Trim().Contains("sent"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 4;
                    }
                    else if (value.ToLower().Trim().Contains("trash"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 5;
                    }
                    else if (value.ToLower().Trim().Contains("deleted"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 8;
                    }
                    else if (value.ToLower().Trim().Contains("outbox") || (folderInfo.ContainerClass == "IPF.Outbox"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 2;
                    }
                    else if (value.ToLower().Trim().Contains("contacts"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 14;
                    }
                    else if (value.ToLower().Trim().Contains("calendar"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 17;
                    }
                    else if (value.ToLower().Trim().Contains("tasks"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 18;
                    }
                    else if (value.ToLower().Trim().Contains("conversation"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 9;
                    }
                    else if (value.ToLower().Trim().Contains("journal"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 13;
                    }
                    else if (value.ToLower().Trim().Contains("remind"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 6;
                    }

                    //save folder information in a list for future use
                    FolderInfoClass objFolderStructureValues = new FolderInfoClass();
                    objFolderStructureValues.FolderName = value;
                    // The full path comes from the store's folder, not from the tree node's own
                    // path.
                    objFolderStructureValues.Parent = folderInfo.RetrieveFullPath();
                    folderInfoList.Add(objFolderStructureValues);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sorts, expands and focuses the tree after a scan and hides the progress controls. Called
        /// off the UI thread, it re-invokes itself there.
        /// </summary>
        private void BindTree()
        {
            try
            {
                if (!this.FolderTreeView.InvokeRequired)
                {
                    StopButton.Visible = false;
                    blStopButton = false;
                    ProgressGroupBox.Visible = false;
                    FolderTreeView.Sort();

                    if (FolderTreeView.Nodes.Count > 0)
                    {
                        // After the sort, the first root is the one that sorts first, and its path
                        // becomes the tree root.
                        treeRootPath = FolderTreeView.Nodes[0].FullPath;

                        FolderTreeView.ExpandAll();
                        FolderTreeView.SelectedNode = FolderTreeView.Nodes[0];
                        FolderTreeView.Focus();
                    }
                    else
                    {
                        // An empty tree falls back to the chosen source directory as the root
                        // path.
                        treeRootPath = strSourceDirectory;
                        FolderTreeView.ExpandAll();
                        FolderTreeView.Focus();
                    }
                }
                else
                {
                    FinishTreeHandler invoker = BindTree;
                    // Invoke blocks the calling worker until the UI-thread pass has finished.
                    object target = Invoke(invoker, new object[0]);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the worker thread. Exceptions from FillTree are swallowed, so the completed
        /// event never sees an error. BindTree then shows the result on the UI thread.
        /// </summary>
        private void OnScanWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                FillTree();
            }
            catch
            {

            }
            BindTree();
        }

        private void OnBrowseFilesClicked(object sender, EventArgs e)
        {
            try
            {
                // The list is cleared before the dialog opens, so it is empty even when the user
                // cancels.
                folderInfoList.Clear();
                DialogResult result = openFileDialog1.ShowDialog();
                if (result != DialogResult.Cancel)
                {
                    // File mode is set on any non-cancel result, even before any name is checked.
                    isFileMode = true;
                    string[] strFileNames = openFileDialog1.FileNames;
                    int length = strFileNames.Length;
                    if (length > 0)
                    {
                        // Only the first file's folder is shown, e.g. "C:\Mail\a.ost" gives
                        // "C:\Mail". A name without a directory separator leaves the text unchanged.
                        int count = strFileNames[0].ToString().LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                        if (count != -1)
                        {
                            string str = strFileNames[0].Substring(0, count);
                            DirectoryTextBox.Text = str;
                        }
                    }
                }
            }
            catch
            {
                // Any exception here only hides the progress box. No message is shown.
                ProgressGroupBox.Visible = false;
            }
        }

        /// <summary>
        /// Answering No clears the flag as well, so a stop already requested is withdrawn.
        /// </summary>
        private void OnStopClicked(object sender, EventArgs e)
        {
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            DialogResult result2 = MessageBox.Show("Are you sure you want to cancel the process?", messageCaption, buttons, MessageBoxIcon.Question);
            if (result2 == DialogResult.Yes)
                blStopButton = true;
            else
                blStopButton = false;
        }

        private void OnSplitSizeChanged(object sender, EventArgs e)
        {
            // Stores the index for later use. It is -1 while nothing is selected.
            splitSizeIndex = splitSizeComboBox.SelectedIndex;
        }

        private void OnSplitBySizeChanged(object sender, EventArgs e)
        {
            // The size list is usable only while the split box is checked. Its index is stored
            // whatever the state.
            if (splitBySizeCheckBox.Checked == true)
                splitSizeComboBox.Enabled = true;
            else
                splitSizeComboBox.Enabled = false;
        }

        /// <summary>
        /// Expands the first root and its first child. If that root has no child, Nodes[0].Nodes[0]
        /// throws, and nothing here catches it.
        /// </summary>
        private void AddRootNodeToTree()
        {
            FolderTreeView.Nodes.Add(PstRootNode);
            FolderTreeView.Nodes[0].Expand();
            FolderTreeView.Nodes[0].Nodes[0].Expand();
        }

        public static class TopMostMessageBox
        {
            public static DialogResult Show(string message)
            {
                return Show(message, string.Empty, MessageBoxButtons.OK);
            }
            public static DialogResult Show(string message, string title)
            {
                return Show(message, title, MessageBoxButtons.OK);
            }
            /// <summary>
            /// Creates a 1×1 form placed with manual coordinates taken from the virtual screen
            /// bounds and makes it topmost. That form then owns the message box, so the box is
            /// raised with it.
            /// </summary>
            public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
            {
                Form topmostForm = new Form();
                // Make it as small as possible and put it offscreen
                topmostForm.Size = new Size(1, 1);
                topmostForm.StartPosition = FormStartPosition.Manual;
                System.Drawing.Rectangle rect = SystemInformation.VirtualScreen;
                topmostForm.Location = new Point(rect.Bottom + 10, rect.Right + 10);
                topmostForm.Show();
                // Focus on the topmostForm, but do not Activate()
                topmostForm.Focus();
                topmostForm.BringToFront();
                topmostForm.TopMost = true;

                // MessageBox.Show blocks until the user answers, and only then is the helper form
                // disposed.
                DialogResult result = MessageBox.Show(topmostForm, message, title, buttons);
                topmostForm.Dispose();   // clean it up all the way
                return result;
            }
        }
    }

    public static class TreeViewExtensions
    {
        /// <summary>
        /// Removes the checkbox from a single node. The node and its TreeView must already have
        /// window handles.
        /// </summary>
        public static void HideCheckBox(this TreeNode node)
        {
            NativeTreeViewItem tvi = new NativeTreeViewItem();
            tvi.ItemHandle = node.Handle;
            tvi.Mask = TVIF_STATE;
            tvi.StateMask = TVIS_STATEIMAGEMASK;
            // With the state-image mask set and the state 0, the state image index is cleared, so
            // no checkbox image is drawn for the node.
            tvi.State = 0;
            SendMessage(node.TreeView.Handle, TVM_SETITEM, IntPtr.Zero, ref tvi);
        }

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, ref NativeTreeViewItem lp);

        /// <summary>
        /// The fields follow the native TVITEM layout in order. Reordering or removing one would
        /// corrupt the structure sent with the message.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Auto)]
        private struct NativeTreeViewItem
        {
            public int Mask;
            public IntPtr ItemHandle;
            public int State;
            public int StateMask;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string Text;
            public int TextMaxLength;
            public int ImageIndex;
            public int SelectedImageIndex;
            public int ChildCount;
            public IntPtr Param;

        }

        /// <summary>
        /// TVIF_STATE tells the control that only the State and StateMask fields are valid.
        /// </summary>
        private const int TVIF_STATE = 8;
        /// <summary>
        /// Bits 12 to 15 of the item state hold the state image index, which holds the checkbox
        /// image.
        /// </summary>
        private const int TVIS_STATEIMAGEMASK = 0xF000;
        private const int TV_FIRST = 0x1100;
        /// <summary>
        /// TV_FIRST + 63 is the Unicode form of TVM_SETITEM. It matches CharSet.Auto, which
        /// marshals Text as Unicode on current Windows.
        /// </summary>
        private const int TVM_SETITEM = TV_FIRST + 63;
    }
}

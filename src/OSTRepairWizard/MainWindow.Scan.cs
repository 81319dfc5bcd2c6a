/*
 * Scans source files into the folder tree and writes queued sources out, as one part of the main
 * form. FillTree resets a temp folder, then either walks a source folder through
 * EnumerateFilesInFolder or reads the files picked in openFileDialog1. Each file is parsed into a
 * tree by the RawReader classes, saved to StorageFile when that is on, summed up by
 * updateFileSize, shown through AddFileTree and appended to filesList, which is handed to
 * parentFormController. Tree and status changes go through Invoke, so scanning can run off the UI
 * thread, and AddFolderNode returns its node through the shared lastAddedNode field. blStopButton
 * is the shared stop flag, and AppendToMboxFiles writes the queued sources out.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using OSTRepairWizard.GUI;
using OSTRepairWizard.RawReader;
namespace OSTRepairWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Saves every queued source file in turn, then reports the result and opens the
        /// destination in Explorer. A failure on one file is shown and the rest still run; a
        /// failure in the summary part ends silently.
        /// </summary>
        void AppendToMboxFiles()
        {
            try
            {
                int Length = strSourceDirectory.Length;
                string strMBoxFileName = String.Empty;
                int j = 0;
                // Entries of srcMboxFiles become paths through ToString() and are handled in list
                // order.
                for (int i = 0; i < srcMboxFiles.Count; i++)
                {
                    try
                    {

                        // ConvertPstMails runs first for each file and may set isRestore; once it is
                        // true the loop stops before building an output folder, and the summary
                        // below picks the restore message instead of the completion message.
                        ConvertPstMails(srcMboxFiles[i].ToString());
                        if (isRestore == true)
                        {
                            break;
                        }

                        string DirectoryPath = string.Empty;
                        string strFileName = "";
                        // The output folder is named after the text behind the last backslash: for
                        // a source C:\data\box.ost and output D:\out it is D:\out\box.ost.
                        // followed by StrRestoreExtensionAdvance. A path without a backslash
                        // leaves DirectoryPath at its initial value, so nothing is created and
                        // ReadFolderStructureAdvance gets no destination folder.
                        int intFileIndex = srcMboxFiles[i].ToString().LastIndexOf('\\');
                        if (intFileIndex != -1)
                        {
                            strFileName = srcMboxFiles[i].ToString().Substring(intFileIndex + 1);
                            DirectoryPath = OutputTextBox.Text + "\\" + strFileName + "." + ApplicationDetails.StrRestoreExtensionAdvance;
                            // An existing folder is reused as it is, without being cleared.
                            if (!System.IO.Directory.Exists(DirectoryPath))
                            {
                                DirectoryInfo DestDirectoryPath = System.IO.Directory.CreateDirectory(DirectoryPath);
                                // An empty file with the bare source name is created next to the
                                // folder, but only when the folder did not exist yet. Its stream is
                                // closed straight away, so the file is not left open.
                                emptyFilePath = OutputTextBox.Text + "\\" + strFileName;
                                System.IO.FileStream strmFile2 = System.IO.File.Create(emptyFilePath);
                                strmFile2.Close();
                            }
                        }

                        // The tree walked comes from parentFormController._PstObj, which this loop
                        // does not reassign. The source path is passed in two argument positions,
                        // and DirectoryPath from above is the destination root.
                        ReadFolderStructureAdvance(12, parentFormController._PstObj.PstTree, null, null, DirectoryPath, srcMboxFiles[i].ToString(), "", null, srcMboxFiles[i].ToString());
                    }
                    catch (System.Exception e1)
                    {
                        // The box has only an OK button and is modal, so the loop waits for the
                        // user before it moves to the next entry.
                        System.Windows.Forms.DialogResult Result1 = MessageBox.Show(e1.Message, messageCaption, System.Windows.Forms.MessageBoxButtons.OK);
                    }
                }
                // The summary follows isRestore as the loop left it. For output text "D:\out " the
                // message shows the trimmed "D:\out", while strFolderPath keeps the untrimmed text
                // for the existence check and for Explorer.
                string strbackupText;
                if (isRestore == true)
                {
                    strbackupText = ApplicationDetails.StrAcceptPathSelection;
                }
                else
                {
                    strbackupText = ApplicationDetails.strBackupCompleted;
                }
                strbackupText = strbackupText + "\nDestination folder: " + OutputTextBox.Text.Trim();
                string strFolderPath = OutputTextBox.Text;
                // OutputTextBox.Text was copied into strFolderPath just before this call, so the
                // Explorer step below still has the path whatever ResetControls changes on the
                // form.
                ResetControls();
                System.Windows.Forms.DialogResult Result = TopMostMessageBox.Show(strbackupText, messageCaption);
                // blNewName is not set here; when another part of the form has set it, a second
                // dialog with strRecoveryEmailsText follows the first.
                if (blNewName == true)
                {
                    string strRecoveryEmailsText = ApplicationDetails.strRecoveryEmailsText;
                    System.Windows.Forms.DialogResult Result1 = TopMostMessageBox.Show(strRecoveryEmailsText, messageCaption);
                }

                // The path is wrapped in quotes so that Explorer reads a folder name with spaces
                // as one argument; a folder that no longer exists opens nothing.
                if (System.IO.Directory.Exists(strFolderPath))
                {
                    Process.Start("explorer.exe", "\"" + strFolderPath + "\"");                    
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the text before the last backslash: C:\a\b.pst gives C:\a, C:\a\ gives C:\a, and
        /// a string with no backslash comes back unchanged. A null path throws from LastIndexOf.
        /// </summary>
        private string GetParentFolder(string strPath)
        {
            string strParentFolder;
            int intIndex = strPath.LastIndexOf(@"\");
            if (intIndex != -1)
                strParentFolder = strPath.Substring(0, intIndex);
            else
                strParentFolder = strPath;
            return strParentFolder;
        }

        /// <summary>
        /// Either cancels the close or, on Yes, ends the matching processes. Any exception is
        /// swallowed and leaves e.Cancel unchanged.
        /// </summary>
        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (threadToBuildTree != null)
                {
                    // Suspend holds the scan thread where it is while the modal warning is up, and
                    // Resume lets it go on. The close is then cancelled, so the window cannot
                    // close while threadToBuildTree is non-null.
                    threadToBuildTree.Suspend();
                    System.Windows.Forms.DialogResult Result = MessageBox.Show(ApplicationDetails.strProcessRunning, messageCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    threadToBuildTree.Resume();
                    e.Cancel = true;
                    return;
                }
                System.Windows.Forms.DialogResult Result1 = MessageBox.Show(ApplicationDetails.strExitConfirmation, messageCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (Result1 == System.Windows.Forms.DialogResult.Yes)
                {
                    // Each running process whose lowercased name contains
                    // ApplicationDetails.strProcessName is killed. Only the process name is
                    // lowercased, so a strProcessName with capital letters never matches.
                    Process[] processes = Process.GetProcesses();
                    for (int i = 0; i < processes.Length; i++)
                    {
                        Process process = processes[i];
                        string strProcessName = process.ProcessName.ToLower();
                        if (strProcessName.Contains(ApplicationDetails.strProcessName))
                        {
                            try
                            {
                                // When Constants.Storagefile is set, StorageFile.DeleteFile runs
                                // once per matching process, before its Kill. A failure there is
                                // swallowed, so the Kill still happens.
                                if (Constants.Storagefile == true)
                                {
                                    GUI.StorageFile.DeleteFile();
                                }
                            }
                            catch { }
                            // An exception from Kill is caught only by the outer handler, which
                            // leaves the loop, so processes later in the array are then not
                            // reached.
                            process.Kill();
                        }
                    }
                }
                else
                {
                    e.Cancel = true;
                }
            }
            catch { }
        }

        private void panel1_Enter(object sender, EventArgs e)
        {
        }

        private void lblStatusInfo_Click(object sender, EventArgs e)
        {
        }

        private void MainWindow_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Can be called from worker threads: when InvokeRequired is true it calls itself again
        /// through Invoke, which waits until the UI thread has set the label. Any exception on
        /// either path is swallowed, so a status update does not stop the caller.
        /// </summary>
        public void DisplayStatus(string strStatus)
        {
            try
            {
                if (lblStatusInfo.InvokeRequired)
                {
                    // The delegate has to take one string so that it can point back at this
                    // method.
                    DisplayStatusDelegate c = new DisplayStatusDelegate(DisplayStatus);

                    this.Invoke(c, new object[] { strStatus });
                }
                else
                {
                    lblStatusInfo.Text = strStatus;
                }

            }
            catch
            {
            }
        }
        /// <summary>
        /// Runs on the UI thread through Invoke. The new node is left in lastAddedNode, which callers read
        /// right after Invoke returns. The first node ever added goes at the root and is selected,
        /// and treeNodes is ignored then.
        /// </summary>
        public void AddFolderNode(TreeNode treeNodes, string strSource, int iImage, int yImage)
        {
            lblStatusInfo.Text = strSource + "...";
            // The root test looks at the whole tree view. Once AddFileTree has placed a file's
            // root, every later folder node goes under treeNodes, which must then be non-null or
            // Add throws.
            if (FolderTreeView.Nodes.Count == 0)
            {
                // Key and text are both strSource; AddFolderPathNodes relies on this to find the
                // node again through ContainsKey and the key indexer.
                lastAddedNode = FolderTreeView.Nodes.Add(strSource, strSource, iImage, yImage);
                FolderTreeView.SelectedNode = FolderTreeView.Nodes[0];
                FolderTreeView.Focus();
            }
            else
                lastAddedNode = treeNodes.Nodes.Add(strSource, strSource, iImage, yImage);
            // ExpandAll runs after every add and expands the whole view, not just the new branch.
            FolderTreeView.ExpandAll();
        }
        /// <summary>
        /// A null node only changes the ProgressGroupBox caption, which the scanners use to show a
        /// file name before parsing it. A non-null node is added as a new top-level root, and
        /// strSource becomes the caption.
        /// </summary>
        public void AddFileTree(TreeNode treeNodes, string strSource, int iImage, int yImage)
        {
            ProgressGroupBox.Text = strSource + "...";
            if (treeNodes != null)
            {
                int intNodeIndex = FolderTreeView.Nodes.Add(treeNodes);
            }
        }
        /// <summary>
        /// Parses each matching file directly in folderName, then recurses into each subfolder that
        /// has a matching file anywhere below it. An error while listing is swallowed and ends the
        /// work of this call only, since each recursive call has its own handler.
        /// </summary>
        void EnumerateFilesInFolder(String folderName)
        {
            try
            {
                string strFilePath = string.Empty;
                // Files pass SearchPattern first and then an extension check. The path is
                // lowercased but DefaultFileExtension is not, so that value has to be lower case
                // to match anything.
                string[] strFileCollection = System.IO.Directory.GetFiles(folderName, SearchPattern, System.IO.SearchOption.TopDirectoryOnly);
                for (int i = 0; i < strFileCollection.Length; i++)
                {
                    // The stop flag is checked only between files, so a file being parsed always
                    // finishes. After a stop the subfolder loop below still runs, and each
                    // recursive call breaks at its first file, so the folders are walked but no
                    // more files are parsed.
                    if (blStopButton == true) break;
                    strFilePath = strFileCollection[i];
                    if (strFilePath.ToLower().EndsWith("." + ApplicationDetails.DefaultFileExtension))
                    {
                        string strFileName = string.Empty;
                        int intIndex = strFilePath.ToString().LastIndexOf('\\');
                        if (intIndex != -1)
                        {
                            strFileName = strFilePath.ToString().Substring(intIndex + 1);
                        }
                        // lastAddedNode is read here but trnNode is not used afterwards.
                        TreeNode trnNode = lastAddedNode;
                        // A null node just puts the file name in the progress caption before the
                        // slow parse starts.
                        object objInvoker = this.FolderTreeView.Invoke(new AddTree(AddFileTree), new object[] { null, strFileName, 0, 0 });
                        FileStream file = null;
                        try
                        {
                            PSTRepairFileStructure objPstObjectNode = null;
                            PSTRepairFileReader objPstReader = null;
                            // The file is opened read-only. A file that cannot be opened throws
                            // here and goes to the catch below, and the loop moves on to the next
                            // file.
                            file = File.Open(strFilePath, FileMode.Open, FileAccess.Read);
                            objPstReader = new PSTRepairFileReader(file);
                            objPstObjectNode = new PSTRepairFileStructure(PSTRepairOutlookFileTypes.PST);
                            objPstObjectNode.reader = objPstReader;
                            PSTRepairReader objPstRepairReader = new PSTRepairReader(objPstReader);
                            PSTRepairTreeBuilder objTreeBuilder = new PSTRepairTreeBuilder(ref objPstRepairReader);
                            // BuildTree walks the file through the reader. Its root is stored on
                            // objPstRepairReader, and emailsCount is read from the builder only
                            // after this call.
                            objPstRepairReader.PstTree = objTreeBuilder.BuildTree();
                            if (Constants.Storagefile == true)
                            {
                                // Records are keyed by the file's path, so in a recursive scan
                                // files of different folders never share a key.
                                GUI.StorageFile.SaveRecord(ref objPstRepairReader, strFilePath);
                            }
                            objPstObjectNode.pstFile = new PSTRepairFiles(PSTRepairOutlookFileTypes.PST);
                            objPstObjectNode.pstFile.pstObj = objPstRepairReader;
                            // RecordKey is the full path, the same key given to SaveRecord when
                            // storage is on, which ties the list entry to its stored record.
                            objPstObjectNode.RecordKey = strFilePath;
                            int intTotalEmails = objTreeBuilder.emailsCount;
                            updateFileSize(strFilePath, ref objPstObjectNode, intTotalEmails);
                            objPstObjectNode.pstFile.fileType = PSTRepairOutlookFileTypes.PST;
                            // The reader is disposed here, while the built tree stays reachable
                            // through pstFile.pstObj.PstTree and is still used below.
                            objPstObjectNode.reader.Dispose();
                            // The root's text becomes the full file path, so files with the same
                            // name from different folders stay apart in the view.
                            objPstObjectNode.pstFile.pstObj.PstTree.Text = strFilePath;
                            PSTRepairCustomTreeNode treeNode = objPstObjectNode.pstFile.pstObj.PstTree;
                            // The parsed tree is added as a new root, and strSourceDirectory, not
                            // the file name, becomes the caption.
                            object result = this.FolderTreeView.Invoke(new AddTree(AddFileTree), new object[] { treeNode, strSourceDirectory, 0, 0 });
                            if (objPstObjectNode != null)
                            {
                                filesList.Add(objPstObjectNode);
                                if (file != null)
                                {
                                    file.Close();
                                    file.Dispose();
                                }
                                if (objPstReader != null)
                                {
                                    objPstReader.Dispose();
                                }
                                System.GC.Collect();
                            }
                            // The controller gets the same list object after each file, so it sees
                            // the files parsed so far even if the scan stops early.
                            parentFormController._FilesList = filesList;
                        }
                        catch (System.Exception e1)
                        {
                            // Nothing is added to filesList for a failed file. The stream is
                            // closed, the message is shown, and the loop continues with the next
                            // file.
                            if (file != null)
                                file.Close();
                            System.Windows.Forms.DialogResult Result1 = MessageBox.Show(e1.Message, messageCaption, System.Windows.Forms.MessageBoxButtons.OK);
                        }
                    }
                }
                strFilePath = string.Empty;
                // Subfolders are listed with SearchPattern as well, so a folder whose name does
                // not fit the pattern is never entered.
                string[] subFolders = System.IO.Directory.GetDirectories(folderName, SearchPattern, System.IO.SearchOption.TopDirectoryOnly);
                for (int i = 0; i < subFolders.Length; i++)
                {
                    strFilePath = subFolders[i];
                    string strFileName = string.Empty;
                    int intIndex = strFilePath.ToString().LastIndexOf('\\');
                    if (intIndex != -1)
                    {
                        strFileName = strFilePath.ToString().Substring(intIndex + 1);
                    }
                    // A full recursive listing decides whether to enter a subfolder. For A holding
                    // only A\B\x with the right extension, A is entered because the listing of A
                    // includes B's file, and the call for A then enters B the same way, repeating
                    // the listing work at each level.
                    string[] strCollection = System.IO.Directory.GetFiles(strFilePath, SearchPattern, System.IO.SearchOption.AllDirectories);
                    if (strCollection.Length > 0)
                    {
                        bool blFound = false;
                        for (int j = 0; j < strCollection.Length; j++)
                        {
                            string stbr = strCollection[j];
                            if (stbr.ToLower().EndsWith("." + ApplicationDetails.DefaultFileExtension))
                            {
                                blFound = true;
                                break;
                            }
                        }
                        if (blFound == true)
                        {
                            EnumerateFilesInFolder(strFilePath);
                        }
                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Splits strTempFolder at '/' and makes each segment a child of the one before, starting
        /// under ParentTreeNode. A segment that already exists there is reused, so paths with a
        /// shared prefix share nodes. Any exception, such as one from a null ParentTreeNode, is
        /// swallowed and stops the walk.
        /// </summary>
        void AddFolderPathNodes(String strTempFolder, TreeNode ParentTreeNode, PSTRepairItemType currentELItem)
        {
            try
            {
                string strPath = string.Empty;
                bool blFound = true;
                while (blFound == true)
                {
                    // Only the first slash is taken in each round; the segment before it is used
                    // as both the node's key and its text.
                    int intIndex = strTempFolder.IndexOf('/',0);
                    if (intIndex != -1)
                    {
                        blFound = true;
                        strPath = strTempFolder.Substring(0, intIndex);
                    }
                    else
                    {
                        blFound = false;
                        strPath = strTempFolder;
                    }

                    String parentKey = strPath;

                    // The first test that matches below picks the image, so the order decides
                    // ties. A name with both "calendar" and "contact" gets 2, a Contact item gets
                    // 3 for every segment whatever its name, and a name that matches nothing keeps
                    // 6.
                    int imageIndex = 6;
                    int selectedImageIndex = 6;
                    if (parentKey.ToLower().Trim().Contains("offline address")
                            || parentKey.ToLower().Trim().Contains("spooler queue")
                            || parentKey.ToLower().Trim().Contains("favorites")
                            || parentKey.ToLower().Trim().Contains("e-mail address book")
                            || currentELItem == PSTRepairItemType.Contact)
                    {
                        imageIndex = 3;
                        selectedImageIndex = 3;
                    }
                    else if (parentKey.ToLower().Trim().Contains("calendar") || currentELItem == PSTRepairItemType.Appointment)
                    {
                        imageIndex = 2;
                        selectedImageIndex = 2;
                    }
                    else if (parentKey.ToLower().Trim().Contains("contact"))
                    {
                        imageIndex = 4;
                        selectedImageIndex = 4;
                    }
                    else if (parentKey.ToLower().Trim().Contains("journal"))
                    {
                        imageIndex = 5;
                        selectedImageIndex = 5;
                    }
                    else if (parentKey.ToLower().Trim().Contains("notes"))
                    {
                        imageIndex = 8;
                        selectedImageIndex = 8;
                    }
                    else if (parentKey.ToLower().Trim().Contains("personal folder"))
                    {
                        imageIndex = 17;
                        selectedImageIndex = 17;
                    }
                    else if (parentKey.ToLower().Trim().Contains("conversation action settings"))
                    {
                        imageIndex = 13;
                        selectedImageIndex = 13;
                    }
                    else if (parentKey.ToLower().Trim().Contains("task"))
                    {
                        imageIndex = 18;
                        selectedImageIndex = 18;
                    }

                    TreeNode expectedNode = null;
                    // Only the direct children of ParentTreeNode are checked, by key, and
                    // TreeNodeCollection compares keys without regard to case, so "Inbox" and
                    // "inbox" share one node.
                    if (!ParentTreeNode.Nodes.ContainsKey(parentKey))
                    {
                        // AddFolderNode runs on the UI thread and stores the new node in lastAddedNode, which is
                        // read right after Invoke returns.
                        object objInvoker1 = this.FolderTreeView.Invoke(new Add(AddFolderNode), new object[] { ParentTreeNode, parentKey, imageIndex, selectedImageIndex });
                        expectedNode = lastAddedNode;
                    }
                    else
                        expectedNode = ParentTreeNode.Nodes[parentKey];

                    // Each later level is added under the level just made or found. A trailing
                    // slash ends the walk, e.g. "a/b/" stops after "b".
                    if (blFound)
                    {
                        // Remove drops the segment and its slash, so "a/b/c" becomes "b/c" after
                        // the first round.
                        strTempFolder = strTempFolder.Remove(0, intIndex + 1);
                        if (strTempFolder.Length <= 0)
                        {
                            break;
                        }
                        ParentTreeNode = expectedNode;
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Builds the display fields. With a count of -1 or below only the name shows, so box.ost
        /// stays box.ost, while 42 gives "box.ost (42 Items)" and 0 gives "box.ost (0 Items)".
        /// filesize is the byte length as text, and extension keeps its dot and is upper-cased,
        /// e.g. ".OST".
        /// </summary>
        private void updateFileSize(string strBaseDirectory, ref PSTRepairFileStructure objpstObject, int intTotalEmails)
        {
            FileInfo objFileInfo = new FileInfo(strBaseDirectory);
            if (intTotalEmails <= -1)
            {
                objpstObject.filename = objFileInfo.Name;
            }
            else
            {
                objpstObject.filename = objFileInfo.Name + " (" + intTotalEmails + " Items)";
            }
            objpstObject.filesize = objFileInfo.Length.ToString();
            objpstObject.location = objFileInfo.FullName;
            objpstObject.extension = objFileInfo.Extension.ToUpper();
        }
        public void FillTree()
        {
            // The start time is taken before the temp folder is reset, so DisplayTotalTime also
            // counts that cleanup.
            scanStartTime = DateTime.Now;
            String tempPath = Path.GetTempPath();
            tempPath += ApplicationDetails.StrTempPathExtension;
            try
            {
                // An existing temp folder is deleted with its contents and created again, so each
                // scan starts with it empty. Any failure is swallowed and the scan still runs.
                if (System.IO.Directory.Exists(tempPath) == false)
                {
                    System.IO.DirectoryInfo folderInfo = System.IO.Directory.CreateDirectory(tempPath);
                }
                else
                {
                    System.IO.Directory.Delete(tempPath, true);
                    System.IO.Directory.CreateDirectory(tempPath);
                }
            }
            catch
            {
            }
            try
            {
                // In folder mode the store is initialized before any SaveRecord, and filesList is
                // replaced, so results of an earlier scan are not carried into this list.
                if (isFileMode == false)
                {
                    if (Constants.Storagefile == true)
                    {
                        GUI.StorageFile.InitializeStore();
                    }
                    filesList = new List<PSTRepairFileStructure>();
                    // DisplayTotalTime runs once the recursive walk returns, also after a stop or
                    // a swallowed listing error.
                    EnumerateFilesInFolder(DirectoryTextBox.Text);
                    DisplayTotalTime();
                }
                else
                {
                    string sourceFilePath = string.Empty;
                    String[] names = openFileDialog1.FileNames;
                    int intFileCount = names.Length;
                    if (names.Length > 0)
                    {
                        String FolderPath = string.Empty;
                        // strSourceDirectory is taken from the first selected name only, without
                        // the trailing separator: C:\m\a.pst gives C:\m.
                        int intIndex = names[0].ToString().LastIndexOf(Path.DirectorySeparatorChar);
                        // If the first name has no separator, no file is parsed, but the lines
                        // after this block still run and report the time.
                        if (intIndex != -1)
                        {
                            FolderPath = names[0].ToString().Substring(0, intIndex + 1);
                            strSourceDirectory = names[0].ToString().Substring(0, intIndex);
                            if (Constants.Storagefile == true)
                            {
                                GUI.StorageFile.InitializeStore();
                            }
                            filesList = new List<PSTRepairFileStructure>();
                            for (int i = 0; i < intFileCount; i++)
                            {
                                sourceFilePath = names[i];
                                string strFileName = string.Empty;
                                int intFileIndex = sourceFilePath.ToString().LastIndexOf(Path.DirectorySeparatorChar);
                                if (intFileIndex != -1)
                                {
                                    strFileName = sourceFilePath.ToString().Substring(intFileIndex + 1);
                                }
                                // Only the caption name is trimmed; the file is still opened by
                                // its full path. A name of exactly five characters is left as it
                                // is, and Replace removes every ".lost" in the name, so
                                // x.lost.y.lost shows as x.y.
                                if (strFileName.Length > 5)
                                {
                                    string strLastCharacter = strFileName.Substring(strFileName.Length - 5, 5);
                                    if (strLastCharacter == ".lost")
                                        strFileName = strFileName.Replace(".lost", "");
                                }
                                object objInvoker1 = this.FolderTreeView.Invoke(new AddTree(AddFileTree), new object[] { null, strFileName, 0, 0 });
                                FileStream file = null;
                                try
                                {
                                    PSTRepairFileStructure objPstObjectNode = null;
                                    PSTRepairFileReader objPstReader = null;
                                    file = File.Open(sourceFilePath, FileMode.Open, FileAccess.Read);
                                    objPstReader = new PSTRepairFileReader(file);
                                    objPstObjectNode = new PSTRepairFileStructure(PSTRepairOutlookFileTypes.PST);
                                    objPstObjectNode.reader = objPstReader;
                                    PSTRepairReader objPstRepairReader = new PSTRepairReader(objPstReader);
                                    PSTRepairTreeBuilder objTreeBuilder = new PSTRepairTreeBuilder(ref objPstRepairReader);
                                    objPstRepairReader.PstTree = objTreeBuilder.BuildTree();

                                    if (Constants.Storagefile == true)
                                    {
                                        // In this mode the store key is the file's position in the
                                        // selection, "0", "1" and so on, and RecordKey below uses
                                        // the same text. Keys start again at "0" on each run,
                                        // after InitializeStore.
                                        GUI.StorageFile.SaveRecord(ref objPstRepairReader, i.ToString());
                                    }
                                    objPstObjectNode.pstFile = new PSTRepairFiles(PSTRepairOutlookFileTypes.PST);
                                    objPstObjectNode.pstFile.pstObj = objPstRepairReader;
                                    objPstObjectNode.RecordKey = i.ToString();
                                    int tmpTotEmails = objTreeBuilder.emailsCount;
                                    updateFileSize(sourceFilePath, ref objPstObjectNode, tmpTotEmails);
                                    objPstObjectNode.pstFile.fileType = PSTRepairOutlookFileTypes.PST;
                                    objPstObjectNode.reader.Dispose();
                                    // This loop does not read blStopButton. The flag is reset
                                    // after each parsed file, so a stop pressed while a file is
                                    // parsed is cleared once that file is done.
                                    blStopButton = false;
                                    objPstObjectNode.pstFile.pstObj.PstTree.Text = sourceFilePath;
                                    PSTRepairCustomTreeNode treeNode = objPstObjectNode.pstFile.pstObj.PstTree;
                                    object result = this.FolderTreeView.Invoke(new AddTree(AddFileTree), new object[] { treeNode, strSourceDirectory, 0, 0 });
                                    if (objPstObjectNode != null)
                                    {
                                        filesList.Add(objPstObjectNode);
                                        if (file != null)
                                        {
                                            file.Close();
                                            file.Dispose();
                                        }
                                        if (objPstReader != null)
                                        {
                                            objPstReader.Dispose();
                                        }
                                        System.GC.Collect();
                                    }
                                    parentFormController._FilesList = filesList;
                                }
                                catch (System.Exception e1)
                                {
                                    if (file != null)
                                        file.Close();
                                    System.Windows.Forms.DialogResult Result1 = MessageBox.Show(e1.Message, messageCaption, System.Windows.Forms.MessageBoxButtons.OK);
                                }
                            }
                        }
                        // The first selected path is written back to the dialog and kept in the
                        // strFilePath field.
                        openFileDialog1.FileName = names[0];
                        strFilePath = openFileDialog1.FileName;
                        DisplayTotalTime();
                    }
                }
            }
            catch (System.Exception e1)
            {

            }
        }
        
        /// <summary>
        /// Depth-first search for the node whose treeItem has the given Identifier and whose built
        /// path equals strTreeFullPath; the result comes back through ItemFound. A non-null
        /// ItemFound on entry makes the loops below stop at once.
        /// </summary>
        public void SearchIdentifierAdvance(TreeNode treeNodes, int iIdentifier, ref PSTRepairTreeItem ItemFound, string strTreeFullPath, string strTreeParsedFolder)
        {
            try
            {
                PSTRepairCustomTreeNode CustomNode = (PSTRepairCustomTreeNode)treeNodes;
                // Each level appends a backslash and the node text. Starting from "" with Root and
                // then Inbox gives "\Root\Inbox", so strTreeFullPath has to carry the leading
                // backslash to match.
                string TreeParsedFolder = strTreeParsedFolder + @"\" + CustomNode.Text;

                if (CustomNode.treeItem.Identifier == iIdentifier && TreeParsedFolder == strTreeFullPath)
                {
                    ItemFound = CustomNode.treeItem;
                    return;
                }
                else
                {
                    // Children get this node's path, while siblings reached through NextNode below
                    // get the parent's path. A child's own call also follows its NextNode chain,
                    // so later children can be visited again by this loop; the ItemFound check
                    // stops those repeats once a match is set.
                    int TempNodeCount = treeNodes.Nodes.Count;
                    for (int i = 0; i < TempNodeCount; i++)
                    {
                        try
                        {
                            if(blStopButton ==true)
                                break;
                            if(ItemFound != null)
                                break;
                            SearchIdentifierAdvance(treeNodes.Nodes[i], iIdentifier, ref ItemFound, strTreeFullPath, TreeParsedFolder);
                        }
                        catch
                        {
                        }
                    }
                    try
                    {
                        if (ItemFound != null)
                            return;
                        // At the last sibling NextNode is null. The cast passes, but reading Text
                        // throws and the catch ends that chain; a node that is not a
                        // PSTRepairCustomTreeNode ends it the same way.
                        SearchIdentifierAdvance(treeNodes.NextNode, iIdentifier, ref ItemFound, strTreeFullPath, strTreeParsedFolder);
                    }
                    catch
                    {
                    }
                }                              
            }
            catch
            {
            }
        }
        /// <summary>
        /// Does nothing while sourceCheckBox is hidden. When checked, the output becomes the parent
        /// of strSourceDirectory, e.g. C:\m\in gives C:\m, and browsing is disabled. When
        /// unchecked, the output is a new Desktop path ending in strOutlookEMails plus a time
        /// stamp, and browsing is enabled.
        /// </summary>
        private void OnNextToSourceChanged(object sender, EventArgs e)
        {
            if (sourceCheckBox.Visible == true)
            {
                if (sourceCheckBox.Checked == true)
                {
                    int intFileIndex1 = strSourceDirectory.ToString().LastIndexOf('\\');
                    if (intFileIndex1 != -1)
                    {
                        OutputTextBox.Text = strSourceDirectory.Substring(0, intFileIndex1);
                    }
                    else
                        OutputTextBox.Text = strSourceDirectory;
                    strDateTime = ApplicationDetails.strTrue;
                    browseButton.Enabled = false;
                }
                else
                {
                    DateTime strDt = System.DateTime.Now;
                    // The stamp uses hh, a 12-hour clock without AM or PM, so two runs twelve
                    // hours apart on the same day at the same clock time get the same folder name.
                    String strDate = strDt.ToString("hh_mm_ss_dd_MMM_yyyy");
                    string landingFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    landingFolder = landingFolder + "//"+ApplicationDetails.strOutlookEMails+"_" + strDate;
                    OutputTextBox.Text = landingFolder;
                    strDateTime = ApplicationDetails.strTrue;
                    browseButton.Enabled = true;
                }
            }
        }
        /// <summary>
        /// Set at the start of FillTree and read only by DisplayTotalTime.
        /// </summary>
        private DateTime scanStartTime;

        /// <summary>
        /// Shows in the status line how long the scan started by FillTree has taken.
        /// </summary>
        private void DisplayTotalTime()
        {
            // hh shows the Hours part of the TimeSpan, 0 to 23, and days are dropped, so a scan of
            // 25 hours shows 01:00:00.
            TimeSpan totalTime = DateTime.Now - scanStartTime;
            DisplayStatus("Total time: " + totalTime.ToString(@"hh\:mm\:ss"));
        }

        /// <summary>
        /// Ends the shown scan result before the tree is filled again.
        /// </summary>
        private void StartEnding()
        {
            // Resetting the flag keeps the next scan from stopping at its first file, and clearing
            // the nodes makes AddFolderNode treat its next call as the root again.
            blStopButton = false;
            FolderTreeView.Nodes.Clear();
        }

        /// <summary>
        /// Scans the source again, as Next does on entering the folder step. False while a scan
        /// is still running.
        /// </summary>
        private bool RefreshTree()
        {
            // RunWorkerAsync throws when the worker is already busy, so this check turns a second
            // request into a false result instead.
            if (ScanWorker.IsBusy)
                return false;
            ProgressGroupBox.Visible = true;
            StopButton.Visible = true;
            ScanWorker.RunWorkerAsync();
            return true;
        }

        /// <summary>
        /// Runs the program named by avenutoolBatchexe with strRestorePath as its argument and
        /// waits on the UI thread until it exits, so the window does not respond in the meantime.
        /// Then the view is cleared and the source is scanned again. When the program file is
        /// missing, nothing happens.
        /// </summary>
        private void btnTool_Click(object sender, EventArgs e)
        {
            if (System.IO.File.Exists(ApplicationDetails.avenutoolBatchexe))
            {
                Process avenueToos = Process.Start(ApplicationDetails.avenutoolBatchexe, strRestorePath);
                avenueToos.WaitForExit();
                StartEnding();
                bool blResult = RefreshTree();
            }
        }
        private void lblLink_LinkClicked(object sender, EventArgs e)
        {
            //Open the URL
            ProcessStartInfo sInfo = new ProcessStartInfo("http://helpdesk.example");
            // The started process is not kept, and this handler has no catch around the start.
            Process.Start(sInfo);
        }
    }
}

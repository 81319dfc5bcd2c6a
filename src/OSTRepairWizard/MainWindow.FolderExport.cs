/*
 * Walks a folder tree node by node and exports the items of selected folders to one destination
 * picked by iSavingType. The destination can be a PST folder; MSG, EML, HTML, MHTML, PDF, text,
 * DOCX or RTF files; mbox files; a Notes database; or a mail server reached through Client. Each
 * call first prepares the node's destination (PST subfolder, server folder, directory or mbox
 * stream) when the node lies on a selected path. Then, only when the node itself is selected, it
 * stages every email item as a temporary EML file, converts it and writes it out. Afterwards it
 * recurses into the child nodes with its extended paths, so a folder's items are finished before
 * its subfolders start. Form state such as ListSelectedPath, CancelRequested, isDemoVersion and
 * the Notes and server handles is read throughout, and ToAttachmentLeafName cuts attachment names
 * down to a bare file name before they are saved.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using OSTRepairWizard;
using Microsoft.Win32;
using NReco;
using Aspose.Email.Mapi;
using Aspose.Email.Clients.Exchange;
using Office365BusinessUsers;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients;
using Aspose.Email.Mapi.Exceptions;
using Aspose.Email.Exceptions;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Storage;
using Aspose.Email;
using Aspose.Email.Options;
using NReco.PdfGenerator;
using Aspose.Email.Printing;
using Aspose.Email.Live;
using Aspose.Email.Clients.Ews;
using Aspose.Email.Complex;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Nsf;
using Domino;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Clients.Pop3;
using Chilkat;
using Aspose.Email.Clients.EAS;
using iTextSharp;
using iTextSharp.text;
using iTextSharp.text.pdf;
using static SautinSoft.UseOffice;
namespace OSTRepairWizard
{
	public partial class MainWindow : Form
	{
        /// <summary>
        /// Read only by the PST branch (type 0) of the folder walk. When true, each selected
        /// folder's whole cleaned path is rebuilt under rootFolderInfo. When false, the node adds a
        /// single level under the folder its parent passed in.
        /// </summary>
        private bool bMaintainFolderHierarchy;
        /// <summary>
        /// Its Checked state matters only for the file-based output types. When unchecked, every
        /// tree level appends its cleaned name to folderPath unconditionally. When checked, the
        /// name is appended only if the string comparisons in the folder walk allow it.
        /// </summary>
        private System.Windows.Forms.CheckBox cbCreateUniquesubfolders = new System.Windows.Forms.CheckBox();
        /// <summary>
        /// Holds the path of the mbox file most recently opened for type 12 output, and each folder
        /// on a selected path overwrites it. The file has no extension because its name is built
        /// from the folder path itself.
        /// </summary>
        private string strMboxFilePath;

        /// <summary>
        /// Handles one tree node, then calls itself for each child. The path parameters describe
        /// the parent: strTreePath holds raw node texts and is matched against ListSelectedPath,
        /// strCurrentFolder holds cleaned names for PST, server and Notes folder paths, and
        /// folderPath is the output directory. Each call extends its own copies and hands them
        /// down, so every sibling starts from the same parent values. folderInfo_Write is likewise
        /// reassigned only locally before being passed to the children.
        /// </summary>
        public void ReadFolderStructureAdvance(int iSavingType, TreeNode treeNode, PersonalStorage pst, FolderInfo folderInfo_Write, string folderPath, string strTreePath, string strCurrentFolder, ExchangeFolderInfo parentOffice365Folder, string strSourceFile)
        {
            // Any exception that escapes the inner blocks ends only this node and its subtree. The
            // caller's child loop also catches and moves on to the next sibling, so a broken
            // folder never stops the whole export.
            try
            {
                // Create a temporary folder
                var tempPath = Path.GetTempPath();
                // Path.GetTempPath ends with a directory separator, so appending the name gives a
                // folder directly inside the user's temp directory. Each email item is staged
                // there as a numbered .eml file before it is converted to the chosen output.
                tempPath += "MailExtracotrTemp";

                try
                {
                    // The staging folder is reset at the start of every call, including each
                    // recursive one. This does not disturb the parent, because a node finishes all
                    // of its own items before recursing into its children, so no staged file from
                    // an outer call is still needed.
                    if (!Directory.Exists(tempPath))
                    {
                        DirectoryInfo dir = Directory.CreateDirectory(tempPath);
                    }
                    else
                    {
                        // Deleting recursively removes leftovers from an earlier node or run, and
                        // recreating it at once keeps the folder present for the item loop. Any
                        // error in either step is ignored by the empty catch below.
                        Directory.Delete(tempPath, true);
                        DirectoryInfo dir = Directory.CreateDirectory(tempPath);
                    }
                }
                catch { }

                // FullPath joins the node texts from the root down with the tree's PathSeparator.
                // The machine-name prefix is then stripped so the path lines up with strTreePath.
                // Replace removes every occurrence, so in a tree whose top node is PC1,
                // 'PC1\Mailbox\Inbox' becomes 'Mailbox\Inbox'.
                string strItemPath = treeNode.FullPath;
                string strRemoveText = System.Environment.MachineName + "\\";
                strItemPath = strItemPath.Replace(strRemoveText, "");

                // Only nodes below the parent path do their own work: the node path must contain
                // strTreePath, case-insensitively, and be longer than it. When the test fails,
                // this block is skipped, but the child loop further down still runs with the
                // unchanged parent values.
                if (strItemPath.ToLower().Contains(strTreePath.ToLower()) && strItemPath.Length > strTreePath.Length)
                {
                    // The stream and writer are locals, so any type 12 mbox file is opened and
                    // closed within this one call, and each child call opens its own.
                    FileStream outputFileStream = null;
                    string mboxFile = string.Empty;

                    // cFolder starts as an empty ExchangeFolderInfo and is replaced only when type
                    // 11 creates a server folder for this node. Contact folders never replace it,
                    // and contacts are created through Client without a folder URI.
                    ExchangeFolderInfo cFolder = new ExchangeFolderInfo();
                    // Set only for type 9 calendar folders. It redirects appointment output into
                    // the separate directory held in ogriginalFlder, whose name ends in _vcs,
                    // instead of folderPath.
                    bool isVcsFolder = false;
                    string ogriginalFlder = string.Empty;
                    MboxrdStorageWriter mboxrdWriter = null;
                    // An empty node text becomes a single space so the folder name used in paths
                    // and PST lookups is never empty.
                    var current = treeNode.Text;
                    if (current.Length == 0)
                    {
                        current = " ";
                    }
                    // varcurrent keeps the full node text for matching selections, while current
                    // drops everything from the last ® on and becomes the folder name. For a node
                    // text 'Inbox®12', current is 'Inbox' and strTreePath gains '\Inbox®12'. Text
                    // without the marker is used whole for both.
                    string varcurrent = current;
                    int chrPos = current.LastIndexOf("®");

                    if (chrPos != -1)
                    {
                        current = current.Substring(0, chrPos);
                    }

                    // strCurrentFolder is the cleaned path built level by level. A backslash is
                    // inserted only between segments, so 'A' plus 'B' gives 'A\B', and an empty
                    // starting value gives just 'B'.
                    if (strCurrentFolder.Length > 0)
                        strCurrentFolder += '\\';
                    strCurrentFolder += current;

                    // progressErrorPrefix receives a display form of the path capped at its last
                    // 40 characters, with '...' in front. A 50-character path loses its first 10
                    // characters and shows as 43 characters, while a path of 40 or fewer is shown
                    // as it is.
                    string tempCurrent = strCurrentFolder;
                    if (tempCurrent.Length > 40)
                    {
                        tempCurrent = tempCurrent.Remove(0, tempCurrent.Length - 40);
                        tempCurrent = "..." + tempCurrent;
                    }
                    progressErrorPrefix = tempCurrent;

                    // The raw node text, not the cleaned name, extends strTreePath, so a selection
                    // recorded from the tree still matches when a node text contains the ® suffix.
                    strTreePath += "\\" + varcurrent;

                    // onSelectedPath is true when any entry of ListSelectedPath contains this
                    // node's tree path, compared in lower case. That holds for a selected node and
                    // for every ancestor of one, so the folders leading to a selection are created
                    // in the output even when their own items are not exported.
                    bool onSelectedPath = false;
                    for (int i = 0; i < ListSelectedPath.Count; i++)
                    {
                        onSelectedPath = ListSelectedPath[i].ToLower().Contains(strTreePath.ToLower());
                        if (onSelectedPath)
                        {
                            // For PST and server output (types 0 and 11), the three address-list
                            // folders are never treated as lying on a selected path, so no
                            // destination folder is made for them. The test uses the cleaned,
                            // lower-cased name.
                            if (iSavingType == 0 || iSavingType == 11)
                            {
                                if ((current.ToLower() == "global address list") || (current.ToLower() == "offline address books") || (current.ToLower() == "system address list"))
                                    onSelectedPath = false;
                            }
                            // The search ends at the first matching selection even when the
                            // address-list rule has just reset the flag, so a later entry in the
                            // list cannot turn it back on.
                            break;
                        }
                    }

                    // Type 0 writes into a PST. folderInfo_Write is moved to the folder that will
                    // receive this node's items, and the children are then nested under it.
                    if (iSavingType == 0)
                    {
                        if (onSelectedPath)
                        {
                            // With the hierarchy kept, the target is rebuilt from rootFolderInfo
                            // along the whole cleaned path, ignoring the folder the parent passed
                            // in.
                            if (bMaintainFolderHierarchy)
                            {
                                try
                                {
                                    folderInfo_Write = rootFolderInfo;
                                    string parentFolderPath = string.Empty;
                                    // Only the part after the last 'Root - Mailbox\' is used, and
                                    // 15 is that prefix's length, so 'Top\Root -
                                    // Mailbox\Inbox\Sub' yields 'Inbox\Sub'. When the prefix is
                                    // absent, the whole cleaned path is walked.
                                    int posLastChar = strCurrentFolder.LastIndexOf("Root - Mailbox\\");
                                    if (posLastChar != -1)
                                    {
                                        parentFolderPath = strCurrentFolder.Substring(posLastChar + 15);
                                    }
                                    else
                                    {
                                        parentFolderPath = strCurrentFolder;
                                    }

                                    string strRemainingFolderPath = parentFolderPath;

                                    // chrPos1 starts at 1 only so the loop is entered. Each pass
                                    // consumes one backslash-separated segment, so 'Inbox\Sub'
                                    // first resolves 'Inbox' and then leaves 'Sub' for the
                                    // final-segment branch.
                                    int chrPos1 = 1;
                                    while (chrPos1 != -1)
                                    {
                                        chrPos1 = strRemainingFolderPath.IndexOf('\\');
                                        if (chrPos1 != -1)
                                        {
                                            string strSubFolder = strRemainingFolderPath.Substring(0, chrPos1);

                                            // An existing subfolder of the same name is reused
                                            // rather than added again, so repeated exports of the
                                            // same path merge into the same PST folders.
                                            FolderInfo finfo = folderInfo_Write.GetSubFolder(strSubFolder);

                                            if (finfo == null)
                                                folderInfo_Write = folderInfo_Write.AddSubFolder(strSubFolder);
                                            else
                                                folderInfo_Write = finfo;

                                            strRemainingFolderPath = strRemainingFolderPath.Remove(0, chrPos1 + 1);
                                        }
                                        else
                                        {
                                            // The last segment is this node's own folder. An
                                            // existing one is reused with whatever container class
                                            // it already has.
                                            FolderInfo finfo = folderInfo_Write.GetSubFolder(strRemainingFolderPath);

                                            if (finfo == null)
                                            {
                                                // Image index 3 marks contact folders and 2 calendar
                                                // folders, as it does everywhere in this method. A
                                                // new folder gets the matching container class,
                                                // Contact or Appointment; any other icon gives a
                                                // plain mail folder.
                                                if (treeNode.ImageIndex == 3)
                                                {
                                                    FolderInfo finfo1 = folderInfo_Write.AddSubFolder(strRemainingFolderPath, "Contact");
                                                    folderInfo_Write = finfo1;
                                                }
                                                else if (treeNode.ImageIndex == 2)
                                                {
                                                    FolderInfo finfo1 = folderInfo_Write.AddSubFolder(strRemainingFolderPath, "Appointment");
                                                    folderInfo_Write = finfo1;
                                                }
                                                else
                                                {
                                                    FolderInfo finfo1 = folderInfo_Write.AddSubFolder(strRemainingFolderPath);
                                                    folderInfo_Write = finfo1;
                                                }
                                            }
                                            else
                                                folderInfo_Write = finfo;

                                            break;
                                        }
                                    }
                                }
                                catch { }
                            }
                            else
                            {
                                // Without the hierarchy, the node adds exactly one level under the
                                // folder received from its parent, using the cleaned name. Its
                                // children nest below it because the updated folderInfo_Write is
                                // passed to them.
                                try
                                {
                                    // Lookup by name comes first, so a folder already present in
                                    // the PST, for example from an earlier run, receives the new
                                    // items instead of getting a duplicate.
                                    FolderInfo finfo = folderInfo_Write.GetSubFolder(current);

                                    if (finfo == null)
                                    {
                                        if (treeNode.ImageIndex == 3)
                                        {
                                            FolderInfo finfo1 = folderInfo_Write.AddSubFolder(current, "Contact");
                                            folderInfo_Write = finfo1;
                                        }
                                        else if (treeNode.ImageIndex == 2)
                                        {
                                            FolderInfo finfo1 = folderInfo_Write.AddSubFolder(current, "Appointment");
                                            folderInfo_Write = finfo1;
                                        }
                                        else
                                        {
                                            FolderInfo finfo1 = folderInfo_Write.AddSubFolder(current);
                                            folderInfo_Write = finfo1;
                                        }
                                    }
                                    else
                                        folderInfo_Write = finfo;
                                }
                                catch { }
                            }
                        }
                    }
                    else if (iSavingType == 11)
                    {
                        // Type 11 creates the node's folder on the server when it lies on a
                        // selected path. Any error leaves cFolder as the empty instance, so later
                        // item calls for this folder receive its empty URI.
                        if (onSelectedPath)
                        {
                            try
                            {
                                // The same 15-character prefix rule as the PST branch turns the
                                // cleaned path into a path relative to the mailbox root.
                                string parentFolderPath = string.Empty;
                                int posLastChar = strCurrentFolder.LastIndexOf("Root - Mailbox\\");
                                if (posLastChar != -1)
                                {
                                    parentFolderPath = strCurrentFolder.Substring(posLastChar + 15);
                                }
                                else
                                {
                                    parentFolderPath = strCurrentFolder;
                                }

                                // Calendar nodes (image index 2) get a server folder with the
                                // Appointment class and other nodes a plain folder. Contact nodes
                                // (3) get none, which matches the contact upload later using
                                // CreateContact without a folder.
                                if (treeNode.ImageIndex == 2)
                                {
                                    string str1 = parentFolderPath.Replace("\\", "/");
                                    // Backslashes become slashes and the result hangs under
                                    // strOffice365RootPath, so 'Inbox\Sub' becomes
                                    // strOffice365RootPath + '/Inbox/Sub'.
                                    string str2 = strOffice365RootPath + @"/" + str1;
                                    cFolder = Client.CreateFolder(mailboxInfo.RootUri, str2, null, "Appointment");
                                }
                                else if (treeNode.ImageIndex != 3)
                                {
                                    string str1 = parentFolderPath.Replace("\\", "/");
                                    string str2 = strOffice365RootPath + @"/" + str1;
                                    cFolder = Client.CreateFolder(mailboxInfo.RootUri, str2);
                                }
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // File-based types extend folderPath by the cleaned name at every level,
                        // whether or not the node is selected. The directory layout therefore
                        // mirrors the tree even through branches that create nothing on disk.
                        if (!cbCreateUniquesubfolders.Checked)
                        {
                            folderPath = folderPath + '\\' + current;
                        }
                        else
                        {
                            // With the unique-subfolder box checked, the name is appended only
                            // when the culture-sensitive, case-insensitive comparisons at this
                            // line allow it. Otherwise this node's output and its children's paths
                            // stay in the parent's directory.
                            if (!(string.Compare(current, "Contacts", true) == -1 && string.Compare(current, "Calendar", true) == -1) && !(string.Compare(current, "Appointments", true) == -1))
                            {
                                folderPath = folderPath + '\\' + current;
                            }
                        }
                        // Directories and mbox files are created only for nodes on a selected
                        // path. Unselected branches lengthen folderPath but leave nothing on disk.
                        if (onSelectedPath)
                        {
                            try
                            {
                                // Type 9 sends calendar folders to a directory beside the export
                                // root. strCurrentFolder is cut out of folderPath, the trailing
                                // separator dropped and '_vcs' added. For folderPath
                                // 'D:\Out\Top\Cal' and strCurrentFolder 'Top\Cal', this gives
                                // 'D:\Out\', then 'D:\Out', then 'D:\Out_vcs'.
                                if (iSavingType == 9 && treeNode.ImageIndex == 2)
                                {
                                    isVcsFolder = true;
                                    ogriginalFlder = folderPath;
                                    ogriginalFlder = ogriginalFlder.Replace(strCurrentFolder, "");
                                    ogriginalFlder = ogriginalFlder.Remove(ogriginalFlder.Length - 1, 1);
                                    ogriginalFlder += "_vcs";

                                    // When that directory already exists, numbered variants are
                                    // tried, at most 199 times, and the first one not on disk is
                                    // kept. If every try exists, the last name is used as it
                                    // stands and nothing new is created.
                                    if (Directory.Exists(ogriginalFlder))
                                    {
                                        int incremental = 1;

                                        for (; incremental < 200; incremental++)
                                        {
                                            ogriginalFlder += incremental.ToString();

                                            if (!Directory.Exists(ogriginalFlder))
                                                break;
                                        }
                                    }

                                    if (!Directory.Exists(ogriginalFlder))
                                    {
                                        DirectoryInfo dir = Directory.CreateDirectory(ogriginalFlder);
                                    }
                                }
                            }
                            catch { }
                            // Type 9 calendar folders skip creating folderPath, because their
                            // appointments go only into the _vcs directory.
                            if (!isVcsFolder)
                            {
                                // Types 10 and 12 write elsewhere (a Notes database and an mbox
                                // file with its _MBOX directory), so no plain directory is made
                                // for them. CreateDirectory does nothing if the directory already
                                // exists. An error here is not caught locally, so it ends this
                                // node's items and its children through the outer catch.
                                if (iSavingType != 10 && iSavingType != 12)
                                {
                                    DirectoryInfo dir = Directory.CreateDirectory(folderPath);
                                }

                                if (iSavingType == 12)
                                {
                                    // Releases any mbox stream and writer this call still holds
                                    // before new ones are opened for this folder. Each is nulled
                                    // after closing, so the close at the end of the method cannot
                                    // act on it twice.
                                    try
                                    {
                                        if (outputFileStream != null)
                                        {
                                            outputFileStream.Close();
                                            outputFileStream = null;
                                        }
                                        if (mboxrdWriter != null)
                                        {
                                            mboxrdWriter.Dispose();
                                            mboxrdWriter = null;
                                        }
                                    }
                                    catch { }
                                    // The mbox file is named after the folder path itself, with no
                                    // extension. For folderPath 'D:\Out\Inbox', the parent part is
                                    // 'D:\Out' and the name 'Inbox', so mboxFile is again
                                    // 'D:\Out\Inbox'.
                                    int pos = folderPath.LastIndexOf('\\');
                                    string parentFolderPath = string.Empty;
                                    string strFolderName = string.Empty;
                                    if (pos != -1)
                                    {
                                        strFolderName = folderPath.Substring(pos + 1);
                                        parentFolderPath = folderPath.Substring(0, pos);
                                    }

                                    string strRemainingFolderPath = strFolderName;

                                    mboxFile = parentFolderPath + '\\' + strRemainingFolderPath;

                                    // '_MBOX' turns folderPath into a directory beside the mbox
                                    // file. Children receive this directory as their folderPath,
                                    // so the mbox files of subfolders sit inside
                                    // 'D:\Out\Inbox_MBOX'.
                                    folderPath += "_MBOX";
                                    strMboxFilePath = mboxFile;

                                    if (!Directory.Exists(folderPath))
                                    {
                                        DirectoryInfo dir = Directory.CreateDirectory(folderPath);
                                    }
                                    // An existing mbox file is opened for appending, so messages
                                    // from another folder that maps to the same path end up in one
                                    // file. Otherwise a new file is created. The stream opens
                                    // before the items are read, so a folder with no items can
                                    // leave an empty file behind.
                                    if (!File.Exists(strMboxFilePath))
                                    {
                                        outputFileStream = new FileStream(strMboxFilePath, FileMode.Create, FileAccess.Write);
                                        mboxrdWriter = new MboxrdStorageWriter(outputFileStream, false);
                                    }
                                    else
                                    {
                                        // Both branches wrap the stream in the same mbox writer.
                                        // The writer is used for every item of the folder and
                                        // released after the item loop.
                                        outputFileStream = new FileStream(strMboxFilePath, FileMode.Append, FileAccess.Write);
                                        mboxrdWriter = new MboxrdStorageWriter(outputFileStream, false);
                                    }
                                }
                            }
                        }
                    }
                    // isSelected needs an exact, case-insensitive match of the tree path. Only
                    // nodes whose path is in ListSelectedPath have their items read, while
                    // ancestors that merely lead to a selection (onSelectedPath) do not.
                    bool isSelected = false;
                    for (int i = 0; i < ListSelectedPath.Count; i++)
                    {
                        if (ListSelectedPath[i].ToLower() == strTreePath.ToLower())
                        {
                            isSelected = true;
                            break;
                        }
                    }

                    // items stays null unless the node is selected and its reader can be built.
                    // Any exception in this block leaves it null, and the folder is then treated
                    // as having no items.
                    PSTRepairMessageItems items = null;

                    try
                    {
                        if (isSelected)
                        {
                            // The cast needs every selected node to be a PSTRepairCustomTreeNode.
                            // Any other node type throws here, and its folder exports nothing. The
                            // shared _PstObj is passed by reference to the item reader.
                            PSTRepairCustomTreeNode tNode = (PSTRepairCustomTreeNode)treeNode;
                            items = new PSTRepairMessageItems(ref parentFormController._PstObj, tNode.treeItem);

                            if (items != null)
                            {
                                String itemName = items.GetMessageItemName();
                                Type type = items.GetType();
                            }
                        }
                    }
                    catch { }

                    // Nothing below runs unless the reader returned at least one item for a
                    // selected node. For type 12, the fallback at the end of this block closes a
                    // stream opened earlier.
                    if (items != null && items.EmailItems != null && items.EmailItems.Count > 0 && isSelected)
                    {
                        // Type 4 keeps one mbox file per folder, created only when the folder has
                        // items, so empty folders get no mbox file.
                        if (iSavingType == 4)
                        {
                            if (items.EmailItems.Count > 0)
                            {
                                string fName = string.Empty;
                                int pos = folderPath.LastIndexOf('\\');
                                if (pos != -1)
                                {
                                    fName = folderPath.Substring(pos + 1);
                                }
                                // The file sits inside the folder's own directory and is named
                                // after its last segment: folderPath 'D:\Out\Inbox' gives
                                // 'D:\Out\Inbox\Inbox.mbox'.
                                string strMboxFile = folderPath + '\\' + fName + ".mbox";

                                mboxrdWriter = new MboxrdStorageWriter(strMboxFile, false);
                            }
                        }
                        // count is fixed before the loop. index walks the item list, while i
                        // counts the items that got through the type branches. i names staged and
                        // fallback files and drives the progress display.
                        int count = items.EmailItems.Count;
                        int i = 0;

                        #region loop handling
                        // Items are handled strictly one after another. Each is staged, converted
                        // and written before the next is read, and the staged file is removed at
                        // the end of its pass.
                        for (int index = 0; index < count; index++)
                        {
                            if (CancelRequested)
                            {
                                break;
                            }

                            // With isDemoVersion set, a folder stops after 25 counted items. The
                            // same test and the cancel test are repeated inside the try. Either
                            // one ends only this folder's loop, and the child loop checks
                            // CancelRequested again before each subfolder.
                            if (isDemoVersion && i >= 25)
                            {
                                break;
                            }
                            // With size splitting on, CheckPstSize runs before every item and
                            // receives folderInfo_Write by reference, so it can replace the folder
                            // that later PST writes in this loop use.
                            if (splitBySizeCheckBox.Checked)
                            {
                                CheckPstSize(ref folderInfo_Write, strTreePath, strCurrentFolder, treeNode.ImageIndex);
                            }

                            try
                            {
                                if (CancelRequested)
                                {
                                    break;
                                }
                                if (isDemoVersion && i >= 25)
                                {
                                    break;
                                }
                                MapiContact maContact = null;

                                bool temp = false;

                                // The item's kind decides the branch. Contacts and appointments
                                // are converted and written inside their own branches, while email
                                // items are only staged here and written by the conversion block
                                // further down.
                                PSTRepairItemType itemTypeName = items.GetPSTObjectType(items.EmailItems[index]);

                                // The staged name uses i before it is incremented. The first item
                                // of a folder is staged as 0.eml, while its output files, named
                                // after the increment, carry 1.
                                string strTempMapiFileName = tempPath + "\\" + i + ".eml";

                                // Only email items set temp, and only when SaveEmailAsMsg actually
                                // left the staged file on disk. That flag alone decides whether
                                // the conversion block below runs for this item.
                                if (itemTypeName == PSTRepairItemType.Email)
                                {
                                    try
                                    {
                                        PSTRepairEmailItemsReader r = new PSTRepairEmailItemsReader(ref items, items.EmailItems[index]);

                                        // Whatever format SaveEmailAsMsg writes, the file is later
                                        // opened with MailMessage.Load, which works out the format
                                        // from the file contents. The .eml extension only names
                                        // the staged file.
                                        SaveEmailAsMsg(r, strTempMapiFileName);
                                        if (File.Exists(strTempMapiFileName))
                                            temp = true;
                                    }
                                    catch { }
                                }
                                else if (itemTypeName == PSTRepairItemType.Contact)
                                {
                                    try
                                    {
                                        // A contact goes straight to its destination: added to the
                                        // PST folder for type 0, created through Client for type
                                        // 11, and saved as a vCard for every other type.
                                        PSTRepairContactReader r = new PSTRepairContactReader(items.EmailItems[index]);

                                        maContact = _ConvertPstContacts(r);
                                        if (maContact != null)
                                        {
                                            if (iSavingType == 0)
                                            {
                                                try
                                                {
                                                    // The returned identifier is not needed. A failed
                                                    // add is ignored, so the loop still counts the item
                                                    // and moves on.
                                                    string uniqueID = folderInfo_Write.AddMapiMessageItem(maContact);
                                                }
                                                catch { }
                                            }
                                            else if (iSavingType == 11)
                                            {
                                                // Unlike the PST add, this call has no try of its
                                                // own, so an error is caught by the enclosing
                                                // contact try and the item is still counted.
                                                var contactId = Client.CreateContact(maContact);
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    string strMachine = String.Empty;
                                                    string strMapiFile = String.Empty;
                                                    // The vCard is written into folderPath under the
                                                    // name msg followed by the item number, with a .msg
                                                    // extension, for example msg3.msg for the third
                                                    // counted item.
                                                    strMapiFile = folderPath + "\\" + "msg" + i + ".msg";

                                                    maContact.Save(strMapiFile, ContactSaveFormat.VCard);
                                                }
                                                catch { }
                                            }
                                        }
                                    }
                                    catch { }
                                }
                                else if (itemTypeName == PSTRepairItemType.Appointment)
                                {
                                    try
                                    {
                                        PSTRepairAppointmentReader r = new PSTRepairAppointmentReader(items.EmailItems[index]);
                                        // The PST appointment reader is converted into a library
                                        // Appointment first, and all three destinations start from
                                        // that object.
                                        Aspose.Email.Calendar.Appointment appointment = _ConvertPstAppointments(r);
                                        if (appointment != null)
                                        {
                                            // The MAPI calendar is rebuilt from location, summary,
                                            // description, start and end only. Other appointment
                                            // details are therefore not carried into the PST or
                                            // file outputs, while type 11 sends the full converted
                                            // appointment.
                                            MapiCalendar maApp = new MapiCalendar(appointment.Location, appointment.Summary, appointment.Description, appointment.StartDate, appointment.EndDate);
                                            if (maApp != null)
                                            {
                                                if (iSavingType == 0)
                                                {
                                                    string uniqueID = folderInfo_Write.AddMapiMessageItem(maApp);
                                                }
                                                else if (iSavingType == 11)
                                                {
                                                    // Type 11 creates the appointment in cFolder, the
                                                    // server folder made for this node when it is a
                                                    // calendar folder. For other folders, cFolder is the
                                                    // empty instance.
                                                    var appointmentId = Client.CreateAppointment(appointment, cFolder.Uri);
                                                }
                                                else
                                                {
                                                    string strMachine = String.Empty;
                                                    string strMapiFile = String.Empty;
                                                    // Each appointment is saved first as a single ICS
                                                    // file named by the item number, in the _vcs
                                                    // directory for type 9 calendar folders and in
                                                    // folderPath otherwise.
                                                    strMapiFile = (isVcsFolder ? ogriginalFlder : folderPath) + "\\" + "msg" + i + ".vcs";
                                                    string strVCalFile = String.Empty;
                                                    // All appointments of the folder collect in one
                                                    // Vcalendar.vcs. The single file is read, appended
                                                    // to it and deleted, so only the combined file
                                                    // remains.
                                                    strVCalFile = (isVcsFolder ? ogriginalFlder : folderPath) + "\\" + "Vcalendar" + ".vcs";

                                                    if (maApp != null)
                                                    {
                                                        maApp.Save(strMapiFile, Aspose.Email.Calendar.AppointmentSaveFormat.Ics);

                                                        try
                                                        {
                                                            // The file is read as bytes and decoded as UTF-8,
                                                            // and AppendAllText writes UTF-8 back. A UTF-8 ICS
                                                            // file therefore passes through unchanged.
                                                            byte[] b = File.ReadAllBytes(strMapiFile);
                                                            string content = Encoding.UTF8.GetString(b);

                                                            // A newline goes in front of every entry after the
                                                            // first, so consecutive calendar objects start on
                                                            // separate lines and the file never begins with a
                                                            // blank line.
                                                            if (File.Exists(strVCalFile))
                                                                File.AppendAllText(strVCalFile, "\n");
                                                            File.AppendAllText(strVCalFile, content);
                                                            File.Delete(strMapiFile);
                                                        }
                                                        catch { }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch { }
                                }
                                // i is incremented before progress is reported, so UpdateProgress
                                // receives the 1-based count of items handled in this folder. The
                                // rest of this pass uses the new value for file names.
                                i++;
                                UpdateProgress(i);

                                try
                                {
                                    if (temp)
                                    {
                                        // The staged file is converted to a Unicode MapiMessage,
                                        // which the PST, Notes and server branches use. It is then
                                        // converted back to a MailMessage with TNEF conversion
                                        // enabled, which the file branches save.
                                        MailMessage message = MailMessage.Load(strTempMapiFileName);
                                        MapiMessage maMsg = MapiMessage.FromMailMessage(message, MapiConversionOptions.UnicodeFormat);

                                        MailMessage mm;
                                        MailConversionOptions opts = new MailConversionOptions();
                                        opts.ConvertAsTnef = true;
                                        // Both forms come from the same staged message, so each
                                        // branch below can take whichever form its destination API
                                        // needs without reading the item again.
                                        mm = maMsg.ToMailMessage(opts);

                                        if (iSavingType == 0)
                                        {
                                            try
                                            {
                                                // The MAPI form goes into the folder chosen when the
                                                // node was prepared, or into the one CheckPstSize
                                                // substituted. A failed add skips only this item.
                                                folderInfo_Write.AddMessage(maMsg);
                                            }
                                            catch { }
                                        }
                                        else if (iSavingType == 1)
                                        {
                                            // File names follow one pattern across the types:
                                            // BuildFileName's result plus the extension. If that
                                            // file exists, '_' and i go before the extension. An
                                            // empty probe file is then created and closed. If it
                                            // appears, it is deleted and the name kept; otherwise
                                            // the name falls back to i alone. With i = 7 and
                                            // 'Report.msg' present, the name becomes
                                            // 'Report_7.msg', or '7.msg' if that cannot be
                                            // created.
                                            string fileName = string.Empty;
                                            string fileWhole = string.Empty;
                                            fileName = BuildFileName(mm, i);
                                            fileWhole = folderPath + '\\' + fileName + ".msg";

                                            if (File.Exists(fileWhole))
                                            {
                                                fileWhole = string.Empty;
                                                fileWhole = folderPath + '\\' + fileName + '_' + i + ".msg";
                                            }

                                            // Creating the file proves the name is usable on this
                                            // file system. A name that File.Create rejects throws,
                                            // and the empty catch leads to the numeric fallback
                                            // below.
                                            try
                                            {
                                                //Close the file and delete it
                                                File.Create(fileWhole).Close();
                                            }
                                            catch
                                            {
                                            }

                                            // Deleting the probe frees the name again so that Save
                                            // creates the real file there.
                                            if (File.Exists(fileWhole))
                                            {
                                                File.Delete(fileWhole);
                                            }
                                            else
                                            {
                                                fileWhole = folderPath + '\\' + i + ".msg";
                                            }

                                            // The message is saved in Unicode MSG format under the
                                            // name chosen above.
                                            mm.Save(fileWhole, SaveOptions.DefaultMsgUnicode);
                                        }
                                        else if (iSavingType == 3)
                                        {
                                            // Type 3 has two forms, chosen by OperationType. A
                                            // value of 7 saves the message as MHTML with a
                                            // .multipart extension, and any other value produces
                                            // an HTML file with a header block in front of the
                                            // body.
                                            if (OperationType == 7)
                                            {
                                                string fileName = string.Empty;
                                                string fileWhole = string.Empty;

                                                fileName = BuildFileName(mm, i);
                                                // The MHTML form uses the same naming and probe
                                                // steps as the other file types, with .multipart as
                                                // the extension.
                                                fileWhole = folderPath + '\\' + fileName + ".multipart";

                                                if (File.Exists(fileWhole))
                                                {
                                                    fileWhole = string.Empty;
                                                    fileWhole = folderPath + '\\' + fileName + '_' + i + ".multipart";
                                                }

                                                try
                                                {
                                                    //Close the file and delete it
                                                    File.Create(fileWhole).Close();
                                                }
                                                catch
                                                {
                                                }

                                                if (File.Exists(fileWhole))
                                                {
                                                    File.Delete(fileWhole);
                                                }
                                                else
                                                {
                                                    fileWhole = folderPath + '\\' + i + ".multipart";
                                                }

                                                // DefaultMhtml writes the whole message, including
                                                // its headers, as a single MHTML document under the
                                                // probed name.
                                                mm.Save(fileWhole, SaveOptions.DefaultMhtml);
                                            }
                                            else
                                            {
                                                // The HTML form first round-trips the message
                                                // through a temporary MSG in folderPath and reloads
                                                // it. That copy is then saved as HTML, and the
                                                // temporary MSG is removed afterwards.
                                                string fileWhole1 = folderPath + "\\temp" + i + ".msg";
                                                mm.Save(fileWhole1, SaveOptions.DefaultMsgUnicode);

                                                try
                                                {
                                                    // messageHtml supplies the header values and
                                                    // attachment list for the block written at the top
                                                    // of the HTML file.
                                                    MailMessage messageHtml = MailMessage.Load(fileWhole1);

                                                    string fileName = string.Empty;
                                                    string fileWhole = string.Empty;
                                                    fileName = BuildFileName(mm, i);
                                                    fileWhole = folderPath + '\\' + fileName + ".html";

                                                    if (File.Exists(fileWhole))
                                                    {
                                                        fileWhole = string.Empty;
                                                        fileWhole = folderPath + '\\' + fileName + '_' + i + ".html";
                                                    }

                                                    try
                                                    {
                                                        //Close the file and delete it
                                                        File.Create(fileWhole).Close();
                                                    }
                                                    catch
                                                    {
                                                    }

                                                    if (File.Exists(fileWhole))
                                                    {
                                                        File.Delete(fileWhole);
                                                    }
                                                    else
                                                    {
                                                        fileWhole = folderPath + '\\' + i + ".html";
                                                    }

                                                    string fileWholeHtml = fileWhole;
                                                    // The HTML is saved first and then read back as
                                                    // bytes, so that the header block can be put in
                                                    // front of the library's own HTML output.
                                                    messageHtml.Save(fileWholeHtml, SaveOptions.DefaultHtml);

                                                    if (File.Exists(fileWhole1))
                                                        File.Delete(fileWhole1);

                                                    // These bytes are the complete HTML as the library
                                                    // wrote it. They are appended whole, after the
                                                    // header lines, when the file is rewritten.
                                                    byte[] fileHtmlBody = File.ReadAllBytes(fileWholeHtml);

                                                    // The reloaded message is converted to MAPI only to
                                                    // list its attachments, whose names then go into the
                                                    // Attachments_Name header line.
                                                    MapiMessage maMsgHtml = MapiMessage.FromMailMessage(messageHtml);
                                                    string strTo = String.Empty;
                                                    try
                                                    {
                                                        strTo = messageHtml.Date.ToString();
                                                    }
                                                    catch { }
                                                    string strCC = String.Empty;
                                                    try
                                                    {
                                                        if (messageHtml.CC.Count > 0)
                                                            strCC = messageHtml.CC.ToString();
                                                    }
                                                    catch { }
                                                    string finalattachmentNames = string.Empty;
                                                    // Attachments are counted here only by name. Nothing
                                                    // is saved to disk in this branch, so the HTML
                                                    // output carries the names without the files.
                                                    foreach (var attachment in maMsgHtml.Attachments)
                                                    {
                                                        string strName = String.Empty;
                                                        // The name is the first of LongFileName, DisplayName
                                                        // and FileName that is not null. An attachment with
                                                        // none of them adds nothing to the list.
                                                        if (attachment.LongFileName != null)
                                                            strName = attachment.LongFileName;
                                                        else if (attachment.DisplayName != null)
                                                            strName = attachment.DisplayName;
                                                        else if (attachment.FileName != null)
                                                            strName = attachment.FileName;

                                                        // Names are joined with a comma after each one, so
                                                        // two attachments give 'a.pdf,b.doc,' with a
                                                        // trailing comma.
                                                        if (strName.Length > 0)
                                                        {
                                                            finalattachmentNames += strName;
                                                            finalattachmentNames += ",";
                                                        }
                                                    }

                                                    // The header block imitates MIME headers at the top
                                                    // of the file: Content-Type with the text of
                                                    // BodyEncoding as charset, then MIME-Version, then
                                                    // one line per available field. Each field sits in
                                                    // its own try, so a property that throws just leaves
                                                    // its line out.
                                                    string htmlTohtmlDataFormat = string.Empty;

                                                    string strBodyEncode = string.Empty;
                                                    try
                                                    {
                                                        strBodyEncode = messageHtml.BodyEncoding.ToString();
                                                    }
                                                    catch { }

                                                    // Lines end with a bare line feed, not CRLF,
                                                    // matching the line ends used in every other header
                                                    // line of the block.
                                                    htmlTohtmlDataFormat = "Content-Type: text/html; charset=\"" + strBodyEncode + "\"" + "\n" +
                                                            "MIME-Version: 1.0" + "\n";

                                                    try
                                                    {
                                                        // Date is written whenever its text is non-empty. CC
                                                        // and BCC further down appear only when their
                                                        // collections have entries, and From, To and Subject
                                                        // appear when their text is non-empty.
                                                        if (messageHtml.Date.ToString().Length > 0)
                                                            htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Date:" + messageHtml.Date.ToString() + "\n";
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        if (messageHtml.From.ToString().Length > 0)
                                                            htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"From:" + messageHtml.From.ToString() + "\n";
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        if (messageHtml.To.ToString().Length > 0)
                                                            htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"To:" + messageHtml.To.ToString() + "\n";
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        // CC and BCC use the collections' own ToString text,
                                                        // so all addresses of a field share one header line.
                                                        if (messageHtml.CC.Count > 0)
                                                            htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"CC:" + messageHtml.CC.ToString() + "\n";
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        if (messageHtml.Bcc.Count > 0)
                                                            htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"BCC:" + messageHtml.Bcc.ToString() + "\n";
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        if (messageHtml.Subject.ToString().Length > 0)
                                                            htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Subject:" + messageHtml.Subject.ToString() + "\n";
                                                    }
                                                    catch { }
                                                    // The attachment line appears only when at least one
                                                    // named attachment was found, and the list keeps its
                                                    // trailing comma.
                                                    if (finalattachmentNames.Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Attachments_Name:" + finalattachmentNames.ToString() + "\n";
                                                    htmlTohtmlDataFormat += "\n";
                                                    // A blank line separates the header lines from the
                                                    // HTML, which is decoded as UTF-8 before it is
                                                    // joined on.
                                                    htmlTohtmlDataFormat += Encoding.UTF8.GetString(fileHtmlBody);
                                                    htmlTohtmlDataFormat += "\n";

                                                    // The combined text replaces the saved HTML file,
                                                    // encoded as UTF-8, so the final file holds the
                                                    // header lines followed by the original HTML.
                                                    File.WriteAllBytes(fileWholeHtml, Encoding.UTF8.GetBytes(htmlTohtmlDataFormat));
                                                }
                                                catch { }
                                            }
                                        }
                                        else if (iSavingType == 2)
                                        {
                                            string fileName = string.Empty;
                                            string fileWhole = string.Empty;
                                            fileName = BuildFileName(mm, i);
                                            fileWhole = folderPath + '\\' + fileName + ".eml";

                                            if (File.Exists(fileWhole))
                                            {
                                                fileWhole = string.Empty;
                                                fileWhole = folderPath + '\\' + fileName + '_' + i + ".eml";
                                            }

                                            try
                                            {
                                                //Close the file and delete it
                                                File.Create(fileWhole).Close();
                                            }
                                            catch
                                            {
                                            }

                                            if (File.Exists(fileWhole))
                                            {
                                                File.Delete(fileWhole);
                                            }
                                            else
                                            {
                                                fileWhole = folderPath + '\\' + i + ".eml";
                                            }

                                            if (OperationType == 3)
                                            {
                                                fileWhole += ".eml";
                                            }

                                            mm.Save(fileWhole, SaveOptions.DefaultEml);
                                        }
                                        else if (iSavingType == 4)
                                        {
                                            mboxrdWriter.WriteMessage(mm);
                                        }
                                        else if (iSavingType == 5)
                                        {
                                            // PDF output starts like the HTML form. The message is
                                            // saved as a temporary MSG, reloaded, saved as
                                            // temp{i}.html and the MSG is removed. The HTML then
                                            // gets the same header block before it is rendered.
                                            string fileWhole = folderPath + "\\temp" + i + ".msg";
                                            mm.Save(fileWhole, SaveOptions.DefaultMsgUnicode);
                                            // reader, os and stamper are declared outside the try
                                            // so that the catch can release whichever of them had
                                            // been opened before a failure.
                                            PdfReader reader = null;
                                            FileStream os = null;
                                            PdfStamper stamper = null;
                                            try
                                            {
                                                // The reloaded copy is used for everything that
                                                // follows: header values, attachments and the PDF
                                                // file name.
                                                MailMessage messageHtml = MailMessage.Load(fileWhole);

                                                string fileWholeHtml = folderPath + "\\temp" + i + ".html";

                                                // The working HTML file lives in folderPath and is
                                                // named by the item number. It is removed only at
                                                // the end of a successful pass.
                                                messageHtml.Save(fileWholeHtml, SaveOptions.DefaultHtml);

                                                if (File.Exists(fileWhole))
                                                    File.Delete(fileWhole);

                                                // Read back so the header block can be put in front
                                                // of the library's HTML before the PDF is rendered
                                                // from the file.
                                                byte[] fileHtmlBody = File.ReadAllBytes(fileWholeHtml);

                                                MapiMessage maMsgHtml = MapiMessage.FromMailMessage(messageHtml);
                                                string strTo = String.Empty;
                                                try
                                                {
                                                    strTo = messageHtml.Date.ToString();
                                                }
                                                catch { }
                                                string strCC = String.Empty;
                                                try
                                                {
                                                    if (messageHtml.CC.Count > 0)
                                                        strCC = messageHtml.CC.ToString();
                                                }
                                                catch { }
                                                string finalattachmentNames = string.Empty;
                                                // The attachments listed here are the same ones
                                                // later saved and embedded into the PDF, so the
                                                // header line names exactly what the reader finds
                                                // attached.
                                                foreach (var attachment in maMsgHtml.Attachments)
                                                {
                                                    string strName = String.Empty;
                                                    if (attachment.LongFileName != null)
                                                        strName = attachment.LongFileName;
                                                    else if (attachment.DisplayName != null)
                                                        strName = attachment.DisplayName;
                                                    else if (attachment.FileName != null)
                                                        strName = attachment.FileName;

                                                    if (strName.Length > 0)
                                                    {
                                                        finalattachmentNames += strName;
                                                        finalattachmentNames += ",";
                                                    }
                                                }

                                                string htmlTohtmlDataFormat = string.Empty;

                                                string strBodyEncode = string.Empty;
                                                string strSubject = string.Empty;
                                                try
                                                {
                                                    strBodyEncode = messageHtml.BodyEncoding.ToString();
                                                }
                                                catch { }

                                                // The Content-Type line carries the text of
                                                // BodyEncoding as its charset. The HTML that follows
                                                // is still written as UTF-8 bytes.
                                                htmlTohtmlDataFormat = "Content-Type: text/html; charset=\"" + strBodyEncode + "\"" + "\n" +
                                                        "MIME-Version: 1.0" + "\n";

                                                try
                                                {
                                                    if (messageHtml.Date.ToString().Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Date:" + messageHtml.Date.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.From.ToString().Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"From:" + messageHtml.From.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.To.ToString().Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"To:" + messageHtml.To.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.CC.Count > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"CC:" + messageHtml.CC.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.Bcc.Count > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"BCC:" + messageHtml.Bcc.ToString() + "\n";
                                                }
                                                catch { }
                                                // Besides adding the Subject line, this block builds
                                                // a copy of the subject in which characters that
                                                // Windows forbids in file names, plus tab and line
                                                // feed, become '_'.
                                                try
                                                {
                                                    if (messageHtml.Subject.ToString().Length > 0)
                                                    {
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Subject:" + messageHtml.Subject.ToString() + "\n";
                                                        strSubject = messageHtml.Subject.ToString();
                                                        string strSubject1 = strSubject.Trim();
                                                        // For example, the subject 'Re: a/b?' is turned into
                                                        // 'Re_ a_b_' by these replacements.
                                                        strSubject = strSubject.Replace(':', '_');
                                                        strSubject = strSubject.Replace('*', '_');
                                                        strSubject = strSubject.Replace('?', '_');
                                                        strSubject = strSubject.Replace('>', '_');
                                                        strSubject = strSubject.Replace('<', '_');
                                                        strSubject = strSubject.Replace('|', '_');
                                                        strSubject = strSubject.Replace('"', '_');
                                                        strSubject = strSubject.Replace('\\', '_');
                                                        strSubject = strSubject.Replace('/', '_');
                                                        strSubject = strSubject.Replace('\t', '_');
                                                        strSubject = strSubject.Replace('\n', '_');
                                                    }
                                                }
                                                catch { }
                                                // The attachment list line is added last, just
                                                // before the blank line that ends the header block.
                                                if (finalattachmentNames.Length > 0)
                                                    htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Attachments_Name:" + finalattachmentNames.ToString() + "\n";
                                                htmlTohtmlDataFormat += "\n";
                                                htmlTohtmlDataFormat += Encoding.UTF8.GetString(fileHtmlBody);
                                                htmlTohtmlDataFormat += "\n";

                                                // The file is rewritten in place, so the converter
                                                // below renders the header lines together with the
                                                // message body.
                                                File.WriteAllBytes(fileWholeHtml, Encoding.UTF8.GetBytes(htmlTohtmlDataFormat));

                                                string strPdfName1 = string.Empty;
                                                strPdfName1 = BuildFileName(messageHtml, i);
                                                // The PDF name follows the same probe pattern as the
                                                // other file types, using BuildFileName on the
                                                // reloaded message.
                                                string strPdfName = folderPath + '\\' + strPdfName1 + ".pdf";

                                                // A collision adds '_' and the item number, so a
                                                // second 'Invoice.pdf' from item 9 becomes
                                                // 'Invoice_9.pdf'.
                                                if (File.Exists(strPdfName))
                                                {
                                                    strPdfName = string.Empty;
                                                    strPdfName = folderPath + '\\' + strPdfName1 + '_' + i + ".pdf";
                                                }

                                                try
                                                {
                                                    //Close the file and delete it
                                                    File.Create(strPdfName).Close();
                                                }
                                                catch
                                                {
                                                }

                                                if (File.Exists(strPdfName))
                                                {
                                                    File.Delete(strPdfName);
                                                }
                                                else
                                                {
                                                    strPdfName = folderPath + '\\' + i + ".pdf";
                                                }

                                                // with attachments the PDF is first rendered to a temporary file and then stamped
                                                string strPdfOutput = strPdfName;
                                                // strPdfOutput is where the converter writes: the
                                                // final name when there are no attachments, or
                                                // folderPath\temp.pdf when attachments still have to
                                                // be embedded by the stamper.
                                                if (maMsgHtml.Attachments.Count > 0)
                                                    strPdfOutput = folderPath + '\\' + "temp" + ".pdf";

                                                // A conversion error is ignored here and detected
                                                // just below by checking whether the output file
                                                // exists.
                                                HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                                try
                                                {
                                                    htmlToPdf.GeneratePdfFromFile(fileWholeHtml, null, strPdfOutput);
                                                }
                                                catch { }

                                                // If no PDF appeared, the conversion is retried from
                                                // the system temp folder. The HTML is copied to
                                                // temp.html there, rendered to temp.pdf and copied
                                                // over strPdfOutput, and both temp files are
                                                // deleted. An error in this retry is not caught
                                                // locally and ends the PDF branch through its catch.
                                                if (File.Exists(strPdfOutput) == false)
                                                {
                                                    string strTempPath = Path.GetTempPath();
                                                    string strTempPathPDF = Path.GetTempPath();
                                                    strTempPathPDF = strTempPathPDF + "temp" + ".pdf";
                                                    strTempPath = strTempPath + "temp" + ".html";

                                                    if (File.Exists(fileWholeHtml))
                                                    {
                                                        // The copy overwrites any temp.html left over from
                                                        // an earlier message, so the retry always renders
                                                        // the current one.
                                                        File.Copy(fileWholeHtml, strTempPath, true);
                                                    }

                                                    // The same converter instance is reused for the
                                                    // retry, with the same arguments apart from the
                                                    // paths.
                                                    htmlToPdf.GeneratePdfFromFile(strTempPath, null, strTempPathPDF);

                                                    if (File.Exists(strTempPathPDF))
                                                    {
                                                        File.Copy(strTempPathPDF, strPdfOutput, true);
                                                    }

                                                    File.Delete(strTempPath);
                                                    File.Delete(strTempPathPDF);
                                                }

                                                // The stamp file has the same name for every message
                                                // in the folder. It is created fresh each time and
                                                // removed or moved away before the next message.
                                                string strPdfNameStamp = folderPath + '\\' + "Stamp_" + ".pdf";

                                                //Create a PdfReader object to read from your source file.
                                                reader = new PdfReader(strPdfOutput);

                                                //Create PdfStamper object to write to get the pages from PdfReader object.
                                                os = new FileStream(strPdfNameStamp, FileMode.Create);
                                                // PdfStamper copies every page of the rendered PDF
                                                // into the stamp file, and its writer is where the
                                                // attachments and the watermark are added.
                                                stamper = new PdfStamper(reader, os);
                                                // Attachments are embedded through the stamper's
                                                // writer, so they become part of the stamped file
                                                // and not of the rendered one.
                                                PdfWriter writer = stamper.Writer;

                                                // Each attachment is saved beside the PDF, embedded
                                                // into the stamp file as a file attachment and
                                                // deleted again. A failing attachment is skipped on
                                                // its own.
                                                foreach (MapiAttachment attachment in maMsgHtml.Attachments)
                                                {
                                                    string strName = String.Empty;
                                                    if (attachment.LongFileName != null)
                                                        strName = attachment.LongFileName;
                                                    else if (attachment.DisplayName != null)
                                                        strName = attachment.DisplayName;
                                                    else if (attachment.FileName != null)
                                                        strName = attachment.FileName;

                                                    try
                                                    {
                                                        if (strName != null)
                                                        {
                                                            // ToAttachmentLeafName reduces a name such as
                                                            // '..\a.txt' to 'a.txt', so the temporary copy lands
                                                            // directly in folderPath.
                                                            strName = ToAttachmentLeafName(strName);
                                                            attachment.Save(folderPath + '\\' + strName);
                                                            string attachFile = folderPath + '\\' + strName;
                                                            // The full path of the saved copy serves both as the
                                                            // file to embed and as the name of the embedded
                                                            // file.
                                                            PdfFileSpecification fileSpec = PdfFileSpecification.FileEmbedded(writer, attachFile, attachFile, null);

                                                            writer.AddFileAttachment(attachFile, fileSpec);
                                                            // The temporary copy is removed right after
                                                            // embedding, so only the PDF remains in folderPath
                                                            // for each attachment.
                                                            if (File.Exists(attachFile))
                                                                File.Delete(attachFile);
                                                        }
                                                    }
                                                    catch { }
                                                }

                                                // When isDemoVersion is set, every page gets the
                                                // text 'Confidential' drawn under its content.
                                                if (isDemoVersion)
                                                {
                                                    // Pages are numbered from 1 to NumberOfPages, as
                                                    // PdfReader expects. The page size with rotation
                                                    // lets the text be centred on rotated pages too.
                                                    for (int numpage = 1; numpage <= reader.NumberOfPages; numpage++)
                                                    {
                                                        //fetching the page dimentions
                                                        iTextSharp.text.Rectangle rect = reader.GetPageSizeWithRotation(numpage);

                                                        //getting the page context for the stamper
                                                        PdfContentByte cb2 = stamper.GetUnderContent(numpage);

                                                        // The text is Helvetica at 25 points in WinAnsi
                                                        // encoding, not embedded in the file.
                                                        cb2.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, false), 25);

                                                        // A graphics state with 0.4 fill opacity makes the
                                                        // blue text 40 percent opaque, so the page content
                                                        // under it stays readable.
                                                        PdfGState gState = new PdfGState();
                                                        gState.FillOpacity = 0.4f;
                                                        cb2.SetGState(gState);
                                                        cb2.SetColorFill(BaseColor.Blue);

                                                        //start writing the text into PDF
                                                        cb2.BeginText();

                                                        //showing the text centre aligned into the pdf. 
                                                        cb2.ShowTextAligned(Element.ALIGN_CENTER, "Confidential", rect.Width / 2, rect.Height / 2, 45f);

                                                        //ending the text
                                                        cb2.EndText();
                                                    }
                                                }

                                                //Close the PdfStamper object.
                                                stamper.Close();
                                                // Only messages with attachments take the stamped
                                                // file: temp.pdf is deleted and Stamp_.pdf is copied
                                                // to the final name. Without attachments the
                                                // converter already wrote the final name, and the
                                                // stamp file is deleted.
                                                if (File.Exists(strPdfNameStamp) && maMsgHtml.Attachments.Count > 0)
                                                {
                                                    if (File.Exists(strPdfOutput))
                                                        File.Delete(strPdfOutput);
                                                    // Copying without overwrite relies on the probe
                                                    // above having left strPdfName free.
                                                    File.Copy(strPdfNameStamp, strPdfName);
                                                    File.Delete(strPdfNameStamp);
                                                }
                                                else
                                                {
                                                    // The stamp file is removed in every case, so it
                                                    // never builds up between messages.
                                                    if (File.Exists(strPdfNameStamp))
                                                        File.Delete(strPdfNameStamp);
                                                }

                                                // The working HTML is removed last, after the
                                                // converter and the retry no longer need it.
                                                if (File.Exists(fileWholeHtml))
                                                    File.Delete(fileWholeHtml);
                                            }
                                            catch
                                            {
                                                // A failure between opening the stamper and its close still releases the
                                                // stamper, the stamp file and the reader.
                                                try { if (stamper != null) stamper.Close(); } catch { }
                                                // The stream and reader are closed after the stamper
                                                // so that the files they hold are released once the
                                                // stamper no longer uses them.
                                                if (os != null) os.Close();
                                                if (reader != null) reader.Close();
                                            }
                                        }
                                        else if (iSavingType == 6)
                                        {
                                            // Text output works like the PDF path but stages
                                            // through EML instead of MSG. It saves attachments
                                            // into an Attachments subfolder and prints the message
                                            // as plain text.
                                            string fileWhole = folderPath + "\\temp" + i + ".eml";
                                            mm.Save(fileWhole, SaveOptions.DefaultEml);
                                            try
                                            {
                                                // Loading the temporary EML gives a fresh message
                                                // object whose HtmlBody can be replaced below
                                                // without touching mm.
                                                MailMessage messageHtml = MailMessage.Load(fileWhole);

                                                string fileWholeHtml = folderPath + "\\temp" + i + ".html";

                                                messageHtml.Save(fileWholeHtml, SaveOptions.DefaultHtml);

                                                if (File.Exists(fileWhole))
                                                    File.Delete(fileWhole);

                                                // The saved HTML is read back so the header block
                                                // can be placed before it, both in the file and in
                                                // the message body.
                                                byte[] fileHtmlBody = File.ReadAllBytes(fileWholeHtml);

                                                MapiMessage maMsgHtml = MapiMessage.FromMailMessage(messageHtml);
                                                string strTo = String.Empty;
                                                try
                                                {
                                                    strTo = messageHtml.Date.ToString();
                                                }
                                                catch { }
                                                string strCC = String.Empty;
                                                try
                                                {
                                                    if (messageHtml.CC.Count > 0)
                                                        strCC = messageHtml.CC.ToString();
                                                }
                                                catch { }
                                                string finalattachmentNames = string.Empty;
                                                // Types 6, 7 and 8 save each attachment into
                                                // folderPath\Attachments, which is created on first
                                                // use, and list the saved names in the header block.
                                                foreach (var attachment in maMsgHtml.Attachments)
                                                {
                                                    string strName = String.Empty;
                                                    if (attachment.LongFileName != null)
                                                        strName = attachment.LongFileName;
                                                    else if (attachment.DisplayName != null)
                                                        strName = attachment.DisplayName;
                                                    else if (attachment.FileName != null)
                                                        strName = attachment.FileName;
                                                    // The name is cut to its last path segment before it
                                                    // is joined to the Attachments folder.
                                                    strName = ToAttachmentLeafName(strName);

                                                    // The Attachments folder is shared by every message
                                                    // of this folder, so names from different messages
                                                    // can collide there.
                                                    string tempPathName = folderPath + "\\" + "Attachments";
                                                    if (!Directory.Exists(tempPathName))
                                                    {
                                                        DirectoryInfo dir = Directory.CreateDirectory(tempPathName);
                                                    }
                                                    string attachmentExportName = tempPathName + '\\' + strName;
                                                    // A name already present gets the item number and
                                                    // '_' in front, so a second 'a.pdf' from item 4
                                                    // becomes '4_a.pdf'. The listed name is the one
                                                    // actually saved.
                                                    if (File.Exists(attachmentExportName))
                                                    {
                                                        string strAttachName = i + "_" + strName;
                                                        strName = strAttachName;
                                                        attachmentExportName = tempPathName + '\\' + strName;
                                                    }

                                                    // This save has no try of its own. An error ends the
                                                    // whole text branch for this message through its
                                                    // outer catch.
                                                    attachment.Save(attachmentExportName);

                                                    if (strName.Length > 0)
                                                    {
                                                        finalattachmentNames += strName;
                                                        finalattachmentNames += ",";
                                                    }
                                                }

                                                string htmlTohtmlDataFormat = string.Empty;

                                                string strBodyEncode = string.Empty;
                                                string strSubject = string.Empty;
                                                try
                                                {
                                                    // The charset is fixed at utf-8 here, matching the
                                                    // UTF-8 bytes written into the file and body below.
                                                    strBodyEncode = "utf-8";
                                                }
                                                catch { }

                                                // Apart from the fixed charset, the header lines are
                                                // built the same way as in the HTML and PDF
                                                // branches.
                                                htmlTohtmlDataFormat = "Content-Type: text/html; charset=\"" + strBodyEncode + "\"" + "\n" +
                                                        "MIME-Version: 1.0" + "\n";

                                                try
                                                {
                                                    if (messageHtml.Date.ToString().Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Date:" + messageHtml.Date.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.From.ToString().Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"From:" + messageHtml.From.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.To.ToString().Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"To:" + messageHtml.To.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.CC.Count > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"CC:" + messageHtml.CC.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.Bcc.Count > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"BCC:" + messageHtml.Bcc.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.Subject.ToString().Length > 0)
                                                    {
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Subject:" + messageHtml.Subject.ToString() + "\n";
                                                        strSubject = messageHtml.Subject.ToString();
                                                        string strSubject1 = strSubject.Trim();
                                                        strSubject = strSubject.Replace(':', '_');
                                                        strSubject = strSubject.Replace('*', '_');
                                                        strSubject = strSubject.Replace('?', '_');
                                                        strSubject = strSubject.Replace('>', '_');
                                                        strSubject = strSubject.Replace('<', '_');
                                                        strSubject = strSubject.Replace('|', '_');
                                                        strSubject = strSubject.Replace('"', '_');
                                                        strSubject = strSubject.Replace('\\', '_');
                                                        strSubject = strSubject.Replace('/', '_');
                                                        strSubject = strSubject.Replace('\t', '_');
                                                        strSubject = strSubject.Replace('\n', '_');
                                                    }
                                                }
                                                catch { }
                                                // The attachment list is wrapped in its own try,
                                                // like the other header lines.
                                                try
                                                {
                                                    if (finalattachmentNames.Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Attachments_Name:" + finalattachmentNames.ToString() + "\n";
                                                }
                                                catch { }
                                                htmlTohtmlDataFormat += "\n";
                                                htmlTohtmlDataFormat += Encoding.UTF8.GetString(fileHtmlBody);
                                                htmlTohtmlDataFormat += "\n";
                                                // The header block and HTML also become the
                                                // message's HtmlBody, so the message given to the
                                                // printer carries the header lines as part of its
                                                // body.
                                                messageHtml.HtmlBody = htmlTohtmlDataFormat;
                                                File.WriteAllBytes(fileWholeHtml, Encoding.UTF8.GetBytes(htmlTohtmlDataFormat));

                                                string strPdfName1 = string.Empty;
                                                strPdfName1 = BuildFileName(messageHtml, i);
                                                // The .txt name follows the same exists, probe and
                                                // fallback steps as the other file types.
                                                string strPdfName = folderPath + '\\' + strPdfName1 + ".txt";

                                                if (File.Exists(strPdfName))
                                                {
                                                    strPdfName = string.Empty;
                                                    strPdfName = folderPath + '\\' + strPdfName1 + '_' + i + ".txt";
                                                }

                                                try
                                                {
                                                    //Close the file and delete it
                                                    File.Create(strPdfName).Close();
                                                }
                                                catch
                                                {
                                                }

                                                if (File.Exists(strPdfName))
                                                {
                                                    File.Delete(strPdfName);
                                                }
                                                else
                                                {
                                                    strPdfName = folderPath + '\\' + i + ".txt";
                                                }

                                                // MailPrinter writes the message as plain text to
                                                // the probed name.
                                                MailPrinter mailPrinter = new MailPrinter();
                                                // With the formatting flags cleared, the printer
                                                // adds no optional formatting of its own.
                                                mailPrinter.FormattingFlags = MessageFormattingFlags.None;

                                                // The output file is written directly under the
                                                // chosen name. The working HTML is removed right
                                                // after.
                                                mailPrinter.Print(messageHtml, strPdfName, PrintFormat.Text);

                                                if (File.Exists(fileWholeHtml))
                                                    File.Delete(fileWholeHtml);
                                            }
                                            catch { }
                                        }
                                        else if (iSavingType == 7)
                                        {
                                            // DOCX output repeats the text path up to the
                                            // rewritten HTML file: a temporary EML, reloaded and
                                            // saved as temp{i}.html, attachments saved into the
                                            // Attachments folder, and the header block added.
                                            string fileLocationTemp = folderPath + "\\temp" + i + ".eml";
                                            mm.Save(fileLocationTemp, SaveOptions.DefaultEml);
                                            try
                                            {
                                                MailMessage messageHtml = MailMessage.Load(fileLocationTemp);

                                                string fileLocationHTML = folderPath + "\\temp" + i + ".html";

                                                messageHtml.Save(fileLocationHTML, SaveOptions.DefaultHtml);

                                                if (File.Exists(fileLocationTemp))
                                                    File.Delete(fileLocationTemp);

                                                byte[] fileHtmlBody = File.ReadAllBytes(fileLocationHTML);

                                                MapiMessage maMsgHtml = MapiMessage.FromMailMessage(messageHtml);
                                                string strTo = String.Empty;
                                                try
                                                {
                                                    strTo = messageHtml.Date.ToString();
                                                }
                                                catch { }
                                                string strCC = String.Empty;
                                                try
                                                {
                                                    if (messageHtml.CC.Count > 0)
                                                        strCC = messageHtml.CC.ToString();
                                                }
                                                catch { }
                                                string finalattachmentNames = string.Empty;
                                                foreach (var attachment in maMsgHtml.Attachments)
                                                {
                                                    string strName = String.Empty;
                                                    if (attachment.LongFileName != null)
                                                        strName = attachment.LongFileName;
                                                    else if (attachment.DisplayName != null)
                                                        strName = attachment.DisplayName;
                                                    else if (attachment.FileName != null)
                                                        strName = attachment.FileName;
                                                    // The attachment handling matches the text branch:
                                                    // leaf name, shared Attachments folder, and an
                                                    // item-number prefix on collision.
                                                    strName = ToAttachmentLeafName(strName);

                                                    string tempPathName = folderPath + "\\" + "Attachments";
                                                    if (!Directory.Exists(tempPathName))
                                                    {
                                                        DirectoryInfo dir = Directory.CreateDirectory(tempPathName);
                                                    }
                                                    string attachmentExportName = tempPathName + '\\' + strName;
                                                    if (File.Exists(attachmentExportName))
                                                    {
                                                        string strAttachName = i + "_" + strName;
                                                        strName = strAttachName;
                                                        attachmentExportName = tempPathName + '\\' + strName;
                                                    }

                                                    attachment.Save(attachmentExportName);

                                                    if (strName.Length > 0)
                                                    {
                                                        finalattachmentNames += strName;
                                                        finalattachmentNames += ",";
                                                    }
                                                }

                                                string htmlTohtmlDataFormat = string.Empty;

                                                string strBodyEncode = string.Empty;
                                                string strSubject = string.Empty;
                                                try
                                                {
                                                    // The charset is fixed at utf-8, matching the bytes
                                                    // written to the HTML file that the converter reads.
                                                    strBodyEncode = "utf-8";
                                                }
                                                catch { }

                                                htmlTohtmlDataFormat = "Content-Type: text/html; charset=\"" + strBodyEncode + "\"" + "\n" +
                                                        "MIME-Version: 1.0" + "\n";

                                                try
                                                {
                                                    if (messageHtml.Date.ToString().Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Date:" + messageHtml.Date.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.From.ToString().Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"From:" + messageHtml.From.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.To.ToString().Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"To:" + messageHtml.To.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.CC.Count > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"CC:" + messageHtml.CC.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.Bcc.Count > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"BCC:" + messageHtml.Bcc.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.Subject.ToString().Length > 0)
                                                    {
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Subject:" + messageHtml.Subject.ToString() + "\n";
                                                        strSubject = messageHtml.Subject.ToString();
                                                        string strSubject1 = strSubject.Trim();
                                                        strSubject = strSubject.Replace(':', '_');
                                                        strSubject = strSubject.Replace('*', '_');
                                                        strSubject = strSubject.Replace('?', '_');
                                                        strSubject = strSubject.Replace('>', '_');
                                                        strSubject = strSubject.Replace('<', '_');
                                                        strSubject = strSubject.Replace('|', '_');
                                                        strSubject = strSubject.Replace('"', '_');
                                                        strSubject = strSubject.Replace('\\', '_');
                                                        strSubject = strSubject.Replace('/', '_');
                                                        strSubject = strSubject.Replace('\t', '_');
                                                        strSubject = strSubject.Replace('\n', '_');
                                                    }
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (finalattachmentNames.Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Attachments_Name:" + finalattachmentNames.ToString() + "\n";
                                                }
                                                catch { }
                                                htmlTohtmlDataFormat += "\n";
                                                htmlTohtmlDataFormat += Encoding.UTF8.GetString(fileHtmlBody);
                                                htmlTohtmlDataFormat += "\n";
                                                // HtmlBody is updated as in the text branch. The
                                                // conversion below reads the file written on the
                                                // next line.
                                                messageHtml.HtmlBody = htmlTohtmlDataFormat;
                                                File.WriteAllBytes(fileLocationHTML, Encoding.UTF8.GetBytes(htmlTohtmlDataFormat));

                                                string strPdfName1 = string.Empty;
                                                strPdfName1 = BuildFileName(messageHtml, i);
                                                // The .docx name follows the same exists, probe and
                                                // fallback steps as the other file types.
                                                string strPdfName = folderPath + '\\' + strPdfName1 + ".docx";

                                                if (File.Exists(strPdfName))
                                                {
                                                    strPdfName = string.Empty;
                                                    strPdfName = folderPath + '\\' + strPdfName1 + '_' + i + ".docx";
                                                }

                                                try
                                                {
                                                    //Close the file and delete it
                                                    File.Create(strPdfName).Close();
                                                }
                                                catch
                                                {
                                                }

                                                if (File.Exists(strPdfName))
                                                {
                                                    File.Delete(strPdfName);
                                                }
                                                else
                                                {
                                                    strPdfName = folderPath + '\\' + i + ".docx";
                                                }

                                                // objOfficeMData converts the header-extended HTML
                                                // file directly into a DOCX at the probed name.
                                                int result = objOfficeMData.ConvertFile(fileLocationHTML, strPdfName, eDirection.HTML_to_DOCX);

                                                // The working HTML is removed after conversion,
                                                // whatever the converter returned.
                                                if (File.Exists(fileLocationHTML))
                                                    File.Delete(fileLocationHTML);
                                            }
                                            catch { }
                                        }
                                        else if (iSavingType == 8)
                                        {
                                            // RTF output follows the DOCX path step for step. Only
                                            // the extension and the conversion direction differ.
                                            string fileLocationTemp = folderPath + "\\temp" + i + ".eml";
                                            mm.Save(fileLocationTemp, SaveOptions.DefaultEml);
                                            try
                                            {
                                                MailMessage messageHtml = MailMessage.Load(fileLocationTemp);

                                                string fileLocationHTML = folderPath + "\\temp" + i + ".html";

                                                messageHtml.Save(fileLocationHTML, SaveOptions.DefaultHtml);

                                                if (File.Exists(fileLocationTemp))
                                                    File.Delete(fileLocationTemp);

                                                byte[] fileHtmlBody = File.ReadAllBytes(fileLocationHTML);

                                                MapiMessage maMsgHtml = MapiMessage.FromMailMessage(messageHtml);
                                                string strTo = String.Empty;
                                                try
                                                {
                                                    strTo = messageHtml.Date.ToString();
                                                }
                                                catch { }
                                                string strCC = String.Empty;
                                                try
                                                {
                                                    if (messageHtml.CC.Count > 0)
                                                        strCC = messageHtml.CC.ToString();
                                                }
                                                catch { }
                                                string finalattachmentNames = string.Empty;
                                                foreach (var attachment in maMsgHtml.Attachments)
                                                {
                                                    string strName = String.Empty;
                                                    if (attachment.LongFileName != null)
                                                        strName = attachment.LongFileName;
                                                    else if (attachment.DisplayName != null)
                                                        strName = attachment.DisplayName;
                                                    else if (attachment.FileName != null)
                                                        strName = attachment.FileName;
                                                    // Attachments are saved to the same Attachments
                                                    // folder under the same collision rule as the text
                                                    // and DOCX branches.
                                                    strName = ToAttachmentLeafName(strName);

                                                    string tempPathName = folderPath + "\\" + "Attachments";
                                                    if (!Directory.Exists(tempPathName))
                                                    {
                                                        DirectoryInfo dir = Directory.CreateDirectory(tempPathName);
                                                    }
                                                    string attachmentExportName = tempPathName + '\\' + strName;
                                                    if (File.Exists(attachmentExportName))
                                                    {
                                                        string strAttachName = i + "_" + strName;
                                                        strName = strAttachName;
                                                        attachmentExportName = tempPathName + '\\' + strName;
                                                    }

                                                    attachment.Save(attachmentExportName);

                                                    if (strName.Length > 0)
                                                    {
                                                        finalattachmentNames += strName;
                                                        finalattachmentNames += ",";
                                                    }
                                                }

                                                string htmlTohtmlDataFormat = string.Empty;

                                                string strBodyEncode = string.Empty;
                                                string strSubject = string.Empty;
                                                try
                                                {
                                                    strBodyEncode = "utf-8";
                                                }
                                                catch { }

                                                htmlTohtmlDataFormat = "Content-Type: text/html; charset=\"" + strBodyEncode + "\"" + "\n" +
                                                        "MIME-Version: 1.0" + "\n";

                                                try
                                                {
                                                    if (messageHtml.Date.ToString().Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Date:" + messageHtml.Date.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.From.ToString().Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"From:" + messageHtml.From.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.To.ToString().Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"To:" + messageHtml.To.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.CC.Count > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"CC:" + messageHtml.CC.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.Bcc.Count > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"BCC:" + messageHtml.Bcc.ToString() + "\n";
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (messageHtml.Subject.ToString().Length > 0)
                                                    {
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Subject:" + messageHtml.Subject.ToString() + "\n";
                                                        strSubject = messageHtml.Subject.ToString();
                                                        string strSubject1 = strSubject.Trim();
                                                        strSubject = strSubject.Replace(':', '_');
                                                        strSubject = strSubject.Replace('*', '_');
                                                        strSubject = strSubject.Replace('?', '_');
                                                        strSubject = strSubject.Replace('>', '_');
                                                        strSubject = strSubject.Replace('<', '_');
                                                        strSubject = strSubject.Replace('|', '_');
                                                        strSubject = strSubject.Replace('"', '_');
                                                        strSubject = strSubject.Replace('\\', '_');
                                                        strSubject = strSubject.Replace('/', '_');
                                                        strSubject = strSubject.Replace('\t', '_');
                                                        strSubject = strSubject.Replace('\n', '_');
                                                    }
                                                }
                                                catch { }
                                                try
                                                {
                                                    if (finalattachmentNames.Length > 0)
                                                        htmlTohtmlDataFormat = htmlTohtmlDataFormat + @"Attachments_Name:" + finalattachmentNames.ToString() + "\n";
                                                }
                                                catch { }
                                                htmlTohtmlDataFormat += "\n";
                                                htmlTohtmlDataFormat += Encoding.UTF8.GetString(fileHtmlBody);
                                                htmlTohtmlDataFormat += "\n";
                                                messageHtml.HtmlBody = htmlTohtmlDataFormat;
                                                File.WriteAllBytes(fileLocationHTML, Encoding.UTF8.GetBytes(htmlTohtmlDataFormat));

                                                string strPdfName1 = string.Empty;
                                                strPdfName1 = BuildFileName(messageHtml, i);
                                                // The .rtf name follows the same exists, probe and
                                                // fallback steps as the other file types.
                                                string strPdfName = folderPath + '\\' + strPdfName1 + ".rtf";

                                                if (File.Exists(strPdfName))
                                                {
                                                    strPdfName = string.Empty;
                                                    strPdfName = folderPath + '\\' + strPdfName1 + '_' + i + ".rtf";
                                                }

                                                try
                                                {
                                                    //Close the file and delete it
                                                    File.Create(strPdfName).Close();
                                                }
                                                catch
                                                {
                                                }

                                                if (File.Exists(strPdfName))
                                                {
                                                    File.Delete(strPdfName);
                                                }
                                                else
                                                {
                                                    strPdfName = folderPath + '\\' + i + ".rtf";
                                                }

                                                // The same converter turns the rewritten HTML into
                                                // RTF. Its return value is not stored.
                                                objOfficeMData.ConvertFile(fileLocationHTML, strPdfName, eDirection.HTML_to_RTF);

                                                if (File.Exists(fileLocationHTML))
                                                    File.Delete(fileLocationHTML);
                                            }
                                            catch { }
                                        }
                                        else if (iSavingType == 9)
                                        {
                                            // Type 9 splits by folder kind. Calendar folders
                                            // prepared with a _vcs directory collect ICS text, and
                                            // every other folder gets EML files.
                                            string fileName = string.Empty;
                                            string fileWhole = string.Empty;

                                            // Each message in a calendar folder becomes a
                                            // MapiCalendar and is added to the single
                                            // Vcalendar.vcs in the _vcs directory, as the
                                            // appointment branch does. The cast throws for a
                                            // message that is not a calendar item, and that item
                                            // is skipped.
                                            if (isVcsFolder)
                                            {
                                                try
                                                {
                                                    string strOriginalFolder = ogriginalFlder + '\\' + "msg" + i + ".vcs";
                                                    string strVCalFile = ogriginalFlder + '\\' + "Vcalendar" + ".vcs";
                                                    // ToMapiMessageItem returns the typed MAPI item for
                                                    // the message. The cast assumes calendar folders
                                                    // hold calendar items.
                                                    MapiCalendar maApp = (MapiCalendar)maMsg.ToMapiMessageItem();
                                                    if (maApp != null)
                                                    {
                                                        maApp.Save(strOriginalFolder, Aspose.Email.Calendar.AppointmentSaveFormat.Ics);

                                                        try
                                                        {
                                                            byte[] b = File.ReadAllBytes(strOriginalFolder);
                                                            string content = Encoding.UTF8.GetString(b);

                                                            // As in the appointment branch, a newline goes in
                                                            // front of every entry after the first, and the
                                                            // single ICS file is deleted once its text has been
                                                            // appended.
                                                            if (File.Exists(strVCalFile))
                                                                File.AppendAllText(strVCalFile, "\n");
                                                            File.AppendAllText(strVCalFile, content);
                                                            File.Delete(strOriginalFolder);
                                                        }
                                                        catch { }
                                                    }
                                                }
                                                catch { }
                                            }
                                            else
                                            {
                                                // Non-calendar folders get EML files named and
                                                // probed exactly like type 2.
                                                fileName = BuildFileName(mm, i);
                                                fileWhole = folderPath + '\\' + fileName + ".eml";

                                                if (File.Exists(fileWhole))
                                                {
                                                    fileWhole = string.Empty;
                                                    fileWhole = folderPath + '\\' + fileName + '_' + i + ".eml";
                                                }

                                                try
                                                {
                                                    //Close the file and delete it
                                                    File.Create(fileWhole).Close();
                                                }
                                                catch
                                                {
                                                }

                                                if (File.Exists(fileWhole))
                                                {
                                                    File.Delete(fileWhole);
                                                }
                                                else
                                                {
                                                    fileWhole = folderPath + '\\' + i + ".eml";
                                                }

                                                mm.Save(fileWhole, SaveOptions.DefaultEml);

                                                // The file's last-write time is set to the message
                                                // date, so the file timestamp shows when the message
                                                // was dated.
                                                DateTime dateMessage = mm.Date;
                                                File.SetLastWriteTime(fileWhole, dateMessage);
                                            }
                                        }
                                        else if (iSavingType == 10)
                                        {
                                            // Notes output stages the message in the system temp
                                            // folder as MSG and HTML. The HTML serves as the body
                                            // when the MAPI message has no HTML body.
                                            string strTempFileName = Path.GetTempPath();
                                            string fileWhole = strTempFileName + "\\temp" + i + ".msg";
                                            mm.Save(fileWhole, SaveOptions.DefaultMsgUnicode);
                                            try
                                            {
                                                MailMessage messageHtml = MailMessage.Load(fileWhole);

                                                // The HTML name joins the temp path and 'temp' with
                                                // no extra separator, relying on GetTempPath ending
                                                // in one.
                                                string fileWholeHtml = strTempFileName + "temp" + i + ".html";

                                                messageHtml.Save(fileWholeHtml, SaveOptions.DefaultHtml);

                                                // All Notes work depends on the HTML having been
                                                // saved. If it is missing, the message is skipped
                                                // without any document being created.
                                                if (File.Exists(fileWholeHtml))
                                                {
                                                    // The node icon decides the document kind: 3 makes a
                                                    // contact document, 2 a calendar event, and anything
                                                    // else a mail memo.
                                                    if (treeNode.ImageIndex == 3)
                                                    {
                                                        try
                                                        {
                                                            // The contacts database is created once and kept in
                                                            // the field dominoContactDatabase, so later contact
                                                            // folders and items reuse it.
                                                            if (dominoContactDatabase == null)
                                                            {
                                                                // The template is opened through the Notes session
                                                                // with an empty server name, which refers to the
                                                                // local Notes installation, and the new database is
                                                                // created from it at strDominoContactFile.
                                                                NotesDatabase templateDatabase = dominoSession.GetDatabase("", "pernames.ntf", true);
                                                                string strContactDatabase = strDominoContactFile;
                                                                dominoContactDatabase = templateDatabase.CreateFromTemplate("", strContactDatabase, true, 0);
                                                                dominoContactDatabase.GrantAccess("Alex Sample", ACLLEVEL.ACLLEVEL_READER);
                                                            }
                                                        }
                                                        catch
                                                        {
                                                            // A failure shows a message box and leaves the field
                                                            // null. The next contact then tries creation again
                                                            // and shows the box again if it fails.
                                                            string strMessage = "Unable to create the contacts database.";
                                                            TopMostMessageBox.Show(strMessage, messageCaption, MessageBoxButtons.OK);
                                                        }

                                                        try
                                                        {
                                                            if (dominoContactDatabase != null)
                                                            {
                                                                // The MAPI contact comes from the converted message.
                                                                // The document's Form and Type are both set to
                                                                // CA_Candidate before the fields are copied.
                                                                MapiContact maContact1 = (MapiContact)maMsg.ToMapiMessageItem();

                                                                NotesDocument docCandidate = dominoContactDatabase.CreateDocument();
                                                                // Each contact field below is copied in its own try,
                                                                // so a missing part such as an absent work address
                                                                // leaves just that item unset.
                                                                docCandidate.ReplaceItemValue("Form", "CA_Candidate");
                                                                docCandidate.ReplaceItemValue("Type", "CA_Candidate");
                                                                try
                                                                {
                                                                    docCandidate.ReplaceItemValue("DisplayName", maContact1.NameInfo.DisplayName);
                                                                    docCandidate.ReplaceItemValue("DisplayName_CANON", maContact1.NameInfo.DisplayName);
                                                                    // The display name is trimmed and split on single
                                                                    // spaces to fill in missing given and last names.
                                                                    string strDisplayname = maContact1.NameInfo.DisplayName.Trim();
                                                                    string[] strArray = strDisplayname.Split(' ');

                                                                    //NameFirst
                                                                    string strGivenname = maContact1.NameInfo.GivenName;
                                                                    // A missing given name is taken from the first word
                                                                    // of the trimmed display name. A missing surname,
                                                                    // further down, is taken from the second word. A
                                                                    // display name 'A B C' with empty name fields
                                                                    // therefore gives first name 'A' and last name 'B'.
                                                                    if (strGivenname.Trim() == string.Empty && maContact1.NameInfo.DisplayName.Trim() != string.Empty)
                                                                    {
                                                                        string strGivenname1 = maContact1.NameInfo.DisplayName.Trim();
                                                                        strGivenname = strGivenname1.Split(' ')[0];
                                                                    }
                                                                    docCandidate.ReplaceItemValue("FirstName_CANON", strGivenname);

                                                                    //NameMiddle
                                                                    docCandidate.ReplaceItemValue("MiddleName_CANON", maContact1.NameInfo.MiddleName);

                                                                    //NameLast
                                                                    string strLastName = maContact1.NameInfo.Surname;
                                                                    // The fallback applies only when the display name
                                                                    // has at least two words. Otherwise the empty
                                                                    // surname is stored as it is.
                                                                    if (strLastName.Trim() == string.Empty && strArray.Length > 1)
                                                                    {
                                                                        strLastName = strArray[1].Trim();
                                                                    }
                                                                    docCandidate.ReplaceItemValue("LastName_CANON", strLastName);
                                                                }
                                                                catch { }

                                                                //Phone-Cell
                                                                try
                                                                {
                                                                    // The phone, address, email, title, company, fax,
                                                                    // department and web-page items read through chains
                                                                    // of MAPI sub-objects. A null anywhere in a chain
                                                                    // throws inside that item's own try and leaves only
                                                                    // that Notes item unset.
                                                                    docCandidate.ReplaceItemValue("MobilePhone_CANON", maContact1.Telephones.MobileTelephoneNumber);
                                                                }
                                                                catch { }
                                                                try
                                                                {
                                                                    // Work-address parts go into the business items
                                                                    // (City, Countries, WorkZip_CANON, CWState,
                                                                    // WorkAddress_CANON). Home-address parts follow
                                                                    // further down.
                                                                    docCandidate.ReplaceItemValue("City", maContact1.PhysicalAddresses.WorkAddress.City);
                                                                }
                                                                catch { }
                                                                try
                                                                {
                                                                    docCandidate.ReplaceItemValue("EmailWork_CANON", maContact1.ElectronicAddresses.Email1.EmailAddress);
                                                                }
                                                                catch { }
                                                                //field Title
                                                                try
                                                                {
                                                                    // The ReplaceItemValue results stored in locals here
                                                                    // and below are not used afterwards. Only the side
                                                                    // effect on the document matters.
                                                                    NotesItem ititle = docCandidate.ReplaceItemValue("Title", maContact1.ProfessionalInfo.Title);
                                                                }
                                                                catch { }
                                                                //Company
                                                                try
                                                                {
                                                                    docCandidate.ReplaceItemValue("Employer_CANON", maContact1.ProfessionalInfo.CompanyName);
                                                                }
                                                                catch { }
                                                                //Countries
                                                                try
                                                                {
                                                                    NotesItem itemCountry = docCandidate.ReplaceItemValue("Countries", maContact1.PhysicalAddresses.WorkAddress.Country);
                                                                }
                                                                catch { }
                                                                //Postal
                                                                try
                                                                {
                                                                    NotesItem iadLINE = docCandidate.ReplaceItemValue("WorkZip_CANON", maContact1.PhysicalAddresses.WorkAddress.PostalCode);
                                                                }
                                                                catch { }
                                                                //County State
                                                                try
                                                                {
                                                                    NotesItem iadLINE = docCandidate.ReplaceItemValue("CWState", maContact1.PhysicalAddresses.WorkAddress.StateOrProvince);
                                                                }
                                                                catch { }
                                                                //street
                                                                try
                                                                {
                                                                    NotesItem adline = docCandidate.ReplaceItemValue("WorkAddress_CANON", maContact1.PhysicalAddresses.WorkAddress.Street);
                                                                }
                                                                catch { }
                                                                //field Fax
                                                                try
                                                                {
                                                                    docCandidate.ReplaceItemValue("FaxWork_CANON", maContact1.ElectronicAddresses.BusinessFax.FaxNumber);
                                                                }
                                                                catch { }
                                                                //Phone
                                                                try
                                                                {
                                                                    NotesItem itemPhone = docCandidate.ReplaceItemValue("WorkPhone_CANON", maContact1.Telephones.BusinessTelephoneNumber);
                                                                }
                                                                catch { }
                                                                //field Department
                                                                try
                                                                {
                                                                    docCandidate.ReplaceItemValue("Department", maContact1.ProfessionalInfo.DepartmentName);
                                                                }
                                                                catch { }
                                                                //HomeCountry
                                                                try
                                                                {
                                                                    // The home-address items are filled from HomeAddress
                                                                    // in the same way as the work items, each in its own
                                                                    // try.
                                                                    docCandidate.ReplaceItemValue("HomeCity", maContact1.PhysicalAddresses.HomeAddress.City);
                                                                }
                                                                catch { }
                                                                try
                                                                {
                                                                    NotesItem itemCountryHome = docCandidate.ReplaceItemValue("HomeStateProvinceRegion", maContact1.PhysicalAddresses.HomeAddress.Country);
                                                                }
                                                                catch { }
                                                                //Postal
                                                                try
                                                                {
                                                                    NotesItem itemZipHome = docCandidate.ReplaceItemValue("HomeZip", maContact1.PhysicalAddresses.HomeAddress.PostalCode);
                                                                }
                                                                catch { }
                                                                //County State
                                                                try
                                                                {
                                                                    docCandidate.ReplaceItemValue("HomeStateProvinceRegion", maContact1.PhysicalAddresses.HomeAddress.StateOrProvince);
                                                                }
                                                                catch { }
                                                                //street
                                                                try
                                                                {
                                                                    NotesItem homeAdline = docCandidate.ReplaceItemValue("HomeStreetAddress", maContact1.PhysicalAddresses.HomeAddress.Street);
                                                                }
                                                                catch { }
                                                                //Fax
                                                                try
                                                                {
                                                                    NotesItem faxHome = docCandidate.ReplaceItemValue("FaxHome_CANON", maContact1.ElectronicAddresses.HomeFax.FaxNumber);
                                                                }
                                                                catch { }
                                                                //Phone
                                                                try
                                                                {
                                                                    NotesItem phoneHome = docCandidate.ReplaceItemValue("HomePhone", maContact1.Telephones.HomeTelephoneNumber);
                                                                }
                                                                catch { }
                                                                //web page
                                                                try
                                                                {
                                                                    docCandidate.ReplaceItemValue("HomePage", maContact1.PersonalInfo.BusinessHomePage);
                                                                }
                                                                catch { }
                                                                // The document is saved first and then filed.
                                                                bool isSave = docCandidate.Save(true, true, false);
                                                                // The document is filed in a Notes folder named by
                                                                // the cleaned tree path, created if absent, so the
                                                                // Notes folders mirror the source tree.
                                                                docCandidate.PutInFolder(strCurrentFolder, true);
                                                            }
                                                        }
                                                        catch { }
                                                    }
                                                    else if (treeNode.ImageIndex == 2)
                                                    {
                                                        try
                                                        {
                                                            // Calendar items become Event documents in
                                                            // dominoDatabase. The MAPI calendar again comes from
                                                            // the converted message.
                                                            MapiCalendar maCalendar = (MapiCalendar)maMsg.ToMapiMessageItem();

                                                            NotesDocument dominoCalendar = dominoDatabase.CreateDocument();
                                                            // Form and Type are both set to Event. The time and
                                                            // text items follow, each in its own try.
                                                            dominoCalendar.ReplaceItemValue("Form", "Event");

                                                            try
                                                            {
                                                                dominoCalendar.ReplaceItemValue("Type", "Event");
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                // The start time fills MeetingDate,
                                                                // CalendarDateTime, StartDateTime and
                                                                // AlarmOldAckTime_CANON. A start that cannot be
                                                                // converted leaves all four unset.
                                                                DateTime originaldate = Convert.ToDateTime(maCalendar.StartDate);
                                                                NotesItem dstart = dominoCalendar.ReplaceItemValue("MeetingDate", originaldate);
                                                                dominoCalendar.ReplaceItemValue("CalendarDateTime", originaldate);
                                                                NotesItem dStartDateTime = dominoCalendar.ReplaceItemValue("StartDateTime", originaldate);
                                                                NotesItem alarmOnee = dominoCalendar.ReplaceItemValue("AlarmOldAckTime_CANON", originaldate);
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                // The end time fills CalendarEndDateTime only. A
                                                                // failed conversion leaves that item unset and the
                                                                // event is still saved.
                                                                DateTime originaldate1 = Convert.ToDateTime(maCalendar.EndDate);
                                                                NotesItem dend = dominoCalendar.ReplaceItemValue("CalendarEndDateTime", originaldate1);
                                                            }
                                                            catch { }
                                                            //subject
                                                            try
                                                            {
                                                                NotesItem dtext = dominoCalendar.ReplaceItemValue("Subject", maCalendar.Subject);
                                                            }
                                                            catch { }
                                                            //Location
                                                            try
                                                            {
                                                                NotesItem dloction = dominoCalendar.ReplaceItemValue("Location", maCalendar.Location);
                                                            }
                                                            catch { }
                                                            //Category
                                                            try
                                                            {
                                                                // Every event gets the fixed category value
                                                                // 'Meetings'.
                                                                NotesItem dCat = dominoCalendar.ReplaceItemValue("Categories", "Meetings");
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                NotesItem dDuration = dominoCalendar.ReplaceItemValue("Duration", "Meetings");
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                NotesItem itemBody = dominoCalendar.ReplaceItemValue("BODY", maCalendar.Body);
                                                            }
                                                            catch { }

                                                            // ComputeWithForm runs the Event form's formulas on
                                                            // the document before it is saved, so items the form
                                                            // derives are filled in.
                                                            dominoCalendar.ComputeWithForm(true, false);
                                                            // After saving, the event is filed under the cleaned
                                                            // tree path, like contacts, and the reference is
                                                            // dropped.
                                                            dominoCalendar.Save(true, false, false);
                                                            dominoCalendar.PutInFolder(strCurrentFolder, true);
                                                            dominoCalendar = null;
                                                        }
                                                        catch { }
                                                    }
                                                    else
                                                    {
                                                        try
                                                        {
                                                            // Mail items become Memo documents. Attachments come
                                                            // from the MAPI form and linked resources from the
                                                            // mail form of the same message.
                                                            MapiAttachmentCollection attachments = maMsg.Attachments;
                                                            LinkedResourceCollection linkedResources = mm.LinkedResources;
                                                            ArrayList lstTempFiles = new ArrayList();
                                                            // Linked resources and attachments are saved as
                                                            // files under a NotesTemp folder in the system temp
                                                            // directory, because embedding in Notes takes a file
                                                            // path.
                                                            string strTempFolder = Path.GetTempPath() + "NotesTemp\\";
                                                            if (!Directory.Exists(strTempFolder))
                                                            {
                                                                DirectoryInfo dir = Directory.CreateDirectory(strTempFolder);
                                                            }
                                                            foreach (LinkedResource resource in linkedResources)
                                                            {
                                                                try
                                                                {
                                                                    // Each resource file is named by the leaf of its
                                                                    // content-type name. A resource that cannot be saved
                                                                    // is left out.
                                                                    string strResourceFile = strTempFolder + ToAttachmentLeafName(resource.ContentType.Name);
                                                                    resource.Save(strResourceFile);
                                                                    lstTempFiles.Add(strResourceFile);
                                                                }
                                                                catch { }
                                                            }

                                                            // The memo is created in dominoDatabase, the same
                                                            // database that receives events.
                                                            NotesDocument DominoDoc = dominoDatabase.CreateDocument();
                                                            NotesStream bodyStream = dominoSession.CreateStream();
                                                            // The body becomes an HTML MIME part: maMsg.BodyHtml
                                                            // when it has text, otherwise the HTML saved
                                                            // earlier, decoded as UTF-8.
                                                            if (maMsg.BodyHtml.Length == 0)
                                                            {
                                                                byte[] b = File.ReadAllBytes(fileWholeHtml);
                                                                string htmlBody = Encoding.UTF8.GetString(b);
                                                                int written = bodyStream.WriteText(htmlBody, EOL_TYPE.EOL_NONE);
                                                            }
                                                            else
                                                            {
                                                                int written = bodyStream.WriteText(maMsg.BodyHtml, EOL_TYPE.EOL_NONE);
                                                            }
                                                            // The stream is written without line-end conversion
                                                            // and stored as 8-bit UTF-8 text/html under the BODY
                                                            // item.
                                                            DominoDoc.CreateMIMEEntity("BODY").SetContentFromText(bodyStream, "text/html;charset=UTF-8", MIME_ENCODING.ENC_IDENTITY_8BIT);
                                                            // Form is set to Memo. Subject, recipients, sender
                                                            // and posted date follow, each in its own try.
                                                            NotesItem dForm = DominoDoc.ReplaceItemValue("Form", "Memo");
                                                            try
                                                            {
                                                                DominoDoc.ReplaceItemValue("Subject", maMsg.Subject);
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                DominoDoc.ReplaceItemValue("SendTo", maMsg.DisplayTo);
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                DominoDoc.ReplaceItemValue("CopyTo", maMsg.DisplayCc);
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                NotesItem dBcc = DominoDoc.ReplaceItemValue("BlindCopyTo", maMsg.DisplayBcc);
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                // The sender comes from the reloaded mail form,
                                                                // while the recipients come from the MAPI display
                                                                // strings.
                                                                NotesItem dFrom = DominoDoc.ReplaceItemValue("From", messageHtml.From.ToString());
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                // PostedDate takes the message date from the
                                                                // converted mail form.
                                                                DominoDoc.ReplaceItemValue("PostedDate", mm.Date);
                                                            }
                                                            catch { }

                                                            // Linked resources and then attachments are embedded
                                                            // into one rich text item, AllAttachments.
                                                            NotesRichTextItem richTextItem = DominoDoc.CreateRichTextItem("AllAttachments");
                                                            foreach (string strFile in lstTempFiles)
                                                            {
                                                                try
                                                                {
                                                                    // A resource that cannot be embedded is skipped. The
                                                                    // rest of the document is still built.
                                                                    NotesEmbeddedObject embedded = richTextItem.EmbedObject(EMBED_TYPE.EMBED_ATTACHMENT, "", strFile, "AllAttachments");
                                                                }
                                                                catch { }
                                                            }
                                                            // The list is cleared after the resources are
                                                            // embedded. The resource copies are removed later
                                                            // with the NotesTemp folder, and the list then holds
                                                            // only attachment copies.
                                                            lstTempFiles.Clear();

                                                            // Each attachment is saved under the leaf of its
                                                            // long file name, recorded for deletion and
                                                            // embedded.
                                                            foreach (MapiAttachment attachment in attachments)
                                                            {
                                                                try
                                                                {
                                                                    // The leaf name keeps the saved copy directly inside
                                                                    // NotesTemp.
                                                                    string strAttachFile = strTempFolder + ToAttachmentLeafName(attachment.LongFileName);
                                                                    attachment.Save(strAttachFile);
                                                                    lstTempFiles.Add(strAttachFile);
                                                                    NotesEmbeddedObject embedded = richTextItem.EmbedObject(EMBED_TYPE.EMBED_ATTACHMENT, "", strAttachFile, "AllAttachments");
                                                                }
                                                                catch { }
                                                            }

                                                            // The memo is saved and filed under the cleaned tree
                                                            // path, like contacts and events.
                                                            DominoDoc.Save(true, true, false);
                                                            DominoDoc.PutInFolder(strCurrentFolder, true);

                                                            // Attachment copies are deleted one by one, each
                                                            // error ignored, and the NotesTemp folder itself is
                                                            // then removed.
                                                            foreach (string strFile in lstTempFiles)
                                                            {
                                                                try
                                                                {
                                                                    File.Delete(strFile);
                                                                }
                                                                catch { }
                                                            }
                                                            // Deleting NotesTemp recursively also removes the
                                                            // resource copies dropped from the list earlier.
                                                            try
                                                            {
                                                                string strTempDirectory = Path.GetTempPath() + "NotesTemp";
                                                                Directory.Delete(strTempDirectory, true);
                                                            }
                                                            catch { }
                                                        }
                                                        catch { }
                                                        // The staged MSG and HTML are removed outside the
                                                        // inner try, so a failure in the Notes calls still
                                                        // clears them. An error deleting them is caught by
                                                        // the branch's outer try.
                                                        File.Delete(fileWholeHtml);
                                                        File.Delete(fileWhole);
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                        else if (iSavingType == 11)
                                        {
                                            try
                                            {
                                                // Server upload picks by folder icon. Contact
                                                // folders create a contact, calendar folders create
                                                // an appointment in cFolder, and all others append
                                                // the message to cFolder.
                                                if (treeNode.ImageIndex == 3)
                                                {
                                                    MapiContact maContact1 = (MapiContact)maMsg.ToMapiMessageItem();
                                                    var contactId = Client.CreateContact(maContact1);
                                                }
                                                else if (treeNode.ImageIndex == 2)
                                                {
                                                    // A calendar item is turned into a MapiCalendar,
                                                    // written to a temporary ICS file and loaded back as
                                                    // an Appointment, the type CreateAppointment takes.
                                                    MapiCalendar maApp = (MapiCalendar)maMsg.ToMapiMessageItem();

                                                    string strTempPath = Path.GetTempPath();
                                                    // The temp file name is fixed, so each appointment
                                                    // reuses it. It is deleted first so that Save starts
                                                    // from an empty slot.
                                                    strTempPath = strTempPath + "OST_Repair_Wizard_" + ".vcs";

                                                    if (File.Exists(strTempPath))
                                                        File.Delete(strTempPath);

                                                    maApp.Save(strTempPath, Aspose.Email.Calendar.AppointmentSaveFormat.Ics);

                                                    // Loading from the ICS file gives the Appointment
                                                    // passed to the server, built from the whole MAPI
                                                    // calendar.
                                                    var appointment = Aspose.Email.Calendar.Appointment.Load(strTempPath);

                                                    var appointmentId = Client.CreateAppointment(appointment, cFolder.Uri);
                                                }
                                                else
                                                {
                                                    // Non-calendar, non-contact folders append the mail
                                                    // form to the server folder made for this node.
                                                    Client.AppendMessage(cFolder.Uri, mm);
                                                }
                                            }
                                            catch { }
                                        }
                                        else if (iSavingType == 12)
                                        {
                                            // Type 12 writes into the stream opened for this
                                            // folder's path before the loop, after any messages
                                            // already in the file.
                                            mboxrdWriter.WriteMessage(mm);
                                        }
                                    }
                                }
                                catch { }
                                // The staged file is removed after each item that reaches this
                                // point, so during the loop the staging folder normally holds at
                                // most one item.
                                try
                                {
                                    if (File.Exists(strTempMapiFileName))
                                        File.Delete(strTempMapiFileName);
                                }
                                catch { }
                            }
                            catch { }
                        }
                        #endregion

                        // Writers are released after the loop. Type 4 disposes its per-folder
                        // writer. Type 12 closes the stream, then disposes the writer, and nulls
                        // both.
                        if (iSavingType == 4 && mboxrdWriter != null)
                            mboxrdWriter.Dispose();
                        else if (iSavingType == 12 && mboxrdWriter != null)
                        {
                            // Both objects are nulled after release, so no later step in this call
                            // uses a closed stream.
                            if (outputFileStream != null)
                            {
                                outputFileStream.Close();
                                outputFileStream = null;
                            }
                            if (mboxrdWriter != null)
                            {
                                mboxrdWriter.Dispose();
                                mboxrdWriter = null;
                            }
                        }
                    }
                    // A type 12 folder with no items read still opened its mbox file: close it too.
                    else if (iSavingType == 12 && outputFileStream != null)
                        outputFileStream.Close();
                }

                try
                {
                    // The child count is read once. Children are processed after this node's
                    // items, in tree order, each with this node's extended paths and target
                    // folder.
                    int cnt = treeNode.Nodes.Count;

                    for (int nodeCount = 0; nodeCount < cnt; nodeCount++)
                    {
                        try
                        {
                            // CancelRequested is checked before each child, so a cancel stops the
                            // walk at the next folder boundary as well as inside item loops.
                            if (CancelRequested)
                            {
                                break;
                            }

                            // Paths and the target folder are passed by value, so a child's
                            // changes never reach its siblings. A failing child is skipped and the
                            // next one still runs.
                            ReadFolderStructureAdvance(iSavingType, treeNode.Nodes[nodeCount], pst, folderInfo_Write, folderPath, strTreePath, strCurrentFolder, parentOffice365Folder, strSourceFile);
                        }
                        catch { }
                    }
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Reduces an attachment or resource name to its last path segment so the saved file lands
        /// directly in the chosen folder. Null and empty names are returned unchanged.
        /// </summary>
        private static string ToAttachmentLeafName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            // Backslash, slash and colon all count as separators, so 'C:\x\a.pdf', 'dir/a.pdf' and
            // 'C:a.pdf' all give 'a.pdf'.
            int pos = name.LastIndexOfAny(new char[] { '\\', '/', ':' });
            if (pos != -1)
                name = name.Substring(pos + 1);
            // A result made only of dots and spaces becomes '_'. For example, '..\..' leaves '..'
            // after the cut, which trims to nothing and is returned as '_'.
            if (name.Trim('.', ' ').Length == 0)
                name = "_";
            return name;
        }
    }
}

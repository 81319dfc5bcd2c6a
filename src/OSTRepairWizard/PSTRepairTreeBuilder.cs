/*
 * Builds the Windows Forms folder tree for a PST/OST file held by a shared PSTRepairReader, and
 * totals the items it places in the tree. BuildTree is the entry point. It names a root node,
 * walks the real folder hierarchy recursively with the 32- or 64-bit Children method, and then
 * adds numbered "Folder N" nodes for descriptor tables that the walk did not record. Last, it
 * appends "Lost" nodes for item identifiers reported by PSTRepairLostItemsFinder, and marks every
 * node checked. The repeat list carries state between the walk and the table pass, and emailsCount
 * accumulates across all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace OSTRepairWizard
{
    /// <summary>
    /// Turns the reader's descriptor tables into PSTRepairCustomTreeNode objects. Each node carries
    /// a PSTRepairTreeItem, an item type, a label with the item count in parentheses, and an
    /// ImageIndex picked by folder name and item type. Its private builders are reached only
    /// through BuildTree.
    /// </summary>
    public class PSTRepairTreeBuilder
    {
        /// <summary>
        /// Root of the tree being built. It is assigned only inside BuildTree, when a descriptor
        /// table exists and PstType is one of the two handled widths. The Lost nodes and the final
        /// expand and check steps all hang off it.
        /// </summary>
        PSTRepairCustomTreeNode objRootNode;
        /// <summary>
        /// Reader shared by every helper. It is passed by ref into each PSTRepairTreeItem and
        /// PSTRepairMessageItems call, so every step reads from the same object.
        /// </summary>
        public PSTRepairReader PstObj = null;
        /// <summary>
        /// Running total of items counted into node labels. Every folder, numbered table and Lost
        /// node adds to it. BuildTree never resets it, so calling BuildTree a second time on the
        /// same builder keeps adding to the earlier total.
        /// </summary>
        public int emailsCount = 0;
        /// <summary>
        /// Identifiers of folders already placed by the Children walk. The Tree pass skips any
        /// descriptor table key found here. BuildTree creates a new list at the start of each
        /// build, but only when a descriptor table exists.
        /// </summary>
        List<long> repeat = null;

        /// <summary>Initializes a new instance of the <see cref="PSTRepairTreeBuilder"/> class.</summary>
        /// <param name="pstObj">The PST object.</param>
        public PSTRepairTreeBuilder(ref PSTRepairReader pstObj)
        {
            // Keeps the reference only. No reading happens until BuildTree runs.
            PstObj = pstObj;
        }

        #region Methods

        #region Build `32Bit Tree

        /// <summary>
        /// Build 32bit tree.
        /// </summary>
        /// <param name="subNode">The node that receives the folders.</param>
        private void Build32BitTree(PSTRepairCustomTreeNode subNode)
        {
            // Copies the outer table's keys to a list so they can be walked by index. Each key
            // maps to an inner SortedDictionary of descriptors.
            List<int> lstDescriptoritems = new List<int>(PstObj._32Bit_DescriptorItems.Keys);
            int counter = 0;

            for (int lstcnt = 0; lstcnt < lstDescriptoritems.Count; lstcnt++)
            {
                // Skips tables whose key equals a folder identifier that Build32BitChildren has
                // already placed. The int key widens to long for the comparison against repeat.
                if (!repeat.Contains(lstDescriptoritems[lstcnt]))
                {
                    SortedDictionary<int, _32Bit_DescriptorItem> objDescriptor = new SortedDictionary<int, _32Bit_DescriptorItem>();
                    // The empty dictionary created above is replaced by TryGetValue's out value.
                    // The block runs only for keys that are still present.
                    if (PstObj._32Bit_DescriptorItems.TryGetValue(lstDescriptoritems[lstcnt], out objDescriptor))
                    {
                        // Keeps only the offsets of descriptors in this table whose keys fall
                        // inside the message range. A table with none of them produces no node.
                        List<long> lstBlockOffsets = GetMessageItemRelatedIdentifier(objDescriptor);
                        if (lstBlockOffsets.Count > 0)
                        {
                            #region New Code
                            PSTRepairTreeItem pstTreeItem = new PSTRepairTreeItem(lstBlockOffsets, ref PstObj);
                            // GetPSTFolderType reads the pooled items and returns their type. It
                            // also writes pstTreeItem.MessageCount, which the check further down
                            // depends on, so this call must stay before that check.
                            PSTRepairCustomTreeNode folderNode = new PSTRepairCustomTreeNode("", pstTreeItem, GetPSTFolderType(pstTreeItem));

                            try
                            {
                                // The status line shows the node's text before it is replaced by
                                // the "Folder N" label below.
                                string createStatus = "Creating " + folderNode.Text + " Folder ...";
                                MainWindow._MainWindowForm.DisplayStatus(createStatus);

                                // Picks the icon from the first branch that matches. Name tests
                                // use lowercased, trimmed text and come before most type tests, so
                                // a contact-typed folder named "Deleted Items" gets 3, not 8.
                                if (folderNode.Text.ToLower().Trim().Contains("contact cards") || folderNode.Text.ToLower().Trim().Contains("contact list") ||
                                    folderNode.Text.ToLower().Trim().Contains("contacts") || folderNode.Text.ToLower().Trim().Contains("touch contacts") || (folderNode.itemsType == PSTRepairItemType.Contact))
                                {
                                    folderNode.ImageIndex = 3;
                                }
                                else if (folderNode.Text.ToLower().Trim().Contains("activetoday") || folderNode.Text.ToLower().Trim().Contains("ternin") || (folderNode.itemsType == PSTRepairItemType.Appointment))
                                {
                                    folderNode.ImageIndex = 2;
                                }
                                else if (folderNode.itemsType == PSTRepairItemType.Task)
                                {
                                    // The Task type is tested before the outbox, drafts, deleted,
                                    // lost-and-found and inbox name tests. A task folder named
                                    // "Outbox" therefore gets 18, not 4.
                                    folderNode.ImageIndex = 18;
                                }
                                else if (folderNode.Text.ToLower().Trim().Contains("outbox"))
                                {
                                    folderNode.ImageIndex = 4;
                                }
                                else if (folderNode.Text.ToLower().Trim().Contains("drafts"))
                                {
                                    folderNode.ImageIndex = 5;
                                }
                                else if (folderNode.Text.ToLower().Trim().Contains("deleted items"))
                                {
                                    folderNode.ImageIndex = 8;
                                }
                                else if (folderNode.Text.ToLower().Trim().Contains("lostandfound"))
                                {
                                    folderNode.ImageIndex = 17;
                                }
                                else if (folderNode.Text.ToLower().Trim().Contains("inbox"))
                                {
                                    folderNode.ImageIndex = 13;
                                }
                                else if (folderNode.itemsType == PSTRepairItemType.Email) {
                                    folderNode.ImageIndex = 8;
                                }
                                else
                                {
                                    folderNode.ImageIndex = 6;
                                }
                            }
                            catch { }
                            #endregion

                            // Only tables that yielded at least one readable item get a node, and
                            // only those add to emailsCount.
                            if (pstTreeItem.MessageCount > 0)
                            {
                                // The post-increment numbers only the nodes that are actually
                                // added. Tables yielding 12 and then 3 items give "Folder 0 (12)"
                                // and "Folder 1 (3)", and skipped tables use up no number.
                                folderNode.Text = "Folder " + counter++ + " (" + pstTreeItem.MessageCount + ")";
                                subNode.Nodes.Add(folderNode);
                                emailsCount += pstTreeItem.MessageCount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursively mirrors the folder hierarchy under subNode. For each child folder it reads
        /// the items, sets MessageCount, chooses the type and icon, recurses into subfolders, and
        /// adds the node only when it has items or child items. Each added folder's identifier is
        /// recorded in repeat.
        /// </summary>
        private void Build32BitChildren(PSTRepairCustomTreeNode subNode, PSTRepairTreeItem node)
        {
            // A null or empty child list returns without adding anything, which ends the
            // recursion.
            List<PSTRepairTreeItem> subNodes = node.GetChildrenFolders(ref PstObj);
            if (subNodes != null && subNodes.Count > 0)
            {
                for (int k = 0; k < subNodes.Count; k++)
                {
                    PSTRepairTreeItem childSubNode = subNodes[k];
                    string name = childSubNode.GetFolderItemName(ref PstObj);

                    string createStatus = "Creating " + name + " Folder ...";
                    MainWindow._MainWindowForm.DisplayStatus(createStatus);

                    // The items are read once here, and the result feeds both the node type and
                    // MessageCount. The 64- and 32-bit branches do the same thing. For any other
                    // PstType nothing is read, and EmailItems is left as the constructor set it.
                    PSTRepairMessageItems objItems = new PSTRepairMessageItems(ref PstObj, childSubNode);
                    if (PstObj._32Bit_DescriptorItems != null || PstObj._64Bit_DescriptorItems != null)
                    {
                        if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                        {
                            // An Identifier of 0 reads from the item's LostEmailIdentifiers list.
                            // Any other value is cast to int and read as one folder identifier.
                            if (childSubNode.Identifier == 0)
                            {
                                objItems.ReadEmailItems(childSubNode.LostEmailIdentifiers);
                            }
                            else
                            {
                                objItems.ReadEmailItems((int)childSubNode.Identifier);
                            }
                        }
                        else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                        {
                            if (childSubNode.Identifier == 0)
                            {
                                objItems.ReadEmailItems(childSubNode.LostEmailIdentifiers);
                            }
                            else
                            {
                                objItems.ReadEmailItems((int)childSubNode.Identifier);
                            }
                        }
                    }

                    // Stays None when nothing was read or the folder holds no items.
                    // GetPSTAllObjectType is consulted only when at least one item exists.
                    PSTRepairItemType itemType = PSTRepairItemType.None;
                    if (objItems.EmailItems != null)
                    {
                        if (objItems.EmailItems.Count > 0)
                        {
                            itemType = objItems.GetPSTAllObjectType();
                        }
                    }

                    if (objItems.EmailItems != null)
                    {
                        // MessageCount is overwritten only when EmailItems is not null. Otherwise
                        // it keeps its earlier value, which the label and the add test below then
                        // use.
                        childSubNode.MessageCount = objItems.EmailItems.Count;
                    }
                    PSTRepairCustomTreeNode child = new PSTRepairCustomTreeNode(name, childSubNode, itemType);

                    #region New Code

                    try
                    {
                        // Same first-match icon chain as in Build32BitTree, applied to the real
                        // folder name.
                        if (child.Text.ToLower().Trim().Contains("contact cards") || child.Text.ToLower().Trim().Contains("contact list") ||
                            child.Text.ToLower().Trim().Contains("contacts") || child.Text.ToLower().Trim().Contains("touch contacts") || (child.itemsType == PSTRepairItemType.Contact))
                        {
                            child.ImageIndex = 3;
                        }
                        else if (child.Text.ToLower().Trim().Contains("activetoday") || child.Text.ToLower().Trim().Contains("ternin") || (child.itemsType == PSTRepairItemType.Appointment))
                        {
                            child.ImageIndex = 2;
                        }
                        else if (child.itemsType == PSTRepairItemType.Task)
                        {
                            child.ImageIndex = 18;
                        }
                        else if (child.Text.ToLower().Trim().Contains("outbox"))
                        {
                            child.ImageIndex = 4;
                        }
                        else if (child.Text.ToLower().Trim().Contains("drafts"))
                        {
                            child.ImageIndex = 5;
                        }
                        else if (child.Text.ToLower().Trim().Contains("deleted items"))
                        {
                            child.ImageIndex = 8;
                        }
                        else if (child.Text.ToLower().Trim().Contains("lostandfound"))
                        {
                            child.ImageIndex = 17;
                        }
                        else if (child.Text.ToLower().Trim().Contains("inbox"))
                        {
                            child.ImageIndex = 13;
                        }
                        else if (child.itemsType == PSTRepairItemType.Email)
                        {
                            child.ImageIndex = 8;
                        }
                        else
                        {
                            child.ImageIndex = 6;
                        }
                    }
                    catch { }

                    #endregion

                    List<_32Bit_DescriptorItem> lstFoldersOffset = childSubNode.Get32BitSubFolders(ref PstObj);
                    // Folders with items get the count appended, for example "Inbox (5)". Folders
                    // with zero items keep their plain name and add nothing to emailsCount.
                    if (childSubNode.MessageCount > 0)
                    {
                        child.Text = name + " (" + childSubNode.MessageCount + ")";
                        emailsCount += childSubNode.MessageCount;
                    }

                    // The recursion runs before this node is attached to subNode, so each child's
                    // subtree is complete by the time the child is added.
                    int chldCount = childSubNode.Get32BitChildItems(ref PstObj).Count;
                    if (chldCount > 0)
                    {
                        Build32BitChildren(child, childSubNode);
                    }

                    // A folder with zero items and zero child items, or one with empty text, is
                    // dropped. Its identifier stays out of repeat, so Build32BitTree does not skip
                    // on it.
                    if ((childSubNode.MessageCount > 0 || chldCount > 0) && child.Text != "")
                    {
                        repeat.Add(childSubNode.Identifier);
                        subNode.Nodes.Add(child);
                    }
                }
            }

            return;
        }

        #endregion

        #region Build `64Bit Tree

        /// <summary>
        /// Build 64bit tree.
        /// </summary>
        /// <param name="subNode">The node that receives the folders.</param>
        private void Build64BitTree(PSTRepairCustomTreeNode subNode)
        {
            // Same pass as Build32BitTree, but over the 64-bit table with long keys. Keys are
            // compared against repeat directly, with no widening.
            List<long> lstDescriptoritems = new List<long>(PstObj._64Bit_DescriptorItems.Keys);
            int counter = 0;

            for (int lstcnt = 0; lstcnt < lstDescriptoritems.Count; lstcnt++)
            {
                if (!repeat.Contains(lstDescriptoritems[lstcnt]))
                {
                    SortedDictionary<long, _64Bit_DescriptorItem> objDescriptor = new SortedDictionary<long, _64Bit_DescriptorItem>();
                    if (PstObj._64Bit_DescriptorItems.TryGetValue(lstDescriptoritems[lstcnt], out objDescriptor))
                    {
                        // Picks the 64-bit overload, which uses the same exclusive key range as
                        // the 32-bit one.
                        List<long> lstBlockOffsets = GetMessageItemRelatedIdentifier(objDescriptor);
                        if (lstBlockOffsets.Count > 0)
                        {
                            #region New Code
                            PSTRepairTreeItem pstTreeItem = new PSTRepairTreeItem(lstBlockOffsets, ref PstObj);
                            // As in the 32-bit pass, this call sets pstTreeItem.MessageCount,
                            // which the count check further down depends on.
                            PSTRepairCustomTreeNode folderNode = new PSTRepairCustomTreeNode("", pstTreeItem, GetPSTFolderType(pstTreeItem));

                            try
                            {
                                string createStatus = "Creating " + folderNode.Text + " Folder ...";
                                MainWindow._MainWindowForm.DisplayStatus(createStatus);

                                if (folderNode.Text.ToLower().Trim().Contains("contact cards") || folderNode.Text.ToLower().Trim().Contains("contact list") ||
                                    folderNode.Text.ToLower().Trim().Contains("contacts") || folderNode.Text.ToLower().Trim().Contains("touch contacts") || (folderNode.itemsType == PSTRepairItemType.Contact))
                                {
                                    folderNode.ImageIndex = 3;
                                }
                                else if (folderNode.Text.ToLower().Trim().Contains("activetoday") || folderNode.Text.ToLower().Trim().Contains("ternin") || (folderNode.itemsType == PSTRepairItemType.Appointment))
                                {
                                    folderNode.ImageIndex = 2;
                                }
                                else if (folderNode.itemsType == PSTRepairItemType.Task)
                                {
                                    folderNode.ImageIndex = 18;
                                }
                                else if (folderNode.Text.ToLower().Trim().Contains("outbox"))
                                {
                                    folderNode.ImageIndex = 4;
                                }
                                else if (folderNode.Text.ToLower().Trim().Contains("drafts"))
                                {
                                    folderNode.ImageIndex = 5;
                                }
                                else if (folderNode.Text.ToLower().Trim().Contains("deleted items"))
                                {
                                    folderNode.ImageIndex = 8;
                                }
                                else if (folderNode.Text.ToLower().Trim().Contains("lostandfound"))
                                {
                                    folderNode.ImageIndex = 17;
                                }
                                else if (folderNode.Text.ToLower().Trim().Contains("inbox"))
                                {
                                    folderNode.ImageIndex = 13;
                                }
                                else if (folderNode.itemsType == PSTRepairItemType.Email) {
                                    folderNode.ImageIndex = 8;
                                }
                                else
                                {
                                    folderNode.ImageIndex = 6;
                                }
                            }
                            catch { }
                            #endregion

                            if (pstTreeItem.MessageCount > 0)
                            {
                                // Numbering works as in Build32BitTree. Because the 32-bit and
                                // 64-bit passes never both run in one build, each build starts
                                // again at "Folder 0".
                                folderNode.Text = "Folder " + counter++ + " (" + pstTreeItem.MessageCount + ")";
                                subNode.Nodes.Add(folderNode);
                                emailsCount += pstTreeItem.MessageCount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 64-bit counterpart of Build32BitChildren. Unlike it, this method adds every child folder
        /// and records every identifier in repeat, whatever its item count.
        /// </summary>
        private void Build64BitChildren(PSTRepairCustomTreeNode subNode, PSTRepairTreeItem node)
        {
            List<PSTRepairTreeItem> subNodes = node.GetChildrenFolders(ref PstObj);
            if (subNodes != null && subNodes.Count > 0)
            {
                for (int k = 0; k < subNodes.Count; k++)
                {
                    PSTRepairTreeItem childSubNode = subNodes[k];
                    string name = childSubNode.GetFolderItemName(ref PstObj);

                    string createStatus = "Creating " + name + " Folder ...";
                    MainWindow._MainWindowForm.DisplayStatus(createStatus);

                    #region New Code

                    // Reads items, type and MessageCount exactly as Build32BitChildren does, but
                    // before the icon chain rather than around it.
                    PSTRepairItemType itemType = PSTRepairItemType.None;
                    PSTRepairMessageItems objItems = new PSTRepairMessageItems(ref PstObj, childSubNode);
                    if (PstObj._32Bit_DescriptorItems != null || PstObj._64Bit_DescriptorItems != null)
                    {
                        if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                        {
                            // An Identifier of 0 reads the LostEmailIdentifiers list. Any other
                            // value is cast to int and read as one identifier.
                            if (childSubNode.Identifier == 0)
                            {
                                objItems.ReadEmailItems(childSubNode.LostEmailIdentifiers);
                            }
                            else
                            {
                                objItems.ReadEmailItems((int)childSubNode.Identifier);
                            }
                        }
                        else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                        {
                            if (childSubNode.Identifier == 0)
                            {
                                objItems.ReadEmailItems(childSubNode.LostEmailIdentifiers);
                            }
                            else
                            {
                                objItems.ReadEmailItems((int)childSubNode.Identifier);
                            }
                        }
                    }

                    if (objItems.EmailItems != null)
                    {
                        if (objItems.EmailItems.Count > 0)
                        {
                            itemType = objItems.GetPSTAllObjectType();
                        }
                    }

                    if (objItems.EmailItems != null)
                    {
                        // MessageCount is set only when EmailItems is not null, so a null result
                        // keeps the earlier count.
                        childSubNode.MessageCount = objItems.EmailItems.Count;
                    }
                    PSTRepairCustomTreeNode child = new PSTRepairCustomTreeNode(name, childSubNode, itemType);

                    #endregion

                    #region New Code

                    try
                    {
                        // Same first-match icon chain as in the other builders. Name tests win
                        // over the Email type test.
                        if (child.Text.ToLower().Trim().Contains("contact cards") || child.Text.ToLower().Trim().Contains("contact list") ||
                            child.Text.ToLower().Trim().Contains("contacts") || child.Text.ToLower().Trim().Contains("touch contacts") || (child.itemsType == PSTRepairItemType.Contact))
                        {
                            child.ImageIndex = 3;
                        }
                        else if (child.Text.ToLower().Trim().Contains("activetoday") || child.Text.ToLower().Trim().Contains("ternin") || (child.itemsType == PSTRepairItemType.Appointment))
                        {
                            child.ImageIndex = 2;
                        }
                        else if (child.itemsType == PSTRepairItemType.Task)
                        {
                            child.ImageIndex = 18;
                        }
                        else if (child.Text.ToLower().Trim().Contains("outbox"))
                        {
                            child.ImageIndex = 4;
                        }
                        else if (child.Text.ToLower().Trim().Contains("drafts"))
                        {
                            child.ImageIndex = 5;
                        }
                        else if (child.Text.ToLower().Trim().Contains("deleted items"))
                        {
                            child.ImageIndex = 8;
                        }
                        else if (child.Text.ToLower().Trim().Contains("lostandfound"))
                        {
                            child.ImageIndex = 17;
                        }
                        else if (child.Text.ToLower().Trim().Contains("inbox"))
                        {
                            child.ImageIndex = 13;
                        }
                        else if (child.itemsType == PSTRepairItemType.Email)
                        {
                            child.ImageIndex = 8;
                        }
                        else
                        {
                            child.ImageIndex = 6;
                        }
                    }
                    catch { }

                    #endregion

                    List<_64Bit_DescriptorItem> lstFoldersOffset = childSubNode.Get64BitSubFolders(ref PstObj);
                    if (childSubNode.MessageCount > 0)
                    {
                        // Only folders with items get the "(count)" suffix and add to emailsCount.
                        child.Text = name + " (" + childSubNode.MessageCount + ")";
                        emailsCount += childSubNode.MessageCount;
                    }

                    // Child items are counted to decide on recursion. The subtree is built before
                    // this node joins subNode.
                    int chldCount = childSubNode.Get64BitChildItems(ref PstObj).Count;
                    if (chldCount > 0)
                    {
                        Build64BitChildren(child, childSubNode);
                    }

                    // There is no item or child filter here, so empty 64-bit folders still appear
                    // under their plain name, and all of their identifiers go into repeat.
                    repeat.Add(childSubNode.Identifier);
                    subNode.Nodes.Add(child);
                }
            }

            return;
        }

        #endregion

        /// <summary>
        /// Builds the tree.
        /// </summary>
        /// <returns></returns>
        public PSTRepairCustomTreeNode BuildTree()
        {
            // Entry point. It returns the completed, expanded and fully checked root node.
            string createStatus = "Creating PST Root Folder...";
            MainWindow._MainWindowForm.DisplayStatus(createStatus);
            // The folder walk and the numbered-table pass run only when at least one descriptor
            // table exists. The Lost section below runs either way.
            if (PstObj._64Bit_DescriptorItems != null || PstObj._32Bit_DescriptorItems != null)
            {
                // A new list for each build, so identifiers from an earlier build cannot suppress
                // tables in this one.
                repeat = new List<long>();

                PSTRepairMessageItems lostItems = new PSTRepairMessageItems(ref PstObj);
                PSTRepairTreeItem folderPSTTree = null;
                // The root label comes from GetMessageItemName on a PSTRepairMessageItems built
                // without a folder item.
                string pstName = lostItems.GetMessageItemName();

                if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                {
                    this.objRootNode = new PSTRepairCustomTreeNode(pstName, null, PSTRepairItemType.None);
                    // A temporary PSTRepairTreeItem is used only to locate the root folder item
                    // that the walk starts from.
                    folderPSTTree = new PSTRepairTreeItem(ref PstObj).GetRootFolderItem(ref PstObj);
                    // The children walk must come first because it fills repeat, and
                    // Build64BitTree relies on repeat to skip tables already placed.
                    Build64BitChildren(this.objRootNode, folderPSTTree);
                    Build64BitTree(this.objRootNode);
                }
                else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                {
                    this.objRootNode = new PSTRepairCustomTreeNode(pstName, null, PSTRepairItemType.None);
                    folderPSTTree = new PSTRepairTreeItem(ref PstObj).GetRootFolderItem(ref PstObj);
                    // Same order for 32-bit files: fill repeat through the walk, then add the
                    // unplaced tables.
                    Build32BitChildren(this.objRootNode, folderPSTTree);
                    Build32BitTree(this.objRootNode);
                }
            }

            #region New Code

            // PSTRepairTreeItemCounting fills the finder's email, appointment, contact and task
            // identifier lists that the four blocks below consume.
            PSTRepairLostItemsFinder objLostEmails = new PSTRepairLostItemsFinder();
            objLostEmails.PSTTableItemCounting(PstObj);

            // GetMessageIdentifiers always returns a list and never null, so this block runs on
            // every build.
            List<long> lstIdentifiers = GetMessageIdentifiers();
            if (lstIdentifiers != null)
            {
                if (objLostEmails.emailsIdentifiers.Count > 0)
                {
                    // CompareLists combines the finder's email identifiers with all
                    // descriptor-table message offsets. Its result becomes one pooled tree item.
                    List<long> diffList = PSTRepairSaveByteArrayToFile.CompareLists(objLostEmails.emailsIdentifiers, lstIdentifiers);
                    PSTRepairTreeItem objLostMsgItem = new PSTRepairTreeItem(diffList, ref PstObj);
                    PSTRepairCustomTreeNode emailNode = new PSTRepairCustomTreeNode("", objLostMsgItem, PSTRepairItemType.Email);
                    #region New Code

                    try
                    {
                        // Same icon chain as the folder builders. The node is created with the
                        // Email type.
                        if (emailNode.Text.ToLower().Trim().Contains("contact cards") || emailNode.Text.ToLower().Trim().Contains("contact list") ||
                            emailNode.Text.ToLower().Trim().Contains("contacts") || emailNode.Text.ToLower().Trim().Contains("touch contacts") || (emailNode.itemsType == PSTRepairItemType.Contact))
                        {
                            emailNode.ImageIndex = 3;
                        }
                        else if (emailNode.Text.ToLower().Trim().Contains("activetoday") || emailNode.Text.ToLower().Trim().Contains("ternin") || (emailNode.itemsType == PSTRepairItemType.Appointment))
                        {
                            emailNode.ImageIndex = 2;
                        }
                        else if (emailNode.itemsType == PSTRepairItemType.Task)
                        {
                            emailNode.ImageIndex = 18;
                        }
                        else if (emailNode.Text.ToLower().Trim().Contains("outbox"))
                        {
                            emailNode.ImageIndex = 4;
                        }
                        else if (emailNode.Text.ToLower().Trim().Contains("drafts"))
                        {
                            emailNode.ImageIndex = 5;
                        }
                        else if (emailNode.Text.ToLower().Trim().Contains("deleted items"))
                        {
                            emailNode.ImageIndex = 8;
                        }
                        else if (emailNode.Text.ToLower().Trim().Contains("lostandfound"))
                        {
                            emailNode.ImageIndex = 17;
                        }
                        else if (emailNode.Text.ToLower().Trim().Contains("inbox"))
                        {
                            emailNode.ImageIndex = 13;
                        }
                        else if (emailNode.itemsType == PSTRepairItemType.Email)
                        {
                            emailNode.ImageIndex = 8;
                        }
                        else
                        {
                            emailNode.ImageIndex = 6;
                        }
                    }
                    catch { }

                    #endregion

                    // Called only for its side effect of setting objLostMsgItem.MessageCount; the
                    // returned type is discarded. The Lost email node keeps the Email type it was
                    // created with.
                    GetPSTFolderType(objLostMsgItem);
                    // A result with no readable items adds no Lost node. The count check depends
                    // on the call just above.
                    if (objLostMsgItem.MessageCount > 0)
                    {
                        emailNode.treeItem = objLostMsgItem;
                        // Lost nodes are appended after all folder nodes, so they appear last
                        // under the root.
                        emailNode.Text = "Lost Email (" + objLostMsgItem.MessageCount + ")";
                        this.objRootNode.Nodes.Add(emailNode);
                        emailsCount += objLostMsgItem.MessageCount;
                    }
                }
                if (objLostEmails.appointmentIdentifiers.Count > 0)
                {
                    // Same steps for appointments. There is no name-based chain, and the icon is
                    // fixed at 2, the value the chain gives the Appointment type.
                    List<long> diffList = PSTRepairSaveByteArrayToFile.CompareLists(objLostEmails.appointmentIdentifiers, lstIdentifiers);
                    PSTRepairTreeItem objLostMsgItem = new PSTRepairTreeItem(diffList, ref PstObj);
                    PSTRepairCustomTreeNode appointmentNode = new PSTRepairCustomTreeNode("", objLostMsgItem, PSTRepairItemType.Appointment);
                    GetPSTFolderType(objLostMsgItem);
                    if (objLostMsgItem.MessageCount > 0)
                    {
                        appointmentNode.Text = "Lost Calendar (" + objLostMsgItem.MessageCount + ")";
                        appointmentNode.ImageIndex = 2;
                        this.objRootNode.Nodes.Add(appointmentNode);
                        emailsCount += objLostMsgItem.MessageCount;
                    }
                }
                if (objLostEmails.contactsIdentifiers.Count > 0)
                {
                    // Same steps for contacts, with the icon fixed at 3, the value the chain gives
                    // the Contact type.
                    List<long> diffList = PSTRepairSaveByteArrayToFile.CompareLists(objLostEmails.contactsIdentifiers, lstIdentifiers);
                    PSTRepairTreeItem objLostMsgItem = new PSTRepairTreeItem(diffList, ref PstObj);
                    PSTRepairCustomTreeNode contactsNode = new PSTRepairCustomTreeNode("", objLostMsgItem, PSTRepairItemType.Contact);
                    GetPSTFolderType(objLostMsgItem);
                    if (objLostMsgItem.MessageCount > 0)
                    {
                        contactsNode.Text = "Lost Contact (" + objLostMsgItem.MessageCount + ")";
                        contactsNode.ImageIndex = 3;
                        this.objRootNode.Nodes.Add(contactsNode);
                        emailsCount += objLostMsgItem.MessageCount;
                    }
                }
                if (objLostEmails.tasksIdentifiers.Count > 0)
                {
                    // Same steps for tasks, with the icon fixed at 18, the value the chain gives
                    // the Task type.
                    List<long> diffList = PSTRepairSaveByteArrayToFile.CompareLists(objLostEmails.tasksIdentifiers, lstIdentifiers);
                    PSTRepairTreeItem objLostMsgItem = new PSTRepairTreeItem(diffList, ref PstObj);
                    PSTRepairCustomTreeNode tasksNode = new PSTRepairCustomTreeNode("", objLostMsgItem, PSTRepairItemType.Task);
                    GetPSTFolderType(objLostMsgItem);
                    if (objLostMsgItem.MessageCount > 0)
                    {
                        tasksNode.Text = "Lost Task (" + objLostMsgItem.MessageCount + ")";
                        tasksNode.ImageIndex = 18;
                        this.objRootNode.Nodes.Add(tasksNode);
                        emailsCount += objLostMsgItem.MessageCount;
                    }
                }
            }
            // The tree is expanded and then checked throughout, so every folder, numbered table
            // and Lost node starts out checked.
            this.objRootNode.ExpandAll();
            AssignCheckBoxStatus(this.objRootNode);
            return this.objRootNode;

            #endregion
        }

        /// <summary>
        /// Depth-first recursion that sets Checked on this node and on every node below it. Each
        /// child is set once here and again on entry to its own call.
        /// </summary>
        void AssignCheckBoxStatus(PSTRepairCustomTreeNode _rootNode)
        {
            _rootNode.Checked = true;
            foreach (PSTRepairCustomTreeNode subNode in _rootNode.Nodes)
            {
                subNode.Checked = true;
                AssignCheckBoxStatus(subNode);
            }
        }

        #endregion

        #region Get32Bit Message Item Related Identifier

        /// <summary>Gets the message item related identifier.</summary>
        /// <param name="dictDescriptors">The dictionary of 32bit descriptor items.</param>
        /// <returns></returns>
        List<long> GetMessageItemRelatedIdentifier(SortedDictionary<int, _32Bit_DescriptorItem> dictDescriptors)
        {
            // 32-bit overload. It gathers the item offsets of the descriptors in one table whose
            // keys fall strictly between 0x100000 and 0x210000.
            List<int> lstDescriptoritems = new List<int>(dictDescriptors.Keys);
            List<long> lstBlockOffsets = new List<long>();

            for (int lstcnt = 0; lstcnt < lstDescriptoritems.Count; lstcnt++)
            {
                // Both bounds are exclusive. Key 0x100000 is skipped, 0x100001 is kept, and
                // 0x210000 is skipped.
                if (lstDescriptoritems[lstcnt] < 0x210000 && lstDescriptoritems[lstcnt] > 0x100000)
                {
                    _32Bit_DescriptorItem objItem = new _32Bit_DescriptorItem();
                    if (dictDescriptors.TryGetValue(lstDescriptoritems[lstcnt], out objItem))
                    {
                        #region New Code
                        // Stores the descriptor's offsetItemIdentifier, not its key. This list is
                        // what PSTRepairTreeItem is built from.
                        lstBlockOffsets.Add(objItem.offsetItemIdentifier);
                        #endregion
                    }
                }
            }
            // The offsets come out in ascending key order because the source is a
            // SortedDictionary. An empty list means the table holds no items in range.
            return lstBlockOffsets;
        }

        #endregion

        #region Get64Bit Message Item Related Identifier

        /// <summary>Gets the message item related identifier.</summary>
        /// <param name="dictDescriptors">The dictionary of 64bit descriptor items.</param>
        /// <returns></returns>
        List<long> GetMessageItemRelatedIdentifier(SortedDictionary<long, _64Bit_DescriptorItem> dictDescriptors)
        {
            // 64-bit overload with the same exclusive range and output as the 32-bit one, read
            // from long keys.
            List<long> lstDescriptoritems = new List<long>(dictDescriptors.Keys);
            List<long> lstBlockOffsets = new List<long>();

            for (int lstcnt = 0; lstcnt < lstDescriptoritems.Count; lstcnt++)
            {
                if (lstDescriptoritems[lstcnt] < 0x210000L && lstDescriptoritems[lstcnt] > 0x100000L)
                {
                    _64Bit_DescriptorItem objItem = new _64Bit_DescriptorItem();
                    if (dictDescriptors.TryGetValue(lstDescriptoritems[lstcnt], out objItem))
                    {
                        #region New Code
                        lstBlockOffsets.Add(objItem.offsetItemIdentifier);
                        #endregion
                    }
                }
            }
            return lstBlockOffsets;
        }

        #endregion

        #region Get Message Identifiers

        /// <summary>Collects the offsets of all message items held in the descriptor tables.</summary>
        /// <returns></returns>
        List<long> GetMessageIdentifiers()
        {
            // Collects item offsets from every inner table of the active width for comparison with
            // the Lost identifiers. It filters on each descriptor's identifier field rather than
            // the dictionary key, and keeps duplicates.
            List<long> lstIdentifiers = new List<long>();

            // Chosen by the static PstType. Any other value returns an empty list.
            if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
            {
                foreach (SortedDictionary<int, _32Bit_DescriptorItem> objDescriptor in PstObj._32Bit_DescriptorItems.Values)
                {
                    foreach (_32Bit_DescriptorItem objItem in objDescriptor.Values)
                    {
                        // The range is exclusive at both ends, as in
                        // GetMessageItemRelatedIdentifier.
                        if (objItem.identifier < 0x210000 && objItem.identifier > 0x100000)
                        {
                            lstIdentifiers.Add(objItem.offsetItemIdentifier);
                        }
                    }
                }
            }
            else if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
            {
                foreach (SortedDictionary<long, _64Bit_DescriptorItem> objDescriptor in PstObj._64Bit_DescriptorItems.Values)
                {
                    foreach (_64Bit_DescriptorItem objItem in objDescriptor.Values)
                    {
                        if (objItem.identifier < 0x210000 && objItem.identifier > 0x100000)
                        {
                            lstIdentifiers.Add(objItem.offsetItemIdentifier);
                        }
                    }
                }
            }

            return lstIdentifiers;
        }

        #endregion

        #region Get Folder Type

        /// <summary>
        /// Reads the items behind a tree item and returns their combined type, or None when nothing
        /// is read. As a side effect it sets value.MessageCount, which callers check right
        /// afterwards.
        /// </summary>
        PSTRepairItemType GetPSTFolderType(PSTRepairTreeItem value)
        {
            PSTRepairItemType pstType = PSTRepairItemType.None;

            #region New Code

            // The PSTRepairMessageItems instance is scoped to this call and is used only for its
            // EmailItems count and type.
            PSTRepairMessageItems lostItems = new PSTRepairMessageItems(ref PstObj, value);

            #region For EMail Items

            if (PstObj._32Bit_DescriptorItems != null || PstObj._64Bit_DescriptorItems != null)
            {
                if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
                {
                    // An Identifier of 0 reads the pooled LostEmailIdentifiers. This is the case
                    // for tree items built from offset lists in the numbered and Lost paths.
                    if (value.Identifier == 0)
                    {
                        lostItems.ReadEmailItems(value.LostEmailIdentifiers);
                    }
                    else
                    {
                        lostItems.ReadEmailItems((int)value.Identifier);
                    }
                }
                else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
                {
                    if (value.Identifier == 0)
                    {
                        lostItems.ReadEmailItems(value.LostEmailIdentifiers);
                    }
                    else
                    {
                        lostItems.ReadEmailItems((int)value.Identifier);
                    }
                }
            }

            #endregion

            if (lostItems.EmailItems != null)
            {
                if (lostItems.EmailItems.Count > 0)
                {
                    // The type is asked for only when at least one item was read. Otherwise None
                    // is returned.
                    pstType = lostItems.GetPSTAllObjectType();
                }
            }

            if (lostItems.EmailItems != null)
            {
                // MessageCount changes only when EmailItems is not null, so a null result leaves
                // the earlier value in place.
                value.MessageCount = lostItems.EmailItems.Count;
            }

            #endregion

            return pstType;
        }
        #endregion
    }
}

using System.Windows.Forms;



namespace OSTRepairWizard
{
    /// <summary>
    /// Tree node that also carries the folder tree item and item type it stands for, so selection
    /// handlers can reach them.
    /// </summary>
    public class PSTRepairCustomTreeNode : TreeNode
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="name">string value</param>
        /// <param name="treeItem">treeview item of pst</param>
        /// <param name="itemsType">item type</param>
        public PSTRepairCustomTreeNode(string name, PSTRepairTreeItem treeItem, PSTRepairItemType itemsType)
            : base(name)
        {
            this.treeItem = treeItem;
            this.itemsType = itemsType;
        }

        /// <summary>
        /// Method to return Email count
        /// </summary>
        /// <returns>integer</returns>
        public int GetEmailCount()
        {
            // A node created without a tree item reports zero messages instead of throwing.
            return treeItem == null ? 0 : treeItem.MessageCount;
        }

        public PSTRepairTreeItem treeItem;
        public PSTRepairItemType itemsType;
    }
}

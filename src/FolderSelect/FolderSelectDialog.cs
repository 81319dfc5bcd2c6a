using System;
using System.Windows.Forms;

namespace FolderSelect
{
    /// <summary>
    /// Folder picker on the framework's FolderBrowserDialog. FileName holds the chosen folder.
    /// </summary>
    public class FolderSelectDialog
    {
        private FolderBrowserDialog _dialog = new FolderBrowserDialog();

        public string FileName
        {
            get { return _dialog.SelectedPath; }
        }

        /// <summary>
        /// Shows the dialog owned by the window with the given handle; true when a folder was
        /// chosen.
        /// </summary>
        public bool ShowDialog(IntPtr hWndOwner)
        {
            return _dialog.ShowDialog(new WindowWrapper(hWndOwner)) == DialogResult.OK;
        }
    }
}

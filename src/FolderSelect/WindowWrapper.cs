using System;
using System.Windows.Forms;

namespace FolderSelect
{
    /// <summary>
    /// Handle wrapper for setting the owning window of a OSTRepairWizard.FolderSelectDialog
    /// dialog box.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        /// <summary>
        /// Stores the handle unchanged; this wrapper never creates or releases the window it points
        /// to.
        /// </summary>
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}

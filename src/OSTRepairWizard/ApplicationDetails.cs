/*
 * Holds the application's shared string values: a default file extension, further extension and
 * name strings, and user-facing texts for completion, stopping, renamed items, a running process
 * and exit confirmation.
 */
namespace OSTRepairWizard
{
    /// <summary>
    /// Fixed names and messages of the application.
    /// </summary>
    public static class ApplicationDetails
    {
        /// <summary>
        /// These are public static fields, not constants, so any code can reassign them and every
        /// later reader sees the new value.
        /// </summary>
        public static string DefaultFileExtension = "ost";
        public static string StrTempPathExtension = "OSTRepairWizard";
        public static string StrRestoreExtensionAdvance = "sbd";
        public static string strProcessName = "ostrepairwizard";
        public static string strTrue = "True";
        public static string strOutlookEMails = "OutlookEMails";
        public static string avenutoolBatchexe = string.Empty;
        public static string strBackupCompleted = "Process completed.";
        public static string StrAcceptPathSelection = "Process stopped.";
        public static string strRecoveryEmailsText = "Some items were saved under new names.";
        public static string strProcessRunning = "A process is running. Please wait until it ends.";
        public static string strExitConfirmation = "Do you want to exit?";
    }
}

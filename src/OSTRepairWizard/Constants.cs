/*
 * Holds process-wide settings and helpers for reading mailbox files: read-block and sector sizes,
 * status-line pieces, message-class and HTML marker strings, and UI colors. It also has static
 * helpers that clean text, turn text into usable file names and show exception traces. Every
 * member is static, so a value changed at runtime is seen by every caller.
 */
using System;
using System.IO;

namespace OSTRepairWizard
{
    public class Constants
    {
        /// <summary>
        /// 1048576 * 4 = 4194304 bytes, so each disk read covers 4 MiB.
        /// </summary>
        public const int diskReadBlockSize = 1048576 * 4;
        public static int sectorSize = 512;
        public static int dbxPreBytesLen = 48;
        /// <summary>
        /// 48 + 512 gives 560 bytes. Static initializers run in textual order, so sectorSize and
        /// dbxPreBytesLen must stay declared above this line, or they read as zero here.
        /// </summary>
        public static int dbxSectorSize = dbxPreBytesLen + sectorSize;
        /// <summary>
        /// Gates ShowExceptionMessage; while false, exceptions passed there produce no output.
        /// </summary>
        private static bool debugEnabled = false;
        public static String del = "Hellothere";
        public static bool Storagefile = true;
        /// <summary>
        /// Kind of mailbox file being read; only PST files are handled.
        /// </summary>
        public static PSTRepairOutlookFileTypes FileType = PSTRepairOutlookFileTypes.PST;
        /// <summary>
        /// Parts of the status line shown while a file is searched, e.g.
        /// "Searching 4194304 / 10485760 bytes".
        /// </summary>
        public const string CONS_SearchPSTStatus = "Searching ";
        public const string CONS_EmptySpace = " ";
        public const string CONS_SignOf = "/";
        public const string CONS_DataSearchinFile = "bytes";
        /// <summary>
        /// Message classes (property 0x1A) that decide an item's kind.
        /// </summary>
        public const string messageClass_Email = "IPM.Note";
        public const string messageClass_Email2 = "IPM.Post";
        public const string messageClass_Contact = "IPM.Contact";
        public const string messageClass_Contact2 = "IPM.DistList";
        public const string messageClass_Task = "IPM.Task";
        public const string messageClass_Appointment = "IPM.Appointment";
        public const string messageClass_Activity = "IPM.Activity";
        /// <summary>
        /// Lower-case markers searched for in an HTML body wrapped in RTF.
        /// </summary>
        public const string htmlElement = "<html";
        public const string bodyElement = "<body";
        public const string table = "<table";
        public const string tr = "<tr";
        public const string StyleElement = "<style";
        public const string stylesheet = "</style";
        public static System.Drawing.Color SelectedColor = System.Drawing.Color.FromArgb(255, 140, 198, 255);
        public static System.Drawing.Color WhiteColor = System.Drawing.Color.White;

        /// <summary>
        /// Keeps only characters from space through 'z' (0x20 to 0x7A), which drops control
        /// characters, braces, '|', '~' and all non-ASCII text. Null or empty input returns "".
        /// Example: "Ab{c}?\n" becomes "Abc".
        /// </summary>
        public static string _ClearUnwantedString(String s)
        {
            string result = "";
            if (!String.IsNullOrEmpty(s))
            {
                if (result != null)
                {
                    for (int i = 0; i < s.Length; i++)
                    {
                        char c = s[i];
                        if ((c >= ' ') && (c <= 'z'))
                        {
                            if (c != '\0')
                            {
                                result += c;
                            }
                        }
                    }
                }
            }
            // '?' falls inside the kept range, so it is stripped separately here; "a?b" becomes
            // "ab".
            result = result.Replace("?", "");
            return result;
        }

        /// <summary>
        /// Replaces each invalid file-name character with a space, so the length is unchanged;
        /// "a:b" becomes "a b".
        /// </summary>
        public static String FormatFileName(String fileName)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalidChars.Length; ++i)
			{
			      fileName = fileName.Replace(invalidChars[i], ' '); 
			}
            return fileName;
        }

        /// <summary>
        /// Shows only the stack trace, without the message.
        /// </summary>
        public static void ShowExceptionMessage(Exception ex) {
            if (debugEnabled)
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(ex.StackTrace);
            }
        }
    }
}

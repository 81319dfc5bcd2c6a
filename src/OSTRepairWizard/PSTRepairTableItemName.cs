using System;
using System.Text;

namespace OSTRepairWizard
{
    /// <summary>
    /// Turns the value bytes of a table entry into text according to its MAPI property type.
    /// </summary>
    public class PSTRepairTableItemName
    {
        public PSTRepairTableItemName()
        {
        }

        /// <summary>
        /// 0x1F values are UTF-16LE, 0x1E values are ANSI, and binary (0x102) or any other type is
        /// read as ANSI text too. Trailing NULs are trimmed; null data gives null.
        /// </summary>
        /// <param name="tableData">Value bytes of the entry</param>
        /// <param name="mapiType">Property type of the entry</param>
        /// <returns>The value as text</returns>
        public static string GetTableItemName(byte[] tableData, int mapiType)
        {
            if (tableData == null)
                return null;

            string text;
            if (mapiType == 0x1F)
            {
                // An odd length leaves a last half character, which is dropped.
                text = Encoding.Unicode.GetString(tableData, 0, tableData.Length - (tableData.Length % 2));
            }
            else
            {
                text = Encoding.Default.GetString(tableData);
            }
            return text.TrimEnd('\0');
        }
    }
}

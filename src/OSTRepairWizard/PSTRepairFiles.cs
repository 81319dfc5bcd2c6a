/*
 * Pairs an Outlook file type with a PSTRepairReader that the constructor creates, so each instance
 * gets its own reader.
 */
using System.IO;

namespace OSTRepairWizard
{
    public class PSTRepairFiles
    {
        /// <summary>
        /// File Reader object
        /// </summary>
        public PSTRepairReader pstObj;
        public PSTRepairOutlookFileTypes fileType;
        public PSTRepairFiles(PSTRepairOutlookFileTypes fileType)
        {
            this.fileType = fileType;
            pstObj = new PSTRepairReader();

        }
    }
}

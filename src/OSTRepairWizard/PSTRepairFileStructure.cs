/*
 * Holds one found file's display details and parser objects. Only the PST file type creates a
 * PSTRepairFiles; the other fields are left for callers to fill.
 */
using OSTRepairWizard;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using OSTRepairWizard.RawReader;

namespace OSTRepairWizard
{
    public class PSTRepairFileStructure

        {
        public string filename;
public string extension;
public string filesize;
public string location;
private PSTRepairOutlookFileTypes outlookFileType;
public string RecordKey;
public PSTRepairFiles pstFile;
public object fileentry;
public PSTRepairFileReader reader;
public PSTRepairFileStructure(PSTRepairOutlookFileTypes fileType)
{
    if (fileType == PSTRepairOutlookFileTypes.PST)
    {
        this.pstFile = new PSTRepairFiles(fileType);
    }
}
    }
}

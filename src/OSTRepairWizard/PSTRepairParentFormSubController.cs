/*
 * Builds list view rows for a list of files and opens a PSTRepairFileReader for one chosen file.
 * That reader is built either from the file's entry together with the parent form object, or from
 * a FileStream opened read-only on the file's location.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using OSTRepairWizard.RawReader;
using System.IO;

namespace OSTRepairWizard
{
    /// <summary>
    /// parent form 
    /// </summary>
    public class PSTRepairParentFormSubController
    {
        private object objectParentForm;

        public PSTRepairParentFormSubController(object obj_fs)
        {
            objectParentForm = obj_fs;
        }

        public List<ListViewItem> AddFilesInTreeView(List<PSTRepairFileStructure> filesList)
        {
            List<ListViewItem> itemList = new List<ListViewItem>();

            if (filesList != null)
            {
                for (int i = 0; i < filesList.Count; i++)
                {
                    if (filesList[i] != null)
                    {
                        ListViewItem item;
                        item = new ListViewItem(filesList[i].filename);
                        // Name holds the index into filesList, which maps the row back to the
                        // index GetBinaryReaderFromFile takes; skipped null entries leave gaps in
                        // those names.
                        item.Name = i.ToString();
                        item.Tag = filesList[i].extension;
                        item.ToolTipText = filesList[i].location;

                        itemList.Add(item);
                    }
                }
            }

            return itemList;
        }

        public PSTRepairFileReader GetBinaryReaderFromFile(List<PSTRepairFileStructure> filesList, int index)
        {
            PSTRepairFileReader objbinaryReader;

            // index must lie within filesList, or the indexer throws.
            PSTRepairFileStructure items = filesList[index];
            if (items.fileentry != null)
            {
                objbinaryReader = new PSTRepairFileReader(objectParentForm, items.fileentry);
            }
            else
            {
                // The stream is handed to the reader and is not disposed in this method.
                FileStream fs = File.Open(items.location, FileMode.Open, FileAccess.Read);

                objbinaryReader = new PSTRepairFileReader(fs);
            }

            return objbinaryReader;
        }

    }
}

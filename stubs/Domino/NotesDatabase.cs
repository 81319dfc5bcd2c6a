// Stand-in for the Notes client's COM database (Domino.NotesDatabase). The Notes client is a host
// program that isn't here, so a database is a plain UTF-8 text file at the path the program names,
// written as documents are saved (two database objects on one path add to the same file):
//
//   NOTES DATABASE <file name>          once, when the file is made
//   TEMPLATE <template file name>       when made from a template
//   ACCESS <name>: <ACL level>          GrantAccess
//
//   DOCUMENT <UNID>                     one block per NotesDocument.Save
//   FORM <value of the Form item>
//   ITEM <name>: <value>                every item, in the order first set; dates as yyyy-MM-dd HH:mm:ss;
//   ITEM <name> [<content type>]: <text>   a MIME item; a value's further lines follow, each after a tab
//   ATTACHMENT <file name>: <base64 of the file's bytes>
//   END
//
//   FOLDER <folder path>: <UNID>        PutInFolder
using System;
using System.IO;
using System.Text;

namespace Domino
{
    public class NotesDatabase
    {
        private readonly string fileName;
        private readonly string templateName;

        internal NotesDatabase(string fileName, string templateName)
        {
            this.fileName = fileName;
            this.templateName = templateName;
        }

        /// <summary>Makes a new database file from this template (an existing file is added to).</summary>
        public NotesDatabase CreateFromTemplate(string server, string fileName, bool inherit, int maxSize)
        {
            NotesDatabase database = new NotesDatabase(fileName, this.fileName);
            database.Append(string.Empty);
            return database;
        }

        public void GrantAccess(string name, ACLLEVEL level)
        {
            Append("ACCESS " + name + ": " + level + "\n");
        }

        public NotesDocument CreateDocument()
        {
            return new NotesDocument(this);
        }

        internal void Append(string text)
        {
            if (!File.Exists(fileName))
            {
                string header = "NOTES DATABASE " + fileName + "\n";
                if (templateName != null)
                    header += "TEMPLATE " + templateName + "\n";
                File.WriteAllText(fileName, header, new UTF8Encoding(false));
            }
            if (text.Length > 0)
                File.AppendAllText(fileName, text, new UTF8Encoding(false));
        }
    }
}

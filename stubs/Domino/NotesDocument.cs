// Stand-in for the Notes client's COM document (Domino.NotesDocument): items and attachments kept in
// memory until Save writes the document's block to its database file (layout in NotesDatabase.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Domino
{
    public class NotesDocument
    {
        private readonly NotesDatabase database;
        private readonly List<NotesItem> items = new List<NotesItem>();
        private readonly string universalId = Guid.NewGuid().ToString("N").ToUpperInvariant();
        private bool saved;
        internal readonly List<NotesEmbeddedObject> Attachments = new List<NotesEmbeddedObject>();

        internal NotesDocument(NotesDatabase database)
        {
            this.database = database;
        }

        /// <summary>Sets the named item's value (replacing any earlier value) and returns the item.</summary>
        public NotesItem ReplaceItemValue(string itemName, object value)
        {
            NotesItem item = items.Find(x => string.Equals(x.Name, itemName, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                item = new NotesItem(this, itemName, value);
                items.Add(item);
            }
            item.Value = value;
            return item;
        }

        public NotesMIMEEntity CreateMIMEEntity(string itemName)
        {
            return new NotesMIMEEntity(ReplaceItemValue(itemName, string.Empty));
        }

        public NotesRichTextItem CreateRichTextItem(string itemName)
        {
            NotesRichTextItem item = new NotesRichTextItem(this, itemName);
            items.Add(item);
            return item;
        }

        /// <summary>No form logic runs without the client; the document is left as it is.</summary>
        public bool ComputeWithForm(bool doDataTypes, bool raiseError)
        {
            return true;
        }

        /// <summary>Writes the document's block to the database file.</summary>
        public bool Save(bool force, bool makeResponse, bool markRead)
        {
            StringBuilder block = new StringBuilder();
            block.Append("\nDOCUMENT ").Append(universalId).Append('\n');
            NotesItem form = items.Find(x => string.Equals(x.Name, "Form", StringComparison.OrdinalIgnoreCase));
            if (form != null)
                block.Append("FORM ").Append(Format(form.Value)).Append('\n');
            foreach (NotesItem item in items)
            {
                if (item is NotesRichTextItem)
                    continue;
                NotesMIMEEntity.MimeContent mime = item.Value as NotesMIMEEntity.MimeContent;
                if (mime != null)
                    block.Append("ITEM ").Append(item.Name).Append(" [").Append(mime.ContentType).Append("]: ").Append(Format(mime.Text)).Append('\n');
                else
                    block.Append("ITEM ").Append(item.Name).Append(": ").Append(Format(item.Value)).Append('\n');
            }
            foreach (NotesEmbeddedObject attachment in Attachments)
                block.Append("ATTACHMENT ").Append(attachment.Name).Append(": ").Append(Convert.ToBase64String(attachment.Data)).Append('\n');
            block.Append("END\n");
            database.Append(block.ToString());
            saved = true;
            return true;
        }

        /// <summary>Files the document in the named folder (a saved document; an unsaved one is saved first).</summary>
        public void PutInFolder(string folderName, bool createOnFail)
        {
            if (!saved)
                Save(true, false, false);
            database.Append("\nFOLDER " + folderName + ": " + universalId + "\n");
        }

        private static string Format(object value)
        {
            string text;
            if (value is DateTime)
                text = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            else
                text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            return text.Replace("\n", "\n\t");
        }
    }
}

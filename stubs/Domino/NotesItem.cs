// Stand-in for the Notes client's COM item types (Domino.NotesItem, NotesRichTextItem,
// NotesEmbeddedObject, NotesMIMEEntity). An item is one named value of a NotesDocument.
using System;
using System.IO;

namespace Domino
{
    public class NotesItem
    {
        internal readonly NotesDocument Document;
        internal readonly string Name;
        internal object Value;

        internal NotesItem(NotesDocument document, string name, object value)
        {
            Document = document;
            Name = name;
            Value = value;
        }
    }

    public class NotesRichTextItem : NotesItem
    {
        internal NotesRichTextItem(NotesDocument document, string name)
            : base(document, name, string.Empty)
        {
        }

        /// <summary>Attaches a copy of the file to the document (the file is read now).</summary>
        public NotesEmbeddedObject EmbedObject(EMBED_TYPE type, string className, string source, string name)
        {
            NotesEmbeddedObject embedded = new NotesEmbeddedObject(Path.GetFileName(source.Replace('\\', '/')), File.ReadAllBytes(source));
            Document.Attachments.Add(embedded);
            return embedded;
        }
    }

    public class NotesEmbeddedObject
    {
        internal readonly string Name;
        internal readonly byte[] Data;

        internal NotesEmbeddedObject(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }
    }

    public class NotesMIMEEntity
    {
        private readonly NotesItem item;

        internal NotesMIMEEntity(NotesItem item)
        {
            this.item = item;
        }

        /// <summary>Sets the item's content to the stream's text, with its content type.</summary>
        public void SetContentFromText(NotesStream stream, string contentType, MIME_ENCODING encoding)
        {
            item.Value = new MimeContent(contentType, stream.Content.ToString());
        }

        internal class MimeContent
        {
            internal readonly string ContentType;
            internal readonly string Text;

            internal MimeContent(string contentType, string text)
            {
                ContentType = contentType;
                Text = text;
            }
        }
    }
}

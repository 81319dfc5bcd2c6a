// Stand-in for the Notes client's COM stream (Domino.NotesStream): text kept in memory.
using System.Text;

namespace Domino
{
    public class NotesStream
    {
        internal readonly StringBuilder Content = new StringBuilder();

        /// <summary>Appends the text (with no line end for EOL_NONE); returns the bytes written (UTF-8).</summary>
        public int WriteText(string text, EOL_TYPE eolType)
        {
            Content.Append(text);
            return Encoding.UTF8.GetByteCount(text ?? string.Empty);
        }
    }
}

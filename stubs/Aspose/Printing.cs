// A small stand-in for Aspose.Email's MailPrinter (Aspose.Email.Printing), printing a message
// as plain text: with no formatting flags (the only value the program sets) no header lines of
// its own, only the body: the HTML body turned into text with MimeKit's HTML tokenizer, or the
// text body when there is no HTML body. Only the members the program calls are here.
using System;
using System.IO;
using System.Text;
using MimeKit.Text;

namespace Aspose.Email.Printing
{
    [Flags]
    public enum MessageFormattingFlags
    {
        None = 0
    }

    public enum PrintFormat
    {
        Text
    }

    public class MailPrinter
    {
        public MessageFormattingFlags FormattingFlags { get; set; }

        public void Print(MailMessage message, string fileName, PrintFormat format)
        {
            StringBuilder text = new StringBuilder();
            if (!string.IsNullOrEmpty(message.HtmlBody))
                text.AppendLine(HtmlText(message.HtmlBody));
            else
                text.AppendLine(message.Body);
            File.WriteAllText(fileName, text.ToString(), new UTF8Encoding(false));
        }

        /// <summary>The text of an HTML body: a line break for each break or block, no scripts or styles.</summary>
        private static string HtmlText(string html)
        {
            StringBuilder text = new StringBuilder();
            HtmlTokenizer tokenizer = new HtmlTokenizer(new StringReader(html));
            HtmlToken token;
            bool skip = false;
            while (tokenizer.ReadNextToken(out token))
            {
                if (token.Kind == HtmlTokenKind.Tag)
                {
                    HtmlTagToken tag = (HtmlTagToken)token;
                    if (tag.Id == HtmlTagId.Script || tag.Id == HtmlTagId.Style || tag.Id == HtmlTagId.Head)
                        skip = !tag.IsEndTag;
                    else if (tag.Id == HtmlTagId.Br || (tag.IsEndTag && (tag.Id == HtmlTagId.P || tag.Id == HtmlTagId.Div || tag.Id == HtmlTagId.TR || tag.Id == HtmlTagId.LI || tag.Id == HtmlTagId.H1 || tag.Id == HtmlTagId.H2 || tag.Id == HtmlTagId.H3)))
                        text.AppendLine();
                }
                else if (!skip && (token.Kind == HtmlTokenKind.Data || token.Kind == HtmlTokenKind.CData))
                {
                    text.Append(((HtmlDataToken)token).Data);
                }
            }
            return text.ToString();
        }
    }
}

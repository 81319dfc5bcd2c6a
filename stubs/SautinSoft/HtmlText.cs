// Part of the stand-ins (stubs/SautinSoft, stubs/NReco): the readable text of an HTML page, one line per
// block (paragraph, line break, heading, table row, list item).
using System.Net;
using System.Text.RegularExpressions;

namespace SautinSoft
{
    internal static class HtmlText
    {
        internal static string ToText(string html)
        {
            string text = Regex.Replace(html, @"<(head|style|script)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<!--.*?-->", "", RegexOptions.Singleline);
            text = Regex.Replace(text, @"<pre\b.*?</pre\s*>", m => Regex.Replace(m.Value, @"\r?\n", "<br>"), RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<(br|/?p|/?div|/?pre|/?body|/?tr|/?h[1-6]|/?li|/?table)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]\s*>", " ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            text = WebUtility.HtmlDecode(text).Replace('\u00a0', ' ');
            text = Regex.Replace(text, @"[ \t]*\n[ \t]*", "\n");
            text = Regex.Replace(text, @"\n{3,}", "\n\n");
            return text.Trim();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace SoltaRia.GALRILOR.Applications.RTF
{
    /// <summary>
    /// Descriptions and contents are stored as RTF; sites and book files give HTML or plain text.
    /// A value that is already in the target form is returned as it is.
    /// </summary>
    public static class RtfConverter
    {
        /// <summary>
        /// The alternatives are tried in this order: a control word with an optional number and one
        /// eaten space (groups 1 and 2), a \'hh hex escape (3), a control symbol (4), a brace (5),
        /// a run of line breaks, which has no group and so adds no text, and any other single
        /// character (6).
        /// </summary>
        private static readonly Regex Token = new Regex(@"\\([a-z]{1,32})(-?\d{1,10})? ?|\\'([0-9a-f]{2})|\\(.)|([{}])|[\r\n]+|(.)",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // Groups whose text is no part of the document.
        private static readonly string[] Destinations = { "fonttbl", "colortbl", "stylesheet", "info", "pict", "object", "header", "footer", "listtable", "listoverridetable" };

        public static string ConvertHTMLtoRTF(string html)
        {
            // Null, empty or already-RTF input comes back unchanged, so converting twice does no
            // harm.
            if (string.IsNullOrEmpty(html) || IsRtf(html))
            {
                return html;
            }
            // Text counts as HTML only when a letter, a slash or an exclamation mark follows "<".
            // Text such as "a < b" stays plain and keeps its line breaks.
            if (Regex.IsMatch(html, @"<[a-z/!]", RegexOptions.IgnoreCase))
            {
                // All whitespace, source line breaks included, is collapsed first, so only <br>
                // and closing p, div, li, heading and tr tags make line breaks.
                html = Regex.Replace(html, @"\s+", " ");
                html = Regex.Replace(html, @"<br\s*/?>|</(p|div|li|h\d|tr)>", "\n", RegexOptions.IgnoreCase);
                // Tags are removed before entities are decoded, so an encoded "&lt;b&gt;" survives
                // as the text "<b>".
                html = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty));
            }
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Segoe UI;}}\f0 ");
            // Trimming and dropping CR makes "\r\n" and "\n" each end up as one \par.
            foreach (char c in html.Trim().Replace("\r", string.Empty))
            {
                if (c == '\\' || c == '{' || c == '}')
                {
                    rtf.Append('\\').Append(c);
                }
                else if (c == '\n')
                {
                    rtf.Append(@"\par ");
                }
                else if (c == '\t')
                {
                    rtf.Append(@"\tab ");
                }
                else if (c > 127)
                {
                    rtf.Append(@"\u").Append((short)c).Append('?');
                }
                else
                {
                    rtf.Append(c);
                }
            }
            return rtf.Append('}').ToString();
        }

        public static string ConvertRTFtoText(string rtf)
        {
            if (!IsRtf(rtf))
            {
                return rtf;
            }
            var text = new StringBuilder();
            // The stack holds the ignore state from outside each open group. A "}" restores that
            // state, so ignoring ends with the group that started it.
            var groups = new Stack<bool>();
            bool ignore = false;
            int fallback = 0;
            foreach (Match m in Token.Matches(rtf))
            {
                string word = m.Groups[1].Value, hex = m.Groups[3].Value, symbol = m.Groups[4].Value, brace = m.Groups[5].Value;
                if (brace == "{")
                {
                    groups.Push(ignore);
                }
                else if (brace == "}")
                {
                    ignore = groups.Count > 0 && groups.Pop();
                }
                else if (symbol == "*" || Destinations.Contains(word))
                {
                    // A \* or a listed destination word hides the rest of its group, for example
                    // the whole {\fonttbl ...} that ConvertHTMLtoRTF writes.
                    ignore = true;
                }
                else if (ignore)
                {
                    continue;
                }
                else if (word.Length > 0)
                {
                    if (word == "par" || word == "line")
                    {
                        text.Append(Environment.NewLine);
                    }
                    else if (word == "tab")
                    {
                        text.Append('\t');
                    }
                    else if (word == "u")
                    {
                        text.Append((char)(short)int.Parse(m.Groups[2].Value));
                        fallback = 1;
                    }
                }
                else if (fallback > 0 && (hex.Length > 0 || m.Groups[6].Success))
                {
                    fallback--;
                }
                else if (hex.Length > 0)
                {
                    // A \'hh escape is read as one Windows-1252 byte.
                    text.Append(Encoding.GetEncoding(1252).GetString(new[] { Convert.ToByte(hex, 16) }));
                }
                else if (symbol.Length > 0)
                {
                    // \~ becomes a non-breaking space, and \\, \{ and \} become their literal
                    // characters. Any other control symbol adds nothing.
                    text.Append(symbol == "~" ? "\u00a0" : "\\{}".Contains(symbol) ? symbol : string.Empty);
                }
                else if (m.Groups[6].Success)
                {
                    text.Append(m.Value);
                }
            }
            // Trailing line breaks, such as those from a final \par, are trimmed.
            return text.ToString().TrimEnd();
        }

        public static string ConvertRTFtoHTML(string rtf)
        {
            if (!IsRtf(rtf))
            {
                return rtf;
            }
            // Splitting on \n and trimming \r handles the Environment.NewLine breaks from
            // ConvertRTFtoText. Each line, empty ones included, is HTML-encoded into its own <p>.
            return string.Concat(ConvertRTFtoText(rtf).Split('\n').Select(line => "<p>" + WebUtility.HtmlEncode(line.TrimEnd('\r')) + "</p>"));
        }

        private static bool IsRtf(string text)
        {
            // Leading blanks are allowed, and the marker is compared ordinally.
            return text != null && text.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal);
        }
    }
}

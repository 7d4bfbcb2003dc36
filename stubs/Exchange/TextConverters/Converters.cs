// Stand-in for Microsoft.Exchange.Data.TextConverters (HtmlToHtml, HtmlToText, HtmlToRtf) of the
// Exchange server's API, which cannot be had here. HTML is read with MimeKit's tokenizer; output is
// written in InputEncoding without a byte order mark.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit.Text;

namespace Microsoft.Exchange.Data.TextConverters
{
    /// <summary>
    /// Re-writes HTML as clean HTML in InputEncoding; characters the charset lacks become numeric
    /// character references.
    /// </summary>
    public class HtmlToHtml
    {
        /// <summary>
        /// Charset of the input, and of the output.
        /// </summary>
        public Encoding InputEncoding { get; set; } = Encoding.UTF8;

        /// <summary>
        /// Converts input to output.
        /// </summary>
        public void Convert(Stream input, Stream output)
        {
            var writer = new StringWriter();
            new MimeKit.Text.HtmlToHtml().Convert(HtmlRuns.Reader(input, InputEncoding), writer);
            var encoding = Encoding.GetEncoding(InputEncoding.CodePage, new NcrFallback(), DecoderFallback.ReplacementFallback);
            HtmlRuns.Write(output, encoding, writer.ToString());
        }

        /// <summary>
        /// Writes a character the charset lacks as &amp;#N;.
        /// </summary>
        private sealed class NcrFallback : EncoderFallback
        {
            public override int MaxCharCount => 12;

            public override EncoderFallbackBuffer CreateFallbackBuffer()
            {
                return new Buffer();
            }

            private sealed class Buffer : EncoderFallbackBuffer
            {
                private string text = string.Empty;
                private int position;

                public override int Remaining => text.Length - position;

                public override bool Fallback(char charUnknown, int index)
                {
                    return Set(charUnknown);
                }

                public override bool Fallback(char charUnknownHigh, char charUnknownLow, int index)
                {
                    return Set(char.ConvertToUtf32(charUnknownHigh, charUnknownLow));
                }

                public override char GetNextChar()
                {
                    return position < text.Length ? text[position++] : '\0';
                }

                public override bool MovePrevious()
                {
                    return position > 0 && position-- > 0;
                }

                public override void Reset()
                {
                    text = string.Empty;
                    position = 0;
                }

                private bool Set(int codePoint)
                {
                    text = "&#" + codePoint + ";";
                    position = 0;
                    return true;
                }
            }
        }
    }

    /// <summary>
    /// Turns HTML into plain text: markup, head, style and script dropped, entities decoded, block
    /// elements and &lt;br&gt; as line breaks.
    /// </summary>
    public class HtmlToText
    {
        /// <summary>
        /// Charset of the input, and of the output.
        /// </summary>
        public Encoding InputEncoding { get; set; } = Encoding.UTF8;

        /// <summary>
        /// Converts input to output.
        /// </summary>
        public void Convert(Stream input, Stream output)
        {
            var text = string.Concat(HtmlRuns.Parse(HtmlRuns.Reader(input, InputEncoding)).Select(x => x.Text));
            HtmlRuns.Write(output, InputEncoding, text);
        }
    }

    /// <summary>
    /// Turns HTML into an RTF document, keeping paragraphs and bold, italic and underline.
    /// </summary>
    public class HtmlToRtf
    {
        /// <summary>
        /// Charset of the input, and of the output.
        /// </summary>
        public Encoding InputEncoding { get; set; } = Encoding.UTF8;

        /// <summary>
        /// Converts input to output.
        /// </summary>
        public void Convert(Stream input, Stream output)
        {
            var codePage = InputEncoding.WindowsCodePage >= 874 && InputEncoding.WindowsCodePage <= 1258 ? InputEncoding.WindowsCodePage : 1252;
            var rtf = new StringBuilder(@"{\rtf1\ansi\ansicpg" + codePage + @"\deff0{\fonttbl{\f0\fswiss Calibri;}}\uc1\pard\f0\fs22 ");
            foreach (var run in HtmlRuns.Parse(HtmlRuns.Reader(input, InputEncoding)))
            {
                var text = new StringBuilder();
                foreach (var c in run.Text)
                {
                    if (c == '\n')
                    {
                        text.Append("\\par\r\n");
                    }
                    else if (c == '\\' || c == '{' || c == '}')
                    {
                        text.Append('\\').Append(c);
                    }
                    else if (c > 127)
                    {
                        text.Append("\\u").Append((short)c).Append('?');
                    }
                    else
                    {
                        text.Append(c);
                    }
                }

                var style = (run.Bold ? "\\b" : "") + (run.Italic ? "\\i" : "") + (run.Underline ? "\\ul" : "");
                rtf.Append(style.Length == 0 ? text.ToString() : "{" + style + " " + text + "}");
            }

            rtf.Append("}");
            HtmlRuns.Write(output, InputEncoding, rtf.ToString());
        }
    }

    /// <summary>
    /// The text of an HTML document as runs of one style each, line breaks as '\n'.
    /// </summary>
    internal class HtmlRuns
    {
        internal string Text;
        internal bool Bold;
        internal bool Italic;
        internal bool Underline;

        internal static TextReader Reader(Stream input, Encoding encoding)
        {
            return new StreamReader(input, encoding, true);
        }

        internal static void Write(Stream output, Encoding encoding, string text)
        {
            var bytes = encoding.GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
        }

        internal static List<HtmlRuns> Parse(TextReader reader)
        {
            var runs = new List<HtmlRuns>();
            int bold = 0, italic = 0, underline = 0, hidden = 0;
            var atLineStart = true;
            var pendingSpace = false;

            void Add(string text)
            {
                runs.Add(new HtmlRuns { Text = text, Bold = bold > 0, Italic = italic > 0, Underline = underline > 0 });
            }

            void Break(bool blankLine)
            {
                if (!atLineStart)
                {
                    Add("\n");
                }
                else if (blankLine && runs.Count > 0 && !(runs.Count > 1 && runs[runs.Count - 1].Text == "\n" && runs[runs.Count - 2].Text == "\n"))
                {
                    Add("\n");
                }

                atLineStart = true;
                pendingSpace = false;
            }

            var tokenizer = new HtmlTokenizer(reader);
            while (tokenizer.ReadNextToken(out var token))
            {
                if (token is HtmlTagToken tag)
                {
                    var step = tag.IsEndTag ? -1 : tag.IsEmptyElement ? 0 : 1;
                    switch (tag.Id)
                    {
                        case HtmlTagId.Head:
                        case HtmlTagId.Style:
                        case HtmlTagId.Script:
                        case HtmlTagId.Title:
                            hidden = Math.Max(0, hidden + step);
                            break;
                        case HtmlTagId.B:
                        case HtmlTagId.Strong:
                            bold = Math.Max(0, bold + step);
                            break;
                        case HtmlTagId.I:
                        case HtmlTagId.EM:
                            italic = Math.Max(0, italic + step);
                            break;
                        case HtmlTagId.U:
                            underline = Math.Max(0, underline + step);
                            break;
                        case HtmlTagId.Br:
                            atLineStart = false;
                            Break(false);
                            break;
                        case HtmlTagId.P:
                        case HtmlTagId.H1:
                        case HtmlTagId.H2:
                        case HtmlTagId.H3:
                        case HtmlTagId.H4:
                        case HtmlTagId.H5:
                        case HtmlTagId.H6:
                        case HtmlTagId.Table:
                        case HtmlTagId.BlockQuote:
                            Break(true);
                            break;
                        case HtmlTagId.Div:
                        case HtmlTagId.TR:
                        case HtmlTagId.LI:
                        case HtmlTagId.UL:
                        case HtmlTagId.OL:
                        case HtmlTagId.HR:
                            Break(false);
                            break;
                        case HtmlTagId.TD:
                        case HtmlTagId.TH:
                            pendingSpace = !atLineStart;
                            break;
                    }
                }
                else if (token is HtmlDataToken data && !(token is HtmlScriptDataToken) && hidden == 0)
                {
                    var text = System.Text.RegularExpressions.Regex.Replace(data.Data, @"\s+", " ");
                    if (text.StartsWith(" ") && !atLineStart)
                    {
                        pendingSpace = true;
                    }

                    text = text.Trim();
                    if (text.Length > 0)
                    {
                        Add((pendingSpace ? " " : "") + text);
                        atLineStart = false;
                        pendingSpace = data.Data.Length > 0 && char.IsWhiteSpace(data.Data[data.Data.Length - 1]);
                    }
                }
            }

            while (runs.Count > 0 && runs[runs.Count - 1].Text == "\n")
            {
                runs.RemoveAt(runs.Count - 1);
            }

            return runs;
        }
    }
}

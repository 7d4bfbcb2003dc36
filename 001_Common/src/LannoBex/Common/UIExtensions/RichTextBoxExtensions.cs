using LannoBex.Common.Classes;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Linq;

namespace LannoBex.Common.UIExtensions
{
    /// <summary>
    /// This is the RichTextBoxExtensions class
    /// </summary>
    public static class RichTextBoxExtensions
    {
        /// <summary>
        /// This method is used to add text to RichTextBox
        /// </summary>
        /// <param name="rtb"></param>
        /// <param name="s"></param>
        /// <param name="scroolToCaret"></param>
        public static void ToAdd(this RichTextBox rtb, string s, bool scroolToCaret = true)
        {
            rtb.AppendText(s + Environment.NewLine);
            if (scroolToCaret)
            {
                rtb.ScrollToCaret();
            }
        }

        /// <summary>
        /// This method is used to colored RichTextBox
        /// </summary>
        /// <param name="rtb"></param>
        /// <param name="xml"></param>
        public static void ToColoredRtb(this RichTextBox rtb, string xml)
        {
            // Clear the RichTextBox control
            rtb.Text = string.Empty;

            if (string.IsNullOrEmpty(xml)) return;

            rtb.SuspendLayout();

            var formattedXML = xml;
            try
            {
                // Reformatting indents the XML; if it is not well-formed the raw text is used
                // instead.
                formattedXML = XDocument.Parse(xml).ToString().Trim();
            }
            catch { }
            if (string.IsNullOrEmpty(formattedXML)) return;

            // Tokenize the XML text
            XmlStateMachine stateMachine = new XmlStateMachine();

            // XDocument.ToString leaves out the XML declaration, so it is added back when the
            // input starts with one.
            if (xml.StartsWith("<?"))
            {
                var DECLARION = stateMachine.GetXmlDeclaration(xml);
                if (DECLARION != string.Empty)
                {
                    formattedXML = DECLARION + Environment.NewLine + formattedXML;
                }
            }
            // Iterate over the tokens in the XML text
            int curPos = 0;
            // Guards against a tokenizer that stops advancing: after more than 10 empty tokens, or
            // more tokens than there are characters, the rest is appended without colour.
            var timeOutCnt = 0;
            var forLoopCnt = 0;
            XmlTokenType tokenType = XmlTokenType.Unknown;

            while (curPos < formattedXML.Length)
            {
                // Get the next token in the XML text
                var token = stateMachine.GetNextToken(formattedXML, curPos, out tokenType);

                // Color the token based on its type
                Color tokenColor = stateMachine.GetTokenColor(tokenType);
                ToColoredAppendText(rtb, token, tokenColor);

                // Move to the next token
                curPos += token.Length;

                forLoopCnt++;

                // If the token is empty, count it towards the timeout
                if (token.Length == 0)
                {
                    timeOutCnt++;
                }

                if (timeOutCnt > 10 || forLoopCnt > formattedXML.Length)
                {
                    string restXML = formattedXML.Substring(curPos, formattedXML.Length - curPos);
                    rtb.AppendText(restXML);
                    break;
                }
            }

            rtb.ResumeLayout();
        }

        /// <summary>
        /// This method is used to colored append text
        /// </summary>
        /// <param name="rtb"></param>
        /// <param name="text"></param>
        /// <param name="color"></param>
        private static void ToColoredAppendText(this RichTextBox rtb, string text, Color color)
        {
            // The caret is moved to the end with nothing selected so the colour applies only to
            // the new text.
            rtb.SelectionStart = rtb.TextLength;
            rtb.SelectionLength = 0;

            rtb.SelectionColor = color;
            rtb.AppendText(text);
            // The colour is reset so that text typed later is not coloured.
            rtb.SelectionColor = rtb.ForeColor;
        }
        /// <summary>
        /// This method is used to log to RichTextBox
        /// </summary>
        /// <param name="rtb"></param>
        /// <param name="content"></param>
        /// <param name="logSeverityEnum"></param>
        public static void ToLog(this RichTextBox rtb, object content,
            LogSeverityEnum logSeverityEnum = LogSeverityEnum.Information)
        {
            if (rtb == null) return;
            // Null content scrolls to the top without writing a line.
            if (content == null)
            {
                rtb.ToInvoke(() =>
                {
                    rtb.SelectionStart = 0;
                    rtb.ScrollToCaret();
                });
                return;
            }

            Color foreColor = Color.Black, backColor = Color.White;
            switch (logSeverityEnum)
            {
                case LogSeverityEnum.Information:
                    foreColor = Color.Black;
                    backColor = Color.White;
                    break;
                case LogSeverityEnum.Warning:
                    foreColor = Color.Black;
                    backColor = Color.Yellow;
                    break;
                case LogSeverityEnum.Error:
                    foreColor = Color.White;
                    backColor = Color.Red;
                    break;
                default:
                    break;
            }

            if (rtb != null)
            {
                rtb.ToInvoke(() =>
                {
                    // Each line is stamped with the local time in the current culture's format.
                    rtb.Select(rtb.TextLength, 0);
                    rtb.SelectionColor = foreColor;
                    rtb.SelectionBackColor = backColor;
                    rtb.AppendText(DateTime.Now.ToString() + " - " + Convert.ToString(content) + Environment.NewLine);

                    rtb.ScrollToCaret();
                    rtb.Refresh();
                });
            }
        }
        /// <summary>
        /// This method is used to log to RichTextBox with ForeColor and BackColor
        /// </summary>
        /// <param name="rtb"></param>
        /// <param name="content"></param>
        /// <param name="fontColor"></param>
        /// <param name="backColor"></param>
        public static void ToLog(this RichTextBox rtb, object content,
            Color fontColor, Color backColor)
        {
            // No null check on rtb here; ToInvoke returns when it is null.
            if (content == null)
            {
                rtb.ToInvoke(() =>
                {
                    rtb.SelectionStart = 0;
                    rtb.ScrollToCaret();
                });
                return;
            }

            if (rtb != null)
            {
                rtb.ToInvoke(() =>
                {
                    rtb.Select(rtb.TextLength, 0);
                    rtb.SelectionColor = fontColor;
                    rtb.SelectionBackColor = backColor;
                    rtb.AppendText(DateTime.Now.ToString() + " - " + Convert.ToString(content) + Environment.NewLine);

                    rtb.ScrollToCaret();
                    rtb.Refresh();
                });
            }
        }
    }
}

using System.Drawing;

namespace LannoBex.Common.Classes
{
    /// <summary>
    /// Kinds of XML tokens, each drawn in its own colour.
    /// </summary>
    public enum XmlTokenType
    {
        Unknown = 0,
        Declaration,
        Comment,
        CData,
        Delimiter,
        ElementName,
        AttributeName,
        AttributeValue,
        Text,
        Whitespace
    }

    /// <summary>
    /// Splits XML text into tokens for colouring. It remembers whether it is inside a tag, so the
    /// tokens must be read in order from the start.
    /// </summary>
    public class XmlStateMachine
    {
        private enum State
        {
            Content,
            TagName,
            InTag
        }

        /// <summary>
        /// State carries over between calls, so each text needs a new instance read from position
        /// 0.
        /// </summary>
        private State state = State.Content;

        /// <summary>
        /// The leading "&lt;?xml ... ?&gt;" declaration, or "" when the text has none.
        /// </summary>
        public string GetXmlDeclaration(string xml)
        {
            if (xml == null || !xml.StartsWith("<?xml"))
                return string.Empty;
            // The first "?>" ends the declaration: "<?xml version="1.0"?><a/>" gives the first 21
            // characters.
            var end = xml.IndexOf("?>");
            return end < 0 ? string.Empty : xml.Substring(0, end + 2);
        }

        /// <summary>
        /// The token that starts at pos and its type; at the end of the text it is "".
        /// </summary>
        public string GetNextToken(string text, int pos, out XmlTokenType type)
        {
            type = XmlTokenType.Unknown;
            if (text == null || pos >= text.Length)
                return string.Empty;

            char c = text[pos];
            if (state == State.Content)
            {
                if (c != '<')
                {
                    type = XmlTokenType.Text;
                    return ReadUntil(text, pos, "<", false);
                }
                // Comments and CDATA are tested before the general "<!" check so they get their
                // own types.
                if (IsAt(text, pos, "<!--"))
                {
                    type = XmlTokenType.Comment;
                    return ReadUntil(text, pos, "-->", true);
                }
                if (IsAt(text, pos, "<![CDATA["))
                {
                    type = XmlTokenType.CData;
                    return ReadUntil(text, pos, "]]>", true);
                }
                if (IsAt(text, pos, "<?") || IsAt(text, pos, "<!"))
                {
                    type = XmlTokenType.Declaration;
                    return ReadUntil(text, pos, ">", true);
                }
                type = XmlTokenType.Delimiter;
                state = State.TagName;
                // "</" is returned as one delimiter so the name after it is still read as
                // ElementName.
                return IsAt(text, pos, "</") ? "</" : "<";
            }

            if (char.IsWhiteSpace(c))
            {
                type = XmlTokenType.Whitespace;
                int end = pos;
                while (end < text.Length && char.IsWhiteSpace(text[end]))
                    end++;
                return text.Substring(pos, end - pos);
            }
            // Both ">" and "/>" end the tag and switch back to content.
            if (c == '>' || IsAt(text, pos, "/>"))
            {
                type = XmlTokenType.Delimiter;
                state = State.Content;
                return c == '>' ? ">" : "/>";
            }
            if (c == '=')
            {
                type = XmlTokenType.Delimiter;
                return "=";
            }
            if (c == '"' || c == '\'')
            {
                type = XmlTokenType.AttributeValue;
                var close = text.IndexOf(c, pos + 1);
                // An unclosed quote runs to the end of the text.
                return close < 0 ? text.Substring(pos) : text.Substring(pos, close - pos + 1);
            }

            int nameEnd = pos;
            while (nameEnd < text.Length && !char.IsWhiteSpace(text[nameEnd]) && "<>/=\"'".IndexOf(text[nameEnd]) < 0)
                nameEnd++;
            // The type stays Unknown and the state is unchanged. One character is returned so the
            // caller still moves forward.
            if (nameEnd == pos)
            {
                // A stray character such as a lone '/' or '<' inside a tag.
                return text.Substring(pos, 1);
            }
            // Only the first name after "<" is an element name; every later name in the tag is an
            // attribute.
            type = state == State.TagName ? XmlTokenType.ElementName : XmlTokenType.AttributeName;
            state = State.InTag;
            return text.Substring(pos, nameEnd - pos);
        }

        /// <summary>
        /// The colour a token type is drawn in.
        /// </summary>
        public Color GetTokenColor(XmlTokenType type)
        {
            switch (type)
            {
                case XmlTokenType.Declaration:
                case XmlTokenType.CData:
                    return Color.Gray;
                case XmlTokenType.Comment:
                    return Color.Green;
                case XmlTokenType.Delimiter:
                    return Color.Blue;
                case XmlTokenType.ElementName:
                    return Color.Brown;
                case XmlTokenType.AttributeName:
                    return Color.Red;
                case XmlTokenType.AttributeValue:
                    return Color.Blue;
                default:
                    return Color.Black;
            }
        }

        private static bool IsAt(string text, int pos, string value)
        {
            // When fewer characters remain than value has, the lengths differ and the result is
            // unequal rather than an exception.
            return string.CompareOrdinal(text, pos, value, 0, value.Length) == 0;
        }

        /// <summary>
        /// Text from pos up to the marker (with it when inclusive), or to the end.
        /// </summary>
        private static string ReadUntil(string text, int pos, string marker, bool inclusive)
        {
            // Example: "<!-- a -->x" from 0 with "-->" inclusive gives "<!-- a -->"; exclusive "<"
            // stops just before the tag.
            var index = text.IndexOf(marker, pos + (inclusive ? 1 : 0), System.StringComparison.Ordinal);
            if (index < 0)
                return text.Substring(pos);
            return text.Substring(pos, index - pos + (inclusive ? marker.Length : 0));
        }
    }
}

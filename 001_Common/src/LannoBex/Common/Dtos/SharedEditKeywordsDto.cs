/*
 * Holds a keyword list whose ToString gives a short, semicolon-separated summary.
 */
using System.Collections.Generic;
using System.Linq;

namespace LannoBex.Common.Dtos
{
    public class SharedEditKeywordsDto
    {
        public List<string> Keywords { get; set; }
        public SharedEditKeywordsDto()
        {
            this.Keywords = new List<string>();
        }
        public override string ToString()
        {

#pragma warning disable CA1307
            // Joining then splitting drops empty entries and splits entries that contain ';', so
            // ["a;b", "", "c"] prints as "a; b; c". Text over 80 characters is cut and gets "...".
            var keywords = string.Join(";", this.Keywords).Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
#pragma warning restore CA1307

            var text = string.Join("; ", keywords);

            var maxLen = 80;
            var ext = text.Length > maxLen ? "..." : string.Empty;
            return text.Left(maxLen) + ext;
        }
    }
}

/*
 * Holds a list of email addresses whose ToString gives a one-line summary of at most 80 characters
 * before a "..." suffix.
 */
using LannoBex.Common.Contants;
using System.Collections.Generic;
using System.Linq;

namespace LannoBex.Common.Dtos
{
    public class SharedEmailAddressesDto
    {
        public List<string> EmailAddresses { get; set; }
        public SharedEmailAddressesDto()
        {
            this.EmailAddresses = new List<string>();
        }
        public override string ToString()
        {

#pragma warning disable CA1307
            // An entry may hold several addresses separated by ';'. Joining and resplitting lists
            // each address separately and drops blanks, so ["x@a;y@b", ""] prints as "x@a; y@b".
            var addresses = string.Join(";", this.EmailAddresses).Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
#pragma warning restore CA1307

            var text = string.Join("; ", addresses);

            var maxLen = 80;
            var ext = text.Length > maxLen ? "..." : string.Empty;
            return text.Left(maxLen) + ext;
        }
    }
}

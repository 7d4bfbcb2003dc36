/*
 * Pairs a server name with an internal URL. ToString shows the server, or an empty string when it
 * is null.
 */
namespace LannoBex.Common.Helper
{
    public class PowerShellVirtualDirectoryItem
    {
        public string Server { get; set; }
        public string InternalUrl { get; set; }
        public override string ToString()
        {
            return Server ?? "";
        }

        public PowerShellVirtualDirectoryItem()
        {
        }
    }
}

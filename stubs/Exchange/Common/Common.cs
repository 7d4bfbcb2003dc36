// Stand-in for the namespace Microsoft.Exchange.Data.Common of the Exchange server's API: the code
// only imports it, so it holds nothing.
namespace Microsoft.Exchange.Data.Common
{
}

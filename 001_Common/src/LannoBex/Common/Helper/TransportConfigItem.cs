/*
 * Holds size and time limits as text, apart from the recipient envelope limit, which is an int.
 */
namespace LannoBex.Common.Helper
{
    public class TransportConfigItem
    {
        public string MaxDumpsterSizePerDatabase { get; set; }
        public string MaxDumpsterTime { get; set; }
        public string MaxReceiveSize { get; set; }
        public int MaxRecipientEnvelopeLimit { get; set; }
        public string MaxSendSize { get; set; }
    }
}

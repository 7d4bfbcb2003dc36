/*
 * Holds one message tracking log entry: when and where it was logged, sender and recipients,
 * identifiers, client addresses, size, latency and extra event data.
 */
using System;

namespace LannoBex.Common.Helper
{
    public class MessageTrackingLogItem
    {
        public DateTime Timestamp { get; set; }
        public string ServerHostName { get; set; }
        public string Sender { get; set; }
        public string Recipients { get; set; }
        public string RecipientStatus { get; set; }
        public string MessageSubject { get; set; }
        public string MessageId { get; set; }
        public string EventId { get; set; }
        public string Source { get; set; }
        public string RelatedRecipientAddress { get; set; }
        public string ConnectorId { get; set; }
        public string ClientIp { get; set; }
        public string OriginalClientIp { get; set; }
        /// <summary>
        /// As an int, TotalBytes cannot hold a size above int.MaxValue.
        /// </summary>
        public int TotalBytes { get; set; }
        public string MessageLatency { get; set; }
        public string MessageLatencyType { get; set; }
        public string EventData { get; set; }
        public string MessageInfo { get; set; }
    }
}

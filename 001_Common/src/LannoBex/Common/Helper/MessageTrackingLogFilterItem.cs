/*
 * Carries the criteria for a message tracking search. Each value is paired with a cb-prefixed flag
 * of the same name.
 */
using System;

namespace LannoBex.Common.Helper
{
    public class MessageTrackingLogFilterItem
    {
        public string EventId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Source { get; set; }
        public string MessageId { get; set; }
        public string Recipients { get; set; }
        public string Sender { get; set; }
        public string Subject { get; set; }
        public string SearchInServer { get; set; }
        public int ItemLimit { get; set; }
        /// <summary>
        /// Each cb flag marks whether the matching value above is used in the search. Nothing here
        /// ties a flag to its value, so callers set both.
        /// </summary>
        public bool cbEventId { get; set; }
        public bool cbStartDate { get; set; }
        public bool cbEndDate { get; set; }
        public bool cbSource { get; set; }
        public bool cbMessageId { get; set; }
        public bool cbRecipients { get; set; }
        public bool cbSender { get; set; }
        public bool cbSubject { get; set; }
        public bool cbSearchInServer { get; set; }
        public bool cbItemLimit { get; set; }
    }
}

/*
 * Data model for a mail message in a normalized form: the sender, current and original recipients,
 * subject, body, three classification enums, attachments and headers. TransportHeaderItem and
 * TransportMailAddressItem are the pieces these lists hold.
 */
using LannoBex.Common.Contants;
using LannoBex.Common.Extensions;
using LannoBex.Common.Helper;
using LannoBex.Common.Services;
using System.Collections.Generic;

namespace LannoBex.Common.Item
{
    public class TransportHeaderItem
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            // Renders the header as Name:Value with no space. Example: X-Tag and 1 give X-Tag:1.
            return $"{Name}:{Value}";
        }
    }

    public class TransportConvertedItem
    {
        public TransportMailAddressItem From { get; set; }
        public List<TransportMailAddressItem> Recipients { get; set; }
        public List<TransportMailAddressItem> OriginalRecipients { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public TransportMessageDirectionType MessageDirection { get; set; }
        public TransportMessageType MessageType { get; set; }
        public TransportSecureMessageType SecureMessage { get; set; }
        public List<TransportAttachmentItem> Attachments { get; set; }
        public List<TransportHeaderItem> Headers { get; set; }

        /// <summary>
        /// Every list and From start as empty objects, and the three enums start at None. Callers
        /// can add to them without null checks. Subject and Body stay null until they are set.
        /// </summary>
        public TransportConvertedItem()
        {
            this.From = new TransportMailAddressItem();
            this.Recipients = new List<TransportMailAddressItem>();
            this.OriginalRecipients = new List<TransportMailAddressItem>();
            this.MessageDirection = TransportMessageDirectionType.None;
            this.MessageType = TransportMessageType.None;
            this.SecureMessage = TransportSecureMessageType.None;
            this.Attachments = new List<TransportAttachmentItem>();
            this.Headers = new List<TransportHeaderItem>();
        }
    }
    public class TransportMailAddressItem
    {
        public string Address { get; set; }
        public string DistinguieshedName { get; set; }
        public bool IsInternal { get; set; }
    }
}

// Stand-in for Microsoft.Exchange.Data.Transport (SmtpServer, MailItem, RoutingAddress, envelope
// recipients) of the Exchange server's transport API, which cannot be had here. A MailItem holds a
// real MIME message (MimeKit) plus the envelope the server keeps beside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using Microsoft.Exchange.Data.Transport.Email;

namespace Microsoft.Exchange.Data.Transport
{
    /// <summary>
    /// The server that loads the agent.
    /// </summary>
    public class SmtpServer
    {
    }

    /// <summary>
    /// Where a recipient sits as seen from this organisation.
    /// </summary>
    public enum RecipientCategory
    {
        Unknown,
        InSameOrganization,
        InDifferentOrganization,
        Incoming
    }

    /// <summary>
    /// An SMTP address, local@domain, as used on the envelope.
    /// </summary>
    public struct RoutingAddress : IEquatable<RoutingAddress>
    {
        private readonly string address;

        /// <summary>
        /// An address from its text form.
        /// </summary>
        public RoutingAddress(string address)
        {
            this.address = address?.Trim();
        }

        /// <summary>
        /// Same text, compared ordinally.
        /// </summary>
        public bool Equals(RoutingAddress other)
        {
            return string.Equals(ToString(), other.ToString(), StringComparison.Ordinal);
        }

        /// <summary>
        /// Same text, compared ordinally.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is RoutingAddress other && Equals(other);
        }

        /// <summary>
        /// Hash of the text.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        /// <summary>
        /// local@domain.
        /// </summary>
        public override string ToString()
        {
            return address ?? string.Empty;
        }
    }

    /// <summary>
    /// One envelope recipient.
    /// </summary>
    public class EnvelopeRecipient
    {
        internal EnvelopeRecipient(RoutingAddress address)
        {
            Address = address;
        }

        /// <summary>
        /// The recipient's address.
        /// </summary>
        public RoutingAddress Address { get; }

        /// <summary>
        /// What the directory lookup stored for this recipient (e.g. its DN under
        /// "Microsoft.Exchange.Transport.DirectoryData.Id").
        /// </summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Same organisation or not; the categorizer sets it.
        /// </summary>
        public RecipientCategory RecipientCategory { get; set; }
    }

    /// <summary>
    /// The envelope recipients of a mail item.
    /// </summary>
    public class EnvelopeRecipientCollection : IEnumerable<EnvelopeRecipient>
    {
        private readonly List<EnvelopeRecipient> recipients = new List<EnvelopeRecipient>();

        /// <summary>
        /// Number of recipients.
        /// </summary>
        public int Count => recipients.Count;

        /// <summary>
        /// The recipient at index.
        /// </summary>
        public EnvelopeRecipient this[int index] => recipients[index];

        /// <summary>
        /// Adds a recipient and returns it.
        /// </summary>
        public EnvelopeRecipient Add(RoutingAddress address)
        {
            var recipient = new EnvelopeRecipient(address);
            recipients.Add(recipient);
            return recipient;
        }

        /// <summary>
        /// Removes the recipients with this address; returns how many were removed.
        /// </summary>
        public int Remove(RoutingAddress address)
        {
            return recipients.RemoveAll(x => x.Address.Equals(address));
        }

        /// <summary>
        /// Enumerates the recipients.
        /// </summary>
        public IEnumerator<EnvelopeRecipient> GetEnumerator()
        {
            return recipients.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A message in the transport pipeline: the MIME message and its envelope.
    /// </summary>
    public class MailItem
    {
        /// <summary>
        /// Reads a MIME message (an .eml) as the server receives it; the host then sets the envelope.
        /// </summary>
        public MailItem(Stream mimeStream)
        {
            Message = new EmailMessage(MimeEntity.Load(mimeStream));
        }

        /// <summary>
        /// The message.
        /// </summary>
        public EmailMessage Message { get; }

        /// <summary>
        /// The envelope sender (MAIL FROM).
        /// </summary>
        public RoutingAddress FromAddress { get; set; }

        /// <summary>
        /// What the directory lookup stored for the message (e.g. the sender's DN under
        /// "Microsoft.Exchange.Transport.DirectoryData.Sender.distinguishedName").
        /// </summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>
        /// The envelope recipients (RCPT TO).
        /// </summary>
        public EnvelopeRecipientCollection Recipients { get; } = new EnvelopeRecipientCollection();
    }
}

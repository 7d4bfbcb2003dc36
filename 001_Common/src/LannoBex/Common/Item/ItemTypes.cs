using System.Collections.Generic;

namespace LannoBex.Common.Item
{
    /// <summary>
    /// Direction of a message. The policy tester, the condition engine and the transport agent
    /// name the same three values differently, hence the aliases. Stored as an int.
    /// </summary>
    public enum TransportMessageDirectionType
    {
        /// <summary>
        /// Saved as ints, so changing a number changes the meaning of data already stored.
        /// </summary>
        None = 0,
        Internal = 1,
        /// <summary>
        /// An alias shares its value, so ToString on 1 may give any of the three names; compare
        /// values, not names.
        /// </summary>
        Inside = Internal,
        InternalSend = Internal,
        Outgoing = 2,
        Outbound = Outgoing,
        Incoming = 3,
        Inbound = Incoming,
        IncomingMail = Incoming
    }

    /// <summary>
    /// Kind of a message; Normal and OriginalMail are a new e-mail. Stored as an int.
    /// </summary>
    public enum TransportMessageType
    {
        None = 0,
        NewEmail = 1,
        Normal = NewEmail,
        OriginalMail = NewEmail,
        ReplyOrForward = 2,
        ReplyOrForwarded = ReplyOrForward,
        OutOfOffice = 3,
        OutOfOfficeTemplate = OutOfOffice,
        MeetingRequest = 4,
        MeetingRequestOrResponse = MeetingRequest
    }

    /// <summary>
    /// Protection of a message; Normal is a plain one. Stored as an int.
    /// </summary>
    public enum TransportSecureMessageType
    {
        None = 0,
        /// <summary>
        /// Normal equals None, so a plain message and an unset one both hold 0.
        /// </summary>
        Normal = None,
        Encrypted = 1,
        Encrypt = Encrypted,
        DigitalySigned = 2,
        Sign = DigitalySigned
    }

    /// <summary>
    /// A group and its member users in the turbo cache.
    /// </summary>
    public class GroupUsersCacheItem
    {
        public string DN { get; set; }
        /// <summary>
        /// Starts as an empty list, so members can be added without a null check.
        /// </summary>
        public List<MailDNCacheItem> Users { get; set; } = new List<MailDNCacheItem>();
    }

    /// <summary>
    /// A directory entry in the turbo cache: its distinguished name and mail address.
    /// </summary>
    public class MailDNCacheItem
    {
        public string DN { get; set; }
        public string Mail { get; set; }
    }

    /// <summary>
    /// A header content-type charset offered in the encoding list, e.g. "utf-8".
    /// </summary>
    public class EncodingItem
    {
    }

    /// <summary>
    /// Licence tiers as stored in LicenseInfoItem.LicenseType.
    /// </summary>
    public static class LicenseType
    {
        /// <summary>
        /// Plain ints, so any other number in LicenseType matches neither tier.
        /// </summary>
        public const int Free = 0;
        public const int Advanced = 1;
    }
}

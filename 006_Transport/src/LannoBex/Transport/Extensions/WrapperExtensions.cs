/*
 * Turns an Exchange MailItem into a TransportConvertedItem for the rule engine: sender and
 * recipients with internal flags, message direction, root MIME headers, a security kind, a message
 * type, attachment names and sizes, body and subject. The conversion relies on GetHeaders, on the
 * MAPI message-class predicates and on GetAttachmentSize, and it hands the body to
 * TransportBusiness.ToReadableBody. The predicates read Message.MapiMessageClass directly, so they
 * expect a message to be present. AddHeader is the write side and inserts a root header only when
 * no header of that name exists yet.
 */
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Email;
using LannoBex.Common.Business;
using LannoBex.Common.Helper;
using LannoBex.Common.Item;
using LannoBex.Transport.Business;
using System.Collections.Generic;
using System;
using System.Linq;
using Microsoft.Exchange.Data.Mime;
using System.IO;

namespace LannoBex.Transport.Extensions
{
    public static class WrapperExtensions
    {
        /// <summary>
        /// Direction starts from the sender and can be changed by the recipient loop. The result
        /// depends on directory properties that Exchange has set on the item and its recipients by
        /// the time this is called.
        /// </summary>
        public static TransportConvertedItem ToTransportConvertedItem(this MailItem mailItem, TransportBusiness transportBusiness)
        {
            var conditionBusiness = new ConditionEngineBusiness();
            var transportConvertedItem = new TransportConvertedItem();
            transportConvertedItem.From = new TransportMailAddressItem();
            transportConvertedItem.From.Address = Convert.ToString(mailItem.FromAddress);
            // A sender that carries a directory distinguished name counts as internal, and the
            // message starts as InternalSend. Otherwise the sender is external and the message is
            // IncomingMail.
            if (mailItem.Properties.ContainsKey("Microsoft.Exchange.Transport.DirectoryData.Sender.distinguishedName"))
            {
                transportConvertedItem.From.DistinguieshedName = Convert.ToString(mailItem.Properties["Microsoft.Exchange.Transport.DirectoryData.Sender.distinguishedName"]);
                transportConvertedItem.From.DistinguieshedName = transportConvertedItem.From.DistinguieshedName.ToConvertDistinguishedName();
                transportConvertedItem.From.IsInternal = true;
                transportConvertedItem.MessageDirection = TransportMessageDirectionType.InternalSend;
            }
            else
            {
                transportConvertedItem.From.IsInternal = false;
                transportConvertedItem.MessageDirection = TransportMessageDirectionType.IncomingMail;
            }

            transportConvertedItem.Recipients = new List<TransportMailAddressItem>();
            foreach (var recipient in mailItem.Recipients)
            {
                var transportMailAddress = new TransportMailAddressItem();
                transportMailAddress.Address = recipient.Address.ToString();
                // Only recipients that carry a directory Id get a distinguished name. They count
                // as internal only when their category is InSameOrganization.
                if (recipient.Properties.ContainsKey("Microsoft.Exchange.Transport.DirectoryData.Id"))
                {
                    transportMailAddress.DistinguieshedName = recipient.Properties["Microsoft.Exchange.Transport.DirectoryData.Id"].ToString();
                    transportMailAddress.DistinguieshedName = transportMailAddress.DistinguieshedName.ToConvertDistinguishedName();
                    transportMailAddress.IsInternal = recipient.RecipientCategory == Microsoft.Exchange.Data.Transport.RecipientCategory.InSameOrganization;
                }
                else
                {
                    // One recipient without a directory Id is enough to make a message from an
                    // internal sender Outbound. For example, an internal sender writing to one
                    // colleague and one outside address gives Outbound. Such recipients keep
                    // IsInternal at its default.
                    if (transportConvertedItem.From.IsInternal && transportConvertedItem.MessageDirection != TransportMessageDirectionType.Outbound)
                    {
                        transportConvertedItem.MessageDirection = TransportMessageDirectionType.Outbound;
                    }
                }

                transportConvertedItem.Recipients.Add(transportMailAddress);
            }

            // The headers are collected first because the reply/forward test below looks only at
            // this list.
            transportConvertedItem.Headers = mailItem.GetHeaders();
            // Encryption is checked before signing. A message that matches neither keeps
            // SecureMessage at its default.
            if (mailItem.IsEncryptedMessage())
            {
                transportConvertedItem.SecureMessage = TransportSecureMessageType.Encrypt;
            }
            else if (mailItem.IsSignedMessage())
            {
                transportConvertedItem.SecureMessage = TransportSecureMessageType.Sign;
            }

            // Precedence is OOF template, then meeting item, then the reply/forward headers, then
            // OriginalMail. An NDR is not singled out here and lands in one of the later branches.
            if (mailItem.IsOutOfOfficeTemplate())
            {
                transportConvertedItem.MessageType = TransportMessageType.OutOfOfficeTemplate;
            }
            else if (mailItem.IsMeetingRequestOrResponse())
            {
                transportConvertedItem.MessageType = TransportMessageType.MeetingRequestOrResponse;
            }
            else
            {
                // Kapsamlı yanıtlama/iletme başlıkları listesi
                string[] replyForwardHeaders = new string[]
                {
        "In-Reply-To",     // Yanıtlanan mesajın ID'si
        "References"       // İlgili mesajlara yapılan referanslar
                };

                // Herhangi bir yanıt/ileti başlığı kontrolü
                bool isReplyOrForward = transportConvertedItem.Headers.Any(header =>
                    replyForwardHeaders.Contains(header.Name, StringComparer.OrdinalIgnoreCase));

                // Only header names are compared, without regard to case. A message with a
                // "references" header counts as ReplyOrForwarded even if its subject looks
                // original.
                if (isReplyOrForward)
                {
                    transportConvertedItem.MessageType = TransportMessageType.ReplyOrForwarded;
                }
                else
                {
                    transportConvertedItem.MessageType = TransportMessageType.OriginalMail;
                }
            }

            // Each attachment's size comes from its content stream. A size that cannot be read is
            // recorded as 0, not skipped.
            if (mailItem.Message != null && mailItem.Message.Attachments != null)
                foreach (var attachment in mailItem.Message.Attachments)
                {

                    transportConvertedItem.Attachments.Add(new TransportAttachmentItem
                    {
                        AttachmentFileName = attachment.FileName,
                        AttachmentFileSize = GetAttachmentSize(attachment)
                    });

                }
            // A missing message passes a null body to ToReadableBody and leaves Subject null.
            transportConvertedItem.Body = transportBusiness.ToReadableBody(mailItem.Message?.Body);
            transportConvertedItem.Subject = mailItem.Message?.Subject;
            return transportConvertedItem;
        }

        /// <summary>
        /// Needs an exact class of "IPM.Note.SMIME" together with the Encrypted security type. A
        /// class with a suffix, such as "IPM.Note.SMIME.MultipartSigned", is not encrypted.
        /// </summary>
        public static bool IsEncryptedMessage(this MailItem mailItem)
        {
            return string.Compare(mailItem.Message.MapiMessageClass, "IPM.Note.SMIME", ignoreCase: true) == 0
                && mailItem.Message.MessageSecurityType == MessageSecurityType.Encrypted;
        }

        /// <summary>
        /// İzinli gönderim bildirimi
        /// </summary>
        public static bool IsOutOfOfficeTemplate(this MailItem mailItem)
        {
            // Both the internal and the external out-of-office template classes match, compared
            // without regard to case.
            return
                string.Compare(mailItem.Message.MapiMessageClass, "IPM.Note.Rules.OofTemplate.Microsoft", ignoreCase: true) == 0
                || string.Compare(mailItem.Message.MapiMessageClass, "IPM.Note.Rules.ExternalOofTemplate.Microsoft", ignoreCase: true) == 0;
        }

        public static bool IsMeetingRequestOrResponse(this MailItem mailItem)
        {
            if (string.Compare(mailItem.Message.MapiMessageClass, "IPM.Schedule.Meeting.Request", ignoreCase: true) == 0)
            {
                return true;
            }
            // Covers response classes by prefix, for example "IPM.Schedule.Meeting.Resp.Pos". A
            // class such as "IPM.Schedule.Meeting.Canceled" matches neither test.
            return mailItem.Message.MapiMessageClass.StartsWith("IPM.Schedule.Meeting.Resp.", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsNonDeliveryReport(this MailItem mailItem)
        {
            // Exact, case-insensitive match on the NDR report class.
            return string.Compare(mailItem.Message.MapiMessageClass, "Report.IPM.Note.NDR", ignoreCase: true) == 0;
        }

        public static bool IsSignedMessage(this MailItem mailItem)
        {
            // Any class beginning with "IPM.Note.SMIME" qualifies, but only with the Clear or
            // Opaque security type. So "IPM.Note.SMIME.MultipartSigned" with Clear gives true.
            return mailItem.Message.MapiMessageClass.StartsWith("IPM.Note.SMIME", StringComparison.OrdinalIgnoreCase)
                && (mailItem.Message.MessageSecurityType == MessageSecurityType.Clear
                || mailItem.Message.MessageSecurityType == MessageSecurityType.Opaque);
        }

        public static List<TransportHeaderItem> GetHeaders(this MailItem mailItem)
        {
            var headers = new List<TransportHeaderItem>();
            try
            {
                // Only the root part's headers are read, in document order. Headers of nested MIME
                // parts are not included.
                foreach (var header in mailItem.Message.MimeDocument.RootPart.Headers)
                {
                    headers.Add(new TransportHeaderItem { Value = header.Value, Name = header.Name });
                }
            }
            catch (Exception ex)
            {
                // If enumeration fails, the error is logged and whatever headers were already
                // collected are returned, possibly an empty list.
                EventLogHelper.WriteError("WrapperExtensions GetHeaders " + ex.Message);
            }
            return headers;
        }
        public static bool AddHeader(this MailItem mailItem, Microsoft.Exchange.Data.Mime.Header header)
        {
            try
            {
                var headers = mailItem.Message.MimeDocument.RootPart.Headers;
                // When a header of the same name already exists, nothing is inserted and the
                // method still returns true. False means only that an exception occurred.
                if (headers.FindFirst(header.Name) == null)
                {
                    Microsoft.Exchange.Data.Mime.MimeNode lastChild = headers.LastChild;
                    // Inserting after the last child appends the new header at the end of the root
                    // header list.
                    headers.InsertAfter(header, lastChild);
                }

                return true;
            }
            catch (Exception ex)
            {
                EventLogHelper.WriteError("WrapperExtensions AddHeader " + ex.Message);
            }
            return false;
        }
        // Ek dosyalarının boyutunu hesaplamak için
        public static long GetAttachmentSize(Attachment attachment)
        {

            long attachmentSize = 0;
            try
            {
                using (Stream attachmentStream = attachment.GetContentReadStream())
                {
                    // The size is the Length of the content read stream. Any failure to open or
                    // measure the stream is logged, and 0 is returned.
                    attachmentSize += attachmentStream.Length;
                }
            }
            catch (Exception ex)
            {
                EventLogHelper.WriteError("WrapperExtensions GetAttachmentSize " + ex.Message);
            }
            return attachmentSize;

        }
    }
}

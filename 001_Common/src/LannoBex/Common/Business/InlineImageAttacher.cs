using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Email;
using System;
using System.Collections.Generic;

namespace LannoBex.Common.Business
{
    public static class InlineImageAttacher
    {
        /// <summary>
        /// Adds each asset as an inline attachment whose Content-ID matches the cid reference in
        /// the HTML. Null arguments do nothing.
        /// </summary>
        public static void Attach(MailItem mailItem, IEnumerable<InlineAsset> assets)
        {


            if (mailItem == null || assets == null) return;

            foreach (var a in assets)
            {
                // Null or empty assets are skipped, so they get no attachment.
                if (a?.Bytes == null || a.Bytes.Length == 0) continue;

                // For images cid:..., ContentId should not include angle brackets in Add(name,...) 
                var ct = a.MimeType;
                var cid = a.ContentId;

                // A null ContentId yields an empty name and empty Content-ID.
                Attachment att = mailItem.Message.Attachments.Add(cid ?? "", ct);

                // Headers are added only when a MIME part exists, but the bytes are written either
                // way.
                if (att.MimePart != null)
                {
                    // Set content type
                    att.MimePart.Headers.AppendChild(new AsciiTextHeader("Content-Type", ct));

                    // Set Content-Disposition to inline
                    att.MimePart.Headers.AppendChild(new AsciiTextHeader("Content-Disposition", $"inline; filename=\"{cid}\""));

                    // Set Content-ID for cid referencing
                    att.MimePart.Headers.AppendChild(new AsciiTextHeader("Content-ID", $"<{cid}>"));

                    // Set Content-Transfer-Encoding to base64
                    att.MimePart.Headers.AppendChild(new AsciiTextHeader("Content-Transfer-Encoding", "base64"));
                }

                // Write the bytes into the attachment stream
                using (var s = att.GetContentWriteStream())
                {
                    s.Write(a.Bytes, 0, a.Bytes.Length);
                }
            }
        }

    }
}

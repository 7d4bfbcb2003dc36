/*
 * Describes an attachment by file name and size in bytes.
 */
using LannoBex.Common.Helper;

namespace LannoBex.Common.Item
{
    public class TransportAttachmentItem
    {
        public string AttachmentFileName { get; set; }
        public long AttachmentFileSize { get; set; }

        public override string ToString()
        {
            // Example: a name that GetFileName reduces to a.pdf, with size 2048, shows as a.pdf
            // (2048 byte).
            return $"{AttachmentFileName.GetFileName()} ({AttachmentFileSize} byte)";
        }
    }
}

/*
 * Holds a mailbox's SMTP address, account name and a has-picture flag.
 */
namespace LannoBex.Common.Helper
{
    public class MailBoxItem
    {
        public string PrimarySmtpAddress { get; set; }
        public bool HasPicture { get; set; }
        public string SamAccountName { get; set; }
    }
}

/*
 * Holds saved input state for three forms, one object per form. The constructor creates all three,
 * so none is null after construction. frmMessageTrackingLogHistory pairs each search value with a
 * Boolean of the same name prefixed with cb.
 */
using System;

namespace LannoBex.Common.Item
{
    public class HistoryStorageItem
    {
        public frmTemplatePreviewHistory frmTemplatePreview { get; set; }
        public frmVCardHistory frmVCardHistory { get; set; }
        public frmMessageTrackingLogHistory frmMessageTrackingLogHistory { get; set; }

        public HistoryStorageItem()
        {
            this.frmTemplatePreview = new frmTemplatePreviewHistory();
            this.frmVCardHistory = new frmVCardHistory();
            this.frmMessageTrackingLogHistory = new frmMessageTrackingLogHistory();
        }
    }

    public class frmTemplatePreviewHistory
    {
        public string samAccountName { get; set; }
    }

    public class frmVCardHistory
    {
        public string samAccountName { get; set; }
    }

    public class frmMessageTrackingLogHistory
    {
        public int EventIdNdx { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int SourceNdx { get; set; }
        public string MessageId { get; set; }
        public string Recipients { get; set; }
        public string Sender { get; set; }
        public string Subject { get; set; }
        public string SearchInServer { get; set; }
        public int ItemLimit { get; set; }

        public Boolean cbEventId { get; set; }
        public Boolean cbStartDate { get; set; }
        public Boolean cbEndDate { get; set; }
        public Boolean cbSource { get; set; }
        public Boolean cbMessageId { get; set; }
        public Boolean cbRecipients { get; set; }
        public Boolean cbSender { get; set; }
        public Boolean cbSubject { get; set; }
        public Boolean cbSearchInServer { get; set; }
        public Boolean cbItemLimit { get; set; }


        /// <summary>
        /// Defaults: the date range spans the three days before construction, in local time.
        /// Example: built at 14:00, StartDate is 14:00 three days earlier and EndDate is 14:00 now.
        /// SearchInServer is "*" and ItemLimit is 1000. Of the cb flags, only cbSearchInServer
        /// starts true; the others keep the Boolean default of false.
        /// </summary>
        public frmMessageTrackingLogHistory()
        {
            this.EventIdNdx = 0;
            this.StartDate = DateTime.Now.AddDays(-3);
            this.EndDate = DateTime.Now;
            this.SourceNdx = 0;
            this.MessageId = string.Empty;
            this.Recipients = string.Empty;
            this.Sender = string.Empty;
            this.Subject = string.Empty;
            this.SearchInServer = "*";
            this.ItemLimit = 1000;
            this.cbSearchInServer = true;
        }
    }
}

using LannoBex.Common.Contants;
using LannoBex.Common.Helper;
using LannoBex.Common.Item;
using LannoBex.Common.UIExtensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LannoBex.Tool.MessageTrackingLog.Forms
{
    public partial class frmMain : Form
    {
        #region "Form Events"

        /// <summary>
        /// One helper for the form's whole life: its session and pipeline are shared, so calls run
        /// one at a time on the UI thread. Disposed when the form closes.
        /// </summary>
        private NCExchangeHelper exh = new NCExchangeHelper();
        /// <summary>
        /// Servers found by GetPowerShellVirtualDirectories after connecting; null until then.
        /// </summary>
        private List<PowerShellVirtualDirectoryItem> discoveredServers;

        public frmMain()
        {
            InitializeComponent();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            this.BackColor = Color.WhiteSmoke;
            Controls.ToSetColors();

            // The last filter comes back; both indexes are kept inside the fixed lists.
            var h = getHistory().frmMessageTrackingLogHistory;
            cmbEventId.SelectedIndex = Math.Min(Math.Max(h.EventIdNdx, 0), cmbEventId.Items.Count - 1);
            cmbSource.SelectedIndex = Math.Min(Math.Max(h.SourceNdx, 0), cmbSource.Items.Count - 1);
            dtpStartDate.Value = h.StartDate;
            dtpEndDate.Value = h.EndDate;
            txtMessageId.Text = h.MessageId;
            txtRecipients.Text = h.Recipients;
            txtSender.Text = h.Sender;
            txtSubject.Text = h.Subject;
            txtSearchInServer.Text = h.SearchInServer;
            // NumericUpDown.Value throws outside Minimum..Maximum, so a stored limit is clamped
            // before it is set.
            nudItemLimit.Value = Math.Min(Math.Max(h.ItemLimit, nudItemLimit.Minimum), nudItemLimit.Maximum);
            cbEventId.Checked = h.cbEventId;
            cbStartDate.Checked = h.cbStartDate;
            cbEndDate.Checked = h.cbEndDate;
            cbSource.Checked = h.cbSource;
            cbMessageId.Checked = h.cbMessageId;
            cbRecipients.Checked = h.cbRecipients;
            cbSender.Checked = h.cbSender;
            cbSubject.Checked = h.cbSubject;
            cbSearchInServer.Checked = h.cbSearchInServer;
            cbItemLimit.Checked = h.cbItemLimit;
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The filter is saved on every close, even after a failed connection. The helper is
            // disposed last because nothing uses it after this.
            saveHistory();
            exh.Dispose();
        }
        #endregion "Form Events"

        #region "Functions"
        /// <summary>
        /// Runs synchronously on the UI thread like 004's single export. Only the values whose
        /// checkbox is set take part in the query.
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            // Saved before the query runs, so the filter is kept even when the search fails.
            saveHistory();
            var oldText = btnSearch.Text;
            btnSearch.Text = "In progress..";
            btnSearch.Enabled = false;
            // The handler blocks the UI thread until the query returns, so without Refresh the new
            // text and disabled state would not be painted.
            btnSearch.Refresh();
            // Cleared before connecting, so a failed connection leaves an empty list and an empty
            // status.
            lvLogs.Items.Clear();
            lblStatus.Text = string.Empty;
            if (connect())
            {
                var filter = new MessageTrackingLogFilterItem()
                {
                    EventId = cmbEventId.Text,
                    StartDate = dtpStartDate.Value,
                    EndDate = dtpEndDate.Value,
                    Source = cmbSource.Text,
                    MessageId = txtMessageId.Text.Trim(),
                    Recipients = txtRecipients.Text.Trim(),
                    Sender = txtSender.Text.Trim(),
                    Subject = txtSubject.Text.Trim(),
                    SearchInServer = txtSearchInServer.Text ?? "",
                    ItemLimit = (int)nudItemLimit.Value,
                    cbEventId = cbEventId.Checked,
                    cbStartDate = cbStartDate.Checked,
                    cbEndDate = cbEndDate.Checked,
                    cbSource = cbSource.Checked,
                    cbMessageId = cbMessageId.Checked,
                    cbRecipients = cbRecipients.Checked,
                    cbSender = cbSender.Checked,
                    cbSubject = cbSubject.Checked,
                    cbSearchInServer = cbSearchInServer.Checked,
                    cbItemLimit = cbItemLimit.Checked
                };
                var res = exh.GetMessageTrackingLog(filter, discoveredServers);
                if (!res.IsOk)
                {
                    UIHelper.Instance.ShowError(errorText(res));
                }
                // On an error Data still holds the entries of the servers queried before it.
                var list = res.Data ?? new List<MessageTrackingLogItem>();
                // BeginUpdate stops a redraw for every added row until EndUpdate.
                lvLogs.BeginUpdate();
                foreach (var log in list)
                {
                    // Same columns and order as frmMessageIdResults; the Tag holds the entry.
                    ListViewItem lvi = new ListViewItem($"{log.Timestamp}");
                    lvi.Tag = log;
                    lvi.SubItems.AddRange(new string[] { log.ServerHostName ?? "", log.Sender ?? "", log.Recipients ?? "", log.RecipientStatus ?? "", log.MessageSubject ?? "", log.EventId ?? "", log.Source ?? "", log.MessageId ?? "", $"{log.TotalBytes}", log.ServerHostName ?? "", log.EventData ?? "" });
                    lvLogs.Items.Add(lvi);
                }
                lvLogs.EndUpdate();
                lblStatus.Text = string.Format("{0} Items found", list.Count);
            }
            btnSearch.Text = oldText;
            btnSearch.Enabled = true;
            btnSearch.Refresh();
        }

        /// <summary>
        /// Opens every entry of the row's message id, from all discovered servers, in
        /// frmMessageIdResults.
        /// </summary>
        private void lvLogs_DoubleClick(object sender, EventArgs e)
        {
            var fi = lvLogs.FocusedItem;
            if (fi == null)
            {
                UIHelper.Instance.ShowWarning("Please select any row", "Warning");
                return;
            }
            // btnSearch_Click sets a MessageTrackingLogItem as the Tag of every row it adds, so
            // the cast holds for those rows.
            var messageId = (fi.Tag as MessageTrackingLogItem).MessageId;
            if (messageId.IsNullOrEmpty())
            {
                UIHelper.Instance.ShowWarning("This row has no MessageId", "Warning");
                return;
            }
            // Only the message id and the server filter are set, with "*" as the server. Every
            // other checkbox flag stays false, so the form's current filter takes no part.
            var res = exh.GetMessageTrackingLog2(new MessageTrackingLogFilterItem() { MessageId = messageId, SearchInServer = "*", cbSearchInServer = true }, discoveredServers);
            // Unlike the search, a partial result shows only the error and no dialog.
            if (res.IsOk && res.Data != null)
            {
                new frmMessageIdResults(messageId, res.Data).ShowDialog();
            }
            else
            {
                UIHelper.Instance.ShowError(errorText(res));
            }
        }

        /// <summary>
        /// Connects once, as 004 does, and keeps the session and the discovered servers for later
        /// searches. A failure is shown and the next search tries again.
        /// </summary>
        private bool connect()
        {
            // A non-null list means an earlier connect got through both checks. It is assigned
            // only at the end, so a failed step is repeated from the start next time.
            if (discoveredServers != null)
            {
                return true;
            }
            var fqdn = exh.GetFQDN();
            var url = "http://" + fqdn.Data + "/powershell";
            var con = exh.CheckConnection(url, true);
            if (!con.IsOk)
            {
                UIHelper.Instance.ShowError("Check connection " + url + " failed" + Environment.NewLine + con.Message);
                return false;
            }
            var dirs = exh.GetPowerShellVirtualDirectories();
            if (!dirs.IsOk || dirs.Data == null)
            {
                UIHelper.Instance.ShowError(errorText(dirs));
                return false;
            }
            discoveredServers = dirs.Data;
            return true;
        }

        /// <summary>
        /// The result's message, or the texts of its error records when the cmdlet reported them.
        /// </summary>
        private string errorText<T>(PowerShellResultItem<T> res)
        {
            // A non-empty Message wins. With no Message and no error records, the Message is
            // returned as it is, which may be null or empty. Two error records give two lines.
            if (!res.Message.IsNullOrEmpty() || res.ErrorRecord == null)
            {
                return res.Message;
            }
            return string.Join(Environment.NewLine, res.ErrorRecord.Select(x => x.ToString()));
        }

        /// <summary>
        /// Reads Data/HistoryStorage.json; a missing or unreadable file gives the defaults.
        /// </summary>
        private HistoryStorageItem getHistory()
        {
            var item = JsonHelper.Instance.DeserizalizeObject<HistoryStorageItem>(FileHelper.Instance.ReadAllText(PathConstants.HistoryStorageJson)) ?? new HistoryStorageItem();
            // A file without this form's part gets a fresh one, so callers never see a null
            // history.
            item.frmMessageTrackingLogHistory = item.frmMessageTrackingLogHistory ?? new frmMessageTrackingLogHistory();
            return item;
        }

        /// <summary>
        /// Writes the filter back into the whole history file, keeping the other forms' parts.
        /// </summary>
        private void saveHistory()
        {
            var item = getHistory();
            // The combo boxes are stored as indexes, not texts. frmMain_Load clamps them back into
            // the lists.
            item.frmMessageTrackingLogHistory = new frmMessageTrackingLogHistory()
            {
                EventIdNdx = cmbEventId.SelectedIndex,
                StartDate = dtpStartDate.Value,
                EndDate = dtpEndDate.Value,
                SourceNdx = cmbSource.SelectedIndex,
                MessageId = txtMessageId.Text,
                Recipients = txtRecipients.Text,
                Sender = txtSender.Text,
                Subject = txtSubject.Text,
                SearchInServer = txtSearchInServer.Text,
                ItemLimit = (int)nudItemLimit.Value,
                cbEventId = cbEventId.Checked,
                cbStartDate = cbStartDate.Checked,
                cbEndDate = cbEndDate.Checked,
                cbSource = cbSource.Checked,
                cbMessageId = cbMessageId.Checked,
                cbRecipients = cbRecipients.Checked,
                cbSender = cbSender.Checked,
                cbSubject = cbSubject.Checked,
                cbSearchInServer = cbSearchInServer.Checked,
                cbItemLimit = cbItemLimit.Checked
            };
            FileHelper.Instance.WriteToFile(PathConstants.HistoryStorageJson, JsonHelper.Instance.SerializeObject(item, false));
        }
        #endregion "Functions"
    }
}

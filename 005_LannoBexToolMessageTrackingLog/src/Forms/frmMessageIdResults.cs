using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LannoBex.Common.Helper;
using LannoBex.Common.UIExtensions;
using LannoBex.Console.Common.Forms;

namespace LannoBex.Tool.MessageTrackingLog.Forms
{
    public partial class frmMessageIdResults : Form
    {

        /// <summary>
        /// Log entries passed in by the caller. Load reads Count and iterates over them, so this
        /// must not be null.
        /// </summary>
        private List<MessageTrackingLogItem> list;

        /// <summary>
        /// messageId becomes the window title, and Load later appends the item count to it.
        /// </summary>
        public frmMessageIdResults(string messageId, List<MessageTrackingLogItem> list)
        {
            InitializeComponent();
            
            this.Text = messageId;
            this.list = list;
        }

        private void frmMessageIdResults_Load(object sender, EventArgs e)
        {
            this.BackColor = Color.WhiteSmoke;
            this.Controls.ToSetColors();

            // Appends the count to the title set by the constructor. For example, three entries
            // give "<messageId> - 3 Items found".
            this.Text = this.Text + string.Format(" - {0} Items found", list.Count);

            // Suspends redrawing while rows are added, so EndUpdate below must run for the list to
            // repaint.
            lvLogs.BeginUpdate();            
            lvLogs.Items.Clear();

            foreach (var item in list)
            {
                // Each row's Tag holds the value ToMap returns here. The details view and every
                // Copy action read from that object.
                var log = item.ToMap<MessageTrackingLogItem>();

                ListViewItem lvi = new ListViewItem($"{log.Timestamp}");
                lvi.ForeColor = Color.Black;
                // Without this, each sub-item would take the row's style and ignore its own
                // ForeColor.
                lvi.UseItemStyleForSubItems = false;

                var sub_ServerHostName = new ListViewItem.ListViewSubItem()
                {
                    Text = log.ServerHostName ?? "",
                    ForeColor = Color.Black
                };

                var sub_Sender = new ListViewItem.ListViewSubItem()
                {
                    Text = log.Sender ?? "",
                    ForeColor = Color.Black
                };

                var sub_Size = new ListViewItem.ListViewSubItem()
                {
                    Text = $"{log.TotalBytes}",
                    ForeColor = Color.Black
                };

                var sub_EventId = new ListViewItem.ListViewSubItem()
                {
                    Text = log.EventId ?? "",
                    ForeColor = Color.Black
                };

                var sub_Source = new ListViewItem.ListViewSubItem()
                {
                    Text = log.Source ?? "",
                    ForeColor = Color.Black
                };

                var sub_Recipients = new ListViewItem.ListViewSubItem()
                {
                    Text = log.Recipients ?? "",
                    ForeColor = Color.Black
                };

                var sub_MessageSubject = new ListViewItem.ListViewSubItem()
                {
                    Text = log.MessageSubject ?? "",
                    ForeColor = Color.Black
                };

                var sub_Server = new ListViewItem.ListViewSubItem()
                {
                    Text = log.ServerHostName ?? "",
                    ForeColor = Color.Black
                };

                var sub_MessageId = new ListViewItem.ListViewSubItem()
                {
                    Text = log.MessageId ?? "",
                    ForeColor = Color.Black
                };

                var sub_RecipientsStatus = new ListViewItem.ListViewSubItem()
                {
                    Text = log.RecipientStatus ?? "",
                    ForeColor = Color.Black
                };

                var sub_EventData = new ListViewItem.ListViewSubItem()
                {
                    Text = log.EventData ?? "",
                    ForeColor = Color.Black
                };

                // The Add order below must match the designer's column order. The first column is
                // the timestamp passed to the row constructor, so adding, removing or reordering a
                // column needs the same change here.
                lvi.Tag = log;
                lvi.SubItems.Add(sub_ServerHostName);
                lvi.SubItems.Add(sub_Sender);
                lvi.SubItems.Add(sub_Recipients);
                lvi.SubItems.Add(sub_RecipientsStatus);
                lvi.SubItems.Add(sub_MessageSubject);
                lvi.SubItems.Add(sub_EventId);
                lvi.SubItems.Add(sub_Source);
                lvi.SubItems.Add(sub_MessageId);
                lvi.SubItems.Add(sub_Size);
                lvi.SubItems.Add(sub_Server);
                lvi.SubItems.Add(sub_EventData);


                lvLogs.Items.Add(lvi);
            }

            lvLogs.EndUpdate();

            // A right-click selects the row under the pointer before the menu opens. A click on
            // empty space hits no item, so no menu appears.
            lvLogs.MouseDown += (ss, ee) =>
            {
                if (ee.Button == MouseButtons.Right)
                {
                    var focus = lvLogs.HitTest(ee.X, ee.Y);

                    if (focus.Item != null && focus.Item.Index >= 0)
                    {
                        lvLogs.Items[focus.Item.Index].Selected = true;
                        cmsLogs.Show(lvLogs, ee.Location);
                    }
                }
            };

            // Double-clicking a row opens the same details view as the Show Details menu item.
            lvLogs.DoubleClick += (ss, ee) =>
            {
                showDetails();
            };

        }

        private void tsmShowDetails_Click(object sender, EventArgs e)
        {
            showDetails();
        }

        /// <summary>
        /// Shows the focused row's entry as JSON in a modal window. With no focused row it warns
        /// and returns without opening anything.
        /// </summary>
        private void showDetails()
        {
            var fi = lvLogs.FocusedItem;

            if (fi == null)
            {
                UIHelper.Instance.ShowWarning("Please select any row", "Warning");
                return;
            }

            // Load gives every row a Tag, so this cast yields that row's entry.
            var log = (fi.Tag as MessageTrackingLogItem);
            var content = JsonHelper.Instance.SerializeObject(log, false);
            var frm = new frmInfo("Details - " + log.MessageId, content);
            frm.ShowDialog();
        }

        /// <summary>
        /// Clipboard.SetText throws on a null or empty string, so an empty field clears the
        /// clipboard instead.
        /// </summary>
        private static void CopyToClipboard(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                Clipboard.Clear();
                return;
            }
            Clipboard.SetText(text);
        }

        /// <summary>
        /// Every Copy handler follows this pattern. It warns when no row has focus, and otherwise
        /// copies one field of the row's Tag entry rather than the text shown in the cell.
        /// </summary>
        private void tsmCopyTimeStamp_Click(object sender, EventArgs e)
        {
            var fi = lvLogs.FocusedItem;

            if (fi == null)
            {
                UIHelper.Instance.ShowWarning("Please select any row", "Warning");
                return;
            }
            CopyToClipboard(Convert.ToString((fi.Tag as MessageTrackingLogItem).Timestamp));
        }

        private void tsmCopySender_Click(object sender, EventArgs e)
        {
            var fi = lvLogs.FocusedItem;

            if (fi == null)
            {
                UIHelper.Instance.ShowWarning("Please select any row", "Warning");
                return;
            }
            CopyToClipboard(Convert.ToString((fi.Tag as MessageTrackingLogItem).Sender));
        }

        private void tsmCopyRecipients_Click(object sender, EventArgs e)
        {
            var fi = lvLogs.FocusedItem;

            if (fi == null)
            {
                UIHelper.Instance.ShowWarning("Please select any row", "Warning");
                return;
            }
            CopyToClipboard(Convert.ToString((fi.Tag as MessageTrackingLogItem).Recipients));
        }

        private void tsmCopyRecipientsStatus_Click(object sender, EventArgs e)
        {
            var fi = lvLogs.FocusedItem;

            if (fi == null)
            {
                UIHelper.Instance.ShowWarning("Please select any row", "Warning");
                return;
            }
            CopyToClipboard(Convert.ToString((fi.Tag as MessageTrackingLogItem).RecipientStatus));
        }

        private void tsmCopyMessageSubject_Click(object sender, EventArgs e)
        {
            var fi = lvLogs.FocusedItem;

            if (fi == null)
            {
                UIHelper.Instance.ShowWarning("Please select any row", "Warning");
                return;
            }
            CopyToClipboard(Convert.ToString((fi.Tag as MessageTrackingLogItem).MessageSubject));
        }

        private void tsmCopyEventId_Click(object sender, EventArgs e)
        {
            var fi = lvLogs.FocusedItem;

            if (fi == null)
            {
                UIHelper.Instance.ShowWarning("Please select any row", "Warning");
                return;
            }
            CopyToClipboard(Convert.ToString((fi.Tag as MessageTrackingLogItem).EventId));
        }

        private void tsmCopySource_Click(object sender, EventArgs e)
        {
            var fi = lvLogs.FocusedItem;

            if (fi == null)
            {
                UIHelper.Instance.ShowWarning("Please select any row", "Warning");
                return;
            }
            CopyToClipboard(Convert.ToString((fi.Tag as MessageTrackingLogItem).Source));
        }

        private void tsmCopyMessageId_Click(object sender, EventArgs e)
        {
            var fi = lvLogs.FocusedItem;

            if (fi == null)
            {
                UIHelper.Instance.ShowWarning("Please select any row", "Warning");
                return;
            }
            CopyToClipboard(Convert.ToString((fi.Tag as MessageTrackingLogItem).MessageId));
        }

        private void tsmCopySize_Click(object sender, EventArgs e)
        {
            var fi = lvLogs.FocusedItem;

            if (fi == null)
            {
                UIHelper.Instance.ShowWarning("Please select any row", "Warning");
                return;
            }
            CopyToClipboard(Convert.ToString((fi.Tag as MessageTrackingLogItem).TotalBytes));
        }

        private void tsmCopyServer_Click(object sender, EventArgs e)
        {
            var fi = lvLogs.FocusedItem;

            if (fi == null)
            {
                UIHelper.Instance.ShowWarning("Please select any row", "Warning");
                return;
            }
            CopyToClipboard(Convert.ToString((fi.Tag as MessageTrackingLogItem).ServerHostName));
        }

        private void tsmCopyEventData_Click(object sender, EventArgs e)
        {
            var fi = lvLogs.FocusedItem;

            if (fi == null)
            {
                UIHelper.Instance.ShowWarning("Please select any row", "Warning");
                return;
            }
            CopyToClipboard(Convert.ToString((fi.Tag as MessageTrackingLogItem).EventData));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using LannoBex.Common.Contants;
using LannoBex.Common.Helper;
using LannoBex.Common.Item;
using LannoBex.Tool.MessageTrackingLog.Forms;
using Xunit;

namespace LannoBex.Tests
{
    /// <summary>
    /// 005 Message tracking tool: its main window against the Exchange stand-in's data folder (this
    /// machine plus EX02 and MBX01), NCExchangeHelper's server selection and the filter history.
    /// </summary>
    public class MessageTrackingTests : IDisposable
    {
        private readonly string data = Path.Combine(Path.GetTempPath(), "lannobex-mtl-" + Guid.NewGuid().ToString("N"));
        private readonly string oldData = Environment.GetEnvironmentVariable("LANNOBEX_EXCHANGE_DATA");
        /// <summary>
        /// Short host name. It names the records that have no ServerHostName.
        /// </summary>
        private static readonly string Host = Dns.GetHostName().Split('.')[0];

        public MessageTrackingTests()
        {
            Directory.CreateDirectory(data);
            // The two servers besides this machine that a wildcard search can reach.
            File.WriteAllText(Path.Combine(data, "servers.json"), "[{\"Name\":\"EX02\",\"Fqdn\":\"ex02.example.local\"},{\"Name\":\"MBX01\",\"Fqdn\":\"mbx01.example.local\"}]");
            // Message m2 passes this machine and EX02; records without ServerHostName are this machine's.
            File.WriteAllText(Path.Combine(data, "messagetracking.json"), "[" + string.Join(",",
                Record("09:00:00", "RECEIVE", "SMTP", "", "a@x.test", "Offer", "m1"),
                Record("09:00:02", "DELIVER", "STOREDRIVER", "", "a@x.test", "Offer", "m1"),
                Record("10:00:00", "SEND", "SMTP", "", "b@example.local", "Report", "m2"),
                Record("10:00:01", "RECEIVE", "SMTP", "EX02", "b@example.local", "Report", "m2"),
                Record("10:00:02", "DELIVER", "STOREDRIVER", "EX02", "b@example.local", "Report", "m2"),
                Record("11:00:00", "RECEIVE", "SMTP", "MBX01", "e@x.test", "Other", "m3")) + "]");
            Environment.SetEnvironmentVariable("LANNOBEX_EXCHANGE_DATA", data);
            // Starts the form from defaults. File.Delete does not throw when the file is absent.
            File.Delete(PathConstants.HistoryStorageJson);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("LANNOBEX_EXCHANGE_DATA", oldData);
            Directory.Delete(data, true);
        }

        private static string Record(string time, string eventId, string source, string server, string sender, string subject, string id)
        {
            // An empty server is written as JSON null. Recipients and TotalBytes are fixed, so
            // they show up unchanged in every row.
            return "{\"Timestamp\":\"2025-06-02T" + time + "\",\"EventId\":\"" + eventId + "\",\"Source\":\"" + source + "\",\"ServerHostName\":" + (server == "" ? "null" : "\"" + server + "\"")
                + ",\"Sender\":\"" + sender + "\",\"Recipients\":[\"c@y.test\",\"d@y.test\"],\"MessageSubject\":\"" + subject + "\",\"MessageId\":\"<" + id + "@x.test>\",\"TotalBytes\":2048}";
        }

        private static T Ctl<T>(Form form, string name) where T : Control
        {
            // Single throws if the control name is missing or duplicated.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static void Call(Form form, string method)
        {
            // Private handlers are invoked by reflection. Names ending in Click get a null sender
            // and EventArgs.Empty, and any other method must take no arguments.
            form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, method.EndsWith("Click") ? new object[] { null, EventArgs.Empty } : null);
        }

        /// <summary>
        /// Runs act while a timer hands every window that opens meanwhile (modal ones included) to
        /// onDialog once, then closes it; returns those windows' titles.
        /// </summary>
        private static List<string> WithDialogs(Action act, Action<Form> onDialog = null)
        {
            // Windows open beforehand are snapshotted so they are never handed on or closed.
            var seen = Application.OpenForms.Cast<Form>().ToList();
            var titles = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var f in Application.OpenForms.Cast<Form>().Where(x => !seen.Contains(x)).ToList())
                    {
                        // Added before onDialog runs, so a nested WithDialogs ticking inside it
                        // cannot handle the same window twice.
                        seen.Add(f);
                        titles.Add(f.Text);
                        onDialog?.Invoke(f);
                        // Closing ends a modal ShowDialog, which lets act return.
                        f.Close();
                    }
                };
                timer.Start();
                act();
            }
            return titles;
        }

        private static frmMain OpenMain()
        {
            var frm = new frmMain();
            frm.Show();
            return frm;
        }

        private static List<string[]> Rows(Form form)
        {
            return Ctl<ListView>(form, "lvLogs").Items.Cast<ListViewItem>().Select(x => x.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToList();
        }

        [Fact]
        public void Search_WithEventIdAndSender_ListsTheMatchingRecordsOfAllServers()
        {
            var frm = OpenMain();
            var combo = Ctl<ComboBox>(frm, "cmbEventId");
            combo.SelectedIndex = combo.Items.IndexOf("RECEIVE");
            Ctl<CheckBox>(frm, "cbEventId").Checked = true;
            // Upper-case input still matches, and the row shows the stored lower-case sender.
            Ctl<TextBox>(frm, "txtSender").Text = "B@example.local";
            Ctl<CheckBox>(frm, "cbSender").Checked = true;

            var errors = WithDialogs(() => Ctl<Button>(frm, "btnSearch").PerformClick());

            // No window opened, so no error box was shown.
            Assert.Empty(errors);
            var row = Assert.Single(Rows(frm));
            // Skip(1) drops the timestamp column. The empty cell is the recipient status.
            Assert.Equal(new[] { "EX02", "b@example.local", "c@y.test, d@y.test", "", "Report", "RECEIVE", "SMTP", "<m2@x.test>", "2048" }, row.Skip(1).Take(9));
            Assert.Equal("1 Items found", Ctl<Label>(frm, "lblStatus").Text);
            frm.Close();
        }

        [Fact]
        public void DoubleClick_OpensAllEntriesOfTheMessageId_WithDetailsAndCopy()
        {
            var frm = OpenMain();
            Ctl<TextBox>(frm, "txtSubject").Text = "report";
            Ctl<CheckBox>(frm, "cbSubject").Checked = true;
            // The search itself looks on this machine only; the message id window looks everywhere.
            Ctl<CheckBox>(frm, "cbSearchInServer").Checked = false;
            WithDialogs(() => Ctl<Button>(frm, "btnSearch").PerformClick());
            var lv = Ctl<ListView>(frm, "lvLogs");
            Assert.Single(lv.Items);
            // The handler reads the focused row.
            lv.Items[0].Focused = true;

            List<string[]> rows = null;
            List<string> detailTitles = null;
            string details = null, copied = null;
            var titles = WithDialogs(() => Call(frm, "lvLogs_DoubleClick"), dlg =>
            {
                rows = Rows(dlg);
                // Rows are newest first, so index 1 is RECEIVE on EX02.
                Ctl<ListView>(dlg, "lvLogs").Items[1].Focused = true;
                Call(dlg, "tsmCopyServer_Click");
                copied = Clipboard.GetText();
                detailTitles = WithDialogs(() => Call(dlg, "showDetails"), info => details = info.Controls.OfType<TextBox>().Single().Text);
            });

            // One window, titled with the message id and its three entries.
            Assert.Equal(new[] { "<m2@x.test> - 3 Items found" }, titles);
            Assert.Equal(new[] { "Details - <m2@x.test>" }, detailTitles);
            // Newest first, from this machine and EX02.
            Assert.Equal(new[] { "DELIVER EX02", "RECEIVE EX02", "SEND " + Host }, rows.Select(x => x[6] + " " + x[1]));
            Assert.Equal("EX02", copied);
            Assert.Contains("\"EventId\": \"RECEIVE\"", details);
            frm.Close();
        }

        [Fact]
        public void Copy_OfAnEmptyField_LeavesTheClipboardEmpty()
        {
            // An entry without RecipientStatus, which the list shows as an empty cell.
            var log = new MessageTrackingLogItem { Timestamp = new DateTime(2025, 6, 2, 9, 0, 0), Sender = "a@x.test", MessageId = "<m1@x.test>" };
            var dlg = new frmMessageIdResults(log.MessageId, new List<MessageTrackingLogItem> { log });
            dlg.Show();
            Ctl<ListView>(dlg, "lvLogs").Items[0].Focused = true;
            // Seeded so the check shows the earlier text was replaced.
            Clipboard.SetText("earlier");

            Call(dlg, "tsmCopyRecipientsStatus_Click");
            Assert.Equal("", Clipboard.GetText());
            Call(dlg, "tsmCopySender_Click");
            Assert.Equal("a@x.test", Clipboard.GetText());
            dlg.Close();
        }

        [Theory]
        [InlineData("ex*", true, "EX02")]
        [InlineData("*01", true, "MBX01")]
        [InlineData("*B*", true, "MBX01")]
        [InlineData("mbx01", true, "MBX01")]
        [InlineData("*", true, "EX02,HOST,MBX01")]
        [InlineData("", true, "EX02,HOST,MBX01")]
        [InlineData("zz*", true, "")]
        [InlineData("mbx01", false, "HOST")]
        public void GetMessageTrackingLog_SelectsServersByWildcard_OrTheLocalServerOnly(string input, bool cbSearchInServer, string expected)
        {
            var exh = new NCExchangeHelper();
            Assert.True(exh.CheckConnection("http://" + exh.GetFQDN().Data + "/powershell", true).IsOk);
            var servers = exh.GetPowerShellVirtualDirectories().Data;

            var res = exh.GetMessageTrackingLog(new MessageTrackingLogFilterItem { SearchInServer = input, cbSearchInServer = cbSearchInServer }, servers);
            // Disposed before the asserts, so the result must not depend on the live session.
            exh.Dispose();

            Assert.True(res.IsOk, res.Message);
            var found = res.Data.Select(x => x.ServerHostName.ToUpperInvariant()).Distinct().OrderBy(x => x);
            Assert.Equal(expected.Replace("HOST", Host.ToUpperInvariant()).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(x => x), found);
        }

        [Fact]
        public void History_StartsWithDefaults_AndKeepsTheFilterAndOtherFormsParts()
        {
            // Another form's section, which must survive the save of this form's filter.
            File.WriteAllText(PathConstants.HistoryStorageJson, "{\"frmVCardHistory\":{\"samAccountName\":\"jdoe\"}}");
            var frm = OpenMain();
            Assert.Equal("*", Ctl<TextBox>(frm, "txtSearchInServer").Text);
            Assert.True(Ctl<CheckBox>(frm, "cbSearchInServer").Checked);
            Assert.Equal(1000, Ctl<NumericUpDown>(frm, "nudItemLimit").Value);
            // The default start date is three days back.
            Assert.Equal(DateTime.Now.AddDays(-3).Date, Ctl<DateTimePicker>(frm, "dtpStartDate").Value.Date);

            Ctl<ComboBox>(frm, "cmbSource").SelectedIndex = 2;
            Ctl<CheckBox>(frm, "cbSource").Checked = true;
            Ctl<DateTimePicker>(frm, "dtpEndDate").Value = new DateTime(2025, 6, 2, 12, 0, 0);
            Ctl<TextBox>(frm, "txtRecipients").Text = "c@y.test";
            Ctl<CheckBox>(frm, "cbSearchInServer").Checked = false;
            Ctl<NumericUpDown>(frm, "nudItemLimit").Value = 50;
            frm.Close();

            frm = OpenMain();
            Assert.Equal(2, Ctl<ComboBox>(frm, "cmbSource").SelectedIndex);
            Assert.True(Ctl<CheckBox>(frm, "cbSource").Checked);
            Assert.Equal(new DateTime(2025, 6, 2, 12, 0, 0), Ctl<DateTimePicker>(frm, "dtpEndDate").Value);
            Assert.Equal("c@y.test", Ctl<TextBox>(frm, "txtRecipients").Text);
            Assert.False(Ctl<CheckBox>(frm, "cbSearchInServer").Checked);
            Assert.Equal(50, Ctl<NumericUpDown>(frm, "nudItemLimit").Value);
            frm.Close();
            var saved = JsonHelper.Instance.DeserizalizeObject<HistoryStorageItem>(File.ReadAllText(PathConstants.HistoryStorageJson));
            Assert.Equal("jdoe", saved.frmVCardHistory.samAccountName);
        }
    }
}

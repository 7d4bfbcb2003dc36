using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using LannoBex.Common.Contants;
using LannoBex.Common.Helper;
using Xunit;
using MailboxPhotoForm = LannoBex.Tool.MailboxPhotoExport.frmMain;

namespace LannoBex.Tests
{
    /// <summary>
    /// 004 Mailbox photo tool and the library's Exchange management calls (NCExchangeHelper) against the
    /// Exchange stand-in's data folder, and the licence status. Needs a DNS domain (unshare + domainname).
    /// </summary>
    public class ExchangeToolsTests : IDisposable
    {
        /// <summary>
        /// Fixed bytes stored as two mailboxes' photos. The tests compare the exported data against
        /// these exact bytes and against their base64 text.
        /// </summary>
        private static readonly byte[] Photo = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4 };
        /// <summary>
        /// Each test instance gets its own folder, so runs never share mailbox or agent files.
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string data = Path.Combine(Path.GetTempPath(), "lannobex-exch-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read before the constructor overwrites the variable, so Dispose can restore the earlier
        /// value, null included.
        /// </summary>
        private readonly string oldData = Environment.GetEnvironmentVariable("LANNOBEX_EXCHANGE_DATA");

        public ExchangeToolsTests()
        {
            Directory.CreateDirectory(Path.Combine(data, "photos"));
            // Two user mailboxes and one shared mailbox. Only jdoe and info get photos, so the
            // export must skip the shared one and report bwhite as having none.
            File.WriteAllText(Path.Combine(data, "mailboxes.json"), "[{\"SamAccountName\":\"jdoe\",\"PrimarySmtpAddress\":\"jdoe@example.local\",\"RecipientTypeDetails\":\"UserMailbox\"},"
                + "{\"SamAccountName\":\"bwhite\",\"PrimarySmtpAddress\":\"bwhite@example.local\",\"RecipientTypeDetails\":\"UserMailbox\"},"
                + "{\"SamAccountName\":\"info\",\"PrimarySmtpAddress\":\"info@example.local\",\"RecipientTypeDetails\":\"SharedMailbox\"}]");
            File.WriteAllBytes(Path.Combine(data, "photos", "jdoe.jpg"), Photo);
            File.WriteAllBytes(Path.Combine(data, "photos", "info.jpg"), Photo);
            // Malware Agent starts at priority 1. The install test expects a new agent to take 1
            // and expects Malware Agent to return to 1 after uninstall.
            File.WriteAllText(Path.Combine(data, "transportagents.json"), "[{\"Identity\":\"Malware Agent\",\"Enabled\":true,\"Priority\":1}]");
            File.WriteAllText(Path.Combine(data, "transportconfig.json"), "{\"MaxSendSize\":\"10 MB\",\"MaxRecipientEnvelopeLimit\":500}");
            File.WriteAllText(Path.Combine(data, "transportservice.json"), "[{\"MessageTrackingLogEnabled\":true,\"MessageTrackingLogMaxAge\":\"30.00:00:00\"}]");
            // Starts Stopped so the restart test can see the status change to Running.
            File.WriteAllText(Path.Combine(data, "services.json"), "[{\"Name\":\"MSExchangeTransport\",\"Status\":\"Stopped\"}]");
            // Set only after every file exists, so no call can see a half-written folder.
            Environment.SetEnvironmentVariable("LANNOBEX_EXCHANGE_DATA", data);
            // The user photo folder is shared rather than per test. Leftover .nc files are removed
            // because the tests assert the exact set of files.
            foreach (var file in Directory.GetFiles(PathConstants.UserPhotosPath, "*.nc"))
            {
                File.Delete(file);
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("LANNOBEX_EXCHANGE_DATA", oldData);
            Directory.Delete(data, true);
        }

        private static string Url(NCExchangeHelper exh)
        {
            // Built from this machine's FQDN. A connection to any other host fails.
            return "http://" + exh.GetFQDN().Data + "/powershell";
        }

        /// <summary>
        /// Uses the default CheckConnection form, which keeps the session so later calls find the
        /// imported commands. A failed connect fails here rather than in a later call.
        /// </summary>
        private static NCExchangeHelper Connect()
        {
            var exh = new NCExchangeHelper();
            Assert.True(exh.CheckConnection(Url(exh)).IsOk);
            return exh;
        }

        private static string Errors<T>(PowerShellResultItem<T> res)
        {
            // ErrorRecord can be null, and string.Join throws on a null sequence, so an empty list
            // is substituted.
            return res.Message + string.Join(" ", res.ErrorRecord ?? new List<System.Management.Automation.ErrorRecord>());
        }

        private static string PhotoFile(string sam)
        {
            return Path.Combine(PathConstants.UserPhotosPath, sam + ".nc");
        }

        /// <summary>
        /// Clicks a button of the 004 window, answers Yes to each message box that opens meanwhile (an
        /// OK box is closed) and pumps until the log ends with its last line; returns the boxes' titles.
        /// </summary>
        private static List<string> Click(MailboxPhotoForm frm, string button)
        {
            // A Windows Forms timer ticks on the UI thread, including inside a message box's modal
            // loop. This lets PerformClick return once the box is answered.
            var titles = new List<string>();
            var log = frm.Controls.Find("rtbLog2", true).Single();
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList because clicking or closing a box changes OpenForms while it is being
                    // enumerated.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(x => x != frm).ToList())
                    {
                        titles.Add(box.Text);
                        // Mnemonic markers are stripped so "&Yes" also matches.
                        var yes = box.Controls.OfType<Button>().FirstOrDefault(x => x.Text.Replace("&", "") == "Yes");
                        if (yes != null)
                        {
                            yes.PerformClick();
                        }
                        else
                        {
                            box.Close();
                        }
                    }
                };
                timer.Start();
                ((Button)frm.Controls.Find(button, true).Single()).PerformClick();
                var watch = Stopwatch.StartNew();
                // The loop waits only when a Confirm box was shown, since otherwise no export
                // runs. It stops at either final log line or after 30 seconds.
                while (titles.Contains("Confirm") && !(log.Text.Contains("All of done.") || log.Text.Contains("No photos were transferred")) && watch.Elapsed.TotalSeconds < 30)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                // One more pump so pending log updates land before the timer is disposed.
                Application.DoEvents();
            }
            return titles;
        }

        private static MailboxPhotoForm OpenForm()
        {
            var frm = new MailboxPhotoForm();
            frm.Show();
            return frm;
        }

        [Fact]
        public void PhotoExport_All_WritesBase64OfEveryUserMailboxPhoto()
        {
            var frm = OpenForm();

            // Exactly one box: the confirmation. Any error box would also appear in the list.
            Assert.Equal(new[] { "Confirm" }, Click(frm, "btnPhotoSync"));

            var log = frm.Controls.Find("rtbLog2", true).Single().Text;
            // Only the two user mailboxes are counted. The shared mailbox is left out even though
            // it has a photo.
            Assert.Contains("2 items found", log);
            Assert.Contains("bwhite have no any photo!", log);
            Assert.Equal(Convert.ToBase64String(Photo), File.ReadAllText(PhotoFile("jdoe")));
            Assert.False(File.Exists(PhotoFile("bwhite")));
            Assert.False(File.Exists(PhotoFile("info")));
            frm.Close();
        }

        [Fact]
        public void PhotoExport_One_WritesThatMailboxOnly_AndWarnsOnEmptyOrUnknownName()
        {
            var frm = OpenForm();
            var name = frm.Controls.Find("txtSamAccountName", true).Single();

            // A whitespace-only name raises a Warning and no Confirm, so Click returns without
            // waiting for the log.
            name.Text = "  ";
            Assert.Equal(new[] { "Warning" }, Click(frm, "btnSingleExport"));
            name.Text = "nobody";
            // An unknown name is still confirmed, then logs that nothing was transferred and
            // writes no file.
            Assert.Equal(new[] { "Confirm" }, Click(frm, "btnSingleExport"));
            Assert.Contains("No photos were transferred", frm.Controls.Find("rtbLog2", true).Single().Text);
            Assert.Empty(Directory.GetFiles(PathConstants.UserPhotosPath, "*.nc"));

            // Upper-case input still matches, and the file is named after the stored lower-case
            // account.
            name.Text = "JDOE";
            Click(frm, "btnSingleExport");
            Assert.Contains("All of done.", frm.Controls.Find("rtbLog2", true).Single().Text);
            Assert.Equal(new[] { PhotoFile("jdoe") }, Directory.GetFiles(PathConstants.UserPhotosPath, "*.nc"));
            frm.Close();
        }

        [Fact]
        public void Session_IsOnlyToThisMachine_AndCommandsRunOnlyOnceImportedFromIt()
        {
            var exh = new NCExchangeHelper();
            var other = exh.CheckConnection("http://ex99.example.local/powershell");
            Assert.False(other.IsOk);
            // Only this machine is accepted as the server.
            Assert.Contains("Connecting to remote server ex99.example.local failed", other.Message);

            // A test-only connection keeps no session, so Get-Mailbox is never imported.
            Assert.True(exh.CheckConnection(Url(exh), false).IsOk);
            // Commands run only after being imported from a kept session.
            var mbox = exh.GetMailBox();
            Assert.False(mbox.IsOk);
            Assert.Contains("'Get-Mailbox' is not recognized", mbox.Message);
        }

        [Fact]
        public void Mailbox_UnknownOrWithoutPhoto_Fails()
        {
            var exh = Connect();
            var unknown = exh.GetMailBox("nobody");
            Assert.False(unknown.IsOk);
            // The failure text may sit in Message or in ErrorRecord, so both are searched.
            Assert.Contains("couldn't be found", Errors(unknown));

            // The earlier call's errors do not fail the next ones on the same helper.
            Assert.False(exh.GetMailBox("bwhite").Data.Single().HasPicture);
            var photo = exh.GetUserPhoto("bwhite");
            Assert.False(photo.IsOk);
            // A mailbox without a photo yields null data, not an empty picture.
            Assert.Null(photo.Data);
            var jdoe = exh.GetUserPhoto("jdoe");
            Assert.True(jdoe.IsOk);
            Assert.Equal(Photo, jdoe.Data.PictureData);
        }

        [Fact]
        public void TransportAgent_InstallPriorityDisableEnableUninstall_KeptOnTheServer()
        {
            var exh = Connect();
            var assembly = Path.Combine(data, "LannoBex.Transport.dll");
            // Install fails when the assembly path doesn't exist, so a file is written. Its
            // contents are never checked here.
            File.WriteAllBytes(assembly, new byte[1]);

            Assert.True(exh.InstallTransportAgent("LannoBex", "LannoBex.Transport.Routing.NCRoutingAgentFactory", assembly).Data);
            Assert.True(exh.SetTransportAgentPriority("LannoBex", 1).Data);
            // A fresh connection reads through a new session, showing that the change was kept on
            // the server and not in this helper.
            var agents = Connect().GetTransportAgents().Data;
            Assert.Equal(new[] { "LannoBex", "Malware Agent" }, agents.OrderBy(x => x.Priority).Select(x => x.Identity));
            // A lower-case name still finds the agent, so the lookup ignores case.
            Assert.True(exh.IsTransportAgentEnabled(agents, "lannobex").Data);
            Assert.Equal(assembly, agents.Single(x => x.Identity == "LannoBex").AssemblyPath);

            Assert.True(exh.DisableTransportAgent("LannoBex").Data);
            Assert.False(exh.IsTransportAgentEnabled(exh.GetTransportAgents().Data, "LannoBex").Data);
            Assert.True(exh.EnableTransportAgent("LannoBex").Data);
            Assert.True(exh.IsTransportAgentEnabled(exh.GetTransportAgents().Data, "LannoBex").Data);
            Assert.True(exh.UnInstallTransportAgent("LannoBex").Data);
            agents = exh.GetTransportAgents().Data;
            Assert.False(exh.IsTransportAgentInstalled(agents, "LannoBex").Data);
            // With LannoBex gone, Malware Agent is back at priority 1.
            Assert.Equal(1, agents.Single().Priority);
        }

        [Fact]
        public void TransportAgent_NotFoundOrAssemblyMissing_FailsWithTheSetupHint()
        {
            var exh = Connect();
            var hint = "Please make sure LannoBex setup has been installed on the server.";

            var install = exh.InstallTransportAgent("LannoBex", "F", Path.Combine(data, "missing.dll"));
            Assert.False(install.IsOk);
            Assert.StartsWith(hint, install.Message);
            // An unknown agent's priority change gets the same setup hint. Enable gives its own
            // "doesn't exist" message instead.
            var priority = exh.SetTransportAgentPriority("Nope", 1);
            Assert.StartsWith(hint, priority.Message);
            var enable = exh.EnableTransportAgent("Nope");
            Assert.False(enable.IsOk);
            Assert.Equal("Transport agent \"Nope\" doesn't exist.", enable.Message);
            // With a single agent installed, priority 2 is rejected.
            Assert.False(exh.SetTransportAgentPriority("Malware Agent", 2).IsOk);
        }

        [Fact]
        public void ServersConfigAndServices_AreReadFromThisServer_AndTransportRestarts()
        {
            var exh = Connect();
            // The first DNS label, since servers are listed by short name.
            var host = Dns.GetHostName().Split('.')[0];

            var dirs = exh.GetPowerShellVirtualDirectories().Data;
            // Exactly one virtual directory: this machine's, at the same URL the tests connect to.
            Assert.Equal(host + " " + Url(exh), string.Join(",", dirs.Select(x => x.Server + " " + x.InternalUrl)));
            Assert.True(exh.GetExchangeServer(host).IsOk);
            Assert.False(exh.GetExchangeServer("ex99").IsOk);

            var config = Connect().GetTransportConfig().Data;
            Assert.Equal("10 MB", config.MaxSendSize);
            Assert.Equal(500, config.MaxRecipientEnvelopeLimit);
            var service = exh.GetTransportService().Data.Single();
            Assert.Equal(host, service.Name);
            Assert.True(service.MessageTrackingLogEnabled);

            // The restart rewrites the service's status in services.json.
            Assert.True(exh.RestartMsExchangeTransport(host).IsOk);
            Assert.Contains("\"Status\": \"Running\"", File.ReadAllText(Path.Combine(data, "services.json")));
            Assert.False(exh.RestartMsExchangeTransport("ex99").IsOk);
        }

        [Fact]
        public void ExportActiveMailSenders_WritesTheSortedSendersOfTheLastDays()
        {
            // One tracking entry, days before now, in sortable time format.
            Func<int, string, string, string> record = (days, eventId, sender) =>
                "{\"Timestamp\":\"" + DateTime.Now.AddDays(-days).ToString("s") + "\",\"EventId\":\"" + eventId + "\",\"Sender\":\"" + sender + "\"}";
            // Only SEND and SENDEXTERNAL count. RECEIVE, the health mailbox and the nine-day-old
            // entry are excluded, and zed appears once. The "out" folder doesn't exist beforehand.
            File.WriteAllText(Path.Combine(data, "messagetracking.json"), "[" + string.Join(",", record(1, "SEND", "zed@example.local"),
                record(1, "SENDEXTERNAL", "amy@example.local"), record(2, "SEND", "zed@example.local"), record(1, "RECEIVE", "bob@example.local"),
                record(1, "SEND", "HealthMailbox01@example.local"), record(9, "SEND", "old@example.local")) + "]");
            var file = Path.Combine(data, "out", "senders.txt");

            var res = Connect().ExportActiveMailSendersToFile(file);

            Assert.True(res.IsOk, res.Message);
            Assert.Equal(new[] { "amy@example.local", "zed@example.local" }, File.ReadAllLines(file));
        }

        [Fact]
        public void NotConnected_WithoutTheServersData_EveryCallFails()
        {
            // A folder that doesn't exist, so no server data is found.
            Environment.SetEnvironmentVariable("LANNOBEX_EXCHANGE_DATA", Path.Combine(data, "missing"));
            var exh = new NCExchangeHelper();

            Assert.False(exh.CheckConnection(Url(exh)).IsOk);
            Assert.False(exh.GetTransportAgents().IsOk);
            Assert.False(exh.ExportActiveMailSendersToFile(Path.Combine(data, "senders.txt")).IsOk);
            // A failed export leaves no file behind.
            Assert.False(File.Exists(Path.Combine(data, "senders.txt")));
        }

        [Fact]
        public void Licence_WithoutALicence_IsNotAlive()
        {
            // Precondition: no licence file is present on this machine. The test never creates
            // one.
            Assert.False(File.Exists(PathConstants.LicenseJson));

            Assert.Null(LicenseHelper.CheckAndUpdateLicenseStatus());
            Assert.False(LicenseHelper.IsLicenseAlive());
        }
    }
}

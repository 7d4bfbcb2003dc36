using LannoBex.Common;
using LannoBex.Common.Contants;
using LannoBex.Common.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace LannoBex.Common.Example
{
    /// <summary>
    /// Runs the library's Exchange management and licence calls in the order an administrator would and
    /// prints what comes back. The Exchange server is this machine (see the README for the data folder).
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Argument: how many days back the active senders are exported (default 3).
        /// </summary>
        static int Main(string[] args)
        {
            // A non-numeric argument makes int.Parse throw before anything runs. A negative number
            // is passed through unchanged.
            int daysBack = args.Length > 0 ? int.Parse(args[0]) : 3;
            var exh = new NCExchangeHelper();
            var fqdn = exh.GetFQDN();
            // The remote PowerShell endpoint is addressed by this machine's FQDN. The connection
            // check therefore comes first, and a failure exits with 1 before any agent is changed.
            var url = "http://" + fqdn.Data + "/powershell";
            if (!Print("CheckConnection " + url, exh.CheckConnection(url)))
            {
                return 1;
            }
            var dirs = exh.GetPowerShellVirtualDirectories();
            // Data can be null on a failed call, so an empty list stands in and Select never sees
            // null.
            Print("GetPowerShellVirtualDirectories", dirs, (dirs.Data ?? new List<PowerShellVirtualDirectoryItem>()).Select(x => x.Server + " " + x.InternalUrl));
            Print("GetExchangeServer " + Dns.GetHostName(), exh.GetExchangeServer(Dns.GetHostName()));

            // Transport agent: list, install (and enable), priority, disable, enable, uninstall.
            string name = SharedConstants.TransportAgentName;
            ListAgents(exh, name);
            string assembly = SharedConstants.LannoBexTransportDll.ToAttachPath(AppDomain.CurrentDomain.BaseDirectory);
            // Install comes before the priority change because the priority call names the agent
            // that install adds.
            Print("InstallTransportAgent " + name, exh.InstallTransportAgent(name, "LannoBex.Transport.Routing.NCRoutingAgentFactory", assembly));
            Print("SetTransportAgentPriority " + name + " 1", exh.SetTransportAgentPriority(name, 1));
            ListAgents(exh, name);
            Print("DisableTransportAgent " + name, exh.DisableTransportAgent(name));
            ListAgents(exh, name);
            Print("EnableTransportAgent " + name, exh.EnableTransportAgent(name));
            // The agent is enabled again before uninstalling, so the run ends with the agent
            // removed whatever state the earlier steps left.
            Print("UnInstallTransportAgent " + name, exh.UnInstallTransportAgent(name));
            ListAgents(exh, name);
            Print("RestartMsExchangeTransport " + Dns.GetHostName(), exh.RestartMsExchangeTransport(Dns.GetHostName()));

            // Transport configuration and services.
            var config = exh.GetTransportConfig();
            Print("GetTransportConfig", config, config.Data == null ? null : new[] { $"MaxSendSize {config.Data.MaxSendSize}, MaxReceiveSize {config.Data.MaxReceiveSize}, MaxRecipientEnvelopeLimit {config.Data.MaxRecipientEnvelopeLimit}, MaxDumpsterTime {config.Data.MaxDumpsterTime}" });
            var services = exh.GetTransportService();
            Print("GetTransportService", services, (services.Data ?? new List<TransportServiceItem>()).Select(x => $"{x.Name}: MessageTrackingLogEnabled {x.MessageTrackingLogEnabled}, MaxAge {x.MessageTrackingLogMaxAge}, Path {x.MessageTrackingLogPath}"));

            // Active senders of the last days.
            var senders = "ActiveSenders.txt".ToAttachPath(PathConstants.DataPath);
            // The file's lines are printed only when it exists, so a failed export prints the
            // status line alone.
            Print($"ExportActiveMailSendersToFile {senders} ({daysBack} days)", exh.ExportActiveMailSendersToFile(senders, daysBack), System.IO.File.Exists(senders) ? System.IO.File.ReadAllLines(senders) : null);
            // The helper is disposed here because the licence calls below do not use it.
            exh.Dispose();

            // Licence status: no licence is made here, so the status is not alive.
            var licence = LicenseHelper.CheckAndUpdateLicenseStatus();
            System.Console.WriteLine("CheckAndUpdateLicenseStatus: " + (licence == null ? "no licence" : "licence of " + licence.InstitutionTitle + ", ends " + licence.LicenseEndDate.ToShortDateString()));
            System.Console.WriteLine("IsLicenseAlive: " + LicenseHelper.IsLicenseAlive());
            System.Console.WriteLine("GetDomain: " + LicenseHelper.GetDomain());
            System.Console.WriteLine("GetClientQuota: " + LicenseHelper.GetClientQuota());
            return 0;
        }

        /// <summary>
        /// Lists the transport agents and whether the named one is installed and enabled.
        /// </summary>
        static void ListAgents(NCExchangeHelper exh, string name)
        {
            var agents = exh.GetTransportAgents();
            Print("GetTransportAgents", agents, (agents.Data ?? new List<TransportAgentInfo>()).Select(x => $"{x.Priority} {x.Identity} Enabled {x.Enabled}"));
            // Both checks reuse the list fetched above instead of asking the server again.
            System.Console.WriteLine($"  {name} installed {exh.IsTransportAgentInstalled(agents.Data, name).Data}, enabled {exh.IsTransportAgentEnabled(agents.Data, name).Data}");
        }

        /// <summary>
        /// Prints a result: OK or its message and error records, then its lines.
        /// </summary>
        static bool Print<T>(string call, PowerShellResultItem<T> res, IEnumerable<string> lines = null)
        {
            // A null ErrorRecord list prints as nothing, so a failure without records shows just
            // its message.
            System.Console.WriteLine(call + ": " + (res.IsOk ? "OK" : "FAILED " + res.Message + string.Join(" ", res.ErrorRecord ?? new List<System.Management.Automation.ErrorRecord>())));
            foreach (var line in lines ?? new string[0])
            {
                System.Console.WriteLine("  " + line);
            }
            // Returning IsOk lets Main stop on the connection check.
            return res.IsOk;
        }
    }
}

/*
 * Runs Exchange management cmdlets through one hosted PowerShell instance. It opens a remote
 * session to an Exchange endpoint, imports the cmdlets it needs from that session on demand, and
 * uses them to read servers, virtual directories, mailboxes, photos, transport settings and
 * message tracking logs. It also installs, enables, disables, reprioritizes and uninstalls
 * transport agents. Callers must first set up the held session through CheckConnection with
 * setSession true, because every command import targets that session. Each operation clears the
 * shared command list before building its own pipeline, then maps the returned PSObjects to model
 * types, and most operations report failures through PowerShellResultItem instead of throwing.
 */
using Microsoft.Exchange.Data.Common;
using Microsoft.PowerShell;
using LannoBex.Common.Helper;
using LannoBex.Common.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Web.UI;

namespace LannoBex.Common.Helper
{
    /// <summary>
    /// Every method shares one PowerShell instance and rebuilds its command list on each call, so
    /// calls on one helper must run one at a time. Dispose removes the held session before
    /// releasing that instance.
    /// </summary>
    public class NCExchangeHelper : IDisposable
    {
        /// <summary>
        /// The single runspace-backed instance used for every command. Creating the session,
        /// importing its cmdlets and invoking them all happen here, so the imported proxies stay
        /// visible to later calls.
        /// </summary>
        PowerShell powerShellInstance;
        /// <summary>
        /// Names of cmdlets already imported from the current session, compared case-insensitively.
        /// RemoveSession resets it, so a new session always imports its cmdlets again.
        /// </summary>
        List<string> ImportedCommands;
        /// <summary>
        /// The remote Exchange session that ImportSessionCommands imports from. SetSession replaces
        /// it only on success, and removes the previous session before doing so.
        /// </summary>
        public PSSession session;

        public NCExchangeHelper()
        {
            // Default session state brings in the standard cmdlets such as New-PSSession,
            // Import-PSSession and Invoke-Command that the methods below call by name.
            var s = InitialSessionState.CreateDefault();
            // Import-PSSession loads its proxies as a generated script module, which the execution
            // policy could block, so the policy is lifted for this runspace only.
            s.ExecutionPolicy = ExecutionPolicy.Unrestricted;
            powerShellInstance = PowerShell.Create(s);
            this.ImportedCommands = new List<string>();
        }
        /// <summary>
        /// Removes the held session, if any, then disposes the PowerShell instance. Any failure is
        /// swallowed so that disposing never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (session != null)
                {
                    RemoveSession(session);
                }
                // The session is removed before the instance is disposed, because RemoveSession
                // itself runs Remove-PSSession through this instance.
                powerShellInstance.Dispose();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds the local fully qualified host name from the machine's DNS domain and host name,
        /// for example host "web01" with domain "corp.local" becomes "web01.corp.local", while
        /// "web01.corp.local" stays as it is. The result carries no failure state because nothing
        /// here is caught.
        /// </summary>
        public PowerShellResultItem<string> GetFQDN()
        {
            PowerShellResultItem<string> res = new PowerShellResultItem<string>();

            string dnsSuffix = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = Dns.GetHostName();
            // The dot is prefixed so the suffix check matches a whole domain label, not just any
            // trailing text; without a domain nothing is appended.
            if (!dnsSuffix.IsNullOrEmpty()) dnsSuffix = "." + dnsSuffix;
            // With an empty domain the suffix stays "", and EndsWith("") is true, so the host name
            // is returned unchanged.
            if (!hostName.EndsWith(dnsSuffix))
            { // if hostname does not already include domain name
                hostName += dnsSuffix;   // add it   
            }
            res.Data = hostName;
            return res;
        }
        /// <summary>
        /// Tests an Exchange endpoint by opening a session with default authentication. With
        /// setSession true the new session becomes the held one, and with false it is removed
        /// straight away, so the call only probes reachability. Failure copies the message and
        /// process code from SetSession.
        /// </summary>
        public PowerShellResultItem<bool> CheckConnection(string exchangeUrl, bool setSession = true)
        {
            PowerShellResultItem<bool> res = new PowerShellResultItem<bool>();
            // Passing AuthenticationMechanism.Default as an int routes SetSession into its default
            // branch.
            PowerShellResultItem<bool> sRes = this.SetSession(exchangeUrl, (int)AuthenticationMechanism.Default, setSession);
            if (sRes.IsOk)
            {
                res = new PowerShellResultItem<bool>(true, true);
            }
            else
            {
                res = new PowerShellResultItem<bool>(sRes.IsOk, false, sRes.Message, sRes.ProcessCode);
            }
            return res;
        }

        /// <summary>
        /// Opens a Microsoft.Exchange remote session in two invocations: first default session
        /// options, then New-PSSession with those options. On success the result is left as
        /// constructed. A null session gives code -1, and any exception gives its text and HResult.
        /// </summary>
        private PowerShellResultItem<bool> SetSession(string exchangeServer, int authType, bool setSession)
        {
            var res = new PowerShellResultItem<bool>();
            try
            {
                //Create Session Option
                powerShellInstance.Commands.Clear();
                // New-PSSessionOption without parameters yields default options. If the cast
                // fails, sessionOptions is null and is passed on as such.
                powerShellInstance.AddCommand("New-PSSessionOption");

                var sessionOptions = powerShellInstance.Invoke()
                    .FirstOrDefault()?.BaseObject as PSSessionOption;

                // Create Session
                powerShellInstance.Commands.Clear();
                // A malformed exchangeServer makes the Uri constructor throw, which lands in the
                // catch block. ErrorAction Stop turns a connection error into a terminating error,
                // so Invoke throws instead of returning nothing.
                powerShellInstance.AddCommand("New-PSSession")
                    .AddParameter("ConfigurationName", "Microsoft.Exchange")
                    .AddParameter("ConnectionUri", new Uri(exchangeServer))
                    .AddParameter("SessionOption", sessionOptions)
                    .AddParameter("AllowRedirection", true)
                    .AddParameter("ErrorAction", "Stop");

                // Only Basic and Negotiate are forwarded as given, and every other value,
                // including unknown ints, falls back to Default. The two named cases pass the int
                // itself rather than the enum.
                switch (authType)
                {
                    case (int)AuthenticationMechanism.Basic:
                        powerShellInstance.AddParameter("Authentication", authType);
                        break;
                    case (int)AuthenticationMechanism.Negotiate:
                        powerShellInstance.AddParameter("Authentication", authType);
                        break;
                    default:
                        powerShellInstance.AddParameter("Authentication", AuthenticationMechanism.Default);
                        break;
                }

                // Executes our command
                var session = powerShellInstance.Invoke()
                    .FirstOrDefault()?.BaseObject as PSSession;

                // This local session shadows the field, so this.session below refers to the held
                // session.
                if (session != null)
                {
                    if (setSession)
                    {
                        // The old session is removed before the field is overwritten, so only one
                        // session is held at a time. RemoveSession also empties the import cache.
                        if (this.session != null)
                        {
                            RemoveSession(this.session);
                        }
                        this.session = session;
                    }
                    else
                    {
                        // The probe session is discarded. Because RemoveSession also empties
                        // ImportedCommands, later calls re-import their cmdlets from the held
                        // session.
                        this.RemoveSession(session);
                    }
                }
                else
                {
                    res = new PowerShellResultItem<bool>(false, false, "session is null", -1);
                }
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, becomes the message, and HResult
                // becomes the process code.
                res = new PowerShellResultItem<bool>(false, false, ex.ToString(), ex.HResult);
            }
            return res;
        }
        /// <summary>
        /// Removes any given session, held or not, through Remove-PSSession with ErrorAction Stop,
        /// so a failure throws and is reported as IsOk false with the exception text. It does not
        /// clear the session field.
        /// </summary>
        public PowerShellResultItem<bool> RemoveSession(PSSession session)
        {
            var res = new PowerShellResultItem<bool>();
            try
            {
                powerShellInstance.Commands.Clear();
                powerShellInstance.AddCommand("Remove-PSSession")
                    .AddParameter("Session", session)
                    .AddParameter("ErrorAction", "Stop")
                    .Invoke();
                // Data is set only when Remove-PSSession completed without throwing.
                res.Data = true;
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.Message = ex.ToString();
            }
            // The cache is emptied whether removal succeeded or failed, because the imported
            // proxies were bound to a session that is being dropped.
            ImportedCommands = new List<string>();
            return res;
        }
        /// <summary>
        /// Imports each named cmdlet that is not yet cached from the held session, one
        /// Import-PSSession call per name. It stops at the first failure and returns its text with
        /// code -1, while names imported before that stay cached. Names already cached are skipped,
        /// so repeated calls cost nothing.
        /// </summary>
        private PowerShellResultItem<bool> ImportSessionCommands(string[] commands)
        {
            foreach (var command in commands)
            {
                // A case-insensitive match, so "Get-MailBox" and "Get-Mailbox" count as the same
                // cached name.
                if (this.ImportedCommands
                    .FirstOrDefault(x => x.ToLower() == command.ToLower()) == null)
                {
                    try
                    {
                        powerShellInstance.Commands.Clear();
                        // AllowClobber lets the imported proxy load even when a command with the
                        // same name already exists in the runspace.
                        powerShellInstance.AddCommand("Import-PSSession")
                            .AddParameter("Session", session)
                            .AddParameter("AllowClobber", true)
                            .AddParameter("CommandName", new string[] { command })
                            ;
                        powerShellInstance.Invoke();

                        // The name is cached only after Invoke returned, so a name whose import
                        // threw is tried again next time.
                        this.ImportedCommands.Add(command);
                    }
                    catch (Exception ex)
                    {
                        return new PowerShellResultItem<bool>(false, false, ex.ToString(), -1);
                    }
                }
            }
            return new PowerShellResultItem<bool>(true, true);
        }
        /// <summary>
        /// Lists PowerShell virtual directories, reading only their directory-service properties,
        /// and maps each returned object to PowerShellVirtualDirectoryItem. Error-stream records
        /// are returned as ErrorRecord, and exceptions as message plus HResult.
        /// </summary>
        public PowerShellResultItem<List<PowerShellVirtualDirectoryItem>> GetPowerShellVirtualDirectories()
        {
            PowerShellResultItem<List<PowerShellVirtualDirectoryItem>> res = new PowerShellResultItem<List<PowerShellVirtualDirectoryItem>>();
            try
            {
                string[] commands = new string[] { "Get-PowerShellVirtualDirectory" };
                this.ImportSessionCommands(commands);

                powerShellInstance.Commands.Clear();
                // Clearing the streams keeps errors left over from earlier calls on the shared
                // instance out of the error check below.
                powerShellInstance.Streams.ClearStreams();
                powerShellInstance.AddCommand("Get-PowerShellVirtualDirectory");
                powerShellInstance.AddParameter("ADPropertiesOnly", true);
                powerShellInstance.AddParameter("ErrorAction", "Stop");
                var psRes = powerShellInstance.Invoke();
                // Any error record makes the whole call fail with those records attached, even if
                // some objects came back.
                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    res.IsOk = false;
                    res.ErrorRecord = new List<ErrorRecord>();
                    foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                    {
                        res.ErrorRecord.Add(err);
                    }
                }
                else
                {
                    List<PowerShellVirtualDirectoryItem> ret = new List<PowerShellVirtualDirectoryItem>();
                    foreach (var item in psRes)
                    {
                        ret.Add(item.ToMap<PowerShellVirtualDirectoryItem>());
                    }
                    res.Data = ret;
                }
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.ProcessCode = ex.HResult;
                res.Message = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// Looks up one Exchange server by identity and maps the first returned object onto
        /// PowerShellVirtualDirectoryItem. Errors come back as error records or as an exception
        /// message with HResult.
        /// </summary>
        public PowerShellResultItem<PowerShellVirtualDirectoryItem> GetExchangeServer(string computerName)
        {
            PowerShellResultItem<PowerShellVirtualDirectoryItem> res = new PowerShellResultItem<PowerShellVirtualDirectoryItem>();
            try
            {
                string[] commands = new string[] { "Get-ExchangeServer" };
                this.ImportSessionCommands(commands);

                powerShellInstance.Commands.Clear();
                powerShellInstance.Streams.ClearStreams();
                powerShellInstance.AddCommand("Get-ExchangeServer");
                powerShellInstance.AddParameter("Identity", computerName);
                powerShellInstance.AddParameter("ErrorAction", "Stop");
                var psRes = powerShellInstance.Invoke();
                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    res.IsOk = false;
                    res.ErrorRecord = new List<ErrorRecord>();
                    foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                    {
                        res.ErrorRecord.Add(err);
                    }
                }
                else
                {

                    // Only the first object is used. An empty result makes psRes[0] throw, and the
                    // catch block reports that.
                    res.Data = psRes[0].ToMap<PowerShellVirtualDirectoryItem>();
                }
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.ProcessCode = ex.HResult;
                res.Message = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// Lists installed transport agents as TransportAgentInfo. Unlike the methods around it, it
        /// neither clears nor reads the error stream, so failures surface only as exceptions, which
        /// set IsOk false and the message.
        /// </summary>
        public PowerShellResultItem<List<TransportAgentInfo>> GetTransportAgents()
        {
            PowerShellResultItem<List<TransportAgentInfo>> res = new PowerShellResultItem<List<TransportAgentInfo>>();
            try
            {
                string[] commands = new string[] { "Get-TransportAgent" };
                this.ImportSessionCommands(commands);

                powerShellInstance.Commands.Clear();
                powerShellInstance.AddCommand("Get-TransportAgent");
                powerShellInstance.AddParameter("ErrorAction", "Stop");
                var psRes = powerShellInstance.Invoke();
                if (psRes != null)
                {
                    List<TransportAgentInfo> list = new List<TransportAgentInfo>();
                    foreach (var item in psRes)
                    {
                        list.Add(item.ToMap<TransportAgentInfo>());
                    }
                    res.Data = list;
                }
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.Message = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// Reports whether the list holds an agent whose Identity matches agentName after both
        /// sides go through ToLowerEng and TrimInLine. IsOk and Data both mirror the match, and a
        /// null list gives IsOk false with a message.
        /// </summary>
        public PowerShellResultItem<bool> IsTransportAgentInstalled(List<TransportAgentInfo> list, string agentName)
        {
            var res = new PowerShellResultItem<bool>();
            if (list == null)
            {
                res.IsOk = false;
                res.Message = "Agent list is null";
                res.Data = false;
            }
            else
            {
                // The first match wins, so duplicate identities have no further effect.
                var item = list.FirstOrDefault(x => x.Identity.ToLowerEng().TrimInLine() == agentName.ToLowerEng().TrimInLine());
                res.IsOk = item != null;
                res.Data = item != null;
            }
            return res;
        }
        /// <summary>
        /// Looks up the agent the same way as IsTransportAgentInstalled, but sets IsOk and Data to
        /// its Enabled flag. When no agent matches, the result is returned as constructed.
        /// </summary>
        public PowerShellResultItem<bool> IsTransportAgentEnabled(List<TransportAgentInfo> list, string agentName)
        {
            var res = new PowerShellResultItem<bool>();
            if (list == null)
            {
                res.IsOk = false;
                res.Message = "Agent list is null";
                res.Data = false;
            }
            else
            {
                var item = list.FirstOrDefault(x => x.Identity.ToLowerEng().TrimInLine() == agentName.ToLowerEng().TrimInLine());
                if (item != null)
                {
                    res.IsOk = item.Enabled;
                    res.Data = item.Enabled;
                }
            }
            return res;
        }
        /// <summary>
        /// Installs a transport agent on the Hub transport service from the given factory type and
        /// assembly path, then enables it. Error-stream records fail the call, and an exception
        /// whose lowercased message contains "doesn't exist" is prefixed with a setup hint.
        /// </summary>
        public PowerShellResultItem<bool> InstallTransportAgent(string agentName, string transportAgentFactory, string assemblyPath)
        {
            PowerShellResultItem<bool> res = new PowerShellResultItem<bool>();
            try
            {
                string[] commands = new string[] { "Install-TransportAgent" };
                this.ImportSessionCommands(commands);

                powerShellInstance.Commands.Clear();
                powerShellInstance.Streams.ClearStreams();
                powerShellInstance.AddCommand("Install-TransportAgent");
                // Confirm false suppresses the confirmation prompt, which a hosted instance
                // without a UI could not answer.
                powerShellInstance.AddParameter("Confirm", false);
                powerShellInstance.AddParameter("Name", agentName);
                powerShellInstance.AddParameter("TransportService", "Hub");
                powerShellInstance.AddParameter("TransportAgentFactory", transportAgentFactory);
                powerShellInstance.AddParameter("AssemblyPath", assemblyPath);
                powerShellInstance.AddParameter("ErrorAction", "Stop");
                var psRes = powerShellInstance.Invoke();

                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    res.IsOk = false;
                    res.ErrorRecord = new List<ErrorRecord>();
                    foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                    {
                        res.ErrorRecord.Add(err);
                    }
                }
                else
                {
                    res.Data = true;
                    // Enabling runs through the same shared instance once the install has
                    // succeeded. Its own result is not merged, so res keeps Data true whatever it
                    // returns.
                    this.EnableTransportAgent(agentName);
                }
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                // The hint is added only for exceptions. Errors reported through the error stream
                // keep their raw records.
                if (ex.Message.ToLowerEng().Contains("doesn't exist"))
                {
                    res.Message = "Please make sure LannoBex setup has been installed on the server.\n\n" + ex.Message;
                }
                else
                {
                    res.Message = ex.Message;
                }
            }
            return res;
        }
        /// <summary>
        /// Sets the named agent's priority as given, with no range check here. It reports errors
        /// the same way as InstallTransportAgent, including the setup hint for "doesn't exist".
        /// </summary>
        public PowerShellResultItem<bool> SetTransportAgentPriority(string agentName, int priority)
        {
            PowerShellResultItem<bool> res = new PowerShellResultItem<bool>();
            try
            {
                string[] commands = new string[] { "Set-TransportAgent" };
                this.ImportSessionCommands(commands);

                powerShellInstance.Commands.Clear();
                powerShellInstance.Streams.ClearStreams();
                powerShellInstance.AddCommand("Set-TransportAgent");
                powerShellInstance.AddParameter("Confirm", false);
                powerShellInstance.AddParameter("Identity", agentName);
                powerShellInstance.AddParameter("Priority", priority);
                powerShellInstance.AddParameter("ErrorAction", "Stop");
                var psRes = powerShellInstance.Invoke();

                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    res.IsOk = false;
                    res.ErrorRecord = new List<ErrorRecord>();
                    foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                    {
                        res.ErrorRecord.Add(err);
                    }
                }
                else
                {
                    res.Data = true;
                }
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                if (ex.Message.ToLowerEng().Contains("doesn't exist"))
                {
                    res.Message = "Please make sure LannoBex setup has been installed on the server.\n\n" + ex.Message;
                }
                else
                {
                    res.Message = ex.Message;
                }
            }
            return res;
        }
        /// <summary>
        /// Disables the agent first and then uninstalls it. Only the uninstall outcome decides the
        /// returned result.
        /// </summary>
        public PowerShellResultItem<bool> UnInstallTransportAgent(string agentName)
        {
            PowerShellResultItem<bool> res = new PowerShellResultItem<bool>();
            // The disable call catches its own exceptions, so it can sit outside the try block,
            // and its result is ignored.
            this.DisableTransportAgent(agentName);
            try
            {
                string[] commands = new string[] { "Uninstall-TransportAgent" };
                this.ImportSessionCommands(commands);

                powerShellInstance.Commands.Clear();
                powerShellInstance.Streams.ClearStreams();
                powerShellInstance.AddCommand("Uninstall-TransportAgent");
                powerShellInstance.AddParameter("Confirm", false);
                powerShellInstance.AddParameter("Identity", agentName);
                powerShellInstance.AddParameter("ErrorAction", "Stop");
                var psRes = powerShellInstance.Invoke();

                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    res.IsOk = false;
                    res.ErrorRecord = new List<ErrorRecord>();
                    foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                    {
                        res.ErrorRecord.Add(err);
                    }
                }
                else
                {
                    res.Data = true;
                }
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.Message = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// Enables the named agent without a prompt. Error-stream records make the call fail with
        /// those records, and an exception gives its message.
        /// </summary>
        public PowerShellResultItem<bool> EnableTransportAgent(string agentName)
        {
            PowerShellResultItem<bool> res = new PowerShellResultItem<bool>();
            try
            {
                string[] commands = new string[] { "Enable-TransportAgent" };
                this.ImportSessionCommands(commands);

                powerShellInstance.Commands.Clear();
                powerShellInstance.Streams.ClearStreams();
                powerShellInstance.AddCommand("Enable-TransportAgent");
                powerShellInstance.AddParameter("Confirm", false);
                powerShellInstance.AddParameter("Identity", agentName);
                powerShellInstance.AddParameter("ErrorAction", "Stop");
                var psRes = powerShellInstance.Invoke();

                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    res.IsOk = false;
                    res.ErrorRecord = new List<ErrorRecord>();
                    foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                    {
                        res.ErrorRecord.Add(err);
                    }
                }
                else
                {
                    res.Data = true;
                }
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.Message = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// Disables the named agent without a prompt. It reports errors the same way as
        /// EnableTransportAgent, and UnInstallTransportAgent calls it before removal.
        /// </summary>
        public PowerShellResultItem<bool> DisableTransportAgent(string agentName)
        {
            PowerShellResultItem<bool> res = new PowerShellResultItem<bool>();
            try
            {
                string[] commands = new string[] { "Disable-TransportAgent" };
                this.ImportSessionCommands(commands);

                powerShellInstance.Commands.Clear();
                powerShellInstance.Streams.ClearStreams();
                powerShellInstance.AddCommand("Disable-TransportAgent");
                powerShellInstance.AddParameter("Confirm", false);
                powerShellInstance.AddParameter("Identity", agentName);
                powerShellInstance.AddParameter("ErrorAction", "Stop");
                var psRes = powerShellInstance.Invoke();

                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    res.IsOk = false;
                    res.ErrorRecord = new List<ErrorRecord>();
                    foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                    {
                        res.ErrorRecord.Add(err);
                    }
                }
                else
                {
                    res.Data = true;
                }
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.Message = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// Restarts the MsExchangeTransport service on the named computer. Invoke-Command with
        /// ComputerName opens its own remote connection to that machine instead of going through
        /// the Exchange session, which is why no cmdlets are imported first.
        /// </summary>
        public PowerShellResultItem<bool> RestartMsExchangeTransport(string computerName)
        {
            PowerShellResultItem<bool> res = new PowerShellResultItem<bool>();
            try
            {
                powerShellInstance.Commands.Clear();
                powerShellInstance.Streams.ClearStreams();
                powerShellInstance.AddCommand("Invoke-Command");
                powerShellInstance.AddParameter("ComputerName", computerName);
                // The script block is built locally from a fixed string, so nothing from the
                // caller is placed in the script text.
                powerShellInstance.AddParameter("ScriptBlock", ScriptBlock.Create("Restart-Service MsExchangeTransport"));
                powerShellInstance.AddParameter("ErrorAction", "Stop");
                var psRes = powerShellInstance.Invoke();

                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    res.IsOk = false;
                    res.ErrorRecord = new List<ErrorRecord>();
                    foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                    {
                        res.ErrorRecord.Add(err);
                    }
                }
                else
                {
                    res.Data = true;
                }
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.Message = ex.Message;
                res.ProcessCode = ex.HResult;
            }
            return res;
        }

        /// <summary>
        /// Lists user mailboxes as MailBoxItem: all of them when samAccountName is empty, or the
        /// one matching that identity. ResultSize Unlimited lifts the cmdlet's default result cap.
        /// </summary>
        public PowerShellResultItem<List<MailBoxItem>> GetMailBox(string samAccountName = "")
        {
            PowerShellResultItem<List<MailBoxItem>> res = new PowerShellResultItem<List<MailBoxItem>>();
            try
            {
                // This import name differs from the invoked name only in case, and command names
                // resolve case-insensitively.
                string[] commands = new string[] { "Get-MailBox" };
                ImportSessionCommands(commands);

                powerShellInstance.Commands.Clear();
                powerShellInstance.Streams.ClearStreams();
                powerShellInstance.AddCommand("Get-Mailbox")
                    .AddParameter("RecipientTypeDetails", "UserMailbox")
                    .AddParameter("ResultSize", "Unlimited");
                // Identity is added only for a non-empty name. Without it the call returns every
                // UserMailbox in the organization.
                if (!samAccountName.IsNullOrEmpty())
                {
                    powerShellInstance.AddParameter("Identity", samAccountName);
                }
                // ErrorAction Stop is not set here, so a non-terminating error is caught by the
                // error-stream check instead of the catch block.
                var psRes = powerShellInstance.Invoke();

                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    res.IsOk = false;
                    res.ErrorRecord = new List<ErrorRecord>();
                    foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                    {
                        res.ErrorRecord.Add(err);
                    }
                }
                else
                {
                    List<MailBoxItem> list = new List<MailBoxItem>();
                    foreach (var item in psRes)
                    {
                        var mailbox = item.ToMap<MailBoxItem>();
                        list.Add(mailbox);
                    }
                    res.Data = list;
                }
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.Message = ex.Message;
                res.ProcessCode = ex.HResult;
            }
            return res;
        }
        /// <summary>
        /// Reads one user's photo and maps it to UserPhotoItem, with the requested identity stamped
        /// onto the item.
        /// </summary>
        public PowerShellResultItem<UserPhotoItem> GetUserPhoto(string samAccountName)
        {
            PowerShellResultItem<UserPhotoItem> res = new PowerShellResultItem<UserPhotoItem>();
            try
            {
                string[] commands = new string[] { "Get-UserPhoto" };
                ImportSessionCommands(commands);

                powerShellInstance.Commands.Clear();
                powerShellInstance.Streams.ClearStreams();
                powerShellInstance.AddCommand("Get-UserPhoto");
                powerShellInstance.AddParameter("Identity", samAccountName);
                // SilentlyContinue keeps a missing photo from throwing. If no object comes back,
                // psRes[0] throws and the catch block reports it.
                powerShellInstance.AddParameter("ErrorAction", "SilentlyContinue");
                var psRes = powerShellInstance.Invoke();

                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    res.IsOk = false;
                    res.ErrorRecord = new List<ErrorRecord>();
                    foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                    {
                        res.ErrorRecord.Add(err);
                    }
                }
                else
                {
                    var item = psRes[0].ToMap<UserPhotoItem>();
                    item.SamAccountName = samAccountName;
                    res.Data = item;
                }
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.Message = ex.Message;
                res.ProcessCode = ex.HResult;
            }
            return res;
        }
        /// <summary>
        /// Collects message tracking log entries from a chosen set of servers, applying only the
        /// filter fields whose cb flag is set. Servers run one after another, and results append
        /// into one list in server order. The first server whose error stream has records stops the
        /// loop, but entries gathered before it are still returned in Data next to IsOk false.
        /// </summary>
        public PowerShellResultItem<List<MessageTrackingLogItem>> GetMessageTrackingLog(MessageTrackingLogFilterItem filter, List<PowerShellVirtualDirectoryItem> discoveredServers)
        {
            PowerShellResultItem<List<MessageTrackingLogItem>> res = new PowerShellResultItem<List<MessageTrackingLogItem>>();
            try
            {
                string[] commands = new string[] { "Get-ExchangeServer", "Get-MessageTrackingLog" };
                ImportSessionCommands(commands);

                List<MessageTrackingLogItem> list = new List<MessageTrackingLogItem>();
                #region server
                // Server selection: if the flag is set, the trimmed input is matched against
                // discovered servers with '*' wildcards. For example, with EX01, EX02 and MBX01,
                // "ex*" picks EX01 and EX02, "*01" picks EX01 and MBX01, and "*x0*" picks all
                // three. Otherwise the local host name is used.
                List<string> searchInServer = new List<string>();
                // Trim runs before the flag is checked, so SearchInServer must be non-null even
                // when only the local host is searched. A null value throws into the catch block.
                string input = filter.SearchInServer.Trim();
                if (filter.cbSearchInServer)
                {
                    foreach (var item in discoveredServers)
                    {
                        // Matching is case-insensitive through ToLowerEng on both sides. Stars are
                        // stripped only at the ends, so a star in the middle is compared
                        // literally.
                        if (input.StartsWith("*") && input.EndsWith("*"))
                        {
                            string txt = input.CropStart("*").CropEnd("*").ToLowerEng();
                            if (item.Server.ToLowerEng().Contains(txt))
                            {
                                searchInServer.Add(item.Server);
                            }
                        }
                        else if (input.EndsWith("*"))
                        {
                            string txt = input.CropEnd("*").ToLowerEng();
                            if (item.Server.ToLowerEng().StartsWith(txt))
                            {
                                searchInServer.Add(item.Server);
                            }
                        }
                        else if (input.StartsWith("*"))
                        {
                            string txt = input.CropStart("*").ToLowerEng();
                            if (item.Server.ToLowerEng().EndsWith(txt))
                            {
                                searchInServer.Add(item.Server);
                            }
                        }
                        // The exact-name match is checked on each pass of the loop and can also
                        // repeat a wildcard hit. Distinct below collapses these repeats.
                        var exactServer = discoveredServers.FirstOrDefault(x => x.Server.ToLowerEng() == input.ToLowerEng());
                        if (exactServer != null)
                        {
                            searchInServer.Add(exactServer.Server);
                        }
                    }
                    // The untrimmed value is checked here. When nothing matched and the input is
                    // empty, "*" or "**", every discovered server is searched, while any other
                    // pattern that matches nothing leaves the list empty and returns an empty
                    // result.
                    if (searchInServer.Count == 0 && (filter.SearchInServer.IsNullOrEmpty() || filter.SearchInServer == "*" || filter.SearchInServer == "**"))
                    {
                        searchInServer.AddRange(discoveredServers.Select(x => x.Server).ToList());
                    }
                }
                else
                {
                    // With server search off, only the local machine's short host name is queried.
                    searchInServer.Add(Dns.GetHostName());
                }
                // Distinct compares case-sensitively, so two spellings that differ only in case
                // would both remain.
                searchInServer = searchInServer.Distinct().ToList();
                #endregion
                foreach (var server in searchInServer)
                {
                    powerShellInstance.Commands.Clear();
                    powerShellInstance.Streams.ClearStreams();
                    powerShellInstance.AddCommand("Get-MessageTrackingLog");
                    powerShellInstance.AddParameter("Server", server);
                    // Each cb flag gates its own parameter, so an unset flag leaves that criterion
                    // out entirely instead of passing a default value.
                    if (filter.cbEventId)
                    {
                        powerShellInstance.AddParameter("EventId", filter.EventId);
                    }
                    if (filter.cbStartDate)
                    {
                        powerShellInstance.AddParameter("Start", filter.StartDate);
                    }
                    if (filter.cbEndDate)
                    {
                        powerShellInstance.AddParameter("End", filter.EndDate);
                    }
                    if (filter.cbSource)
                    {
                        powerShellInstance.AddParameter("Source", filter.Source);
                    }
                    if (filter.cbMessageId)
                    {
                        powerShellInstance.AddParameter("MessageId", filter.MessageId);
                    }
                    if (filter.cbRecipients)
                    {
                        powerShellInstance.AddParameter("Recipients", filter.Recipients);
                    }
                    if (filter.cbSender)
                    {
                        powerShellInstance.AddParameter("Sender", filter.Sender);
                    }
                    if (filter.cbSubject)
                    {
                        powerShellInstance.AddParameter("MessageSubject", filter.Subject);
                    }
                    // When set, ItemLimit caps results per server, not for the whole combined
                    // list.
                    if (filter.cbItemLimit)
                    {
                        powerShellInstance.AddParameter("ResultSize", filter.ItemLimit);
                    }
                    powerShellInstance.AddParameter("ErrorAction", "Stop");
                    var psRes = powerShellInstance.Invoke();

                    if (powerShellInstance.Streams.Error.Count > 0)
                    {
                        res.IsOk = false;
                        res.ErrorRecord = new List<ErrorRecord>();
                        foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                        {
                            res.ErrorRecord.Add(err);
                        }
                        // Breaking here skips the remaining servers, and the records kept are only
                        // those of this failing server.
                        break;
                    }
                    else
                    {
                        foreach (PSObject o in psRes)
                        {
                            // Objects without a non-null EventId property are skipped, so only
                            // actual log entries are mapped.
                            if (o.Properties["EventId"]?.Value != null)
                            {
                                list.Add(o.ToMap<MessageTrackingLogItem>());
                            }
                        }
                    }
                }
                res.Data = list;
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.Message = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// Uses the same server selection as GetMessageTrackingLog, but the only filter it applies
        /// is MessageId, and only when that is non-empty. The combined entries from all servers are
        /// then sorted newest first.
        /// </summary>
        public PowerShellResultItem<List<MessageTrackingLogItem>> GetMessageTrackingLog2(MessageTrackingLogFilterItem filter, List<PowerShellVirtualDirectoryItem> discoveredServers)
        {
            PowerShellResultItem<List<MessageTrackingLogItem>> res = new PowerShellResultItem<List<MessageTrackingLogItem>>();
            try
            {
                string[] commands = new string[] { "Get-ExchangeServer", "Get-MessageTrackingLog" };
                ImportSessionCommands(commands);

                List<MessageTrackingLogItem> list = new List<MessageTrackingLogItem>();
                #region server
                List<string> searchInServer = new List<string>();
                // Trim runs before the flag is checked here too, so a null SearchInServer throws
                // into the catch block.
                string input = filter.SearchInServer.Trim();
                if (filter.cbSearchInServer)
                {
                    foreach (var item in discoveredServers)
                    {
                        if (input.StartsWith("*") && input.EndsWith("*"))
                        {
                            string txt = input.CropStart("*").CropEnd("*").ToLowerEng();
                            if (item.Server.ToLowerEng().Contains(txt))
                            {
                                searchInServer.Add(item.Server);
                            }
                        }
                        else if (input.EndsWith("*"))
                        {
                            string txt = input.CropEnd("*").ToLowerEng();
                            if (item.Server.ToLowerEng().StartsWith(txt))
                            {
                                searchInServer.Add(item.Server);
                            }
                        }
                        else if (input.StartsWith("*"))
                        {
                            string txt = input.CropStart("*").ToLowerEng();
                            if (item.Server.ToLowerEng().EndsWith(txt))
                            {
                                searchInServer.Add(item.Server);
                            }
                        }
                        var exactServer = discoveredServers.FirstOrDefault(x => x.Server.ToLowerEng() == input.ToLowerEng());
                        if (exactServer != null)
                        {
                            searchInServer.Add(exactServer.Server);
                        }
                    }
                    if (searchInServer.Count == 0 && (filter.SearchInServer.IsNullOrEmpty() || filter.SearchInServer == "*" || filter.SearchInServer == "**"))
                    {
                        searchInServer.AddRange(discoveredServers.Select(x => x.Server).ToList());
                    }
                }
                else
                {
                    searchInServer.Add(Dns.GetHostName());
                }
                searchInServer = searchInServer.Distinct().ToList();
                #endregion
                foreach (var server in searchInServer)
                {
                    powerShellInstance.Commands.Clear();
                    powerShellInstance.Streams.ClearStreams();
                    powerShellInstance.AddCommand("Get-MessageTrackingLog");
                    powerShellInstance.AddParameter("Server", server);
                    // Without a MessageId, each server returns its log with the cmdlet's own
                    // defaults, since no date range or result size is passed.
                    if (!filter.MessageId.IsNullOrEmpty())
                    {
                        powerShellInstance.AddParameter("MessageId", filter.MessageId);
                    }
                    powerShellInstance.AddParameter("ErrorAction", "Stop");
                    var psRes = powerShellInstance.Invoke();

                    if (powerShellInstance.Streams.Error.Count > 0)
                    {
                        res.IsOk = false;
                        res.ErrorRecord = new List<ErrorRecord>();
                        foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                        {
                            res.ErrorRecord.Add(err);
                        }
                        break;
                    }
                    else
                    {
                        foreach (PSObject o in psRes)
                        {
                            if (o.Properties["EventId"]?.Value != null)
                            {
                                list.Add(o.ToMap<MessageTrackingLogItem>());
                            }
                        }
                    }
                }
                // Sorting happens after all servers have been read, so entries from different
                // servers are interleaved by Timestamp, newest first.
                list = list.OrderByDescending(x => x.Timestamp).ToList();
                res.Data = list;
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.Message = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// Reads the organization transport configuration and maps the first returned object to
        /// TransportConfigItem. An empty result throws at psRes[0] and is reported by the catch
        /// block.
        /// </summary>
        public PowerShellResultItem<TransportConfigItem> GetTransportConfig()
        {
            PowerShellResultItem<TransportConfigItem> res = new PowerShellResultItem<TransportConfigItem>();
            try
            {
                string[] commands = new string[] { "Get-TransportConfig" };
                ImportSessionCommands(commands);

                powerShellInstance.Commands.Clear();
                powerShellInstance.Streams.ClearStreams();
                powerShellInstance.AddCommand("Get-TransportConfig");
                powerShellInstance.AddParameter("ErrorAction", "Stop");
                var psRes = powerShellInstance.Invoke();

                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    res.IsOk = false;
                    res.ErrorRecord = new List<ErrorRecord>();
                    foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                    {
                        res.ErrorRecord.Add(err);
                    }
                }
                else
                {
                    res.Data = psRes[0].ToMap<TransportConfigItem>();
                }
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.ProcessCode = ex.HResult;
                res.Message = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// Lists transport services, one TransportServiceItem per returned object. Error-stream
        /// records or an exception fail the call.
        /// </summary>
        public PowerShellResultItem<List<TransportServiceItem>> GetTransportService()
        {
            PowerShellResultItem<List<TransportServiceItem>> res = new PowerShellResultItem<List<TransportServiceItem>>();
            try
            {
                string[] commands = new string[] { "Get-TransportService" };
                ImportSessionCommands(commands);

                powerShellInstance.Commands.Clear();
                powerShellInstance.Streams.ClearStreams();
                powerShellInstance.AddCommand("Get-TransportService");
                powerShellInstance.AddParameter("ErrorAction", "Stop");
                var psRes = powerShellInstance.Invoke();

                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    res.IsOk = false;
                    res.ErrorRecord = new List<ErrorRecord>();
                    foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                    {
                        res.ErrorRecord.Add(err);
                    }
                }
                else
                {
                    List<TransportServiceItem> ret = new List<TransportServiceItem>();
                    foreach (var item in psRes)
                    {
                        ret.Add(item.ToMap<TransportServiceItem>());
                    }
                    res.Data = ret;
                }
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.ProcessCode = ex.HResult;
                res.Message = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// Writes the distinct senders of SEND and SENDEXTERNAL tracking events from the last
        /// daysBack days to outputPath, one address per line. System-like senders are dropped. The
        /// default of 3 gives roughly a 72-hour window ending now.
        /// </summary>
        public PowerShellResultItem<bool> ExportActiveMailSendersToFile(string outputPath, int daysBack = 3)
        {
            var res = new PowerShellResultItem<bool>();
            try
            {
                // A missing parent folder is created first. A bare file name has an empty
                // directory part, and then nothing is created.
                string folder = System.IO.Path.GetDirectoryName(outputPath);
                if (!string.IsNullOrEmpty(folder) && !System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                // A read-only existing file has that attribute cleared, so WriteAllLines below can
                // overwrite it. This happens before the query runs, so it applies even when the
                // query later fails.
                if (System.IO.File.Exists(outputPath))
                {
                    var attrs = System.IO.File.GetAttributes(outputPath);
                    if ((attrs & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                    {
                        System.IO.File.SetAttributes(outputPath, attrs & ~System.IO.FileAttributes.ReadOnly);
                    }
                }

                // All four pipeline cmdlet names go through the import step, and any name already
                // cached is skipped.
                string[] commands = new string[] { "Get-MessageTrackingLog", "Where-Object", "Select-Object", "Sort-Object" };
                ImportSessionCommands(commands);

                powerShellInstance.Commands.Clear();
                powerShellInstance.Streams.ClearStreams();

                // Each AddCommand after the first appends a stage to the same pipeline, so log
                // entries flow into Where-Object, then Select-Object, then Sort-Object within a
                // single invocation.
                powerShellInstance.AddCommand("Get-MessageTrackingLog");
                // The window uses local time. For example, daysBack 3 at noon starts at noon three
                // days earlier and ends at the current moment.
                powerShellInstance.AddParameter("Start", DateTime.Now.AddDays(-daysBack));
                powerShellInstance.AddParameter("End", DateTime.Now);
                powerShellInstance.AddParameter("ResultSize", "Unlimited");

                powerShellInstance.AddCommand("Where-Object");
                // Keeps only entries whose EventId is SEND or SENDEXTERNAL, so receive and
                // delivery events never reach the sender list.
                powerShellInstance.AddParameter("FilterScript", ScriptBlock.Create("$_.EventId -in @('SEND','SENDEXTERNAL')"));
                powerShellInstance.AddCommand("Select-Object");
                // ExpandProperty turns each entry into its bare Sender value, and Unique drops
                // repeats before sorting.
                powerShellInstance.AddParameter("ExpandProperty", "Sender");
                powerShellInstance.AddParameter("Unique", true);
                powerShellInstance.AddCommand("Sort-Object");

                // Invoke<string> converts each pipeline result to a string, which the loop below
                // then trims.
                var psRes = powerShellInstance.Invoke<string>();

                if (powerShellInstance.Streams.Error.Count > 0)
                {
                    res.IsOk = false;
                    res.ErrorRecord = new List<ErrorRecord>();
                    foreach (ErrorRecord err in powerShellInstance.Streams.Error)
                    {
                        res.ErrorRecord.Add(err);
                    }
                    // Returning early here leaves any existing file untouched, although a folder
                    // may already have been created and the read-only flag cleared.
                    return res;
                }

                var list = new List<string>();
                foreach (var sender in psRes)
                {
                    // A null sender becomes "" and is then skipped by the emptiness check.
                    string value = (sender ?? "").Trim();
                    if (string.IsNullOrEmpty(value))
                    {
                        continue;
                    }
                    if (value.Equals("Anonymous", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // The remaining checks are case-insensitive prefix tests on the whole address,
                    // so any address starting with such a word is dropped, for example
                    // "systems.team@..." under "System".
                    if (value.StartsWith("HealthMailbox", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (value.StartsWith("Exchange", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (value.StartsWith("MicrosoftExchange", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (value.StartsWith("System", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    list.Add(value);
                }

                // UTF8Encoding(false) writes no byte order mark. An empty list still creates or
                // truncates the file to zero lines.
                System.IO.File.WriteAllLines(outputPath, list, new System.Text.UTF8Encoding(false));
                res.Data = true;
                res.IsOk = true;
            }
            catch (Exception ex)
            {
                res.IsOk = false;
                res.Message = ex.Message;
            }
            return res;
        }
    }
}

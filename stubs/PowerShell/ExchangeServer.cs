// Stand-in for an Exchange server on this machine, reached through Exchange remote PowerShell: the
// cmdlets LannoBex runs, computed from a data folder named by the LANNOBEX_EXCHANGE_DATA environment
// variable (mailboxes.json + photos/, servers.json, messagetracking.json, transportagents.json,
// transportconfig.json, transportservice.json, services.json; see stubs/exchange-data/README.md).
// Records without a server name belong to this machine. Files are read on every call.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Management.Automation
{
    /// <summary>
    /// One runspace: the commands imported from remote sessions, and the cmdlets themselves.
    /// </summary>
    internal class ExchangeServer
    {
        internal const string DataVariable = "LANNOBEX_EXCHANGE_DATA";

        /// <summary>Cmdlets of the Exchange server: they run only once imported from an open session.</summary>
        static readonly string[] RemoteCommands =
        {
            "Get-Mailbox", "Get-UserPhoto", "Get-PowerShellVirtualDirectory", "Get-ExchangeServer", "Get-MessageTrackingLog",
            "Get-TransportAgent", "Install-TransportAgent", "Set-TransportAgent", "Enable-TransportAgent",
            "Disable-TransportAgent", "Uninstall-TransportAgent", "Get-TransportConfig", "Get-TransportService"
        };
        static readonly string[] LocalCommands = { "New-PSSessionOption", "New-PSSession", "Remove-PSSession", "Import-PSSession", "Invoke-Command" };
        static readonly string[] PipelineCommands = { "Where-Object", "Select-Object", "Sort-Object" };

        readonly Dictionary<string, PSSession> imported = new Dictionary<string, PSSession>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A failure of the cmdlet itself, handled as its -ErrorAction says.</summary>
        class CmdletError : Exception
        {
            internal CmdletError(string message) : base(message)
            {
            }
        }

        internal List<PSObject> Invoke(List<KeyValuePair<string, Dictionary<string, object>>> pipeline, PSDataCollection<ErrorRecord> errors)
        {
            if (pipeline.Count == 0)
            {
                throw new InvalidOperationException("No commands are specified.");
            }
            var first = pipeline[0];
            List<object> output;
            try
            {
                output = Run(first.Key, first.Value).ToList();
            }
            catch (CmdletError e)
            {
                // Only a CmdletError from the first command goes through -ErrorAction. Inquire,
                // which prompts in PowerShell, is handled here like Continue: the error is added
                // and the pipeline goes on with no output.
                var action = Convert.ToString(Get(first.Value, "ErrorAction") ?? "Continue");
                if (action.Equals("Stop", StringComparison.OrdinalIgnoreCase))
                {
                    throw new RuntimeException(e.Message);
                }
                if (!action.Equals("SilentlyContinue", StringComparison.OrdinalIgnoreCase) && !action.Equals("Ignore", StringComparison.OrdinalIgnoreCase))
                {
                    errors.Add(new ErrorRecord(e.Message));
                }
                output = new List<object>();
            }
            foreach (var command in pipeline.Skip(1))
            {
                output = Filter(command.Key, command.Value, output);
            }
            return output.Select(x => x as PSObject ?? new PSObject(x)).ToList();
        }

        IEnumerable<object> Run(string name, Dictionary<string, object> p)
        {
            var command = RemoteCommands.Concat(LocalCommands).FirstOrDefault(x => x.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (command == null || (RemoteCommands.Contains(command) && !imported.ContainsKey(command)))
            {
                throw new RuntimeException("The term '" + name + "' is not recognized as the name of a cmdlet, function, script file, or operable program. Check the spelling of the name, or if a path was included, verify that the path is correct and try again.");
            }
            PSSession session = null;
            if (RemoteCommands.Contains(command))
            {
                session = imported[command];
                if (!session.Opened)
                {
                    throw new RuntimeException("The remote session to " + session.ComputerName + " is closed.");
                }
            }
            switch (command)
            {
                case "New-PSSessionOption":
                    Bind(command, p);
                    return new object[] { new PSSessionOption() };
                case "New-PSSession":
                    return NewSession(p);
                case "Remove-PSSession":
                    Bind(command, p, "Session");
                    BoundSession(p).Opened = false;
                    return new object[0];
                case "Import-PSSession":
                    return ImportSession(p);
                case "Invoke-Command":
                    return InvokeCommand(p);
                case "Get-Mailbox":
                    Bind(command, p, "Identity", "RecipientTypeDetails", "ResultSize");
                    var type = Convert.ToString(Get(p, "RecipientTypeDetails"));
                    var boxes = FindMailboxes(p).Where(x => type == "" || Eq(Str(x, "RecipientTypeDetails") ?? "UserMailbox", type)).ToList();
                    if (boxes.Count == 0 && Get(p, "Identity") != null)
                    {
                        throw NotFound(Get(p, "Identity"));
                    }
                    return Limit(boxes.Select(x => With(x, "HasPicture", PhotoFile(x) != null)), p);
                case "Get-UserPhoto":
                    Bind(command, p, "Identity");
                    var box = FindMailboxes(p).FirstOrDefault() ?? throw NotFound(Get(p, "Identity"));
                    var photo = PhotoFile(box) ?? throw new CmdletError("There is no photo stored here.");
                    return new object[] { new Dictionary<string, object> { { "Identity", Str(box, "SamAccountName") }, { "PictureData", File.ReadAllBytes(photo) } } };
                case "Get-PowerShellVirtualDirectory":
                    Bind(command, p, "ADPropertiesOnly");
                    return Servers().Select(x => new Dictionary<string, object> { { "Server", x["Name"] }, { "Name", "PowerShell (Default Web Site)" }, { "InternalUrl", Str(x, "InternalUrl") ?? "http://" + x["Fqdn"] + "/powershell" } });
                case "Get-ExchangeServer":
                    Bind(command, p, "Identity");
                    var id = Get(p, "Identity");
                    var servers = Servers().Where(x => id == null || IsServer(x, Convert.ToString(id))).ToList();
                    return servers.Count > 0 ? servers : throw NotFound(id);
                case "Get-MessageTrackingLog":
                    return TrackingLog(p);
                case "Get-TransportAgent":
                    Bind(command, p);
                    return Records("transportagents.json").Select(x => With(x, "PSComputerName", session.ComputerName));
                case "Get-TransportConfig":
                    Bind(command, p);
                    return Records("transportconfig.json");
                case "Get-TransportService":
                    Bind(command, p);
                    return Records("transportservice.json").Select(x => Str(x, "Name") == null ? With(x, "Name", ThisServer()["Name"]) : x);
                default:
                    return TransportAgent(command, p);
            }
        }

        IEnumerable<object> NewSession(Dictionary<string, object> p)
        {
            Bind("New-PSSession", p, "ConfigurationName", "ConnectionUri", "SessionOption", "AllowRedirection", "Authentication");
            var uri = Get(p, "ConnectionUri") as Uri ?? new Uri(Convert.ToString(Get(p, "ConnectionUri")));
            var host = uri.Host.TrimEnd('.');
            var failed = "Connecting to remote server " + host + " failed with the following error message : ";
            // Only this machine's name or FQDN connects in this stub, whereas a real New-PSSession
            // reaches any host that answers.
            if (!IsServer(ThisServer(), host))
            {
                throw new CmdletError(failed + "The WinRM client cannot process the request because the server name cannot be resolved.");
            }
            if (!Eq(Convert.ToString(Get(p, "ConfigurationName")), "Microsoft.Exchange"))
            {
                throw new CmdletError(failed + "Cannot find the " + Get(p, "ConfigurationName") + " session configuration on the " + host + " computer.");
            }
            if (!Directory.Exists(Environment.GetEnvironmentVariable(DataVariable) ?? ""))
            {
                throw new CmdletError(failed + "no Exchange server answers there (" + DataVariable + " names no data folder).");
            }
            return new object[] { new PSSession(host) };
        }

        IEnumerable<object> ImportSession(Dictionary<string, object> p)
        {
            Bind("Import-PSSession", p, "Session", "AllowClobber", "CommandName");
            var session = BoundSession(p);
            if (!session.Opened)
            {
                throw new RuntimeException("Cannot import commands from the session to " + session.ComputerName + " because it is closed.");
            }
            var names = Get(p, "CommandName") as IEnumerable<string> ?? new[] { Convert.ToString(Get(p, "CommandName")) };
            foreach (var name in names)
            {
                var command = RemoteCommands.Concat(PipelineCommands).FirstOrDefault(x => Eq(x, name))
                    ?? throw new RuntimeException("No command proxies have been created, because the session to " + session.ComputerName + " has no command named '" + name + "'.");
                imported[command] = session;
            }
            return new object[0];
        }

        IEnumerable<object> InvokeCommand(Dictionary<string, object> p)
        {
            Bind("Invoke-Command", p, "ComputerName", "ScriptBlock");
            var computer = Convert.ToString(Get(p, "ComputerName"));
            if (!IsServer(ThisServer(), computer) || !Directory.Exists(Environment.GetEnvironmentVariable(DataVariable) ?? ""))
            {
                throw new CmdletError("Connecting to remote server " + computer + " failed with the following error message : The WinRM client cannot process the request because the server name cannot be resolved.");
            }
            // A real Invoke-Command runs any script block on the remote computer. This stub
            // accepts only a single Restart-Service line. It restarts nothing: it only marks the
            // service Running in services.json with a new StartTime.
            var m = Regex.Match(Convert.ToString(Get(p, "ScriptBlock")), @"^\s*Restart-Service\s+(?:-Name\s+)?'?([\w.-]+)'?\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new RuntimeException("The stand-in runs only 'Restart-Service <name>' script blocks.");
            }
            var services = Records("services.json");
            var service = services.FirstOrDefault(x => Eq(Str(x, "Name"), m.Groups[1].Value))
                ?? throw new CmdletError("Cannot find any service with service name '" + m.Groups[1].Value + "'.");
            service["Status"] = "Running";
            service["StartTime"] = DateTime.Now;
            Save("services.json", services);
            return new object[0];
        }

        IEnumerable<object> TrackingLog(Dictionary<string, object> p)
        {
            Bind("Get-MessageTrackingLog", p, "Server", "EventId", "Start", "End", "Source", "MessageId", "Recipients", "Sender", "MessageSubject", "ResultSize");
            var serverName = Convert.ToString(Get(p, "Server") ?? ThisServer()["Name"]);
            var server = Servers().FirstOrDefault(x => IsServer(x, serverName)) ?? throw NotFound(serverName);
            var recipients = Get(p, "Recipients") as IEnumerable<string> ?? (Get(p, "Recipients") == null ? null : new[] { Convert.ToString(Get(p, "Recipients")) });
            var records = Records("messagetracking.json")
                .Select(x => Str(x, "ServerHostName") == null ? With(x, "ServerHostName", ThisServer()["Name"]) : x)
                .Where(x => IsServer(server, Str(x, "ServerHostName")))
                .Where(x => Get(p, "EventId") == null || Eq(Str(x, "EventId"), Convert.ToString(Get(p, "EventId"))))
                .Where(x => Get(p, "Source") == null || Eq(Str(x, "Source"), Convert.ToString(Get(p, "Source"))))
                .Where(x => Get(p, "MessageId") == null || Str(x, "MessageId") == Convert.ToString(Get(p, "MessageId")))
                .Where(x => Get(p, "Sender") == null || Eq(Str(x, "Sender"), Convert.ToString(Get(p, "Sender"))))
                .Where(x => Get(p, "MessageSubject") == null || (Str(x, "MessageSubject") ?? "").IndexOf(Convert.ToString(Get(p, "MessageSubject")), StringComparison.OrdinalIgnoreCase) >= 0)
                .Where(x => recipients == null || Strings(x, "Recipients").Any(r => recipients.Any(q => Eq(r, q))))
                .Where(x => Get(p, "Start") == null || Convert.ToDateTime(x["Timestamp"]) >= Convert.ToDateTime(Get(p, "Start")))
                .Where(x => Get(p, "End") == null || Convert.ToDateTime(x["Timestamp"]) <= Convert.ToDateTime(Get(p, "End")))
                .OrderBy(x => Convert.ToDateTime(x["Timestamp"]));
            return Limit(records, p);
        }

        IEnumerable<object> TransportAgent(string command, Dictionary<string, object> p)
        {
            var agents = Records("transportagents.json").OrderBy(x => Convert.ToInt32(x["Priority"])).ToList();
            if (command == "Install-TransportAgent")
            {
                Bind(command, p, "Name", "TransportService", "TransportAgentFactory", "AssemblyPath");
                var path = Convert.ToString(Get(p, "AssemblyPath"));
                if (!File.Exists(path))
                {
                    throw new CmdletError("The transport agent assembly \"" + path + "\" doesn't exist.");
                }
                if (agents.Any(x => Eq(Str(x, "Identity"), Convert.ToString(Get(p, "Name")))))
                {
                    throw new CmdletError("Transport agent \"" + Get(p, "Name") + "\" already exists.");
                }
                agents.Add(new Dictionary<string, object>
                {
                    { "Identity", Get(p, "Name") }, { "Enabled", false }, { "Priority", agents.Count + 1 }, { "TransportService", Get(p, "TransportService") },
                    { "TransportAgentFactory", Get(p, "TransportAgentFactory") }, { "AssemblyPath", path }, { "IsCritical", false }, { "IsValid", true }
                });
            }
            else
            {
                Bind(command, p, command == "Set-TransportAgent" ? new[] { "Identity", "Priority" } : new[] { "Identity" });
                var agent = agents.FirstOrDefault(x => Eq(Str(x, "Identity"), Convert.ToString(Get(p, "Identity"))))
                    ?? throw new CmdletError("Transport agent \"" + Get(p, "Identity") + "\" doesn't exist.");
                if (command == "Set-TransportAgent")
                {
                    var priority = Convert.ToInt32(Get(p, "Priority"));
                    if (priority < 1 || priority > agents.Count)
                    {
                        throw new CmdletError("The priority " + priority + " is out of range: it must be between 1 and " + agents.Count + ".");
                    }
                    agents.Remove(agent);
                    agents.Insert(priority - 1, agent);
                }
                else if (command == "Uninstall-TransportAgent")
                {
                    agents.Remove(agent);
                }
                else
                {
                    agent["Enabled"] = command == "Enable-TransportAgent";
                }
            }
            for (int i = 0; i < agents.Count; i++)
            {
                agents[i]["Priority"] = i + 1;
            }
            Save("transportagents.json", agents);
            return new object[0];
        }

        /// <summary>Runs a local pipeline command on the objects before it.</summary>
        List<object> Filter(string name, Dictionary<string, object> p, List<object> input)
        {
            var items = input.Select(x => x as PSObject ?? new PSObject(x));
            if (Eq(name, "Where-Object"))
            {
                Bind(name, p, "FilterScript");
                // PowerShell's Where-Object evaluates any script block. This stub matches only
                // "$_.Prop -eq 'a'" and "$_.Prop -in @('a','b')", and both compare ignoring case.
                var m = Regex.Match(Convert.ToString(Get(p, "FilterScript")), @"^\s*\$_\.(\w+)\s+-(in|eq)\s+(.+?)\s*$", RegexOptions.IgnoreCase);
                if (!m.Success)
                {
                    throw new RuntimeException("The stand-in's Where-Object evaluates only \"$_.Name -in @('a','b')\" and \"$_.Name -eq 'a'\".");
                }
                var values = Regex.Matches(m.Groups[3].Value, "'([^']*)'").Cast<Match>().Select(x => x.Groups[1].Value).ToList();
                return items.Where(x => values.Any(v => Eq(Convert.ToString(x.Properties[m.Groups[1].Value]?.Value), v))).Cast<object>().ToList();
            }
            if (Eq(name, "Select-Object"))
            {
                // PowerShell's Select-Object also takes -Property, -First and more. This stub
                // handles only -ExpandProperty, flattening array values and dropping nulls, plus
                // -Unique.
                Bind(name, p, "ExpandProperty", "Unique");
                var values = items.SelectMany(x => x.Properties[Convert.ToString(Get(p, "ExpandProperty"))]?.Value is Array a ? a.Cast<object>() : new[] { x.Properties[Convert.ToString(Get(p, "ExpandProperty"))]?.Value })
                    .Where(x => x != null);
                return (Convert.ToBoolean(Get(p, "Unique") ?? false) ? values.Distinct() : values).ToList();
            }
            if (Eq(name, "Sort-Object"))
            {
                Bind(name, p);
                // PowerShell's Sort-Object also takes -Property and -Descending. This stub takes
                // no parameters and always orders by each object's string form, ignoring case.
                return input.OrderBy(x => Convert.ToString((x as PSObject)?.BaseObject ?? x), StringComparer.CurrentCultureIgnoreCase).ToList();
            }
            throw new RuntimeException("The stand-in runs only Where-Object, Select-Object and Sort-Object after the first command of a pipeline, not '" + name + "'.");
        }

        static void Bind(string command, Dictionary<string, object> p, params string[] names)
        {
            var unknown = p.Keys.FirstOrDefault(x => !names.Concat(new[] { "ErrorAction", "Confirm" }).Any(n => Eq(n, x)));
            if (unknown != null)
            {
                throw new RuntimeException(command + " : A parameter cannot be found that matches parameter name '" + unknown + "'.");
            }
        }

        static PSSession BoundSession(Dictionary<string, object> p)
        {
            return Get(p, "Session") as PSSession ?? throw new RuntimeException("Cannot bind argument to parameter 'Session' because it is null.");
        }

        static object Get(Dictionary<string, object> p, string name)
        {
            return p.TryGetValue(name, out var v) ? v : null;
        }

        static bool Eq(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        static string Str(Dictionary<string, object> record, string name)
        {
            return record.TryGetValue(name, out var v) && v != null ? Convert.ToString(v) : null;
        }

        static IEnumerable<string> Strings(Dictionary<string, object> record, string name)
        {
            var v = record.TryGetValue(name, out var o) ? o : null;
            return v is Array a ? a.Cast<object>().Select(Convert.ToString) : v == null ? new string[0] : new[] { Convert.ToString(v) };
        }

        static Dictionary<string, object> With(Dictionary<string, object> record, string name, object value)
        {
            record[name] = value;
            return record;
        }

        static CmdletError NotFound(object identity)
        {
            return new CmdletError("The operation couldn't be performed because object '" + identity + "' couldn't be found on '" + ThisServer()["Fqdn"] + "'.");
        }

        /// <summary>ResultSize: a number or "Unlimited"; 1000 when not given, as Exchange does.</summary>
        static IEnumerable<object> Limit(IEnumerable<Dictionary<string, object>> records, Dictionary<string, object> p)
        {
            // Exchange warns when a default limit of 1000 cuts the results short. This stub drops
            // the extra records without a warning.
            var size = Convert.ToString(Get(p, "ResultSize") ?? "1000");
            return Eq(size, "Unlimited") ? records.ToList<object>() : records.Take(Convert.ToInt32(size)).ToList<object>();
        }

        /// <summary>This machine as an Exchange server: its host name and DNS domain.</summary>
        static Dictionary<string, object> ThisServer()
        {
            var host = Dns.GetHostName().Split('.')[0];
            var domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            var fqdn = string.IsNullOrEmpty(domain) || domain == "(none)" ? host : host + "." + domain;
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "Name", host }, { "Fqdn", fqdn }, { "Identity", host }, { "Domain", domain }, { "ServerRole", "Mailbox" } };
        }

        /// <summary>This machine, then the other servers of the organization listed in servers.json.</summary>
        static List<Dictionary<string, object>> Servers()
        {
            return new[] { ThisServer() }.Concat(Records("servers.json")).ToList();
        }

        static bool IsServer(Dictionary<string, object> server, string name)
        {
            name = (name ?? "").TrimEnd('.');
            return Eq(Str(server, "Name"), name) || Eq(Str(server, "Fqdn"), name);
        }

        /// <summary>Mailboxes matching -Identity (SamAccountName, Alias or address), all without it.</summary>
        static IEnumerable<Dictionary<string, object>> FindMailboxes(Dictionary<string, object> p)
        {
            var id = Convert.ToString(Get(p, "Identity"));
            return Records("mailboxes.json").Where(x => id == "" || new[] { "SamAccountName", "Alias", "PrimarySmtpAddress" }.Any(n => Eq(Str(x, n), id)));
        }

        static string PhotoFile(Dictionary<string, object> mailbox)
        {
            var folder = Path.Combine(DataFolder(), "photos");
            return Directory.Exists(folder) ? Directory.GetFiles(folder, Str(mailbox, "SamAccountName") + ".*").FirstOrDefault() : null;
        }

        static string DataFolder()
        {
            var folder = Environment.GetEnvironmentVariable(DataVariable);
            return Directory.Exists(folder ?? "") ? folder : throw new CmdletError("The Exchange server's data folder is gone (" + DataVariable + ").");
        }

        /// <summary>The records of a data file: a JSON array of objects, or one object.</summary>
        static List<Dictionary<string, object>> Records(string file)
        {
            var path = Path.Combine(DataFolder(), file);
            if (!File.Exists(path))
            {
                return new List<Dictionary<string, object>>();
            }
            var token = JToken.Parse(File.ReadAllText(path), new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
            return (token is JArray array ? array.Children().ToList() : new List<JToken> { token }).Select(x => (Dictionary<string, object>)ToValue(x)).ToList();
        }

        static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(x => x.Name, x => ToValue(x.Value), StringComparer.OrdinalIgnoreCase);
                case JTokenType.Array:
                    var items = token.Children().Select(ToValue).ToArray();
                    return items.All(x => x is string) ? items.Cast<string>().ToArray() : (object)items;
                case JTokenType.Integer:
                    var l = token.Value<long>();
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                default:
                    return ((JValue)token).Value;
            }
        }

        static void Save(string file, List<Dictionary<string, object>> records)
        {
            // The file's leading comment lines (what it stands in for) are kept.
            var path = Path.Combine(DataFolder(), file);
            var comments = File.Exists(path) ? File.ReadLines(path).TakeWhile(x => x.StartsWith("//")).ToList() : new List<string>();
            File.WriteAllLines(path, comments.Concat(new[] { JsonConvert.SerializeObject(records, Formatting.Indented) }));
        }
    }
}

// Stands in for the ADSI LDAP provider under System.DirectoryServices (Windows' adsldp.dll): it resolves
// "LDAP://" paths against one directory server and hands every operation to Novell.Directory.Ldap (Mono's
// Debian package). The server is named by the setting LANNOBEX_LDAP_SERVER ("host:port", default 127.0.0.1:3389).
// Values are typed by the server's schema, as ADSI does: binary syntaxes give byte[], integers give int (long when larger).
using System;
using System.Collections.Generic;
using System.Linq;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    internal static class LdapServer
    {
        private static readonly object _lock = new object();
        private static Dictionary<string, string> _syntaxes;

        /// <summary>
        /// "host:port" of the directory server, from the environment variable LANNOBEX_LDAP_SERVER.
        /// </summary>
        private static string Server => Environment.GetEnvironmentVariable("LANNOBEX_LDAP_SERVER") is string s && s.Length > 0 ? s : "127.0.0.1:3389";

        /// <summary>
        /// Turns an ADSI path into a DN: "LDAP://RootDSE" is the root DSE (""), "LDAP://a.b" (a DNS domain name)
        /// is the domain's root "dc=a,dc=b", and "LDAP://&lt;dn&gt;" is that DN.
        /// </summary>
        internal static string PathToDn(string path)
        {
            var rest = (path ?? string.Empty).StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path.Substring(7) : path ?? string.Empty;
            if (rest.Equals("RootDSE", StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }
            return rest.Contains("=") || rest.Length == 0 ? rest : string.Join(",", rest.Split('.').Select(x => "dc=" + x));
        }

        /// <summary>
        /// Opens an anonymous connection to the server; the caller disconnects it.
        /// </summary>
        internal static LdapConnection Open()
        {
            var parts = Server.Split(':');
            var conn = new LdapConnection();
            conn.Connect(parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 389);
            return conn;
        }

        /// <summary>
        /// Runs one action on a new connection and closes it afterwards.
        /// </summary>
        internal static T Run<T>(Func<LdapConnection, T> action)
        {
            var conn = Open();
            try
            {
                return action(conn);
            }
            finally
            {
                conn.Disconnect();
            }
        }

        /// <summary>
        /// The server's schema (subschema entry).
        /// </summary>
        internal static LdapSchema Schema => Run(conn => conn.FetchSchema(conn.GetSchemaDN()));

        /// <summary>
        /// Syntax OID of an attribute (inherited from its superior when not given), null when unknown.
        /// </summary>
        private static string SyntaxOf(string attribute)
        {
            lock (_lock)
            {
                if (_syntaxes == null)
                {
                    var schema = Schema;
                    var all = new Dictionary<string, LdapAttributeSchema>(StringComparer.OrdinalIgnoreCase);
                    var e = schema.AttributeSchemas;
                    while (e.MoveNext())
                    {
                        var a = (LdapAttributeSchema)e.Current;
                        foreach (var n in a.Names ?? new string[0])
                        {
                            all[n] = a;
                        }
                    }
                    _syntaxes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var n in all.Keys)
                    {
                        var a = all[n];
                        while (a.SyntaxString == null && a.Superior != null && all.ContainsKey(a.Superior))
                        {
                            a = all[a.Superior];
                        }
                        _syntaxes[n] = a.SyntaxString?.Split('{')[0];
                    }
                }
                return _syntaxes.TryGetValue(attribute.Split(';')[0], out var syntax) ? syntax : null;
            }
        }

        /// <summary>
        /// The values of an attribute as ADSI gives them: byte[] for octet string, binary and JPEG syntaxes,
        /// int (or long) for integers, string otherwise.
        /// </summary>
        internal static List<object> ToValues(LdapAttribute attribute)
        {
            var syntax = SyntaxOf(attribute.Name);
            var values = new List<object>();
            if (syntax == "1.3.6.1.4.1.1466.115.121.1.40" || syntax == "1.3.6.1.4.1.1466.115.121.1.5" || syntax == "1.3.6.1.4.1.1466.115.121.1.28")
            {
                foreach (var raw in attribute.ByteValueArray)
                {
                    var bytes = new byte[raw.Length];
                    Buffer.BlockCopy(raw, 0, bytes, 0, raw.Length);
                    values.Add(bytes);
                }
            }
            else
            {
                foreach (var s in attribute.StringValueArray)
                {
                    values.Add(syntax == "1.3.6.1.4.1.1466.115.121.1.27" ? (int.TryParse(s, out var i) ? i : (object)long.Parse(s)) : s);
                }
            }
            return values;
        }

        /// <summary>
        /// All attributes of an LDAP entry as name → values, names ignoring case.
        /// </summary>
        internal static Dictionary<string, List<object>> ToProperties(LdapEntry entry)
        {
            var properties = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
            foreach (LdapAttribute attribute in entry.getAttributeSet())
            {
                properties[attribute.Name] = ToValues(attribute);
            }
            return properties;
        }

        /// <summary>
        /// An attribute to send: byte[] values go out as bytes, everything else as its string form.
        /// </summary>
        internal static LdapAttribute ToAttribute(string name, IEnumerable<object> values)
        {
            var attribute = new LdapAttribute(name);
            foreach (var value in values)
            {
                if (value is byte[] bytes)
                {
                    var raw = new sbyte[bytes.Length];
                    Buffer.BlockCopy(bytes, 0, raw, 0, bytes.Length);
                    attribute.addValue(raw);
                }
                else
                {
                    attribute.addValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            return attribute;
        }
    }
}

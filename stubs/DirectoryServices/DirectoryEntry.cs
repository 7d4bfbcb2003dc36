// Stands in for System.DirectoryServices.DirectoryEntry, PropertyCollection and PropertyValueCollection (System.DirectoryServices.dll):
// only the members LannoBex calls. An entry reads its attributes from the server on first use of Properties and writes
// the changed ones back on CommitChanges, through LdapServer (Novell.Directory.Ldap).
using System.Collections.Generic;
using System.Linq;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    /// <summary>
    /// One directory object, named by an ADSI path ("LDAP://RootDSE", "LDAP://&lt;dn&gt;" or "LDAP://&lt;dns domain&gt;").
    /// </summary>
    public class DirectoryEntry : IDisposable
    {
        private PropertyCollection _properties;

        /// <summary>
        /// Binds to the object at the given path; nothing is read until Properties is used.
        /// </summary>
        public DirectoryEntry(string path)
        {
            Path = path;
        }

        /// <summary>
        /// The ADSI path; setting it rebinds the entry to another object.
        /// </summary>
        public string Path
        {
            get => _path;
            set
            {
                _path = value;
                _properties = null;
            }
        }
        private string _path;

        /// <summary>
        /// The object's distinguished name, taken from the path.
        /// </summary>
        internal string DistinguishedName => LdapServer.PathToDn(Path);

        /// <summary>
        /// The object's attributes, read from the server on first use (the root DSE with its operational attributes).
        /// </summary>
        public PropertyCollection Properties
        {
            get
            {
                if (_properties == null)
                {
                    var dn = DistinguishedName;
                    var entry = LdapServer.Run(conn => conn.Read(dn, dn.Length == 0 ? new[] { "*", "+" } : null));
                    _properties = new PropertyCollection(LdapServer.ToProperties(entry));
                }
                return _properties;
            }
        }

        /// <summary>
        /// Writes the changed attributes to the server; an attribute left with no values is removed.
        /// </summary>
        public void CommitChanges()
        {
            if (_properties == null)
            {
                return;
            }
            var changed = _properties.Values.Where(x => x.Changed).ToList();
            if (changed.Count == 0)
            {
                return;
            }
            var modifications = changed.Select(x => new LdapModification(LdapModification.REPLACE, LdapServer.ToAttribute(x.PropertyName, x.Values))).ToArray();
            LdapServer.Run(conn =>
            {
                conn.Modify(DistinguishedName, modifications);
                return true;
            });
            changed.ForEach(x => x.Changed = false);
        }

        /// <summary>
        /// Nothing is held open: each read or write uses its own connection.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The attributes of a DirectoryEntry by name, ignoring case; an absent name gives an empty collection.
    /// </summary>
    public class PropertyCollection
    {
        private readonly Dictionary<string, PropertyValueCollection> _items = new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        internal PropertyCollection(Dictionary<string, List<object>> values)
        {
            foreach (var item in values)
            {
                _items[item.Key] = new PropertyValueCollection(item.Key, item.Value);
            }
        }

        internal IEnumerable<PropertyValueCollection> Values => _items.Values;

        /// <summary>
        /// The values of one attribute.
        /// </summary>
        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                if (!_items.TryGetValue(propertyName, out var values))
                {
                    values = new PropertyValueCollection(propertyName, new List<object>());
                    _items[propertyName] = values;
                }
                return values;
            }
        }
    }

    /// <summary>
    /// The values of one attribute of a DirectoryEntry.
    /// </summary>
    public class PropertyValueCollection
    {
        internal PropertyValueCollection(string propertyName, List<object> values)
        {
            PropertyName = propertyName;
            Values = values;
        }

        internal string PropertyName { get; }

        internal List<object> Values { get; private set; }

        internal bool Changed { get; set; }

        /// <summary>
        /// Null with no value, the value itself with one, an object[] with several. Setting null clears the
        /// attribute; setting a value replaces all values (a byte[] is one binary value). Sent on CommitChanges.
        /// </summary>
        public object Value
        {
            get => Values.Count == 0 ? null : Values.Count == 1 ? Values[0] : Values.ToArray();
            set
            {
                Values = value == null ? new List<object>() : value is object[] many ? many.ToList() : new List<object> { value };
                Changed = true;
            }
        }
    }
}

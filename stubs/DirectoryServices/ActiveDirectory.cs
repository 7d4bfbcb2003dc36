// Stands in for System.DirectoryServices.ActiveDirectory (System.DirectoryServices.dll): Domain, DirectoryContext,
// DirectoryContextType, ActiveDirectorySchema, ActiveDirectorySchemaClass, ActiveDirectorySchemaProperty and
// ReadOnlyActiveDirectorySchemaPropertyCollection, only the members LannoBex calls. The computer's domain is the one
// the directory server (LdapServer) serves, and the schema is that server's schema.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Novell.Directory.Ldap;

namespace System.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// What a DirectoryContext names.
    /// </summary>
    public enum DirectoryContextType
    {
        Forest = 1
    }

    /// <summary>
    /// Names the directory an operation works on; here always the server LdapServer names.
    /// </summary>
    public class DirectoryContext
    {
        /// <summary>
        /// A context for the current forest or domain.
        /// </summary>
        public DirectoryContext(DirectoryContextType contextType)
        {
            ContextType = contextType;
        }

        /// <summary>
        /// The kind of context.
        /// </summary>
        public DirectoryContextType ContextType { get; }
    }

    /// <summary>
    /// An Active Directory domain.
    /// </summary>
    public class Domain
    {
        private Domain(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The domain's DNS name, e.g. "lannobex.test".
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The domain this computer belongs to: the one whose naming context the directory server's root DSE names
        /// as defaultNamingContext (dc=lannobex,dc=test gives lannobex.test).
        /// </summary>
        public static Domain GetComputerDomain()
        {
            // Reads the server's root DSE. The real GetComputerDomain asks for the local
            // computer's domain membership and throws when the computer is not joined.
            var context = new DirectoryEntry("LDAP://RootDSE").Properties["defaultNamingContext"].Value as string;
            if (string.IsNullOrEmpty(context))
            {
                throw new ActiveDirectoryObjectNotFoundException("The directory server names no default naming context.");
            }
            var name = string.Join(".", context.Split(',').Select(x => x.Trim()).Where(x => x.StartsWith("dc=", StringComparison.OrdinalIgnoreCase)).Select(x => x.Substring(3)));
            return new Domain(name);
        }
    }

    /// <summary>
    /// Thrown when the directory has no such object.
    /// </summary>
    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        /// <summary>
        /// With a message.
        /// </summary>
        public ActiveDirectoryObjectNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The directory's schema.
    /// </summary>
    public class ActiveDirectorySchema : IDisposable
    {
        private readonly LdapSchema _schema;

        private ActiveDirectorySchema(LdapSchema schema)
        {
            _schema = schema;
        }

        /// <summary>
        /// Reads the schema of the server the context names.
        /// </summary>
        public static ActiveDirectorySchema GetSchema(DirectoryContext context)
        {
            // The context is ignored here and the schema is always LdapServer's. The real
            // GetSchema reads the schema of the forest the context names.
            return new ActiveDirectorySchema(LdapServer.Schema);
        }

        /// <summary>
        /// One object class by name; ActiveDirectoryObjectNotFoundException when the schema has none.
        /// </summary>
        public ActiveDirectorySchemaClass FindClass(string ldapDisplayName)
        {
            if (_schema.getObjectClassSchema(ldapDisplayName) == null)
            {
                throw new ActiveDirectoryObjectNotFoundException("Schema class not found: " + ldapDisplayName);
            }
            return new ActiveDirectorySchemaClass(_schema, ldapDisplayName);
        }

        /// <summary>
        /// Nothing is held open.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One object class of the schema.
    /// </summary>
    public class ActiveDirectorySchemaClass
    {
        private readonly LdapSchema _schema;
        private readonly string _name;

        internal ActiveDirectorySchemaClass(LdapSchema schema, string name)
        {
            _schema = schema;
            _name = name;
        }

        /// <summary>
        /// The class's mandatory and optional attributes, including those of its superior classes.
        /// </summary>
        public ReadOnlyActiveDirectorySchemaPropertyCollection GetAllProperties()
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var classes = new Queue<string>(new[] { _name });
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            while (classes.Count > 0)
            {
                var name = classes.Dequeue();
                var objectClass = seen.Add(name) ? _schema.getObjectClassSchema(name) : null;
                if (objectClass == null)
                {
                    continue;
                }
                names.UnionWith(objectClass.RequiredAttributes ?? new string[0]);
                names.UnionWith(objectClass.OptionalAttributes ?? new string[0]);
                foreach (var superior in objectClass.Superiors ?? new string[0])
                {
                    classes.Enqueue(superior);
                }
            }
            return new ReadOnlyActiveDirectorySchemaPropertyCollection(names.Select(x => new ActiveDirectorySchemaProperty(x)));
        }
    }

    /// <summary>
    /// One attribute of the schema.
    /// </summary>
    public class ActiveDirectorySchemaProperty
    {
        internal ActiveDirectorySchemaProperty(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The attribute's LDAP display name.
        /// </summary>
        public string Name { get; }
    }

    /// <summary>
    /// A read-only list of schema attributes.
    /// </summary>
    public class ReadOnlyActiveDirectorySchemaPropertyCollection : ReadOnlyCollectionBase
    {
        internal ReadOnlyActiveDirectorySchemaPropertyCollection(IEnumerable<ActiveDirectorySchemaProperty> properties)
        {
            InnerList.AddRange(properties.ToList());
        }
    }
}

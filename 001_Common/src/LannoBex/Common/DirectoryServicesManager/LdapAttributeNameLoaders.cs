/*
 * Lists eight LDAP attribute names, each a constant whose value is its own identifier.
 */
namespace LannoBex.Common.DirectoryServicesManager
{
    /// <summary>
    /// Each value equals the constant of the same name in LdapAttributeNameConstants, which holds
    /// more attributes.
    /// </summary>
    public class LdapAttributeNameLoaders
    {
        public const string name = nameof(name);
        public const string objectGUID = nameof(objectGUID);
        public const string objectSID = nameof(objectSID);
        public const string sAMAccountName = nameof(sAMAccountName);
        public const string userPrincipalName = nameof(userPrincipalName);
        public const string displayName = nameof(displayName);
        public const string distinguishedName = nameof(distinguishedName);
        public const string userAccountControl = nameof(userAccountControl);
    }
}

/*
 * Holds LDAP attribute names as compile-time string constants.
 */
using System.DirectoryServices.ActiveDirectory;

namespace LannoBex.Common.DirectoryServicesManager
{
    /// <summary>
    /// nameof returns each identifier as written, so every constant's value is its own name with
    /// the same casing, such as sAMAccountName; renaming a field changes the attribute string too.
    /// </summary>
    public class LdapAttributeNameConstants
    {
        public const string name = nameof(name);
        public const string objectGUID = nameof(objectGUID);
        public const string objectSID = nameof(objectSID);
        public const string sAMAccountName = nameof(sAMAccountName);
        public const string userPrincipalName = nameof(userPrincipalName);
        public const string displayName = nameof(displayName);
        public const string distinguishedName = nameof(distinguishedName);
        public const string memberOf = nameof(memberOf);
        public const string defaultNamingContext = nameof(defaultNamingContext);
        public const string givenName = nameof(givenName);
        public const string sn = nameof(sn);
        public const string title = nameof(title);
        public const string department = nameof(department);
        public const string mail = nameof(mail);
        public const string mobile = nameof(mobile);
        public const string physicalDeliveryOfficeName = nameof(physicalDeliveryOfficeName);
        public const string company = nameof(company);
        /// <summary>
        /// In Active Directory, userAccountControl holds the account's flags as an integer bitmask.
        /// </summary>
        public const string userAccountControl = nameof(userAccountControl);
    }
}

/*
 * Carries the common attributes of one directory entry as typed properties and keeps any others in
 * a name-to-value dictionary.
 */
using System;
using System.Collections.Generic;

namespace LannoBex.Common.DirectoryServicesManager
{
    public class LdapUserItem
    {
        /// <summary>
        /// Created empty in the constructor, so it is not null unless a caller replaces the field.
        /// </summary>
        public Dictionary<string, object> OtherAttributes;
        public LdapItemTypeEnum ObjectType { get; set; }
        public string Name { get; set; }
        public Guid ObjectGUID { get; set; }
        public string ObjectSid { get; set; }
        public string SamAccountName { get; set; }
        public string UserPrincipalName { get; set; }
        public string DisplayName { get; set; }
        public string DistinguishedName { get; set; }
        public LdapUserItem()
        {
            OtherAttributes = new Dictionary<string, object>();
        }
        public override string ToString()
        {
            // Returns an empty string instead of null when no DN is set.
            return this.DistinguishedName ?? "";
        }
    }
}

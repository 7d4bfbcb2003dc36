/// <summary>
/// Kind of a directory entry held in LdapUserItem.ObjectType.
/// </summary>
public enum LdapItemTypeEnum
{
    User = 0,
    Group = 1
}

/// <summary>
/// Form of a directory name, as LdapHelper.IdentifyNameFormat tells it.
/// </summary>
public enum NameFormatEnum
{
    /// <summary>
    /// Unknown is 0, so an unset value reads as unknown.
    /// </summary>
    Unknown = 0,
    DistinguishedName = 1,
    CanonicalName = 2
}

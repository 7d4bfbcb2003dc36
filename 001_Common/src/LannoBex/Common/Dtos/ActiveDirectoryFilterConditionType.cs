namespace LannoBex.Common.Dtos
{
    /// <summary>
    /// How a directory attribute is compared with the filter value; stored as an int.
    /// </summary>
    public enum ActiveDirectoryFilterConditionType
    {
        /// <summary>
        /// Only the number is stored, so members must keep their values.
        /// </summary>
        Equal = 0,
        Contains = 1
    }
}

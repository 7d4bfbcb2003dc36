namespace LannoBex.Common.Extensions
{
    /// <summary>
    /// Tab indents for CollectionExtensions.ToAdd; Low nests under a rule's level-1 line.
    /// </summary>
    public static class LogLevel
    {
        /// <summary>
        /// The value is a count of tabs, one deeper than level 1.
        /// </summary>
        public const int Low = 2;
    }
}

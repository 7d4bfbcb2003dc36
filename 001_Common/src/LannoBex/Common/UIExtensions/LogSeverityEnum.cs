namespace LannoBex.Common.UIExtensions
{
    /// <summary>
    /// Colour of a ToLog line; Warn is another name for Warning.
    /// </summary>
    public enum LogSeverityEnum
    {
        Information = 0,
        Warning = 1,
        /// <summary>
        /// Same value as Warning, so ToString may print either name.
        /// </summary>
        Warn = Warning,
        Error = 2
    }
}

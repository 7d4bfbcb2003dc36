/*
 * Appends one message line to a string list, with optional tab indentation and a local timestamp.
 */
using System;
using System.Collections.Generic;

namespace LannoBex.Common.Extensions
{
    public static class CollectionExtensions
    {
        public static void ToAdd(this List<string> list, int tabIndent, string message, bool includeDateTime = true)
        {
            var msg = string.Empty;
            // A zero or negative indent adds no tabs. With tabIndent 2 and message "x", the line
            // is two tabs, then "[<local time>] ", then "x".
            if (tabIndent > 0)
            {
                msg += new string('\t', tabIndent);
            }
            if (includeDateTime)
            {
                msg += $"[{DateTime.Now}] ";
            }
            msg += message;
            list.Add(msg);
        }
    }
}

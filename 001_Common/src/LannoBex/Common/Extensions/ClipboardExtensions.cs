/*
 * Extension methods that put an object's or a string's text on the Windows clipboard, and clear
 * the clipboard when there is nothing to put.
 */
using System;
using System.Windows.Forms;

namespace LannoBex.Common.Extensions
{
    public static class ClipboardExtensions
    {
        public static void ToSetClipboard(this object obj)
        {
            if (obj != null)
            {
                Clipboard.SetText(Convert.ToString(obj));
            }
            else
            {
                Clipboard.Clear();
            }
        }
        /// <summary>
        /// Chosen over the object overload when the argument's static type is string, so an empty
        /// string clears the clipboard.
        /// </summary>
        public static void ToSetClipboard(this string str)
        {
            if (!str.IsNullOrEmpty())
            {
                Clipboard.SetText(str);
            }
            else
            {
                Clipboard.Clear();
            }
        }
    }
}

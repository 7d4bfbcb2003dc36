/*
 * Extension methods that check values for format or range and return false on bad input instead of
 * throwing.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net.Sockets;

public static class ValidationExtensions
{
    public static bool IsValidGuid(this object val, bool allowEmptyGuid = true)
    {
        // The value goes through Convert.ToString, so a Guid object and its text both parse; with
        // allowEmptyGuid false, the all-zero GUID is also rejected.
        if (allowEmptyGuid)
            return Guid.TryParse(Convert.ToString(val), out Guid guid);
        else
            return Guid.TryParse(Convert.ToString(val), out Guid guid) && guid != Guid.Empty;
    }
    public static bool IsValidRange(this int value, int range1, int range2)
    {
        // Both bounds are inclusive and range1 must be the lower one: 5 in (1, 5) is true, but 5
        // in (5, 1) is false.
        if (value >= range1 && value <= range2)
            return true;
        else
            return false;
    }
    public static bool IsValidRange(this long value, long range1, long range2)
    {
        if (value >= range1 && value <= range2)
            return true;
        else
            return false;
    }
    public static bool IsValidEmail(this string email)
    {
        if (email.IsNullOrEmpty())
            return false;

        var pattern = @"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";

        try
        {
            // A match that runs longer than 4 seconds throws RegexMatchTimeoutException, and the
            // catch turns it into false.
            var matchVal = Regex.IsMatch(email, pattern, RegexOptions.None, TimeSpan.FromSeconds(4));
            if (matchVal)
                return !email.HasContainsTrChars();
            else
                return false;
        }
        catch
        {
            return false;
        }
    }
    public static bool IsValidUrl(this string url)
    {
        if (url.IsNullOrEmpty())
            return false;

        if (!url.Trim().ToLowerEng().StartsWith("http"))
            return false;

        const string HTTPS = "https";
        const string HTTP = "http";
        var ci = System.Globalization.CultureInfo.InvariantCulture.CompareInfo;
        // "https" also starts with "http", so a scheme is added only when neither is there.
        if (!ci.IsPrefix(url.ToLowerEng(), HTTPS) && !ci.IsPrefix(url.ToLowerEng(), HTTP))
            url = $@"{HTTPS}://{url}";
        else if (!ci.IsPrefix(url.ToLowerEng(), HTTP))
            url = $@"{HTTP}://{url}";

        return Uri.IsWellFormedUriString(url, UriKind.Absolute);
    }
    public static bool IsValidIPAddress(this string ipString)
    {
        if (string.IsNullOrWhiteSpace(ipString))
        {
            return false;
        }

        string[] splitValues = ipString.Split('.');
        if (splitValues.Length != 4)
        {
            return false;
        }

        byte tempForParsing;
        return splitValues.All(r => byte.TryParse(r, out tempForParsing));
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// String helpers shared by every part; the "Eng" methods use the invariant (English) casing, so
/// the Turkish dotted/dotless I never changes a comparison.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// The 12 Turkish letters that are not in the English alphabet.
    /// </summary>
    private const string TurkishChars = "ÇçĞğİıÖöŞşÜü";

    /// <summary>
    /// Same as string.IsNullOrEmpty; a string of spaces is not empty.
    /// </summary>
    public static bool IsNullOrEmpty(this string s)
    {
        return string.IsNullOrEmpty(s);
    }

    /// <summary>
    /// Lower-cases with the invariant culture. A null string throws, as string.ToLower does.
    /// </summary>
    public static string ToLowerEng(this string s)
    {
        return s.ToLower(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Upper-cases with the invariant culture, e.g. "utf-8" gives "UTF-8". A null string throws.
    /// </summary>
    public static string ToUpperEng(this string s)
    {
        return s.ToUpper(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Trim that turns null into an empty string.
    /// </summary>
    public static string ToTrim(this string s)
    {
        return s == null ? string.Empty : s.Trim();
    }

    /// <summary>
    /// True for true and 1 in any case, with or without JSON quotes ("True", "1"); anything else is false.
    /// </summary>
    public static bool ToBool(this string s)
    {
        // The last Trim also removes spaces that were inside the quotes, so a quoted " 1 " is
        // true; "yes" or "2" is false.
        var val = s.ToTrim().Trim('"').Trim().ToLowerEng();
        return val == "true" || val == "1";
    }

    /// <summary>
    /// Removes leading and trailing white space, CR and LF included; null gives an empty string.
    /// </summary>
    public static string TrimCrLf(this string s)
    {
        return s.ToTrim().Trim('\r', '\n', ' ', '\t');
    }

    /// <summary>
    /// Trims the ends and folds every inner run of white space into one space, so "Matches   name "
    /// gives "Matches name".
    /// </summary>
    public static string TrimInLine(this string s)
    {
        // A null separator splits on every white-space character, tabs and line breaks included,
        // and RemoveEmptyEntries drops the runs.
        return string.Join(" ", s.ToTrim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Removes one occurrence of suffix from the end when present, e.g. "r3 and".CropEnd("and") gives "r3 ".
    /// </summary>
    public static string CropEnd(this string s, string suffix)
    {
        // Ordinal, so "r3 AND" keeps its "AND". Only one copy goes: "andand" gives "and". Null or
        // empty comes back as it is.
        if (s.IsNullOrEmpty() || suffix.IsNullOrEmpty() || !s.EndsWith(suffix, StringComparison.Ordinal))
            return s;
        return s.Substring(0, s.Length - suffix.Length);
    }

    /// <summary>
    /// Removes one occurrence of prefix from the start when present, e.g. ".txt".CropStart(".") gives "txt".
    /// </summary>
    public static string CropStart(this string s, string prefix)
    {
        if (s.IsNullOrEmpty() || prefix.IsNullOrEmpty() || !s.StartsWith(prefix, StringComparison.Ordinal))
            return s;
        return s.Substring(prefix.Length);
    }

    /// <summary>
    /// The part left (left true) or right of the separator, e.g. "user@dom" gives "user" or "dom".
    /// Splits at the first separator, or at the last with useLastIndex; without a separator the
    /// whole string comes back.
    /// </summary>
    public static string LeftOrRight(this string s, char separator, bool left, bool useLastIndex = false)
    {
        if (s.IsNullOrEmpty())
            return s;
        // With "a@b@c" the first '@' gives "a" or "b@c" and the last gives "a@b" or "c"; the split
        // character itself is dropped.
        var index = useLastIndex ? s.LastIndexOf(separator) : s.IndexOf(separator);
        if (index < 0)
            return s;
        return left ? s.Substring(0, index) : s.Substring(index + 1);
    }

    /// <summary>
    /// The first length characters, or the whole string when it is shorter; null stays null.
    /// </summary>
    public static string Left(this string s, int length)
    {
        if (s == null || s.Length <= length)
            return s;
        // A negative length gives "" instead of throwing.
        return s.Substring(0, Math.Max(0, length));
    }

    /// <summary>
    /// True when the text holds one of the Turkish letters Ç ç Ğ ğ İ ı Ö ö Ş ş Ü ü.
    /// </summary>
    public static bool HasContainsTrChars(this string s)
    {
        return !s.IsNullOrEmpty() && s.IndexOfAny(TurkishChars.ToCharArray()) >= 0;
    }

    /// <summary>
    /// True when the text starts with any of the prefixes (ordinal, case-sensitive).
    /// </summary>
    public static bool HasStartWiths(this string s, string[] prefixes)
    {
        // Null prefixes are skipped; an empty prefix matches every string.
        return s != null && prefixes != null && prefixes.Any(x => x != null && s.StartsWith(x, StringComparison.Ordinal));
    }

    /// <summary>
    /// True when the text equals any of the values (ordinal, case-sensitive).
    /// </summary>
    public static bool HasEquals(this string s, string[] values)
    {
        return s != null && values != null && values.Contains(s);
    }

    /// <summary>
    /// A Guid as is, a string parsed; anything else or unparsable gives Guid.Empty.
    /// </summary>
    public static Guid ToGuid(this object obj)
    {
        if (obj is Guid guid)
            return guid;
        // Convert.ToString(null) is "", which fails to parse, so null gives Guid.Empty too.
        return Guid.TryParse(Convert.ToString(obj), out var result) ? result : Guid.Empty;
    }

    /// <summary>
    /// Trims every entry and drops the empty ones.
    /// </summary>
    public static string[] TrimArray(this IEnumerable<string> list)
    {
        if (list == null)
            return new string[0];
        // Null entries turn into "" and are dropped with the blank ones.
        return list.Select(x => x.ToTrim()).Where(x => x.Length > 0).ToArray();
    }

    /// <summary>
    /// The value as an int, or def when it is null or not a whole number.
    /// </summary>
    public static int ToIntDef(this object obj, int def = 0)
    {
        if (obj is int i)
            return i;
        // The Integer style allows only surrounding spaces and a sign: "1,000", "12.5" and numbers
        // beyond the int range give def, while a double 12.0 prints as "12" and passes.
        return int.TryParse(Convert.ToString(obj, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : def;
    }

    /// <summary>
    /// Joins a relative name to a base folder: "a.txt".ToAttachPath(folder) gives folder\a.txt.
    /// Both '\' and '/' become the platform separator, so @"Data\Logs" also works where it is '/'.
    /// </summary>
    public static string ToAttachPath(this string fileOrSub, string folder)
    {
        var sep = Path.DirectorySeparatorChar;
        var name = (fileOrSub ?? string.Empty).Replace('\\', sep).Replace('/', sep);
        if (folder.IsNullOrEmpty())
            return name;
        var baseFolder = folder.Replace('\\', sep).Replace('/', sep);
        if (name.Length == 0)
            return baseFolder;
        // Trimming both sides leaves exactly one separator: @"\a.txt" with @"C:\data\" gives
        // C:\data\a.txt. An empty name returns the folder untrimmed.
        return baseFolder.TrimEnd(sep) + sep + name.TrimStart(sep);
    }

    /// <summary>
    /// The extension with its dot (".exe"), or "" when the name has none.
    /// </summary>
    public static string GetExtension(this string path)
    {
        var name = path.GetFileName();
        // Searched in the file name only, so a dot in a folder name gives no extension:
        // @"C:\v1.2\readme" gives "".
        var index = name.LastIndexOf('.');
        return index < 0 ? string.Empty : name.Substring(index);
    }

    /// <summary>
    /// The part after the last '\' or '/'.
    /// </summary>
    public static string GetFileName(this string path)
    {
        if (path == null)
            return string.Empty;
        // No separator gives index -1 + 1 = 0, the whole string; a trailing separator gives "".
        return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
    }

    /// <summary>
    /// The file name without its last extension.
    /// </summary>
    public static string GetFileNameWithoutExtension(this string path)
    {
        var name = path.GetFileName();
        var index = name.LastIndexOf('.');
        return index < 0 ? name : name.Substring(0, index);
    }

    /// <summary>
    /// Replaces every character a Windows file name may not hold (\ / : * ? " &lt; &gt; |) with
    /// replacement, e.g. "2024/01/02 10:20:30" with "-" gives "2024-01-02 10-20-30".
    /// </summary>
    public static string ToFixFileName(this string s, string replacement)
    {
        // GetInvalidFileNameChars depends on the platform, so the literal list keeps the Windows
        // characters invalid everywhere.
        var invalid = Path.GetInvalidFileNameChars().Concat(@"\/:*?""<>|").ToArray();
        var sb = new StringBuilder();
        foreach (var c in s ?? string.Empty)
        {
            // A null replacement appends nothing, so the characters are simply removed.
            if (invalid.Contains(c))
                sb.Append(replacement);
            else
                sb.Append(c);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Upper-case hex SHA-256 of the salted text (UTF-8).
    /// </summary>
    public static string ToHash(this string s, string salt)
    {
        using (var sha = SHA256.Create())
        {
            // Text and salt are joined without a separator, so ("ab","c") and ("a","bc") hash the
            // same.
            var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes((s ?? string.Empty) + (salt ?? string.Empty)));
            // 32 bytes at two digits each give 64 characters.
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }
    }

    /// <summary>
    /// AES encryption with the product key (CryptoHelper); an empty text stays empty.
    /// </summary>
    public static string ToEncrypt(this string s)
    {
        if (s.IsNullOrEmpty())
            return string.Empty;
        return CryptoHelper.EncryptStringAES(s, CryptoKeys.Key);
    }

    /// <summary>
    /// Reverses ToEncrypt; an empty text stays empty.
    /// </summary>
    public static string ToDecrypt(this string s)
    {
        if (s.IsNullOrEmpty())
            return string.Empty;
        return CryptoHelper.DecryptStringAES(s, CryptoKeys.Key);
    }
}

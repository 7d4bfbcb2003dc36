/*
 * Reads values from directory search results and prepares strings for directory queries, all as
 * extension methods. GetPropertyValue relies on IsExistsProperty, while ToConvertDistinguishedName
 * passes canonical names to LdapHelper to get distinguished names.
 */
using System;
using System.DirectoryServices;
using System.Linq;
using LannoBex.Common.Libs;

/// <summary>
/// LdapHelper用の拡張機能をまとめたクラス
/// </summary>
public static class LdapHelperExtensions
{
    /// <summary>
    /// SearchResultが指定されたプロパティを保持しているか判定します
    /// </summary>
    /// <param name="sr">対象のSearchResult</param>
    /// <param name="propertyName">判定対象のプロパティ名</param>
    /// <returns>存在する場合にはTrue</returns>
    public static bool IsExistsProperty(this SearchResult sr, string propertyName)
    {
        // The null test runs first so that Count is read only on an existing collection, and an
        // empty collection counts as absent.
        return sr.Properties[propertyName] != null && sr.Properties[propertyName].Count > 0;
    }

    /// <summary>
    /// SearchResultから対象プロパティの値を取得する
    /// </summary>
    /// <param name="sr">対象のSearchResult</param>
    /// <param name="propertyName">取得する対象のプロパティ名</param>
    /// <returns>取得対象が存在しない場合には空文字。複数存在する場合先頭のみ。</returns>
    public static string GetPropertyValue(this SearchResult sr, string propertyName)
    {
        var result = string.Empty;

        if (sr == null)
        {
            return result;
        }

        if (IsExistsProperty(sr, propertyName))
        {
            // Only the first value of a multi-valued property is read, and the result is never
            // null, so a missing property and an empty value both give "".
            result = Convert.ToString(sr.Properties[propertyName][0]) ?? string.Empty;
        }

        return result;
    }

    /// <summary>
    /// LDAP形式の文字列をサニタイズする
    /// </summary>
    /// <param name="inputString">対象文字列</param>
    /// <returns>サニタイズ済み文字列</returns>
    public static string ToLdapSanitize(this string inputString)
    {
        if (inputString.IsNullOrEmpty())
        {
            // Null or empty input comes back unchanged, so null stays null.
            return inputString;
        }

        var result = new System.Text.StringBuilder();
        // These characters are dropped rather than escaped, so for example "a(b)*c" becomes "abc".
        var invalidChars = new[] { '"', '/', '\\', '(', ')', '[', ']', ':', ';', '|', '=', ',', '+', '*', '?', '<', '>', '\'', '#' };

        foreach (var character in inputString)
        {
            // 無効文字が含まれていない場合は追加
            if (!invalidChars.Contains(character))
            {
                result.Append(character);
            }
        }

        return result.ToString();
    }

    /// <summary>
    /// 識別名を変換する（カノニカル名を識別名に変換）
    /// </summary>
    public static string ToConvertDistinguishedName(this string distinguishedName)
    {
        if (distinguishedName.IsNullOrEmpty())
        {
            return string.Empty;
        }

        // Only a name identified as canonical is converted, and any other format is returned as
        // given.
        var nameFormat = LdapHelper.IdentifyNameFormat(distinguishedName);

        // カノニカル名の場合は識別名に変換する
        if (nameFormat == NameFormatEnum.CanonicalName)
        {
            distinguishedName = LdapHelper.CanonicalNameToDistinguishedName(distinguishedName);
        }

        return distinguishedName;
    }
}

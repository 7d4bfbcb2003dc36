/*
 * Rewrites a comma-separated address line so that each address's domain is in IDNA ASCII
 * (Punycode) form and its local part stays as written. It converts each address separately with
 * IdnMapping and joins the results again. An address that cannot be split at '@', or whose domain
 * cannot be converted, passes through unchanged.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Globalization;

public class HeaderHelper
{
    /// <summary>
    /// Satırdaki e-posta adreslerinin domain kısımlarını ASCII'ye dönüştürür
    /// </summary>
    /// <param name="emailAddresses">Virgülle ayrılmış e-posta adresleri satırı</param>
    /// <returns>Unicode domain'leri ASCII'ye dönüştürülmüş adresler satırı</returns>
    public static string ConvertAddressesToAscii(string emailAddresses)
    {
        // Null and "" come back as they were passed, without splitting.
        if (string.IsNullOrEmpty(emailAddresses))
            return emailAddresses;

        // Empty pieces are dropped before trimming, so a piece like " " survives as an empty entry
        // and then falls through unchanged.
        var addresses = emailAddresses.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                      .Select(addr => addr.Trim())
                                      .Select(addr =>
                                      {
                                          // E-posta adresinden domain kısmını ayır
                                          try
                                          {
                                              // @ işareti pozisyonu
                                              int atIndex = addr.IndexOf('@');
                                              // Needs at least one character on each side of the
                                              // first '@'. "@x.com" (index 0) and "user@" (index
                                              // at the end) are returned unchanged.
                                              if (atIndex > 0 && atIndex < addr.Length - 1)
                                              {
                                                  string localPart = addr.Substring(0, atIndex);
                                                  string domain = addr.Substring(atIndex + 1);

                                                  // Domain'i ACE formatına dönüştür
                                                  IdnMapping idn = new IdnMapping();
                                                  // For example "bücher.example" becomes
                                                  // "xn--bcher-kva.example". If IdnMapping rejects the
                                                  // domain it throws, the catch below traces the
                                                  // error, and the trimmed original address is kept.
                                                  var puny = idn.GetAscii(domain);

                                                  return localPart + "@" + puny;
                                              }
                                          }
                                          catch (Exception ex)
                                          {
                                              Trace.WriteLine("Adres dönüştürme hatası: " + ex.Message);
                                          }

                                          // Dönüştürme başarısız olursa veya geçersiz format varsa orijinal adresi döndür
                                          return addr;
                                      });

        return string.Join(", ", addresses);
    }
}

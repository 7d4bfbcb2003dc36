/*
 * Builds a vCard 3.0 text from a map of card keys to templates, replacing each {token} with the
 * value EmailSignatureHelper.ResolveAttributeValue returns for the converted distinguished name.
 * It then renders that text as a base64 PNG QR code. The result is cached in SharedMemory under a
 * key built from the name, size, error-correction level and a hash of the final text, so an
 * unchanged card reuses the stored image. Pixels per module come from the requested width, then
 * shrink while the PNG is larger than the configured byte limit.
 */
using LannoBex.Common.Business;
using LannoBex.Common.Diagnostics;
using LannoBex.Common.Dtos;
using LannoBex.Common.Extensions;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LannoBex.Common.Helper
{
    public class QRCodeHelper
    {
        /// <summary>
        /// Lazy match capturing the text inside each pair of braces, so '{name} {sn}' yields 'name'
        /// and 'sn'. Unlike TemplateHelper.ExtractParameters, the capture is not trimmed.
        /// </summary>
        private static readonly Regex ExtractParamsRegex = SafeRegex.Get(@"\{(.*?)\}");
        /// <summary>
        /// One generator shared by every call.
        /// </summary>
        private static readonly QRCodeGenerator QrGen = new QRCodeGenerator();

        private static List<string> ExtractBraces(string input)
        {
            var list = new List<string>();
            foreach (Match m in ExtractParamsRegex.Matches(input ?? string.Empty))
            {
                if (m.Groups.Count > 1) list.Add(m.Groups[1].Value);
            }
            return list;
        }

        public string GenerateQRCode2(string distinguishedName, Dictionary<string, string> dic = null, int sizePx = 180, QRCodeGenerator.ECCLevel ecc = QRCodeGenerator.ECCLevel.M)
        {
            distinguishedName = distinguishedName.ToConvertDistinguishedName();

            if (dic == null)
            {
                // Default card fields used when no map is given; FN combines two tokens.
                dic = new Dictionary<string, string>
                {
                    {"FN","{name} {sn}"},
                    {"TITLE","{title}"},
                    {"ORG","{company}"},
                    {"EMAIL","{mail}"},
                    {"TEL","{mobile}"}
                };
            }

            var lib = new EmailSignatureHelper();
                        var sb = new StringBuilder(256);

                        sb.AppendLine("BEGIN:VCARD");
                        sb.AppendLine("VERSION:3.0");

                        // urut stabil supaya hasil deterministik & cache-friendly
                        var dicQ = dic.OrderBy(kv => kv.Key, StringComparer.Ordinal);

                            foreach (var kv in dicQ)
                            {
                                string key = kv.Key;
                                string val = kv.Value ?? string.Empty;

                                var tokens = ExtractBraces(val);
                                if (tokens.Count > 0)
                                {
                                    foreach (var tok in tokens)
                                    {
                                        var resolved = lib.ResolveAttributeValue(distinguishedName, tok);

                    // PHOTO and LOGO keys, matched by prefix ignoring case, turn a byte array
                    // result into base64. Any other key or result goes through Convert.ToString,
                    // which gives an empty string for null.
                    var valueStr = key.StartsWith("PHOTO", StringComparison.OrdinalIgnoreCase) || key.StartsWith("LOGO", StringComparison.OrdinalIgnoreCase)
                                    ? (resolved is byte[] b ? Convert.ToBase64String(b) : Convert.ToString(resolved)) // byte[] → base64
                                    : Convert.ToString(resolved);

                                    // Replaces every occurrence of the token. A token listed twice
                                    // is resolved twice, but the second Replace finds nothing
                                    // left.
                                    val = val.Replace("{" + tok + "}", valueStr ?? string.Empty);
                                }
                            }

                            // One 'KEY:value' line per entry. A template without braces is written
                            // as its literal text.
                            sb.Append(key); sb.Append(':'); sb.AppendLine(val);
                        }

                        sb.AppendLine("END:VCARD");
                        var vcardText = sb.ToString();

                        // —— cache guard: pakai vcardText yang sudah “resolved”
                        // (agar key unik berdasarkan isi akhir)
                        var srcForHash = vcardText.ToHash(string.Empty); // lindungi dari jumbo text
                        // The name is part of the key as well, so identical card text for two
                        // names is stored twice.
                        var cacheKey = $"qr|{distinguishedName}|{sizePx}|{ecc}|{srcForHash}";
            var cached = SharedMemory.Get<SharedStringValueDto>(cacheKey);
                        // A cached entry with empty Data counts as a miss and is regenerated.
                        if (cached != null && !string.IsNullOrEmpty(cached.Data))
                            return cached.Data;

                        var wantPx = sizePx;
                        var maxBytes = SharedMemory.QRMaxBytes;
                        var minPpm = SharedMemory.QRMinPpm;       // dot-per-module minimum
                        var quiet = SharedMemory.QRQuietZoneModules; // zona tenang

                        byte[] pngBytes = null;

                        // Generate sekali (biaya utama), lalu pilih ppm supaya <= maxBytes
                        using (var qr = QrGen.CreateQrCode(vcardText, ecc))
                        {
                            // Worked example: 180 px wanted, 33 modules and a quiet zone of 4 give
                            // floor(180 / 37) = 4 pixels per module, unless QRMinPpm is larger.
                            var modules = qr.ModuleMatrix.Count;
                                                                 // cari ppm terbesar yg tidak melebihi wantPx, tapi minimal minPpm
                            var ppm = Math.Max(minPpm, (int)Math.Floor((double)wantPx / (modules + quiet)));

                            var png = new PngByteQRCode(qr);
                            pngBytes = png.GetGraphic(ppm, drawQuietZones: true);

                            // safety net: kalau entah kenapa melebar, turunkan ppm pelan-pelan (max 5x)
                            int safety = 0;
                            // Steps down one pixel per module at most five times and never below
                            // minPpm, so the result can still exceed maxBytes.
                            while (pngBytes.Length > maxBytes && ppm > minPpm && safety++ < 5)
                            {
                                ppm -= 1;
                                pngBytes = png.GetGraphic(ppm, drawQuietZones: true);
                            }
                        }

                        var ret = Convert.ToBase64String(pngBytes);
                        // The base64 text is cached, not the raw PNG bytes.
                        SharedMemory.AddOrUpdate(cacheKey, new SharedStringValueDto(ret));

                        return ret;
        }
    }
}

using LannoBex.Common.Business;
using LannoBex.Common.Contants;
using LannoBex.Common.DirectoryServicesManager;
using LannoBex.Common.Extensions;
using LannoBex.Common.Item;
using LannoBex.Common.Models;
using Microsoft.Exchange.Data.Transport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace LannoBex.Common.Helper
{
    /// <summary>
    /// Fills the {...} tokens of a signature or disclaimer template with the sender's directory
    /// attributes, the parameters of NCAttributes.json, conditional fields, vCard QR codes, the
    /// user's photo and the company logo.
    /// </summary>
    public class EmailSignatureHelper
    {
        /// <summary>
        /// The lazy match splits "{a}{b}" into two tokens. There is no nesting: "{a{b}}" gives the
        /// token "a{b".
        /// </summary>
        private static readonly Regex TokenRegex = SafeRegex.Get(@"\{(.*?)\}");
        /// <summary>
        /// A token with one of these prefixes is never looked up as a parameter.
        /// </summary>
        private static readonly string[] SourcePrefixes = new string[] { "ad:", "fs:", "qr:", "cf:" };

        private readonly ConditionEngineBusiness engine = new ConditionEngineBusiness();
        private readonly TemplateHelper templateHelper = new TemplateHelper();

        /// <summary>
        /// Returns the template with every token filled for the user. A preview embeds images as
        /// data: addresses; otherwise images become cid: references and are attached inline to
        /// the mail item.
        /// </summary>
        public string RenderTemplate(string distinguishedName, string template, bool forPreview, MailItem mailItem)
        {
            // A preview uses data: addresses, so nothing needs attaching to a mail item.
            var options = new RenderOptions { ForPreview = forPreview, ImageMode = forPreview ? ImageEmbedMode.DataUri : ImageEmbedMode.Cid };
            var result = new RenderResult();

            var context = new RenderContext
            {
                DistinguishedName = distinguishedName,
                Sink = options.ImageMode == ImageEmbedMode.DataUri ? (IInlineImageSink)new DataUriImageSink() : new CidCollectingSink(),
                Assets = result.Assets,
                Parameters = ParametersBusiness.GetCachedParameters(),
                ConditionalFields = ConditionalFieldsBusiness.GetCachedParameters(),
                VCards = VCardsBusiness.GetCachedVCards()
            };

            // All attributes the template needs are asked for in one lookup; the token lookups
            // below are then answered from the cached user.
            this.engine.GetCachedUserByDistinguishedName(distinguishedName, this.templateHelper.GetTemplateAttributes(template, context.Parameters, context.ConditionalFields, context.VCards));

            // At top level, text is HTML-encoded and plain tokens may name parameters.
            result.Html = this.Fill(context, template, true, true);

            if (!options.ForPreview)
            {
                // Identical images share one content id, so each is attached once.
                InlineImageAttacher.Attach(mailItem, result.Assets.GroupBy(x => x.ContentId).Select(x => x.First()));
            }

            return result.Html;
        }

        /// <summary>
        /// Returns the value of one token for the user: "ad:name" and a plain "name" (text after a
        /// colon ignored) give the directory attribute, "fs:photo" the photo file of
        /// Data\UserPhotos, "fs:logo" the company logo and "fs:file" a file of Data\Images or
        /// Data\Assets. Images come back as byte[], other values as text, missing ones as "".
        /// </summary>
        public object ResolveAttributeValue(string distinguishedName, string token)
        {
            // A null token becomes "" and is then looked up as an empty attribute name.
            token = (token ?? string.Empty).Trim();
            var tokenLowerEng = token.ToLowerEng();

            if (tokenLowerEng.StartsWith("fs:"))
            {
                // The name keeps its case, so file names reach the file system as written.
                return this.ReadFileSystemImage(distinguishedName, token.Substring(3).Trim());
            }

            // Example: "ad:mail" and "mail:x" both give "mail".
            var attribute = tokenLowerEng.StartsWith("ad:") ? token.Substring(3).Trim() : token.LeftOrRight(':', true).Trim();

            // The turbo cache keeps photos apart from the user records.
            if (attribute.ToLowerEng() == "thumbnailphoto" && TurboCacheBusiness.ReadModel != null && !distinguishedName.IsNullOrEmpty()
                && TurboCacheBusiness.ReadModel.TryGetThumbnailBytesByDn(distinguishedName.ToConvertDistinguishedName(), out var thumbnail))
            {
                return thumbnail;
            }

            var user = this.engine.GetCachedUserByDistinguishedName(distinguishedName, new List<string> { attribute });
            // A missing key yields a default pair with a null Value, which falls back to the base
            // properties.
            var value = user.OtherAttributes.FirstOrDefault(x => string.Equals(x.Key, attribute, StringComparison.OrdinalIgnoreCase)).Value
                ?? GetBaseAttributeValue(user, attribute);

            // Multi-valued turbo cache values give their first value, as a directory lookup does.
            if (value is List<object> list)
            {
                value = list.FirstOrDefault();
            }

            // Image bytes pass through unchanged; anything else becomes text, and null gives "".
            return value as byte[] ?? (object)(Convert.ToString(value) ?? string.Empty);
        }

        /// <summary>
        /// Replaces every token of the text. Without asHtml (comparison values) text stays raw and
        /// images give "". Plain tokens name parameters only where parametersAllowed; inside a
        /// parameter or a condition they are directory attributes, as TemplateHelper reads them.
        /// </summary>
        private string Fill(RenderContext context, string text, bool asHtml, bool parametersAllowed)
        {
            // Null text gives "".
            return TokenRegex.Replace(text ?? string.Empty, m => this.RenderToken(context, m.Groups[1].Value.Trim(), asHtml, parametersAllowed));
        }

        private string RenderToken(RenderContext context, string token, bool asHtml, bool parametersAllowed)
        {
            var tokenLowerEng = token.ToLowerEng();
            object value;

            if (tokenLowerEng.StartsWith("qr:"))
            {
                // The name is lowercased and matched against lowercased vCard and field names, so
                // matching ignores case.
                value = this.GetQRCode(context, tokenLowerEng.LeftOrRight(':', false).Trim());
            }
            else if (tokenLowerEng.StartsWith("cf:"))
            {
                return this.RenderConditionalField(context, tokenLowerEng.LeftOrRight(':', false).Trim(), asHtml);
            }
            else
            {
                // Parameter names match case-insensitively; parametersAllowed is false inside
                // parameters and condition sides.
                var parameter = parametersAllowed && !tokenLowerEng.HasStartWiths(SourcePrefixes) ? context.Parameters?.FirstOrDefault(x => x.Name.ToLowerEng() == tokenLowerEng) : null;
                if (parameter != null)
                {
                    return this.RenderParameter(context, parameter, asHtml);
                }

                value = this.ResolveAttributeValue(context.DistinguishedName, token);
            }

            if (value is byte[] bytes)
            {
                // In comparison values an image gives "", so it never equals a text match value.
                if (!asHtml || bytes.Length == 0)
                {
                    return string.Empty;
                }

                // The type is chosen from the leading signature bytes; anything that is neither
                // PNG nor GIF is labelled JPEG.
                var imageType = GetImageType(bytes);
                return context.Sink.Embed(bytes, imageType.mimeType, imageType.extension, context.Assets);
            }

            var text = Convert.ToString(value) ?? string.Empty;
            // Only text is HTML-encoded; an image's address comes from the sink unchanged.
            return asHtml ? WebUtility.HtmlEncode(text) : text;
        }

        /// <summary>
        /// With the "exists" condition the parameter shows its InnerHtml only when every attribute
        /// in it has a value, and its DefaultValue otherwise.
        /// </summary>
        private string RenderParameter(RenderContext context, NcAttributeItem parameter, bool asHtml)
        {
            if (string.Equals(parameter.Condition, "exists", StringComparison.OrdinalIgnoreCase))
            {
                // QR and conditional-field tokens are left out, so they never trigger the
                // fallback.
                foreach (var token in this.templateHelper.ExtractParameters(parameter.InnerHtml).Where(x => !x.ToLowerEng().HasStartWiths(new string[] { "qr:", "cf:" })))
                {
                    var value = this.ResolveAttributeValue(context.DistinguishedName, token);
                    // An image counts as missing when it is empty, and text when it is empty.
                    if (value is byte[] bytes ? bytes.Length == 0 : Convert.ToString(value).IsNullOrEmpty())
                    {
                        // The first missing attribute ends the check.
                        return parameter.DefaultValue ?? string.Empty;
                    }
                }
            }

            // Parameters are not allowed inside a parameter, so it cannot expand itself or another
            // parameter.
            return this.Fill(context, parameter.InnerHtml, asHtml, false);
        }

        /// <summary>
        /// The rules are tried in OrderNum order, each an alternative to the one before: the first
        /// whose ADProperty equals its MatchValue gives its ThenValue, and none gives FinalElse.
        /// </summary>
        private string RenderConditionalField(RenderContext context, string name, bool asHtml)
        {
            var field = context.ConditionalFields?.FirstOrDefault(x => x.Name.ToLowerEng() == name);
            if (field == null)
            {
                return string.Empty;
            }

            foreach (var rule in (field.ConditionalFields ?? new List<NcConditionalFieldItem>()).OrderBy(x => x.OrderNum))
            {
                // Both sides are filled raw and compared ignoring case, so a department "Sales"
                // matches "sales".
                var left = this.Fill(context, rule.ADProperty, false, false);
                var right = this.Fill(context, rule.MatchValue, false, false);
                // Rules with any condition other than "Equals" never match and are skipped.
                if (string.Equals(rule.Condition, "Equals", StringComparison.OrdinalIgnoreCase) && left.ToLowerEng() == right.ToLowerEng())
                {
                    // ThenValue and FinalElse are filled like top-level text and may name
                    // parameters.
                    return this.Fill(context, rule.ThenValue, asHtml, true);
                }
            }

            return this.Fill(context, field.FinalElse, asHtml, true);
        }

        /// <summary>
        /// Renders the named vCard as a PNG QR code; each item gives one card line, its Key and
        /// KeySuffix before the colon and its Input after it.
        /// </summary>
        private byte[] GetQRCode(RenderContext context, string name)
        {
            var vcard = context.VCards?.FirstOrDefault(x => x.Name.ToLowerEng() == name);
            // Without a DN no card is made, and the token renders as "".
            if (vcard == null || context.DistinguishedName.IsNullOrEmpty())
            {
                return null;
            }

            var dic = new Dictionary<string, string>();
            foreach (var item in vcard.Vcards.Where(x => !x.Key.IsNullOrEmpty()))
            {
                // When two items share Key plus KeySuffix, the later one wins.
                dic[item.Key + item.KeySuffix] = item.Input;
            }

            // The generator returns base64, which is decoded to the image bytes.
            return Convert.FromBase64String(new QRCodeHelper().GenerateQRCode2(context.DistinguishedName, dic, SharedMemory.QRDefaultSize));
        }

        private byte[] ReadFileSystemImage(string distinguishedName, string name)
        {
            var path = string.Empty;
            switch (name.ToLowerEng())
            {
                case "photo":
                    // Photos are exported per account as base64 text to Data\UserPhotos\<sAMAccountName>.nc.
                    var samAccountName = this.engine.GetCachedUserByDistinguishedName(distinguishedName).SamAccountName;
                    path = samAccountName.IsNullOrEmpty() ? string.Empty : (samAccountName + ".nc").ToAttachPath(PathConstants.UserPhotosPath);
                    // The file holds base64 text. Trim drops surrounding line breaks that would
                    // break decoding.
                    return path.IsExists() ? Convert.FromBase64String(Singleton<FileHelper>.Instance.ReadAllText(path).Trim()) : null;
                case "logo":
                    path = PathConstants.LogoFile;
                    break;
                default:
                    path = name.ToAttachPath(PathConstants.ImagesPath);
                    // Images is searched before Assets, so a file in Images shadows one of the
                    // same name in Assets.
                    if (!path.IsExists())
                    {
                        path = name.ToAttachPath(PathConstants.AssetsPath);
                    }
                    break;
            }

            return path.IsExists() ? System.IO.File.ReadAllBytes(path) : null;
        }

        private static object GetBaseAttributeValue(LdapUserItem user, string attribute)
        {
            switch (attribute.ToLowerInvariant())
            {
                case "name": return user.Name;
                // An empty GUID gives null, so the token renders "" instead of zeros.
                case "objectguid": return user.ObjectGUID == Guid.Empty ? null : user.ObjectGUID.ToString();
                case "objectsid": return user.ObjectSid;
                case "samaccountname": return user.SamAccountName;
                case "userprincipalname": return user.UserPrincipalName;
                case "displayname": return user.DisplayName;
                case "distinguishedname": return user.DistinguishedName;
                default: return null;
            }
        }

        private static (string mimeType, string extension) GetImageType(byte[] bytes)
        {
            // At least four bytes are needed for the PNG test and three for the GIF test.
            if (bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47)
            {
                return ("image/png", "png");
            }

            if (bytes.Length > 2 && bytes[0] == 0x47 && bytes[1] == 0x49 && bytes[2] == 0x46)
            {
                return ("image/gif", "gif");
            }

            return ("image/jpeg", "jpg");
        }

        /// <summary>
        /// What one RenderTemplate call works with.
        /// </summary>
        private sealed class RenderContext
        {
            public string DistinguishedName { get; set; }
            public IInlineImageSink Sink { get; set; }
            public List<InlineAsset> Assets { get; set; }
            public List<NcAttributeItem> Parameters { get; set; }
            public List<ConditionalFieldModel> ConditionalFields { get; set; }
            public List<VCardModel> VCards { get; set; }
        }
    }
}

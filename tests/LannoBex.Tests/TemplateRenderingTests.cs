using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LannoBex.Common.Business;
using LannoBex.Common.Contants;
using LannoBex.Common.Helper;
using LannoBex.Common.Item;
using LannoBex.Common.Models;
using Microsoft.Exchange.Data.Transport;
using Newtonsoft.Json;
using Xunit;

namespace LannoBex.Tests
{
    /// <summary>
    /// EmailSignatureHelper renders templates for a user of the directory stand-in (slapd started by
    /// stubs/ldap/ldap.sh, seeded with Alice) and for a user of a turbo cache loaded from files (Erin).
    /// </summary>
    public class TemplateRenderingTests : IDisposable
    {
        private const string AliceDn = "cn=Alice Jpeg,ou=Users,dc=lannobex,dc=test";
        private const string ErinDn = "cn=Erin Turbo,ou=Users,dc=lannobex,dc=test";
        private const string GroupDn = "cn=Turbo Group,ou=Groups,dc=lannobex,dc=test";
        /// <summary>
        /// Used as the user photo file and as the turbo thumbnailPhoto; the render must pass it
        /// through unchanged as a png data URI.
        /// </summary>
        private const string PngBase64 = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABAQMAAAAl21bKAAAAA1BMVEUAAP+KeNJXAAAACklEQVQI12NgAAAAAgAB4iG8MwAAAABJRU5ErkJggg==";
        /// <summary>
        /// The logo is compared byte for byte after rendering and must come out marked image/gif.
        /// </summary>
        private static readonly byte[] Gif = Encoding.ASCII.GetBytes("GIF89a-logo");

        /// <summary>
        /// A folder per instance, so turbo files never mix between tests.
        /// </summary>
        private readonly string turboFolder = Path.Combine(Path.GetTempPath(), "lannobex-turbo-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> written = new List<string>();

        public TemplateRenderingTests()
        {
            // QR sizes come from the registry (zero would give no picture); touching SharedMemory
            // first lets RegistryBusiness create the key that SetValue writes into.
            SharedMemory.Clear(SharedClearType.AllClear);
            RegistryHelper.Instance.SetValue("QRDefaultSize", 180);
            RegistryHelper.Instance.SetValue("QRMaxBytes", 20000);
            RegistryHelper.Instance.SetValue("QRMinPpm", 2);
            RegistryHelper.Instance.SetValue("QRQuietZoneModules", 4);
            // RefreshCache picks up the values just written; the second Clear drops anything
            // cached from earlier.
            SharedMemory.RefreshCache();
            SharedMemory.Clear(SharedClearType.AllClear);
            // With no turbo model, lookups go to the directory until a test calls LoadTurboCache.
            TurboCacheBusiness.ReadModel = null;

            // {Phone} and {Mobile} expand InnerHtml; DefaultValue is used when the attribute is
            // missing.
            ParametersBusiness.SaveCatalog(new List<NcAttributeItem>
            {
                new NcAttributeItem { Name = "Phone", InnerHtml = "T: {telephoneNumber}", DefaultValue = "no phone" },
                new NcAttributeItem { Name = "Mobile", InnerHtml = "M: {mobile}", DefaultValue = "no mobile" }
            });
            ConditionalFieldsBusiness.SaveCatalog(new List<ConditionalFieldModel>
            {
                new ConditionalFieldModel
                {
                    // Rules are tried by OrderNum; the first match gives ThenValue and none gives
                    // FinalElse. "it" matching the department IT shows the match ignores case, and
                    // ThenValue may itself be a token.
                    Name = "Office",
                    FinalElse = "Head office",
                    ConditionalFields = new List<NcConditionalFieldItem>
                    {
                        new NcConditionalFieldItem { OrderNum = 0, ADProperty = "{department}", MatchValue = "Sales", ThenValue = "Sales office" },
                        new NcConditionalFieldItem { OrderNum = 1, ADProperty = "{department}", MatchValue = "it", ThenValue = "{Mobile}" }
                    }
                }
            });
            // The vCard drawn by {qr:Card}.
            VCardsBusiness.SaveVCards(new List<VCardModel>
            {
                new VCardModel
                {
                    Name = "Card",
                    Vcards = new List<VCardItem>
                    {
                        new VCardItem { Key = "FN", Input = "{displayName}" },
                        new VCardItem { Key = "TITLE", Input = "{title}" }
                    }
                }
            });
            written.AddRange(new[] { PathConstants.NCAttributesJson, PathConstants.NCConditionalFieldsJson, PathConstants.VCardsJson });
            Write(PathConstants.LogoFile, Gif);
            // The photo file holds base64 text, not image bytes.
            Write(Path.Combine(PathConstants.UserPhotosPath, "alice.nc"), Encoding.ASCII.GetBytes(PngBase64));
        }

        public void Dispose()
        {
            written.ForEach(File.Delete);
            if (Directory.Exists(turboFolder))
            {
                Directory.Delete(turboFolder, true);
            }
            TurboCacheBusiness.ReadModel = null;
            SharedMemory.Clear(SharedClearType.AllClear);
        }

        [Fact]
        public void RenderTemplate_FillsEveryTokenKind_ForDirectoryUser()
        {
            var template = "<p>{displayName}|{title}|{Phone}|{Mobile}|{cf:Office}</p>"
                + "<img src=\"{ad:thumbnailPhoto}\"><img src=\"{fs:photo}\"><img src=\"{fs:logo}\"><img src=\"{qr:Card}\">";

            // true renders for preview (data URIs); false with a MailItem renders for sending (cid
            // references).
            var html = new EmailSignatureHelper().RenderTemplate(AliceDn, template, true, null);

            // Alice has no telephoneNumber (default shown); her department IT matches the second rule.
            Assert.StartsWith("<p>Alice Jpeg|Engineer|no phone|M: +90 555 000 0000|M: +90 555 000 0000</p>", html);
            // The directory photo is JPEG, whose base64 always starts "/9j/".
            Assert.Contains("<img src=\"data:image/jpeg;base64,/9j/", html);
            Assert.Contains("<img src=\"data:image/png;base64," + PngBase64 + "\">", html);
            Assert.Contains("<img src=\"data:image/gif;base64," + Convert.ToBase64String(Gif) + "\">", html);
            // One data URI per img tag, four in all.
            Assert.Equal(4, html.Split(new[] { "src=\"data:image/" }, StringSplitOptions.None).Length - 1);
            // No token may survive unresolved.
            Assert.DoesNotContain("{", html);
        }

        [Fact]
        public void RenderTemplate_PreviewEmbedsDataUris_MailAttachesCidImages()
        {
            LoadTurboCache();
            var template = "<img src=\"{fs:logo}\"><img src=\"{ad:thumbnailPhoto}\"><img src=\"{fs:logo}\">";

            // For the turbo user, thumbnailPhoto is the PNG from the cache file.
            var preview = new EmailSignatureHelper().RenderTemplate(ErinDn, template, true, null);
            Assert.Equal("<img src=\"data:image/gif;base64," + Convert.ToBase64String(Gif) + "\"><img src=\"data:image/png;base64," + PngBase64 + "\">"
                + "<img src=\"data:image/gif;base64," + Convert.ToBase64String(Gif) + "\">", preview);

            var mailItem = new MailItem(new MemoryStream(Encoding.ASCII.GetBytes("From: erin@lannobex.test\r\nTo: x@example.com\r\nSubject: s\r\nContent-Type: text/html\r\n\r\n<p>hi</p>\r\n")));
            var html = new EmailSignatureHelper().RenderTemplate(ErinDn, template, false, mailItem);

            // The content id comes from the bytes and the extension, so both uses of the logo
            // share one id.
            var logoCid = InlineAssetUtil.ComputeContentId(Gif, "gif");
            var photoCid = InlineAssetUtil.ComputeContentId(Convert.FromBase64String(PngBase64), "png");
            Assert.Equal($"<img src=\"cid:{logoCid}\"><img src=\"cid:{photoCid}\"><img src=\"cid:{logoCid}\">", html);
            // The logo used twice is attached once.
            var attachments = mailItem.Message.Attachments.ToList();
            // Each attachment's file name is its content id.
            Assert.Equal(new[] { logoCid + "|image/gif", photoCid + "|image/png" }, attachments.Select(x => x.FileName + "|" + x.ContentType));
            using (var stream = attachments[0].GetContentReadStream())
            {
                var bytes = new MemoryStream();
                stream.CopyTo(bytes);
                Assert.Equal(Gif, bytes.ToArray());
            }
        }

        [Fact]
        public void QRCode_IsDrawnAtTheRequestedSize()
        {
            var card = new Dictionary<string, string> { { "FN", "Alice Jpeg" } };
            // The last argument is the requested width in pixels.
            using (var small = System.Drawing.Image.FromStream(new MemoryStream(Convert.FromBase64String(new QRCodeHelper().GenerateQRCode2(AliceDn, card, 100)))))
            using (var large = System.Drawing.Image.FromStream(new MemoryStream(Convert.FromBase64String(new QRCodeHelper().GenerateQRCode2(AliceDn, card, 400)))))
            {
                // The ranges allow for whole-module rounding: at most the requested width and not
                // below half of it.
                Assert.InRange(small.Width, 50, 100);
                Assert.InRange(large.Width, 300, 400);
            }
        }

        [Fact]
        public void TemplateAttributes_ConditionalFieldWithoutParameterList()
        {
            // The Office field's second rule names the Mobile parameter; with no parameter list
            // only the attribute the rules test is asked for.
            Assert.Equal(new[] { "department" }, new TemplateHelper().GetTemplateAttributes("{cf:Office}", null, ConditionalFieldsBusiness.GetCachedParameters(), null));
        }

        [Fact]
        public void RenderTemplate_MissingAttributeGivesDefault_UnmatchedConditionalFieldGivesFinalElse()
        {
            LoadTurboCache();
            var helper = new EmailSignatureHelper();

            // telephoneNumber is null, so the default shows; "HR & Legal" matches no rule, so
            // FinalElse is used; a plain attribute is HTML-encoded.
            Assert.Equal("no phone|Head office|HR &amp; Legal", helper.RenderTemplate(ErinDn, "{Phone}|{cf:Office}|{department}", true, null));
            // ResolveAttributeValue gives empty text for a missing value, not the parameter
            // default, and no HTML encoding.
            Assert.Equal(string.Empty, helper.ResolveAttributeValue(ErinDn, "telephoneNumber"));
            // A ":any" suffix on the name still resolves the attribute.
            Assert.Equal("HR & Legal", helper.ResolveAttributeValue(ErinDn, "department:any"));
        }

        [Fact]
        public void TurboCache_LoadedFromFiles_AnswersEngineLookupsWithoutDirectory()
        {
            // Saved here and restored in finally, so later tests still reach the directory.
            var server = Environment.GetEnvironmentVariable("LANNOBEX_LDAP_SERVER");
            // Nothing listens on port 1, so any directory call would come back empty.
            Environment.SetEnvironmentVariable("LANNOBEX_LDAP_SERVER", "127.0.0.1:1");
            try
            {
                LoadTurboCache();
                var engine = new ConditionEngineBusiness();

                Assert.Equal("erin", engine.GetCachedUserByDistinguishedName(ErinDn, new List<string> { "department" }).SamAccountName);
                Assert.Equal(ErinDn, engine.GetCachedUser("erin@lannobex.test").DistinguishedName, ignoreCase: true);
                Assert.True(engine.GetCachedIsADUserByDistinguishedName(ErinDn));
                Assert.Equal(new[] { GroupDn }, engine.GetCachedUserNestedGroupsByDistinguishedName(ErinDn));
                Assert.True(engine.GetCachedIsADGroupByDistinguishedName(GroupDn));
                Assert.Equal(GroupDn, engine.GetCachedIsADGroupByFromAddress("turbo@lannobex.test"));

                var properties = engine.GetCachedPropertiesByFromAddress("erin@lannobex.test", new List<string> { "memberOf", "userAccountControl" });
                // memberOf keeps both stored values, although only one of them is a known group.
                Assert.Equal(2, properties["memberOf"].Count);
                // The value comes back as int, not the long Json.NET gives integers by default.
                Assert.IsType<int>(Assert.Single(properties["userAccountControl"]));
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANNOBEX_LDAP_SERVER", server);
            }
        }

        /// <summary>
        /// Writes the four turbo cache files and loads them. The user records have the shape
        /// LdapHelper.WriteAllActiveMailboxUsersToJson writes: every exported attribute has a key,
        /// null when the user has no value.
        /// </summary>
        private void LoadTurboCache()
        {
            Directory.CreateDirectory(turboFolder);
            // One item serves as group member and as user mail, so all four files agree on the
            // user.
            var erin = new MailDNCacheItem { DN = ErinDn, Mail = "erin@lannobex.test" };
            File.WriteAllText(Path.Combine(turboFolder, "TurboCacheUsers.json"), JsonConvert.SerializeObject(new[]
            {
                new Dictionary<string, object>
                {
                    { "distinguishedName", ErinDn }, { "mail", erin.Mail }, { "name", "Erin Turbo" }, { "displayName", "Erin Turbo" },
                    { "sAMAccountName", "erin" }, { "objectGUID", Guid.NewGuid() }, { "userAccountControl", 514 }, { "department", "HR & Legal" },
                    { "title", "Lawyer" }, { "telephoneNumber", null }, { "mobile", null }, { "memberOf", new[] { GroupDn, "cn=Other,dc=lannobex,dc=test" } },
                    { "thumbnailPhoto", PngBase64 }
                }
            }));
            File.WriteAllText(Path.Combine(turboFolder, "TurboCacheGroupUsers.json"), JsonConvert.SerializeObject(new[] { new GroupUsersCacheItem { DN = GroupDn, Users = new List<MailDNCacheItem> { erin } } }));
            File.WriteAllText(Path.Combine(turboFolder, "TurboCacheGroups.json"), JsonConvert.SerializeObject(new[] { new MailDNCacheItem { DN = GroupDn, Mail = "turbo@lannobex.test" } }));
            File.WriteAllText(Path.Combine(turboFolder, "TurboCacheUserMails.json"), JsonConvert.SerializeObject(new[] { erin }));
            TurboCacheBusiness.LoadTurboCacheModel2(turboFolder);
        }

        private void Write(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
            written.Add(path);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using LannoBex.Common.Business;
using LannoBex.Common.Contants;
using LannoBex.Common.Helper;
using LannoBex.Common.Item;
using LannoBex.Common.Models;
using LannoBex.Transport.Business;
using LannoBex.Transport.Extensions;
using LannoBex.Transport.Routing;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using Newtonsoft.Json;
using Xunit;

namespace LannoBex.Tests
{
    /// <summary>
    /// The transport agent as the mail server runs it: made by NCRoutingAgentFactory, given a message
    /// with its envelope, then the submitted, resolved, routed and categorized events in that order.
    /// Rules, functions and templates are written to the Data folder by each test; the sender Alice
    /// comes from the directory stand-in (slapd started by stubs/ldap/ldap.sh).
    /// </summary>
    public class TransportAgentTests : IDisposable
    {
        /// <summary>
        /// Stored as the sender DN property of every message Run builds, unless a test passes
        /// another DN or null.
        /// </summary>
        private const string AliceDn = "CN=Alice Jpeg,OU=Users,DC=lannobex,DC=test";
        /// <summary>
        /// Item sets this property only for a non-null dn; passing null leaves the sender without a
        /// DN.
        /// </summary>
        private const string SenderDnKey = "Microsoft.Exchange.Transport.DirectoryData.Sender.distinguishedName";
        /// <summary>
        /// New text, a reply header div and a quoted block, so tests can place inserts relative to
        /// all three.
        /// </summary>
        private const string Html = "<html><body><p>NEW</p><div id=\"divRplyFwdMsg\">From: Partner</div><blockquote type=\"cite\">QUOTE</blockquote></body></html>";
        /// <summary>
        /// Template behaviours: the position test shows Prepend lands before the new text,
        /// Separator between the new text and the quote, Append after the quote.
        /// </summary>
        private const string Prepend = "30917874-11cf-4ec1-b3d7-dad6a47796c0", Separator = "8d2c3829-5515-4ab6-9872-5397b30ad2c1", Append = "8bd1aa38-8bf9-419e-adaf-5e38b6dc0f78";
        private const string SetSender = "18a39fc3-09f4-493c-bf50-872e598e2812", AddSubjectEnd = "79af78b8-8846-4d4a-a544-1c7a0a25e67b";

        /// <summary>
        /// Functions collect here and the whole list is rewritten on each call, so a rule with
        /// several functions finds them all.
        /// </summary>
        private readonly List<FunctionCondition> functions = new List<FunctionCondition>();
        /// <summary>
        /// Likewise templates of both types, split per catalog when written.
        /// </summary>
        private readonly List<TemplateCatalogItem> catalog = new List<TemplateCatalogItem>();
        private readonly List<string> written = new List<string>();
        /// <summary>
        /// Registry values set by a test, deleted in Dispose.
        /// </summary>
        private readonly List<string> registryNames = new List<string>();

        public TransportAgentTests()
        {
            // Lists another test may have left: absent means no exclusions and built-in dividers.
            new[] { PathConstants.NCExludeSendersJson, PathConstants.NCDivHtmlJson, PathConstants.NCDivTextJson }.ToList().ForEach(File.Delete);
            SharedMemory.Clear(SharedClearType.AllClear);
            TurboCacheBusiness.ReadModel = null;
        }

        public void Dispose()
        {
            written.ForEach(File.Delete);
            // Values go first, then RefreshCache, so no setting carries into the next test.
            registryNames.ForEach(x => RegistryHelper.Instance.DeleteValue(x));
            SharedMemory.RefreshCache();
            SharedMemory.Clear(SharedClearType.AllClear);
            TurboCacheBusiness.ReadModel = null;
        }

        [Theory]
        [InlineData("670c9212-ed96-4a9b-b6d1-e552cce0cace", "{\"Value\":\"[X] \"}", "Offer", "[X] Offer")]
        [InlineData(AddSubjectEnd, "{\"Value\":\" [X]\"}", "Offer", "Offer [X]")]
        [InlineData("598c2cff-1ae0-4133-871f-a36591b05ab7", "{\"Value\":\"RE: \"}", "RE: Offer", "Offer")]
        [InlineData("3392d9d0-065d-483c-a13f-89a7c0b4f9dd", "{\"Value\":\" (1)\"}", "Offer (1)", "Offer")]
        [InlineData("b524bd8c-9f13-49be-a895-13498a0441a7", "{\"Key\":\"o+\",\"Value\":\"0\"}", "Offer", "0ffer")]
        [InlineData("55c0f616-3129-4074-962f-29b80672dbf5", "{\"Key\":\"\\\\s*\\\\(draft\\\\)\"}", "Offer (Draft)", "Offer")]
        [InlineData("2cb255a4-99cb-4e88-b56b-144a2c0b5f6c", null, "offer list", "OFFER LİST")]
        [InlineData("a66e6a30-b995-4d3f-9356-f2f8dd7d71e7", null, "OFFER LIST", "offer lıst")]
        [InlineData("d1f56f15-f3b7-414c-ade5-91d0b3410737", null, "hELLO wORLD", "Hello world")]
        [InlineData("7a956255-d536-48a6-8476-b1434f44e187", null, "hELLO wORLD", "Hello World")]
        public void SubmitSubjectFunctionsRewriteSubjectAndStampHeaders(string operatorGuid, string value, string subject, string expected)
        {
            Rules(Rule(null, Function(operatorGuid, value)));
            var mailItem = Run(Eml(Html, subject: subject));
            Assert.Equal(expected, mailItem.Message.Subject);
            // Every run stamps both headers, whatever the function does.
            Assert.Equal("true", Header(mailItem, "X-LannoBex-Function"));
            Assert.Equal("https://lannobex.example", Header(mailItem, "X-PoweredBy-LannoBex"));
        }

        [Theory]
        [InlineData("1b3bdec8-ad5d-4ede-99a0-7b96e9f0a1b3", "{\"Value\":\"<p>TOP</p>\"}", "^<p>TOP</p><html>.*NEW", null)]
        [InlineData("6cd2dd80-bd88-4430-b68d-920cd66da0c5", "{\"Value\":\"<p>END</p>\"}", "QUOTE.*</html>\\s*<p>END</p>\\s*$", null)]
        [InlineData("ebeafecd-e47c-4563-b321-4c40ce457048", "{\"Key\":\"n[e]w\",\"Value\":\"FRESH\"}", "<p>FRESH</p>", "NEW")]
        [InlineData("d9c01106-4d4e-4536-9c73-99a303e4fd41", "{\"Key\":\"\\\\bquote\\\\b\"}", "<blockquote type=\"cite\"></blockquote>", "QUOTE")]
        public void SubmitBodyFunctionsRewriteBody(string operatorGuid, string value, string pattern, string absent)
        {
            Rules(Rule(null, Function(operatorGuid, value)));
            var body = Body(Run(Eml(Html)));
            // Singleline lets "." match across line breaks in the body.
            Assert.Matches(new Regex(pattern, RegexOptions.Singleline), body);
            // The body is the failure message, to show what was found.
            Assert.True(absent == null || !body.Contains(absent), body);
        }

        [Fact]
        public void SubmitSecondBodyFunctionStartsFromTheFirstOnesResult()
        {
            // The second body function sees the first one's output, so both inserts survive.
            Rules(Rule(null, Function("1b3bdec8-ad5d-4ede-99a0-7b96e9f0a1b3", Json("<p>TOP</p>")), Function("6cd2dd80-bd88-4430-b68d-920cd66da0c5", Json("<p>END</p>"))));
            Assert.Matches(new Regex("^<p>TOP</p><html>.*NEW.*<p>END</p>\\s*$", RegexOptions.Singleline), Body(Run(Eml(Html))));
        }

        [Theory]
        [InlineData("boss@lannobex.test", "boss@lannobex.test")]
        [InlineData("not an address", "alice@lannobex.test")]
        public void SubmitSetSenderChangesEnvelopeSenderOnlyToAValidAddress(string value, string expected)
        {
            Rules(Rule(null, Function(SetSender, Json(value))));
            // An invalid value leaves the envelope sender as it was.
            Assert.Equal(expected, Run(Eml(Html)).FromAddress.ToString());
        }

        [Fact]
        public void SubmitRecipientFunctionsAddAndRemoveEnvelopeRecipients()
        {
            // The invalid entry in the add list is skipped, and removal ignores case; remaining
            // recipients keep their order and additions come last.
            Rules(Rule(null, Function("131ba34a-a972-44d1-b746-7c002f6e9947", Json("new@lannobex.test, bad")), Function("81b4abe0-81df-45f3-8144-3ca6e9e983c6", Json("PARTNER@example.org"))));
            var mailItem = Run(Eml(Html), AliceDn, "partner@example.org", "other@example.org");
            Assert.Equal(new[] { "other@example.org", "new@lannobex.test" }, mailItem.Recipients.Select(x => x.Address.ToString()));
        }

        [Fact]
        public void SubmitCcAndBccAddKeepsExistingAddressesInOneHeaderAndAddsEnvelope()
        {
            Rules(Rule(null, Function("7e80828b-0aef-4265-9bd6-512d230868ea", Json("audit@lannobex.test")), Function("3069a264-e49d-4f9b-bcca-135f448c8416", Json("dave@lannobex.test"))));
            var mailItem = Run(Eml(Html, headers: "Cc: Bob <bob@lannobex.test>\r\nBcc: carol@lannobex.test\r\n"));
            // The added address joins the existing header after the display name is dropped, and
            // also becomes an envelope recipient.
            Assert.Equal("bob@lannobex.test, audit@lannobex.test", Header(mailItem, "Cc"));
            Assert.Equal("carol@lannobex.test, dave@lannobex.test", Header(mailItem, "Bcc"));
            Assert.Equal(new[] { "partner@example.org", "audit@lannobex.test", "dave@lannobex.test" }, mailItem.Recipients.Select(x => x.Address.ToString()));
        }

        [Fact]
        public void SubmitCcAndBccRemoveRewriteHeaders()
        {
            Rules(Rule(null, Function("7aec8561-6004-4a32-bbd2-a44f9b926e31", Json("Bob@lannobex.test")), Function("01424506-2c6e-4ffa-9d1b-b19ca911ef2b", Json("carol@lannobex.test"))));
            var mailItem = Run(Eml(Html, headers: "Cc: bob@lannobex.test, eve@lannobex.test\r\nBcc: carol@lannobex.test, dave@lannobex.test\r\n"));
            // Removal from the headers ignores case.
            Assert.Equal("eve@lannobex.test", Header(mailItem, "Cc"));
            Assert.Equal("dave@lannobex.test", Header(mailItem, "Bcc"));
        }

        [Theory]
        [InlineData("7aec8561-6004-4a32-bbd2-a44f9b926e31", "Cc")]
        [InlineData("01424506-2c6e-4ffa-9d1b-b19ca911ef2b", "Bcc")]
        public void SubmitCcAndBccRemoveAlsoDropTheEnvelopeRecipient(string operatorGuid, string header)
        {
            Rules(Rule(null, Function(operatorGuid, Json("Bob@lannobex.test"))));
            // Removing from Cc or Bcc also drops the matching envelope recipient.
            var mailItem = Run(Eml(Html, headers: header + ": bob@lannobex.test, eve@lannobex.test\r\n"), AliceDn, "partner@example.org", "bob@lannobex.test", "eve@lannobex.test");
            Assert.Equal(new[] { "partner@example.org", "eve@lannobex.test" }, mailItem.Recipients.Select(x => x.Address.ToString()));
        }

        [Fact]
        public void SubmitPixelTrackingInsertsSignedPixelBeforeBodyEnd()
        {
            // The pixel needs both the URL and the tenant setting.
            SetRegistry("PixelTrackingUrl", "https://track.example/p.gif");
            SetRegistry("PixelTrackingTenantGuid", "tenant-1");
            Rules(Rule(null, Function("96a0f60d-f349-424a-ba8e-0e6990be3a4d", "{\"Key\":\"tpl-1\",\"Value\":\"\"}")));
            var body = Body(Run(Eml(Html), AliceDn, "partner@example.org", "other@example.org"));

            // The pixel must be the last element before </body>; its src is HTML-encoded in the
            // body.
            var src = WebUtility.HtmlDecode(Regex.Match(body, "<img src=\"([^\"]+)\"[^>]*/?></body>").Groups[1].Value);
            Assert.StartsWith("https://track.example/p.gif?", src);
            // '+' becomes a space before unescaping, as in form encoding.
            var query = src.Split('?')[1].Split('&').Select(x => x.Split('=')).ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1].Replace('+', ' ')));
            Assert.Equal("partner@example.org|other@example.org", query["to"]);
            Assert.Equal("<m1@lannobex.test>", query["mid"]);
            // The hash covers the fields in this fixed order, keyed by the product guid as text;
            // any other order gives a different hash.
            var signed = query["to"] + query["tg"] + query["da"] + query["s"] + query["mid"] + query["pg"];
            Assert.Equal(signed.ToHMACHash(GuidConstants.ProductGuid.ToString()), query["h"]);
        }

        [Fact]
        public void SubmitPixelTrackingLeavesBlindCopiesOutOfTheUrl()
        {
            SetRegistry("PixelTrackingUrl", "https://track.example/p.gif");
            SetRegistry("PixelTrackingTenantGuid", "tenant-1");
            Rules(Rule(null, Function("96a0f60d-f349-424a-ba8e-0e6990be3a4d", "{\"Key\":\"tpl-1\",\"Value\":\"\"}")));
            var body = Body(Run(Eml(Html, headers: "Bcc: Carol <carol@lannobex.test>\r\n"), AliceDn, "partner@example.org", "carol@lannobex.test"));
            // Blind copy recipients stay out of the "to" list although they are envelope
            // recipients.
            Assert.Equal("partner@example.org", Uri.UnescapeDataString(Regex.Match(WebUtility.HtmlDecode(body), "\\?to=([^&]*)&").Groups[1].Value));
        }

        [Fact]
        public void SignedMailIsOnlyStampedProcessed()
        {
            Rules(Rule(null, Function(AddSubjectEnd, Json(" [X]")), Template(ActionTypeEnum.Disclaimer, Append, "<p>DISCLAIMERTEXT</p>")));
            // Changing a multipart/signed body or subject would invalidate the signature, so only
            // the processed header is added.
            var mailItem = Run(Eml("--b\r\nContent-Type: text/plain\r\n\r\nNEW\r\n--b\r\nContent-Type: application/pkcs7-signature; name=smime.p7s\r\nContent-Transfer-Encoding: base64\r\n\r\nAAAA\r\n--b--", "multipart/signed; protocol=\"application/pkcs7-signature\"; boundary=\"b\""));
            Assert.Equal("Offer", mailItem.Message.Subject);
            Assert.Equal("true", Header(mailItem, "X-ProcessedBy-LannoBex"));
            Assert.Null(Header(mailItem, "X-LannoBex-Disclaimer"));
            Assert.Equal("NEW", Body(mailItem).Trim());
        }

        [Fact]
        public void CategorizedInsertsRenderedSignatureAndDisclaimerWithHeadersPhotoAndFreeNotice()
        {
            Rules(Rule(null, Template(ActionTypeEnum.Signature, Separator, "<p>{displayName} - {ad:title}</p><img src=\"{ad:thumbnailPhoto}\"/>"), Template(ActionTypeEnum.Disclaimer, Append, "<p>DISCLAIMERTEXT</p>")));
            var mailItem = Run(Eml(Html));
            var body = Body(mailItem);

            // Each marker must be present and appear in this order.
            var order = new[] { "NEW", "Alice Jpeg - Engineer", "divRplyFwdMsg", "QUOTE", "DISCLAIMERTEXT" }.Select(x => body.IndexOf(x, StringComparison.Ordinal)).ToList();
            Assert.DoesNotContain(-1, order);
            Assert.Equal(order.OrderBy(x => x), order);
            Assert.Contains("free version", body);
            // The signature and disclaimer headers carry the message's Message-ID.
            Assert.Equal("<m1@lannobex.test>", Header(mailItem, "X-LannoBex-Signature"));
            Assert.Equal("<m1@lannobex.test>", Header(mailItem, "X-LannoBex-Disclaimer"));
            Assert.Equal("true", Header(mailItem, "X-ProcessedBy-LannoBex"));
            // The directory photo becomes the only attachment, referenced from the body by its
            // Content-ID.
            var photo = Assert.Single(mailItem.Message.Attachments);
            Assert.Equal("image/jpeg", photo.ContentType);
            Assert.Contains("src=\"cid:" + photo.MimePart.Headers.FindFirst("Content-ID").Value.Trim('<', '>') + "\"", body);
        }

        [Fact]
        public void ProcessedHeaderCheckKeyAndExcludedSenderStopTheAgent()
        {
            Rules(Rule(null, Function(AddSubjectEnd, Json(" [X]")), Template(ActionTypeEnum.Disclaimer, Append, "<p>DISCLAIMERTEXT</p>")));

            // Already processed: the submit pass still runs, the categorized pass does not.
            var processed = Run(Eml(Html, headers: "X-ProcessedBy-LannoBex: true\r\n"));
            Assert.Equal("Offer [X]", processed.Message.Subject);
            Assert.Null(Header(processed, "X-LannoBex-Disclaimer"));

            // An excluded sender gets neither pass, only the powered-by stamp.
            Write(PathConstants.NCExludeSendersJson, "\r\nalice@\r\n");
            // Cleared so the new exclusion list is read.
            SharedMemory.Clear(SharedClearType.AllClear);
            var excluded = Run(Eml(Html));
            Assert.Equal("Offer", excluded.Message.Subject);
            Assert.Null(Header(excluded, "X-LannoBex-Disclaimer"));
            File.Delete(PathConstants.NCExludeSendersJson);

            // The check key stops every pass, before any stamp.
            SetRegistry("CheckHeaderKeyNameEnabled", 1);
            SetRegistry("CheckHeaderKeyName", "X-Skip-Me");
            // The check header is found regardless of case.
            var skipped = Run(Eml(Html, headers: "x-skip-me: 1\r\n"));
            Assert.Equal("Offer", skipped.Message.Subject);
            Assert.Null(Header(skipped, "X-PoweredBy-LannoBex"));
            Assert.Null(Header(skipped, "X-ProcessedBy-LannoBex"));
        }

        [Fact]
        public void PerformanceModeAddsTemplatesOnResolvedOnce()
        {
            SetRegistry("PerformanceModeEnabled", 1);
            Rules(Rule(null, Template(ActionTypeEnum.Disclaimer, Append, "<p>DISCLAIMERTEXT</p>")));
            var mailItem = Item(Eml(Html), AliceDn);
            var agent = new NCRoutingAgentFactory().CreateAgent(new SmtpServer());
            // Only submitted and resolved run before the check; performance mode already adds the
            // disclaimer on resolved.
            agent.RaiseSubmittedMessage(new QueuedMessageEventArgs(mailItem));
            agent.RaiseResolvedMessage(new QueuedMessageEventArgs(mailItem));
            Assert.Equal("<m1@lannobex.test>", Header(mailItem, "X-LannoBex-Disclaimer"));
            agent.RaiseCategorizedMessage(new QueuedMessageEventArgs(mailItem));
            // The categorized pass must not insert it a second time.
            Assert.Single(Regex.Matches(Body(mailItem), "DISCLAIMERTEXT"));
        }

        [Fact]
        public void ForceCacheClearReloadsTurboCacheUsedForTheSignature()
        {
            const string erinDn = "CN=Erin Turbo,OU=Users,DC=lannobex,DC=test";
            // The user exists only in the turbo file, so the signature can only come from the
            // turbo cache.
            Write(Path.Combine(PathConstants.DataPath, "TurboCacheUsers.json"), JsonConvert.SerializeObject(new[]
            {
                new Dictionary<string, object> { ["distinguishedName"] = erinDn, ["displayName"] = "Erin Turbo", ["title"] = "Turbo Lead", ["mail"] = "erin@lannobex.test", ["sAMAccountName"] = "erin" }
            }));
            SetRegistry("TurboCacheModeEnabled", 1);
            SetRegistry("ForceNCAgentCacheClear", 1);
            // A marker that reveals whether the shared cache was cleared.
            SharedMemory.AddOrUpdate("Marker", "cached");
            Rules(Rule(null, Template(ActionTypeEnum.Signature, Prepend, "<p>{displayName} / {title}</p>")));

            var body = Body(Run(Eml(Html), erinDn));
            // The flag is reset to 0, so the forced clear happens once.
            Assert.Equal(0, RegistryHelper.Instance.GetValue("ForceNCAgentCacheClear", -1).Value);
            Assert.NotNull(TurboCacheBusiness.ReadModel);
            Assert.Null(SharedMemory.Get<string>("Marker"));
            Assert.Contains("Erin Turbo / Turbo Lead", body);
        }

        [Theory]
        [InlineData("", AliceDn, true, "Internal", "NewEmail", "None")]
        [InlineData("", AliceDn, false, "Outgoing", "NewEmail", "None")]
        [InlineData("In-Reply-To: <q@example.org>\r\n", null, false, "Incoming", "ReplyOrForward", "None")]
        [InlineData("OOF", AliceDn, false, "Outgoing", "OutOfOffice", "None")]
        [InlineData("text/calendar; method=REQUEST", AliceDn, false, "Outgoing", "MeetingRequest", "None")]
        [InlineData("application/pkcs7-mime; smime-type=enveloped-data", AliceDn, false, "Outgoing", "NewEmail", "Encrypted")]
        [InlineData("application/pkcs7-mime; smime-type=signed-data", AliceDn, false, "Outgoing", "NewEmail", "DigitalySigned")]
        public void ConvertedItemGivesDirectionTypeAndSecurityTheConditionsRead(string variant, string dn, bool internalRecipient, string direction, string type, string security)
        {
            // variant is a content type when it contains "/", a header block when it ends with
            // "\n", or the OOF case.
            var contentType = variant.Contains("/") ? variant : "text/html; charset=utf-8";
            var mailItem = Item(Eml(contentType.StartsWith("multipart") ? "--b\r\nContent-Type: text/plain\r\n\r\nNEW\r\n--b--" : Html, contentType, variant.EndsWith("\n") ? variant : ""), dn);
            if (internalRecipient)
            {
                // An internal recipient needs both a directory id and the same-organization
                // category.
                mailItem.Recipients[0].Properties["Microsoft.Exchange.Transport.DirectoryData.Id"] = "CN=Partner,DC=lannobex,DC=test";
                mailItem.Recipients[0].RecipientCategory = RecipientCategory.InSameOrganization;
            }

            if (variant == "OOF")
            {
                // Out of office is recognized by the MAPI message class.
                mailItem.Message.MapiMessageClass = "IPM.Note.Rules.OofTemplate.Microsoft";
            }

            var tci = mailItem.ToTransportConvertedItem(new TransportBusiness());
            Assert.Equal(Enum.Parse(typeof(TransportMessageDirectionType), direction), tci.MessageDirection);
            Assert.Equal(Enum.Parse(typeof(TransportMessageType), type), tci.MessageType);
            Assert.Equal(Enum.Parse(typeof(TransportSecureMessageType), security), tci.SecureMessage);
        }

        [Fact]
        public void DirectionConditionDecidesWhetherFunctionsRun()
        {
            // The condition fails for a sender with a directory DN and passes when the DN is
            // absent.
            var incoming = Condition(ConditionHelper.FieldMessageDirectionGuid, Guid.Parse("63047b33-9013-4de1-b011-a9187494c6c2"));
            Rules(Rule(incoming, Function(AddSubjectEnd, Json(" [X]"))));
            Assert.Equal("Offer", Run(Eml(Html), AliceDn).Message.Subject);
            // The shared cache is cleared between the two runs, so the second starts without state
            // from the first.
            SharedMemory.Clear(SharedClearType.AllClear);
            Assert.Equal("Offer [X]", Run(Eml(Html), null).Message.Subject);
        }

        [Theory]
        [InlineData("text/html; charset=utf-8", Html, Prepend, 0)]
        [InlineData("text/html; charset=utf-8", Html, Separator, 1)]
        [InlineData("text/html; charset=utf-8", Html, Append, 2)]
        [InlineData("text/plain; charset=utf-8", "NEW\r\n\r\nFrom: Partner\r\n> QUOTE", "cc028965-d874-4027-b15b-acc22e85dcc7", 0)]
        [InlineData("text/plain; charset=utf-8", "NEW\r\n\r\nFrom: Partner\r\n> QUOTE", "8987a1ae-8457-4751-92c1-79282f8cbe01", 1)]
        [InlineData("text/plain; charset=utf-8", "NEW\r\n\r\nFrom: Partner\r\n> QUOTE", "b2744c7d-02a7-4545-8718-1013235ddfe0", 2)]
        [InlineData("text/rtf", "{\\rtf1\\ansi{\\pard NEW\\par}{\\pard{\\b From:} Partner\\par}{\\pard QUOTE\\par}}", Prepend, 0)]
        [InlineData("text/rtf", "{\\rtf1\\ansi{\\pard NEW\\par}{\\pard{\\b From:} Partner\\par}{\\pard QUOTE\\par}}", Separator, 1)]
        [InlineData("text/rtf", "{\\rtf1\\ansi{\\pard NEW\\par}{\\pard{\\b From:} Partner\\par}{\\pard QUOTE\\par}}", Append, 2)]
        public void CategorizedInsertPositionFollowsBodyFormatAndBehaviour(string contentType, string body, string behaviour, int expectedRank)
        {
            Rules(Rule(null, Template(ActionTypeEnum.Disclaimer, behaviour, "<p>DISCLAIMERTEXT</p>")));
            var result = Body(Run(Eml(body, contentType)));
            var at = result.IndexOf("DISCLAIMERTEXT", StringComparison.Ordinal);
            Assert.True(at >= 0, result);
            // Rank counts how many of NEW and QUOTE come before the insert: 0 before both, 1
            // between them, 2 after both.
            Assert.Equal(expectedRank, (at > result.IndexOf("NEW", StringComparison.Ordinal) ? 1 : 0) + (at > result.IndexOf("QUOTE", StringComparison.Ordinal) ? 1 : 0));
            // HTML and plain text bodies carry the free notice near the insert; an RTF body shows
            // it inside the RTF document.
            Assert.Contains(contentType.Contains("rtf") ? "{\\rtf1" : "free version", result.Substring(at - 200 < 0 ? 0 : at - 200));
        }

        [Fact]
        public void CategorizedSeparatorInsertThatFailsLeavesTheHtmlBody()
        {
            // A custom divider entry that makes the separator insert fail; the body must come
            // through unharmed.
            Write(PathConstants.NCDivHtmlJson, "※(\r\n");
            Rules(Rule(null, Template(ActionTypeEnum.Disclaimer, Separator, "<p>DISCLAIMERTEXT</p>")));
            var body = Body(Run(Eml(Html)));
            Assert.Contains("NEW", body);
            Assert.Contains("QUOTE", body);
        }

        [Theory]
        [InlineData(Prepend)]
        [InlineData(Append)]
        public void CategorizedRtfInsertKeepsOneDocument(string behaviour)
        {
            Rules(Rule(null, Template(ActionTypeEnum.Disclaimer, behaviour, "<p>DISCLAIMERTEXT</p>")));
            var body = Body(Run(Eml("{\\rtf1\\ansi{\\pard NEW\\par}{\\pard{\\b From:} Partner\\par}{\\pard QUOTE\\par}}", "text/rtf"))).Trim();

            // The outermost group opened by the first brace must close only at the last one.
            var depth = 0;
            var closedAt = -1;
            for (var i = 0; i < body.Length && closedAt < 0; i++)
            {
                // A backslash skips the next character, so escaped braces do not change the depth.
                i += body[i] == '\\' ? 1 : 0;
                depth += body[i] == '{' ? 1 : body[i] == '}' ? -1 : 0;
                // closedAt is set only when a closing brace returns the depth to 0, which ends the
                // loop.
                closedAt = depth == 0 && body[i] == '}' ? i : -1;
            }

            // The first group must close on the last character, so the insert stays inside one
            // document.
            Assert.Equal(body.Length - 1, closedAt);
            Assert.Contains("DISCLAIMERTEXT", body);
        }

        private static string Eml(string body, string contentType = "text/html; charset=utf-8", string headers = "", string subject = "Offer")
        {
            // The fixed Message-ID is what the stamped headers and the pixel's mid carry.
            return "From: Alice Jpeg <alice@lannobex.test>\r\nTo: partner@example.org\r\nSubject: " + subject + "\r\nMessage-ID: <m1@lannobex.test>\r\nMIME-Version: 1.0\r\n"
                + headers + "Content-Type: " + contentType + "\r\n\r\n" + body + "\r\n";
        }

        private static MailItem Item(string eml, string dn, params string[] recipients)
        {
            // The envelope sender is set apart from the From header.
            var mailItem = new MailItem(new MemoryStream(Encoding.UTF8.GetBytes(eml))) { FromAddress = new RoutingAddress("alice@lannobex.test") };
            if (dn != null)
            {
                mailItem.Properties[SenderDnKey] = dn;
            }

            // Without explicit recipients there is a single default one.
            foreach (var recipient in recipients.DefaultIfEmpty("partner@example.org"))
            {
                mailItem.Recipients.Add(new RoutingAddress(recipient));
            }

            return mailItem;
        }

        /// <summary>
        /// The host's part: the agent from the factory, the four events in the server's order.
        /// </summary>
        private MailItem Run(string eml, string dn = AliceDn, params string[] recipients)
        {
            var mailItem = Item(eml, dn, recipients);
            // A new agent per message, made by the factory as the server would.
            var agent = new NCRoutingAgentFactory().CreateAgent(new SmtpServer());
            var e = new QueuedMessageEventArgs(mailItem);
            agent.RaiseSubmittedMessage(e);
            agent.RaiseResolvedMessage(e);
            agent.RaiseRoutedMessage(e);
            agent.RaiseCategorizedMessage(e);
            return mailItem;
        }

        private static string Header(MailItem mailItem, string name)
        {
            // Null when the header is absent; only the first occurrence is read.
            return mailItem.Message.MimeDocument.RootPart.Headers.FindFirst(name)?.Value;
        }

        private static string Body(MailItem mailItem)
        {
            using (var reader = new StreamReader(mailItem.Message.Body.GetContentReadStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static string Json(string value)
        {
            return JsonConvert.SerializeObject(new { Value = value });
        }

        private static RuleCondition Condition(Guid field, Guid operatorType, object value = null)
        {
            return new RuleCondition { FieldType = field, OperatorType = operatorType, Value = value };
        }

        private static RuleModel Rule(RuleCondition condition, params RuleAction[] actions)
        {
            var rule = new RuleModel(1);
            rule.General.RuleName = "test rule";
            // Without a condition, a sender address pattern that the test sender matches, so the
            // rule always passes.
            rule.Conditions.Add(condition ?? Condition(ConditionHelper.FieldSenderGuid, Guid.Parse("c14c68ed-4615-41af-b409-c3aa7e0a8a8f"), new { EmailAddresses = new[] { "*@lannobex.test" } }));
            rule.Actions.AddRange(actions);
            return rule;
        }

        private RuleAction Function(string operatorGuid, string value)
        {
            var function = new FunctionCondition { OperatorType = Guid.Parse(operatorGuid), Value = value };
            functions.Add(function);
            Write(PathConstants.NCFunctionsJson, JsonConvert.SerializeObject(functions));
            // The action points at the function through its RowGuid.
            return new RuleAction { ActionGuid = function.RowGuid, ActionType = ActionTypeEnum.RemoteAction, DisplayName = "function" };
        }

        private RuleAction Template(ActionTypeEnum type, string behaviour, string html)
        {
            var item = new TemplateCatalogItem("template", type) { Behaviour = Guid.Parse(behaviour) };
            catalog.Add(item);
            // The template file is named by its RowGuid in its type's folder.
            Write(Path.Combine(type == ActionTypeEnum.Signature ? PathConstants.SignaturesPath : PathConstants.DisclaimersPath, item.RowGuid + ".nc"), html);
            // Both catalogs are rewritten on every call, so each holds every template of its type.
            Write(PathConstants.SignaturesCatalogJson, JsonConvert.SerializeObject(catalog.Where(x => x.CatalogType == ActionTypeEnum.Signature)));
            Write(PathConstants.DisclaimersCatalogJson, JsonConvert.SerializeObject(catalog.Where(x => x.CatalogType == ActionTypeEnum.Disclaimer)));
            return new RuleAction { ActionGuid = item.RowGuid, ActionType = type, DisplayName = "template" };
        }

        private void Rules(params RuleModel[] rules)
        {
            Write(PathConstants.AllContainerModelJson, JsonConvert.SerializeObject(new AllContainerModel { Rules = rules.ToList() }));
        }

        private void Write(string path, string text)
        {
            File.WriteAllText(path, text);
            written.Add(path);
        }

        private void SetRegistry<T>(string name, T value)
        {
            RegistryHelper.Instance.SetValue(name, value);
            registryNames.Add(name);
            // RefreshCache makes the next run read the new value.
            SharedMemory.RefreshCache();
        }
    }
}

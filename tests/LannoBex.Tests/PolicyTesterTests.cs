using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LannoBex.Common.Business;
using LannoBex.Common.Contants;
using LannoBex.Common.Dtos;
using LannoBex.Common.Item;
using LannoBex.Common.Models;
using LannoBex.Console.Common.Forms;
using LannoBex.Console.UI.Forms;
using Xunit;

namespace LannoBex.Tests
{
    /// <summary>
    /// Drives 002's rule-test dialog under Mono (Xvfb, MONO_BROWSER_ENGINE=webkit for the preview,
    /// slapd from stubs/ldap for the internal sender Alice). Message boxes and dialogs are Mono forms,
    /// answered by a timer.
    /// </summary>
    public class PolicyTesterTests : IDisposable
    {
        private const string AliceDn = "cn=Alice Jpeg,ou=Users,dc=lannobex,dc=test";
        /// <summary>
        /// Fixed GUIDs tie together the catalog entry, the template file name and the rule action.
        /// </summary>
        private static readonly Guid Signature = Guid.Parse("5e000000-0000-4000-8000-0000000000aa");
        private static readonly Guid Disclaimer = Guid.Parse("d1000000-0000-4000-8000-0000000000aa");
        /// <summary>
        /// Files the constructor or a test creates; Dispose deletes those still present, so rules
        /// and saved inputs do not leak into the next test.
        /// </summary>
        private readonly List<string> written = new List<string>();
        /// <summary>
        /// Forms shown through Open, disposed at the end of the test.
        /// </summary>
        private readonly List<Form> opened = new List<Form>();

        public PolicyTesterTests()
        {
            // The signature (below the body) is added once per run, the disclaimer (above) every time.
            TemplateBrowseBusiness.SaveCatalog(PathConstants.SignaturesCatalogJson, new List<TemplateCatalogItem>
            {
                new TemplateCatalogItem { RowGuid = Signature, CatalogType = ActionTypeEnum.Signature, DontAddIfPresent = 1, Behaviour = ConditionHelper.AppendBehaviour }
            });
            TemplateBrowseBusiness.SaveCatalog(PathConstants.DisclaimersCatalogJson, new List<TemplateCatalogItem>
            {
                new TemplateCatalogItem { RowGuid = Disclaimer, CatalogType = ActionTypeEnum.Disclaimer, DontAddIfPresent = 0, Behaviour = ConditionHelper.PrependBehaviour }
            });
            // A template's body is read from "<guid>.nc" in the folder of its catalog.
            var signatureFile = (Signature + ".nc").ToAttachPath(PathConstants.SignaturesPath);
            var disclaimerFile = (Disclaimer + ".nc").ToAttachPath(PathConstants.DisclaimersPath);
            // Ş shows the encoding option at work: with ReplaceHtmlCharactersEnabled it becomes
            // &#350;, without it it stays literal.
            File.WriteAllText(signatureFile, "<p>{displayName} Ş</p>");
            File.WriteAllText(disclaimerFile, "<i>Gizli</i>");
            // No saved inputs, so the first dialog opens with empty fields and the address tests
            // can assert that a rejected run wrote nothing.
            File.Delete(PathConstants.TransportConvertedItemSettingsJson);
            // AllContainerModelJson is not written here; it is listed so rules saved by a test are
            // removed too.
            written.AddRange(new[] { PathConstants.SignaturesCatalogJson, PathConstants.DisclaimersCatalogJson, PathConstants.AllContainerModelJson,
                PathConstants.TransportConvertedItemSettingsJson, signatureFile, disclaimerFile });
        }

        public void Dispose()
        {
            opened.ForEach(x => x.Dispose());
            // Only existing paths are passed on, since a test need not write every listed file.
            written.Where(File.Exists).ToList().ForEach(File.Delete);
        }

        private static RuleCondition Cond(Guid field, Guid op, object value, bool enabled = true)
        {
            return new RuleCondition { FieldType = field, OperatorType = op, Value = value, IsEnabled = enabled };
        }

        private static RuleCondition SenderInternal(bool enabled = true)
        {
            // Passes only because Run ticks cbFromIsInternal.
            return Cond(ConditionHelper.FieldSenderGuid, ConditionHelper.IsInternalGuid, true, enabled);
        }

        private static RuleCondition Subject(string keyword, bool enabled = true)
        {
            var dto = new SharedEditKeywordsDto();
            dto.Keywords.Add(keyword);
            // The keyword list is the condition's value; "*offer*" matches the word anywhere in
            // the subject.
            return Cond(ConditionHelper.FieldSubjectGuid, ConditionHelper.ContainsKeywordsGuid, dto, enabled);
        }

        private static RuleModel Rule(string name, IEnumerable<RuleCondition> conditions, params Guid[] templates)
        {
            var rule = new RuleModel(0);
            rule.General.RuleName = name;
            rule.Conditions.AddRange(conditions);
            // Only the Disclaimer guid gets the Disclaimer action type; any other guid is treated
            // as a signature.
            rule.Actions.AddRange(templates.Select(x => new RuleAction { ActionGuid = x, ActionType = x == Disclaimer ? ActionTypeEnum.Disclaimer : ActionTypeEnum.Signature }));
            return rule;
        }

        private static void Save(params RuleModel[] rules)
        {
            // Rules keep the given order, and the log numbers them from 1 in that order ("#1",
            // "#4").
            ModelHelper.SaveModel(null, new AllContainerModel { Rules = rules.ToList() });
        }

        private static T Ctl<T>(Form form, string name) where T : Control
        {
            // Single throws unless exactly one control has that name anywhere in the tree, so a
            // renamed or duplicated control fails loudly.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>Opens the dialog as the console does, shown so that its Load restores the last inputs.</summary>
        private frmPolicyTester Open(Guid ruleGuid, bool useAllRules)
        {
            var form = new frmPolicyTester(ruleGuid, useAllRules);
            opened.Add(form);
            // Show, not ShowDialog, keeps the test running; Load already ran when Show returns.
            form.Show();
            return form;
        }

        /// <summary>Fills the inputs and clicks Run; returns the log.</summary>
        private static string Run(Form form, string from = "alice@lannobex.test", string to = "partner@example.com", string subject = "Quarterly offer")
        {
            Ctl<TextBox>(form, "txtFrom").Text = from;
            Ctl<CheckBox>(form, "cbFromIsInternal").Checked = true;
            Ctl<TextBox>(form, "txtTo").Text = to;
            Ctl<CheckBox>(form, "cbToIsInternal").Checked = false;
            Ctl<TextBox>(form, "txtSubject").Text = subject;
            Ctl<RichTextBox>(form, "rtbBody").Text = "Hello";
            // btnSave starts the run; the log is read right after the click, so the run has
            // finished by the time PerformClick returns.
            Ctl<Button>(form, "btnSave").PerformClick();
            return Ctl<RichTextBox>(form, "rtb1").Text;
        }

        private static string Preview(Form form)
        {
            // The preview browser is the only child of pnlWeb; DocumentText is the HTML handed to
            // it.
            return ((WebBrowser)Ctl<Panel>(form, "pnlWeb").Controls[0]).DocumentText;
        }

        /// <summary>Runs act while a timer hands each window that opens (modal ones too) to onDialog, which closes it.</summary>
        private static void WithDialogs(Action act, Action<Form> onDialog)
        {
            // Windows already open are marked as seen, so only those that act opens reach
            // onDialog.
            var seen = Application.OpenForms.Cast<Form>().ToList();
            // A Windows Forms timer ticks on the UI thread, also inside the message loop of a
            // modal dialog, which is how a dialog that blocks act still gets answered.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var f in Application.OpenForms.Cast<Form>().Where(x => !seen.Contains(x)).ToList())
                    {
                        // Marked before onDialog so a window that stays open across ticks is
                        // handled once.
                        seen.Add(f);
                        onDialog(f);
                    }
                };
                timer.Start();
                // Returns only after every modal window act opened has been closed by onDialog.
                act();
            }
        }

        [Fact]
        public void Run_SavesTheInputs_AndTheNextDialogRestoresThem()
        {
            var first = Open(Guid.Empty, true);
            Assert.Equal("", Ctl<TextBox>(first, "txtFrom").Text);
            // Items are added straight to the lists; the run must save them with the text fields.
            Ctl<ListBox>(first, "lbHeaders").Items.Add(new TransportHeaderItem { Name = "X-Priority", Value = "1" });
            Ctl<ListBox>(first, "lbAttachments").Items.Add(new TransportAttachmentItem { AttachmentFileName = "/tmp/offer.pdf", AttachmentFileSize = 2048 });
            Run(first);
            first.Close();

            // Restoring does not depend on useAllRules.
            var form = Open(Guid.Empty, false);
            Assert.Equal("alice@lannobex.test", Ctl<TextBox>(form, "txtFrom").Text);
            Assert.True(Ctl<CheckBox>(form, "cbFromIsInternal").Checked);
            Assert.Equal("partner@example.com", Ctl<TextBox>(form, "txtTo").Text);
            Assert.False(Ctl<CheckBox>(form, "cbToIsInternal").Checked);
            Assert.Equal("Quarterly offer", Ctl<TextBox>(form, "txtSubject").Text);
            Assert.Equal("Hello", Ctl<RichTextBox>(form, "rtbBody").Text);
            // Attachments show the file name without its folder and the size in bytes.
            Assert.Equal("offer.pdf (2048 byte)", Ctl<ListBox>(form, "lbAttachments").Items.Cast<object>().Single().ToString());
            Assert.Equal("X-Priority:1", Ctl<ListBox>(form, "lbHeaders").Items.Cast<object>().Single().ToString());
        }

        [Fact]
        public void AttachmentsAndHeaders_AreAddedThroughTheirDialogs_AndRemoved()
        {
            var file = Path.Combine(Path.GetTempPath(), "pt-attachment.txt");
            File.WriteAllText(file, "12345");
            written.Add(file);
            var form = Open(Guid.Empty, true);
            // The header dialog opens twice, first for the name, then for the value.
            var inputs = new Queue<string>(new[] { "X-Test", "yes" });

            WithDialogs(() => Ctl<Button>(form, "btnAddFile").PerformClick(), dlg =>
            {
                // Mono's open-file window: type the path into "File name" and press Open.
                dlg.Controls.OfType<ComboBox>().Single(x => x.Text == "*.*").Text = file;
                dlg.Controls.OfType<Button>().Single(x => x.Text == "Open").PerformClick();
            });
            WithDialogs(() => Ctl<Button>(form, "btnAddHeader").PerformClick(), dlg =>
            {
                dlg.Controls.OfType<TextBox>().Single().Text = inputs.Dequeue();
                // Setting DialogResult on a modal form closes it.
                dlg.DialogResult = DialogResult.OK;
            });

            var attachments = Ctl<ListBox>(form, "lbAttachments");
            var headers = Ctl<ListBox>(form, "lbHeaders");
            // 5 bytes is the length of "12345".
            Assert.Equal("pt-attachment.txt (5 byte)", attachments.Items.Cast<object>().Single().ToString());
            Assert.Equal("X-Test:yes", headers.Items.Cast<object>().Single().ToString());

            // The remove buttons act on the selected item.
            attachments.SelectedIndex = 0;
            Ctl<Button>(form, "btnRemoveFile").PerformClick();
            headers.SelectedIndex = 0;
            Ctl<Button>(form, "btnRemoveHeader").PerformClick();
            Assert.Empty(attachments.Items);
            Assert.Empty(headers.Items);
        }

        [Fact]
        public void AddFile_ListsTheFilesOfTheFolder()
        {
            // A fresh folder, so the listing can only hold the one file written here.
            var folder = Path.Combine(Path.GetTempPath(), "pt-folder-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "offer.pdf"), "12345");
            var form = Open(Guid.Empty, true);
            var listed = new List<string>();

            WithDialogs(() => Ctl<Button>(form, "btnAddFile").PerformClick(), dlg =>
            {
                // Typing a folder into "File name" and pressing Open opens that folder.
                dlg.Controls.OfType<ComboBox>().Single(x => x.Text == "*.*").Text = folder;
                dlg.Controls.OfType<Button>().Single(x => x.Text == "Open").PerformClick();
                var view = dlg.Controls.OfType<ListView>().Single();
                var watch = System.Diagnostics.Stopwatch.StartNew();
                // The listing fills asynchronously; messages are pumped for up to 5 seconds, after
                // which an empty list fails the assert.
                while (view.Items.Count == 0 && watch.Elapsed.TotalSeconds < 5)
                {
                    Application.DoEvents();
                }
                listed.AddRange(view.Items.Cast<ListViewItem>().Select(x => x.Text));
                dlg.Controls.OfType<Button>().Single(x => x.Text == "Cancel").PerformClick();
            });
            Directory.Delete(folder, true);

            Assert.Equal(new[] { "offer.pdf" }, listed);
        }

        [Fact]
        public void RunAllRules_LogsRulesAndConditions_ShowsPassAndThePreview()
        {
            // The disabled second condition is logged as skipped (order 2), and the rule passes on
            // the first alone.
            var signature = Rule("Signature", new[] { SenderInternal(), Subject("*draft*", false) }, Signature);
            signature.Options.Encoding.ReplaceHtmlCharactersEnabled = 1;
            var disabled = Rule("Disabled", new[] { SenderInternal() }, Disclaimer);
            disabled.General.IsEnableRule = false;
            // A time range wholly in the past skips the rule.
            var oldRange = Rule("Old range", new[] { SenderInternal() }, Disclaimer);
            oldRange.Options.IsTimeRangeType = true;
            oldRange.Options.TimeRange = new RuleTimeRange { StartDate = new DateTime(2020, 12, 20), EndDate = new DateTime(2020, 12, 31) };
            // The range spans one day either side of now, and the subject "Quarterly offer"
            // matches, so this rule applies.
            var current = Rule("Current range", new[] { Subject("*offer*") }, Disclaimer);
            current.Options.IsTimeRangeType = true;
            current.Options.TimeRange = new RuleTimeRange { StartDate = DateTime.Now.AddDays(-1), EndDate = DateTime.Now.AddDays(1) };
            current.Options.Encoding.HeaderContentTypeEncodingEnabled = 1;
            Save(signature, disabled, oldRange, current);

            // With useAllRules every saved rule runs, not only the given one.
            var form = Open(signature.RuleGuid, true);
            var log = Run(form);

            // Log lines are compared verbatim, misspellings included; rewording the log breaks
            // this test.
            foreach (var line in new[]
            {
                "\"Signature\" is running..", "Condition order \"2\". was skipped becasue the condition is disabled",
                "r1 => Sender-Is Internal => DefinedValue:True", "r1 (True)", "Condition result: Pass", "Rule result: Pass",
                "\"Disabled\" was skipped because the rule is disabled", "\"Old range\" was skipped because timeRange",
                "\"Current range\" is running..", "Applied rules: #1 'Signature', #4 'Current range'", "end of test"
            })
            {
                Assert.Contains(line, log);
            }
            Assert.Equal("Pass", Ctl<Label>(form, "lblResult").Text);
            // The directory stand-in gave the sender's DN and displayName; Ş became a character reference.
            Assert.Equal("<body><div charset=\"utf-8\"/><i>Gizli</i>Hello<p>Alice Jpeg &#350;</p></body>", Preview(form));
            Assert.Contains(AliceDn, File.ReadAllText(PathConstants.TransportConvertedItemSettingsJson));
        }

        [Fact]
        public void RunOneRule_RunsOnlyThatRule_AndAFailShowsNoPreviewBlocks()
        {
            var other = Rule("Other", new[] { Subject("*invoice*") }, Signature);
            Save(Rule("Signature", new[] { SenderInternal() }, Signature), other);

            // Without useAllRules only the given rule runs, and the label names it.
            var form = Open(other.RuleGuid, false);
            var log = Run(form);

            Assert.Equal("Other", Ctl<Label>(form, "lblTestingRule").Text);
            Assert.Contains("\"Other\" is running..", log);
            Assert.Contains("Rule result: Fail", log);
            Assert.Contains("No applied rules", log);
            // The other rule is not even logged as skipped.
            Assert.DoesNotContain("\"Signature\"", log);
            Assert.Equal("Fail", Ctl<Label>(form, "lblResult").Text);
            // A failed rule leaves the preview as the bare body.
            Assert.Equal("<body>Hello</body>", Preview(form));
        }

        [Fact]
        public void ShowHtmlSource_OpensFrmInfoWithThePreviewHtml()
        {
            Save(Rule("Signature", new[] { SenderInternal() }, Signature));
            var form = Open(Guid.Empty, true);
            // The source button stays hidden until a run has produced a preview.
            Assert.False(Ctl<Button>(form, "btnShowSourceCode").Visible);
            Run(form);

            string title = null, text = null;
            WithDialogs(() => Ctl<Button>(form, "btnShowSourceCode").PerformClick(), dlg =>
            {
                title = dlg.Text;
                // Only a frmInfo yields text; any other window leaves null and fails the assert.
                text = dlg is frmInfo ? dlg.Controls.OfType<TextBox>().Single().Text : null;
                dlg.Close();
            });

            Assert.Equal("Html Source", title);
            // No encoding option on this rule, so Ş stays literal in the source.
            Assert.Equal("<body>Hello<p>Alice Jpeg Ş</p></body>", text);
        }

        [Theory]
        [InlineData("", "partner@example.com", "'from' email adress can not be empty")]
        [InlineData("alice@", "partner@example.com", "'from' email adress is invalid")]
        [InlineData("alice@lannobex.test", "", "'to' email adress can not be empty")]
        [InlineData("alice@lannobex.test", "ayşe@example.com", "'to' email adress is invalid")]
        public void Run_WarnsAboutAnEmptyOrInvalidAddress_AndKeepsThePreviousLog(string from, string to, string warning)
        {
            // The last case shows that a non-ASCII local part counts as invalid.
            var form = Open(Guid.Empty, true);
            // A known log text shows that a rejected run leaves the log alone.
            Ctl<RichTextBox>(form, "rtb1").Text = "previous";
            var messages = new List<string>();

            WithDialogs(() => Run(form, from, to), dlg =>
            {
                // Mono's message box keeps its text in the private field msgbox_text, so this read
                // depends on Mono's internals.
                messages.Add((string)dlg.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dlg));
                dlg.Close();
            });

            // Exactly one warning: the first failing check ends validation.
            Assert.Equal(new[] { warning }, messages);
            Assert.Equal("previous", Ctl<RichTextBox>(form, "rtb1").Text);
            // Inputs are saved only after the addresses pass.
            Assert.False(File.Exists(PathConstants.TransportConvertedItemSettingsJson));
        }

        [Theory]
        [InlineData(true, "Rule passed but rule option have stop, break")]
        [InlineData(false, "Rule didn't passed but rule option have stop, break")]
        public void StopOptions_EndTheRunAfterAPassedOrFailedRule(bool firstPasses, string stopLine)
        {
            var first = Rule("First", new[] { firstPasses ? SenderInternal() : Subject("*invoice*") }, Signature);
            // Each case sets the stop flag that the log ties to its outcome: IsAppliedType with a
            // failing first rule, IsNotAppliedType with a passing one.
            first.Options.IsAppliedType = !firstPasses;
            first.Options.IsNotAppliedType = firstPasses;
            Save(first, Rule("Second", new[] { SenderInternal() }, Disclaimer));

            var log = Run(Open(Guid.Empty, true));

            Assert.Contains(stopLine, log);
            // The stop means the second rule never starts.
            Assert.DoesNotContain("\"Second\"", log);
        }

        [Fact]
        public void Templates_GoAboveOrBelowByBehaviour_AndDontAddIfPresentAddsOnce()
        {
            Save(Rule("A", new[] { SenderInternal() }, Signature, Disclaimer), Rule("B", new[] { SenderInternal() }, Signature, Disclaimer));
            var form = Open(Guid.Empty, true);

            Assert.Contains("Applied rules: #1 'A', #2 'B'", Run(form));
            // The disclaimer (DontAddIfPresent 0) is prepended once per rule and joined by <br>;
            // the signature (DontAddIfPresent 1) is appended only once.
            Assert.Equal("<body><i>Gizli</i><br><i>Gizli</i>Hello<p>Alice Jpeg Ş</p></body>", Preview(form));
        }
    }
}

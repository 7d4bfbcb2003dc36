using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LannoBex.Common.Business;
using LannoBex.Common.Dtos;
using LannoBex.Common.Item;
using LannoBex.Common.Models;
using Xunit;

namespace LannoBex.Tests
{
    /// <summary>
    /// The rules the shared library decides with: ConditionEngineBusiness on a converted message,
    /// SignatureInserter on an HTML reply, the string rules the engine rests on and the library's
    /// process helpers.
    /// </summary>
    public class CommonRulesTests
    {
        /// <summary>
        /// The tests below rely on these values: an internal sender at example.com, one external
        /// recipient and the subject "Quarterly report". Each call returns a new object, so a test
        /// that changes it affects no other.
        /// </summary>
        private static TransportConvertedItem Message()
        {
            var tci = new TransportConvertedItem
            {
                From = new TransportMailAddressItem { Address = "alice@example.com", IsInternal = true },
                Subject = "Quarterly report",
                Body = "Hello",
                // The name the policy tester writes; the engine tests Internal.
                MessageDirection = TransportMessageDirectionType.Inside
            };
            tci.Recipients.Add(new TransportMailAddressItem { Address = "bob@partner.test", IsInternal = false });
            return tci;
        }

        /// <summary>
        /// A row's connector joins it to the row after it, as the expected strings below show: or
        /// on r1 gives "r1 or r2".
        /// </summary>
        private static RuleCondition Condition(Guid field, Guid op, object value, string group = "", bool or = false, bool enabled = true)
        {
            return new RuleCondition
            {
                FieldType = field,
                OperatorType = op,
                Value = value,
                Group = group,
                AndOrType = or ? ConditionHelper.OrGuid : ConditionHelper.AndGuid,
                IsEnabled = enabled
            };
        }

        private static RuleCondition SenderIs(string pattern, string group = "", bool or = false, bool enabled = true)
        {
            var dto = new SharedEmailAddressesDto();
            dto.EmailAddresses.Add(pattern);
            return Condition(ConditionHelper.FieldSenderGuid, ConditionHelper.MatchesEmailAddressGuid, dto, group, or, enabled);
        }

        private static RuleCondition SubjectIs(string text, string group = "", bool or = false, bool enabled = true)
        {
            return Condition(ConditionHelper.FieldSubjectGuid, ConditionHelper.EqualsGuid, new SharedTextValueDto { Value = text }, group, or, enabled);
        }

        private static bool Run(RuleModel rule)
        {
            return new ConditionEngineBusiness().RunSingleRule(rule, Message(), new List<string>());
        }

        private static RuleModel Rule(params RuleCondition[] conditions)
        {
            var rule = new RuleModel(1);
            rule.Conditions.AddRange(conditions);
            return rule;
        }

        [Fact]
        public void RunSingleRule_DecidesPassingFailingAndDisabledConditions()
        {
            Assert.True(Run(Rule(SenderIs("*@EXAMPLE.com;"))));
            Assert.False(Run(Rule(SubjectIs("Invoice"))));
            // A disabled failing condition is left out of the expression.
            Assert.True(Run(Rule(SenderIs("*@example.com"), SubjectIs("Invoice", enabled: false))));
            // A rule with only disabled conditions never matches.
            Assert.False(Run(Rule(SenderIs("*@example.com", enabled: false))));

            var disabledRule = Rule(SenderIs("*@example.com"));
            // The conditions still pass, so only the rule's own switch makes this false.
            disabledRule.General.IsEnableRule = false;
            Assert.False(Run(disabledRule));

            var excepted = Rule(SenderIs("*@example.com"));
            // The exception differs in case and has spaces around it, yet it still matches the
            // subject and so blocks the rule.
            excepted.Exceptions.Add(SubjectIs(" quarterly REPORT "));
            Assert.False(Run(excepted));
        }

        [Fact]
        public void RunOnConditions_GroupsDecideOverAndBeforeOrPrecedence()
        {
            var engine = new ConditionEngineBusiness();
            // Ungrouped: r1 or (r2 and r3), so the passing r1 decides.
            var flat = new List<RuleCondition> { SenderIs("alice@example.com", or: true), SubjectIs("Invoice"), SubjectIs("Memo") };
            Assert.Equal("r1 or r2 and r3", engine.GetConditionString(engine.ConvertToGridConditionItem(flat), false));
            Assert.True(engine.RunOnConditions(flat, Message()).Data);

            // Grouped: (r1 or r2) and r3, so the failing r3 decides.
            var grouped = new List<RuleCondition> { SenderIs("alice@example.com", "A", or: true), SubjectIs("Invoice", "A"), SubjectIs("Memo") };
            Assert.Equal("(r1 or r2) and r3", engine.GetConditionString(engine.ConvertToGridConditionItem(grouped), false));
            var result = engine.RunOnConditions(grouped, Message());
            // IsOk tells a completed evaluation from a failed one; Data holds the verdict, which
            // is false here.
            Assert.True(result.IsOk);
            Assert.False(result.Data);

            // A disabled last row leaves no dangling connector: "(r1 and r2) or r3 and " is cut back.
            var tail = new List<RuleCondition> { SenderIs("x@y.z", "A"), SubjectIs("Invoice", "A", or: true), SubjectIs("Quarterly report"), SubjectIs("Memo", enabled: false) };
            Assert.Equal("(r1 and r2) or r3", engine.GetConditionString(engine.ConvertToGridConditionItem(tail), false));
            // r1 and r2 fail and r3 passes, so (false and false) or true gives true.
            Assert.True(engine.RunOnConditions(tail, Message()).Data);
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void RunOnConditions_ReadsJsonFlagForms(object value, bool wantsInternal)
        {
            // The message's only recipient is external: "internal = true" in any JSON form fails,
            // "internal = false" passes.
            var condition = Condition(ConditionHelper.FieldRecipientGuid, ConditionHelper.IsInternalGuid, value);
            Assert.Equal(!wantsInternal, new ConditionEngineBusiness().RunOnConditions(new List<RuleCondition> { condition }, Message()).Data);
        }

        [Fact]
        public void RunOnConditions_DirectionNamesOfAllPartsMeetTheEngine()
        {
            var engine = new ConditionEngineBusiness();
            var isInternal = Condition(ConditionHelper.FieldMessageDirectionGuid, ConditionHelper.IsInternalGuid, true);
            var isOutgoing = Condition(ConditionHelper.FieldMessageDirectionGuid, ConditionHelper.IsOutgoingGuid, true);
            var tci = Message();
            Assert.True(engine.RunOnConditions(new List<RuleCondition> { isInternal }, tci).Data);
            Assert.False(engine.RunOnConditions(new List<RuleCondition> { isOutgoing }, tci).Data);
            // The transport agent writes Outbound.
            tci.MessageDirection = TransportMessageDirectionType.Outbound;
            Assert.True(engine.RunOnConditions(new List<RuleCondition> { isOutgoing }, tci).Data);
        }

        [Fact]
        public void SignatureInserter_PlacesContentAboveQuotedReply()
        {
            var html = "<html><body><p>Thanks, see below.</p>"
                + "<div id=\"divRplyFwdMsg\"><hr><b>From:</b> Bob</div>"
                + "<blockquote><p>Earlier text</p></blockquote></body></html>";
            var rules = SeparatorRulesLoader.FromArray(new[] { "<blockquote", "※<div id=\"divRplyFwdMsg\"" });

            var result = SignatureInserter.InsertContentBasedOnConditions(html, "<p>SIG</p>", rules);

            // The earliest separator wins, so the signature sits between the new text and the quote.
            Assert.StartsWith("<html><body><p>Thanks, see below.</p><p>SIG</p><div id=\"divRplyFwdMsg\">", result);
            // Without a separator the content goes before </body>.
            Assert.EndsWith("<p>SIG</p></body></html>", SignatureInserter.InsertContentBasedOnConditions("<html><body><p>New</p></body></html>", "<p>SIG</p>", rules));
            // An After rule moved one block back lands before the block tag it matched, not inside a tag.
            var after = new[] { new SeparatorRule { Pattern = "<hr>", Insert = InsertSide.After, BlocksBefore = 1 } };
            Assert.Equal("<html><body><p>New</p><p>SIG</p><hr><p>Old</p></body></html>",
                SignatureInserter.InsertContentBasedOnConditions("<html><body><p>New</p><hr><p>Old</p></body></html>", "<p>SIG</p>", after));
        }

        [Fact]
        public void RunOnConditions_HeaderNamePatternMatchesTheStandardHeader()
        {
            var tci = Message();
            tci.Headers.Add(new TransportHeaderItem { Name = "List-Unsubscribe-Post", Value = "List-Unsubscribe=One-Click" });
            // The name is chosen by the ListUnsubscribePostsGuid item, not by typed text, and must
            // match the List-Unsubscribe-Post header added above.
            var name = new MessageHeaderNameDto { Condition = new ConditionItem(ConditionHelper.EqualsGuid, 1, "Equals"), Pattern = new ConditionItem(ConditionHelper.ListUnsubscribePostsGuid, 1, "") };
            var condition = Condition(ConditionHelper.FieldMessageHeaderGuid, ConditionHelper.MatchesNameGuid, name);
            Assert.True(new ConditionEngineBusiness().RunOnConditions(new List<RuleCondition> { condition }, tci).Data);
        }

        [Fact]
        public void Clone_KeepsValuesAndCopiesOptions()
        {
            // A cloned condition still compares with its value.
            Assert.True(Run(Rule((RuleCondition)SubjectIs("Quarterly report").Clone())));

            var function = (FunctionCondition)new FunctionCondition { OrderNum = 2, AliasName = "Tag", Value = "[X] " }.Clone();
            // The value is cast to object so both tuples have the same type and are compared field
            // by field.
            Assert.Equal((2, "Tag", (object)"[X] "), (function.OrderNum, function.AliasName, function.Value));

            // Editing the copy's time range and encoding leaves the original rule alone.
            var rule = new RuleModel(1);
            var copy = (RuleModel)rule.Clone();
            // If Clone shared Options, these edits would show on the original and the asserts
            // below would fail.
            copy.Options.TimeRange.EndDate = DateTime.MinValue;
            copy.Options.Encoding.HeaderContentTypeEncoding = "iso-8859-9";
            Assert.NotEqual(DateTime.MinValue, rule.Options.TimeRange.EndDate);
            Assert.Equal("utf-8", rule.Options.Encoding.HeaderContentTypeEncoding);
        }

        [Fact]
        public void IsValidUrl_ChecksTheAddressAsGiven()
        {
            // A bracketed IPv6 host with a port is valid, and a port that is not a number is not.
            Assert.True("http://[::1]:8080/".IsValidUrl());
            Assert.False("http://example.com:abc".IsValidUrl());
        }

        [Fact]
        public void SystemHelper_RunsInTheWorkingFolder_AndWaitsOutALongOutput()
        {
            // A new folder for each run, so no file from an earlier run can satisfy the checks.
            var dir = Path.Combine(Path.GetTempPath(), "lannobex-run-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                var script = Path.Combine(dir, "where.sh");
                // The script writes to a temporary name and then renames it, so the polling below
                // never reads a half-written pwd.txt.
                File.WriteAllText(script, $"#!/bin/sh\npwd > \"{dir}/pwd.tmp\"\nmv \"{dir}/pwd.tmp\" \"{dir}/pwd.txt\"\n");
                // "cmd" here runs its "/c" command line with sh.
                File.WriteAllText(Path.Combine(dir, "cmd"), "#!/bin/sh\nshift\nexec sh -c \"$*\"\n");
                // Files from WriteAllText are not executable, so chmod must finish before either
                // file is run.
                Process.Start("chmod", "+x \"" + script + "\" \"" + Path.Combine(dir, "cmd") + "\"").WaitForExit();

                // Run may return before the script ends, so the loop below waits up to 10 seconds
                // for its output.
                Assert.True(SystemHelper.Instance.Run(script, dir).IsOk);
                var watch = Stopwatch.StartNew();
                while (!File.Exists(Path.Combine(dir, "pwd.txt")) && watch.Elapsed.TotalSeconds < 10)
                {
                    Thread.Sleep(50);
                }
                // Trim drops the newline that pwd prints.
                Assert.Equal(dir, File.ReadAllText(Path.Combine(dir, "pwd.txt")).Trim());

                // The folder goes first on PATH, so its fake cmd is found before any other.
                Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
                // 200000 bytes is more than a pipe buffer commonly holds (64 KiB on Linux). The
                // task with a 20 second limit turns a stuck read into a failed assert instead of a
                // hung test run.
                var run = Task.Run(() => SystemHelper.Instance.RunDOScmd("head -c 200000 /dev/zero", false, true));
                Assert.True(run.Wait(TimeSpan.FromSeconds(20)));
                Assert.True(run.Result.IsOk);
            }
            finally
            {
                // The tests share one process, so PATH is restored even when an assert fails.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }
    }
}

using System.Collections.Generic;
using LannoBex.Common.Business;
using LannoBex.Common.Dtos;
using LannoBex.Common.Item;
using LannoBex.Common.Models;
using Xunit;

namespace LannoBex.Tests
{
    /// <summary>
    /// The rules the shared library decides with: ConditionEngineBusiness on a converted message,
    /// SignatureInserter on an HTML reply, and the string rules the engine rests on.
    /// </summary>
    public class CommonRulesTests
    {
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

        private static RuleCondition Condition(System.Guid field, System.Guid op, object value, string group = "", bool or = false, bool enabled = true)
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
            disabledRule.General.IsEnableRule = false;
            Assert.False(Run(disabledRule));

            var excepted = Rule(SenderIs("*@example.com"));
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
            Assert.True(result.IsOk);
            Assert.False(result.Data);

            // A disabled last row leaves no dangling connector: "(r1 and r2) or r3 and " is cut back.
            var tail = new List<RuleCondition> { SenderIs("x@y.z", "A"), SubjectIs("Invoice", "A", or: true), SubjectIs("Quarterly report"), SubjectIs("Memo", enabled: false) };
            Assert.Equal("(r1 and r2) or r3", engine.GetConditionString(engine.ConvertToGridConditionItem(tail), false));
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
        }
    }
}

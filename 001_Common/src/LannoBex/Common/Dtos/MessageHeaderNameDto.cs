/*
 * Three DTOs describe message header conditions: on the header name, on its value, or on both.
 * Each constructor fills its condition items from ConditionHelper defaults. Each ToString renders
 * a one-line summary in which condition texts are trimmed by TrimInLine and lowercased, while
 * patterns and values are quoted as they stand.
 */
using LannoBex.Common.Business;

namespace LannoBex.Common.Dtos
{
    public class MessageHeaderNameDto
    {
        public ConditionItem Condition { get; set; }
        public ConditionItem Pattern { get; set; }
        public MessageHeaderNameDto()
        {
            Condition = ConditionHelper.GetMatchesNameConditionItem();
            Pattern = ConditionHelper.GetNoneConditionItem();
        }
        /// <summary>
        /// Throws if Condition or Pattern has been set to null; only the constructor guarantees
        /// that they are set.
        /// </summary>
        public override string ToString()
        {
            // [name] from exists "maild"
            return "[name] " + Condition.DisplayText.TrimInLine().ToLower() + " \"" + Pattern.DisplayText + "\"";
        }
    }
    public class MessageHeaderValueDto
    {
        public ConditionItem Condition { get; set; }
        public string Value { get; set; }
        public MessageHeaderValueDto()
        {
            Condition = ConditionHelper.GetMatchesValueConditionItem();
            Value = string.Empty;
        }
        /// <summary>
        /// A null Value prints as empty quotes, since string concatenation treats null as empty.
        /// </summary>
        public override string ToString()
        {
            // [Value] matches "1"
            return "[Value] " + Condition.DisplayText.TrimInLine().ToLower() + " \"" + Value + "\"";
        }
    }
    public class MessageHeaderNameValueDto
    {
        public ConditionItem NameCondition { get; set; }
        public ConditionItem NamePattern { get; set; }
        public ConditionItem ValueCondition { get; set; }
        public string ValueValue { get; set; }
        public MessageHeaderNameValueDto()
        {
            NameCondition = ConditionHelper.GetMatchesNameConditionItem();
            NamePattern = ConditionHelper.GetNoneConditionItem();
            ValueCondition = ConditionHelper.GetMatchesNameAndValueConditionItem();
            ValueValue = string.Empty;
        }
        /// <summary>
        /// NamePattern's DisplayText is quoted without lowercasing, unlike the two condition texts.
        /// </summary>
        public override string ToString()
        {
            // [name] from exists "maild" AND [Value] matches "1"
            return "[name] " + NameCondition.DisplayText.TrimInLine().ToLower() + " \"" + NamePattern.DisplayText + "\" AND [Value] " + ValueCondition.DisplayText.TrimInLine().ToLower() + " \"" + ValueValue + "\"";
        }
    }
}

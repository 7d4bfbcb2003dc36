/*
 * Scans template text for {...} parameters and expands them into the list of attribute names the
 * template needs. GetTemplateAttributes walks the top-level parameters and follows three kinds of
 * entry. A qr: item leads to a named vCard set whose inputs are scanned. A cf: item leads to a
 * named conditional field whose property and then-value are examined. Any other name leads to a
 * parameter whose InnerHtml is scanned. ExtractParameters and ExtractSquareBracketParameters do
 * the brace and bracket scanning for it and for other callers.
 */
using LannoBex.Common.Enums;
using LannoBex.Common.Extensions;
using LannoBex.Common.Item;
using LannoBex.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LannoBex.Common.Helper
{
    public class TemplateHelper
    {
        /// <summary>
        /// Both patterns are lazy, so 'a {x} b {y}' gives 'x' and 'y' rather than one match
        /// spanning both.
        /// </summary>
        static readonly Regex ExtractParamsRegex = SafeRegex.Get(@"\{(.*?)\}");
        static readonly Regex ExtractParamsSquareBracketsRegex = SafeRegex.Get(@"\[(.*?)\]");

        /// <summary>
        /// start with ad:,fs:,qr:,cf:
        /// </summary>
        public List<string> GetTemplateAttributes(string template, List<NcAttributeItem> parameters, List<ConditionalFieldModel> conditionalFields, List<VCardModel> vcards)
        {
            var returns = new List<string>();

            foreach (var item in this.ExtractParameters(template))
            {
                // Lowercased once here, and every name lookup below compares lowercased names, so
                // matching ignores case.
                var itemLowerEng = item.ToLowerEng();

                if (itemLowerEng.StartsWith("qr:"))
                {
                    if (vcards != null)
                    {
                        // findName is the LeftOrRight(':', false) result of the lowercased item
                        // and must equal a vCard set Name after ToLowerEng.
                        var findName = itemLowerEng.LeftOrRight(':', false);

                        var findVcards = vcards.FirstOrDefault(x => x.Name.ToLowerEng() == findName);
                        if (findVcards != null)
                        {
                            foreach (var findVcard in findVcards.Vcards)
                            {
                                foreach (var itemInput in this.ExtractParameters(findVcard.Input))
                                {
                                    var addItem = itemInput.LeftOrRight(':', true);
                                    returns.Add(addItem);
                                }
                            }
                        }
                    }
                }
                else if (itemLowerEng.StartsWith("cf:"))
                {
                    if (conditionalFields != null)
                    {
                        var findName = itemLowerEng.LeftOrRight(':', false);
                        var findConditionalField = conditionalFields.FirstOrDefault(x => x.Name.ToLowerEng() == findName);
                        if (findConditionalField != null)
                        {
                            foreach (var findConditionalFieldCF in findConditionalField.ConditionalFields)
                            {
                                // Unlike ThenValue below, ADProperty is not trimmed before this
                                // check, so a leading or trailing space makes it skipped.
                                if (findConditionalFieldCF.ADProperty.StartsWith("{") && findConditionalFieldCF.ADProperty.EndsWith("}"))
                                {
                                    var addItem = findConditionalFieldCF.ADProperty.CropStart("{").CropEnd("}").ToTrim();
                                    if (!addItem.IsNullOrEmpty())
                                    {
                                        returns.Add(addItem);
                                    }
                                }

                                // Space around the braces is ignored; a null parameter list finds
                                // nothing.
                                if (findConditionalFieldCF.ThenValue.Trim().StartsWith("{") && findConditionalFieldCF.ThenValue.Trim().EndsWith("}"))
                                {
                                    var thenValue = findConditionalFieldCF.ThenValue.Trim().CropStart("{").CropEnd("}").ToTrim();
                                    var findParameters = parameters?.FirstOrDefault(x => x.Name.ToLowerEng() == thenValue.ToLowerEng());

                                    if (findParameters != null)
                                    {
                                        // Every parameter inside the then-value's body is
                                        // collected, without the ad:/fs:/qr:/cf: filter used in
                                        // the plain branch.
                                        foreach (var itemInput in this.ExtractParameters(findParameters.InnerHtml))
                                        {
                                            var addItem = itemInput.LeftOrRight(':', true);
                                            returns.Add(addItem);
                                        }
                                    }    
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (parameters != null)
                    {
                        var findParameters = parameters.FirstOrDefault(x => x.Name.ToLowerEng() == itemLowerEng);
                        if (findParameters != null)
                        {
                            foreach (var itemInput in this.ExtractParameters(findParameters.InnerHtml))
                            {
                                var addItem = itemInput;
                                // Nested ad:, fs:, qr: and cf: references in a parameter body are
                                // dropped here, not followed. The check ignores case. Everything
                                // else is reduced with LeftOrRight(':', true) and collected.
                                if (!addItem.ToLowerEng().HasStartWiths(new string[] { "ad:", "fs:", "qr:", "cf:" }))
                                {
                                    addItem = itemInput.LeftOrRight(':', true);
                                    returns.Add(addItem);
                                }
                            }
                        }
                    }
                }
            }

            // Duplicates gathered from different parameters collapse here. The comparison is
            // case-sensitive, so 'Mail' and 'mail' both stay.
            returns = returns.Distinct().ToList();

            return returns;
        }
        /// <summary>
        /// {.*?}
        /// </summary>
        public List<string> ExtractParameters(string input)
        {
            // Null input counts as empty and gives an empty list. Each capture is trimmed, so '{
            // name }' yields 'name' and '{}' yields an empty string.
            var returns = new List<string>();

            var matches = ExtractParamsRegex.Matches(input ?? string.Empty);
            foreach (Match m in matches)
            {
                if (m.Groups.Count > 1)
                {
                    returns.Add(m.Groups[1].Value.Trim());
                }
            }

            return returns;
        }
        /// <summary>
        /// [.*?]
        /// </summary>
        public List<string> ExtractSquareBracketParameters(string input)
        {
            // Same scan with square brackets: 'a [b] [ c ]' gives 'b' and 'c'.
            var returns = new List<string>();

            var matches = ExtractParamsSquareBracketsRegex.Matches(input ?? string.Empty);
            foreach (Match m in matches)
            {
                if (m.Groups.Count > 1)
                {
                    returns.Add(m.Groups[1].Value.Trim());
                }
            }

            return returns;
        }

    }
}

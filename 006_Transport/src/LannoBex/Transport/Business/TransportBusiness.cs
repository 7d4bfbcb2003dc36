/*
 * Runs the configured rules over Exchange transport mail items in two passes. The submit pass runs
 * only remote-action functions, which edit the subject, body, sender, recipients, Cc and Bcc
 * headers, or insert a tracking image; a function marker header on arrival blocks all of them. The
 * categorized pass renders signature and disclaimer templates and merges them into the body at a
 * position set by each template's behaviour, stamping a header for each one. Both passes share one
 * rule walk: skip disabled rules, test the time range, evaluate conditions through the engine,
 * then go on or stop according to the rule's options. Configuration, catalogs, templates and
 * divider lists come from a shared memory cache filled on first use, and every body write uses the
 * encoding parsed from the MIME Content-Type. Each pass collects trace lines in listEventLog and
 * writes them to the event log as one entry.
 */
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.TextConverters;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Email;
using Microsoft.Exchange.Data.Transport.Routing;
using LannoBex.Common.Business;
using LannoBex.Common.Contants;
using LannoBex.Common.Dtos;
using LannoBex.Common.Extensions;
using LannoBex.Common.Helper;
using LannoBex.Common.Item;
using LannoBex.Common.Models;
using LannoBex.Transport.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace LannoBex.Transport.Business
{
    /// <summary>
    /// Holds the state both transport passes share: the rule engine, the log helpers, the expanded
    /// HTML separator list built once in the constructor, and a traced-message counter.
    /// listEventLog is a field, but each run method replaces it with a new list on entry, so it
    /// only holds the lines of the most recent call.
    /// </summary>
    public class TransportBusiness
    {
        /// <summary>
        /// Each operator constant is compared, as text, with
        /// functionCondition.OperatorType.ToString() in the submit switch, and selects one subject,
        /// body, sender, recipient or tracking edit. An operator text equal to none of them reaches
        /// the default branch, which does nothing. They are const because switch case labels must
        /// be compile-time constants.
        /// </summary>
        private const string ModificationIfStartsWith = "670c9212-ed96-4a9b-b6d1-e552cce0cace";
        private const string ModificationIfEndsWith = "79af78b8-8846-4d4a-a544-1c7a0a25e67b";
        private const string ModificationRemoveStartsWith = "598c2cff-1ae0-4133-871f-a36591b05ab7";
        private const string ModificationRemoveEndsWith = "3392d9d0-065d-483c-a13f-89a7c0b4f9dd";
        private const string ModificationReplaceKeyValueWith = "b524bd8c-9f13-49be-a895-13498a0441a7";
        private const string ModificationRemoveKeyValue = "55c0f616-3129-4074-962f-29b80672dbf5";
        private const string ModificationToUpperCase = "2cb255a4-99cb-4e88-b56b-144a2c0b5f6c";
        private const string ModificationToLowerCase = "a66e6a30-b995-4d3f-9356-f2f8dd7d71e7";
        private const string ModificationSentenceCase = "d1f56f15-f3b7-414c-ade5-91d0b3410737";
        private const string ModificationTitleCaseType = "7a956255-d536-48a6-8476-b1434f44e187";
        private const string ModificationBodyAddTextBegin = "1b3bdec8-ad5d-4ede-99a0-7b96e9f0a1b3";
        private const string ModificationBodyAddTextLast = "6cd2dd80-bd88-4430-b68d-920cd66da0c5";
        private const string ModificationBodyReplaceKeyValue = "ebeafecd-e47c-4563-b321-4c40ce457048";
        private const string ModificationBodyRemoveKeyValue = "d9c01106-4d4e-4536-9c73-99a303e4fd41";
        private const string ModificationSetSender = "18a39fc3-09f4-493c-bf50-872e598e2812";
        private const string ModificationAddToRecipients = "131ba34a-a972-44d1-b746-7c002f6e9947";
        private const string ModificationRemoveFromRecipients = "81b4abe0-81df-45f3-8144-3ca6e9e983c6";
        private const string ModificationAddToCC = "7e80828b-0aef-4265-9bd6-512d230868ea";
        private const string ModificationRemoveFromCC = "7aec8561-6004-4a32-bbd2-a44f9b926e31";
        private const string ModificationAddToBCC = "3069a264-e49d-4f9b-bcca-135f448c8416";
        private const string ModificationRemoveFromBCC = "01424506-2c6e-4ffa-9d1b-b19ca911ef2b";
        private const string ModificationPixelTracking = "96a0f60d-f349-424a-ba8e-0e6990be3a4d";

        /// <summary>
        /// Takes a rule, the converted item and the trace list in RunSingleRule; only its bool
        /// result decides whether the rule's actions run.
        /// </summary>
        private readonly ConditionEngineBusiness engine;
        /// <summary>
        /// Fills a signature template for a sender, given the sender's distinguished name, in the
        /// categorized pass.
        /// </summary>
        public EmailSignatureHelper signatureHelper;
        /// <summary>
        /// Verbose file log for messages from the tracing address. It is replaced with a fresh
        /// FileLogHelper each time messageProcessedCount reaches a multiple of
        /// MaxMessageCountInVerboseMod, and InsertContent also writes its caught errors here.
        /// </summary>
        public FileLogHelper Log;
        private readonly FileLogHelper ErrorLog;
        /// <summary>
        /// Counts traced messages across calls and across both passes, including signed messages
        /// when verbose logging is on. Example: with MaxMessageCountInVerboseMod set to 50, the
        /// 50th, 100th and 150th increments each open a new log file.
        /// </summary>
        private int messageProcessedCount;
        /// <summary>
        /// Marker texts that begin a quoted or forwarded part of an HTML body, passed as separator
        /// rules for the placement below the new message and above the separator. Each entry
        /// carries a behaviorIndex number beside its text.
        /// </summary>
        private List<(string conditionText, int behaviorIndex)> htmlConditions;
        private EventLogHelper eventLogHelper;
        /// <summary>
        /// Trace lines for the current call, joined and written to the event log as one entry when
        /// the call ends.
        /// </summary>
        private List<string> listEventLog;

        /// <summary>
        /// Builds the separator list once per instance. The quote-variant loop only sees entries
        /// present when it runs, so every base marker must be in the list before it.
        /// </summary>
        public TransportBusiness()
        {
            messageProcessedCount = 0;
            engine = new ConditionEngineBusiness();
            signatureHelper = new EmailSignatureHelper();
            Log = new FileLogHelper(PathConstants.TransportAgentLog);
            ErrorLog = new FileLogHelper(PathConstants.TransportAgentErrorLog);
            // Base markers; most are written with double quotes and four with single quotes, and
            // the loop below derives the other quote style for each so either way of writing the
            // attribute matches.
            htmlConditions = new List<(string conditionText, int behaviorIndex)>
            {
                ("<br id=\"lineBreakAtBeginningOfMessage\">", 0),
                ("<br id=\"lineBreakAtBeginningOfSignature\">", 0),
                ("<div style=\"color: rgb(0, 0, 0);\">", 0),
                ("<div id=\"mail-editor-reference-message-container\"", 1),
                ("<hr tabindex=\"-1\" style=\"display:inline-block; width:98%\">", 0),
                ("<hr style=\"display:inline-block;width:98%\" tabindex=\"-1\">", 0),
                ("<div class=\"gmail_quote\">", 0),
                ("<div class=\"x_gmail_extra\">", 0),
                ("<div style='border:none;border-top:solid #E1E1E1 1.0pt;padding:3.0pt 0cm 0cm 0cm'>", 0),
                ("<div style='border:none;border-top:solid #E1E1E1 1.0pt;padding:3.0pt 0in 0in 0in'>", 0),
                ("<div style='border:none;border-top:solid #E1E1E1 1.0pt;padding:3.0pt 0px 0px 0px'>", 0),
                ("<div style='border:none;border-top:solid #E1E1E1 1.0pt;padding:3.0pt 0 0 0'>", 0),
                ("<div style=\"border:none;border-top:solid #B5C4DF 1.0pt;padding:3.0pt 0cm 0cm 0cm\">", 0),
                ("<div id=\"divRplyFwdMsg\"", 0),
                ("<blockquote type=\"cite\">", 0),
                ("</body>", 0)
            };
            // Each base entry yields three texts: itself, the text with every double quote turned
            // single, and the text with every single quote turned double. Example: <div
            // class="gmail_quote"> gives <div class='gmail_quote'> plus two more copies of itself,
            // since it has no single quotes. An entry with no quotes at all, such as </body>,
            // gives three identical copies.
            var listToAdd = new List<(string conditionText, int behaviorIndex)>();
            foreach (var condition in htmlConditions)
            {
                var originalText = condition.conditionText;
                listToAdd.Add((originalText, condition.behaviorIndex));
                // Replace changes every occurrence, so an entry with several quoted attributes is
                // converted as a whole.
                var doubleQuoteToSingleQuoteText = originalText.Replace("\"", "'");
                listToAdd.Add((doubleQuoteToSingleQuoteText, condition.behaviorIndex));
                var singleQuoteToDoubleQuoteText = originalText.Replace("'", "\"");
                listToAdd.Add((singleQuoteToDoubleQuoteText, condition.behaviorIndex));
            }

            // The additions go after the originals, so before Distinct runs every base entry
            // appears at least twice.
            htmlConditions.AddRange(listToAdd);
            // Distinct compares text and behaviorIndex together and keeps the first occurrence, so
            // the sixteen base entries keep their order and each derived variant follows once.
            htmlConditions = htmlConditions.Distinct().ToList();
            // Starts empty so the field is never null; each run method replaces it on entry.
            listEventLog = new List<string>();
        }

        /// <summary>
        /// Submit-stage pass that runs only remote-action functions. It returns false when the
        /// converted item, the mail item or its message is null, and true on every other path,
        /// including signed mail, excluded senders and configurations with no function. Functions
        /// edit the message in place, and a message that already carries the function marker header
        /// has all of them skipped.
        /// </summary>
        public bool RunAllRulesOnSubmit(TransportConvertedItem tci, MailItem mailItem)
        {
            // A new list per call, so lines from an earlier message never reach this entry.
            listEventLog = new List<string>();
            listEventLog.ToAdd(0, "LannoBex transport agent OnSubmit was entered");
            // Null-conditional access lets this line log before the null checks that follow; any
            // missing part is written as empty text.
            listEventLog.ToAdd(0, string.Format("date: {0}, from: {1} messageId:{2}", mailItem?.Message?.Date, tci?.From?.Address, mailItem?.Message?.MessageId));
            // The checks run in this order because each later one dereferences what the earlier
            // one guarded; each failure writes the trace at Warning level and returns false.
            if (tci == null)
            {
                listEventLog.ToAdd(0, "tci is null, return false");
                WriteToEventLog(listEventLog, EventLogEntryType.Warning, SharedConstants.EventId_Warning);
                return false;
            }

            if (mailItem == null)
            {
                listEventLog.ToAdd(0, "mailItem is null, return false");
                WriteToEventLog(listEventLog, EventLogEntryType.Warning, SharedConstants.EventId_Warning);
                return false;
            }

            if (mailItem.Message == null)
            {
                listEventLog.ToAdd(0, "mailItem message is null, return false");
                WriteToEventLog(listEventLog, EventLogEntryType.Warning, SharedConstants.EventId_Warning);
                return false;
            }

            // Verbose tracing writes the subject, body format, charset and the serialized
            // converted item to the file log, but only when the sender equals
            // PipeLineTracingEmailAddress after ToLowerEng on both sides.
            if (SharedMemory.VerboseLogEnabled == 1)
            {
                listEventLog.ToAdd(1, "VerboseLogEnabled is active");
                if (SharedMemory.PipeLineTracingEmailAddress.ToLowerEng() == tci.From.Address.ToLowerEng())
                {
                    listEventLog.ToAdd(1, "PipeLineTracingEmailAddress " + tci.From.Address);
                    messageProcessedCount++;
                    // Example: with the limit 20, the 20th traced message replaces Log before
                    // writing, so its lines open the new file.
                    if (messageProcessedCount % SharedMemory.MaxMessageCountInVerboseMod == 0)
                    {
                        Log = new FileLogHelper(PathConstants.TransportAgentLog);
                        listEventLog.ToAdd(1, $"\t\tMaxMessageCountInVerboseMod {SharedMemory.MaxMessageCountInVerboseMod}, new log file created");
                    }

                    Log.WriteLog("== from OnSubmit ==");
                    Log.WriteLog("== Subject ==");
                    Log.WriteLog(tci.Subject);

                    Log.WriteLog("== Body Type ==");
                    Log.WriteLog(Convert.ToString(mailItem.Message?.Body?.BodyFormat));

                    Log.WriteLog("== Body Charset ==");
                    Log.WriteLog(Convert.ToString(mailItem.Message?.Body?.CharsetName));

                    Log.WriteLog("== TCI ==");
                    Log.WriteLog(Singleton<JsonHelper>.Instance.SerializeObject(tci, false));

                    Log.WriteLog("=========");
                    listEventLog.ToAdd(1, "VerboseLog finished");
                }
            }

            // Changing the body of signed or encrypted mail would break its signature or its
            // encrypted content, so such a message only gets the processed-by header and the
            // method returns true without running any rule.
            if (IsSignedMail(mailItem))
            {
                listEventLog.ToAdd(1, "SignedMail: " + mailItem.Message.MessageId);
                if (SharedMemory.VerboseLogEnabled == 1)
                {
                    messageProcessedCount++;
                    if (messageProcessedCount % SharedMemory.MaxMessageCountInVerboseMod == 0)
                    {
                        Log = new FileLogHelper(PathConstants.TransportAgentLog);
                        listEventLog.ToAdd(1, $"MaxMessageCountInVerboseMod {SharedMemory.MaxMessageCountInVerboseMod}, new log file created");
                    }

                    Log.WriteLog("Secure Mail detected: " + mailItem.Message.MessageId + " is secure mail");
                }

                var pHeader = new TextHeader("X-ProcessedBy-LannoBex", "true");
                mailItem.AddHeader(pHeader);
                listEventLog.ToAdd(0, "LannoBex header added");
                listEventLog.ToAdd(1, "end of OnSubmit");
                // The trace is written at Warning level on this path, with the shared warning
                // event id.
                WriteToEventLog(listEventLog, EventLogEntryType.Warning, SharedConstants.EventId_Warning);
                return true;
            }

            // GetCachedAllContainerModel does not hand back null: on a failed load it caches and
            // returns an empty model.
            var config = GetCachedAllContainerModel();
            var functionFound = false;
            // The pre-scan stops at the first rule holding a remote action; it does not check
            // whether that rule is enabled or would match.
            foreach (var rule in config.Rules)
            {
                if (rule.Actions.Count(x => x.ActionType == ActionTypeEnum.RemoteAction) > 0)
                {
                    functionFound = true;
                    break;
                }
            }

            // With no remote action in any rule there is nothing for this pass to do, so it
            // returns before loading catalogs or reading the encoding.
            if (!functionFound)
            {
                listEventLog.ToAdd(0, "Not found any function on rules, return OnSubmit");
                WriteToEventLog(listEventLog, EventLogEntryType.Information);
                return true;
            }

            var turkeyCultureInfo = CultureInfo.GetCultureInfo("tr-TR");
            // Their return values are not kept here; on a miss each call loads the signature or
            // disclaimer catalog into shared memory under the same key the categorized pass reads.
            GetCachedLoadCatalog(ActionTypeEnum.Signature);
            GetCachedLoadCatalog(ActionTypeEnum.Disclaimer);
            // Function parameters catalog; each remote action finds its entry by matching its
            // ActionGuid with an entry's RowGuid.
            var conditionResults = GetCachedFunctionsCatalog();

            // Only internal senders are checked against the exclusion list; external senders
            // always go on to the rules.
            if (tci.From.IsInternal)
            {
                // One entry per non-blank line of the exclusion file, cached under the file name.
                var excludeSenders = GetCachedExludeSenders(PathConstants.NCExludeSendersJson);
                var goForward = true;
                var addressWithDomain = tci.From.Address.ToLowerInvariant();
                foreach (var excludeSender in excludeSenders)
                {
                    // Prefix match after lowercasing both sides. Example: the entry noreply
                    // excludes any address starting with those letters, longer local parts such as
                    // noreply2 included. The loop keeps going after a match, which does not change
                    // the outcome.
                    if (addressWithDomain.StartsWith(excludeSender.ToLowerInvariant()))
                    {
                        goForward = false;
                    }
                }

                // An excluded sender leaves with true before any rule runs and without writing the
                // trace to the event log.
                if (!goForward)
                {
                    return true;
                }
            }

            // Name of the marker header written at the end when a function ran; its presence on
            // arrival disables every function below.
            var functionHeaderKey = "X-LannoBex-Function";

            // Holds true when no header name starts with X-LannoBex-Function, meaning no function
            // has run on this message yet. Functions run only while it is true, so a message that
            // already carries the header is not modified a second time.
            var functionHeaderMissing = tci.Headers.FirstOrDefault(x => x.Name.ToLowerEng().StartsWith(functionHeaderKey.ToLowerEng())) == null;
            // Incremented before the catalog lookup, so a remote action whose parameters are
            // missing still counts and still causes the marker header to be added.
            var functionActionCount = 0;
            // Resolved once from the Content-Type header; every body write in the loop uses it,
            // even after an earlier write has changed the body.
            var encoding = GetEncodingFromMIME(mailItem);
            listEventLog.ToAdd(0, "Checking for rules...");
            // Rules run in the order config.Rules holds them; the rule options decide after each
            // one whether to go on or stop.
            foreach (var rule in config.Rules)
            {
                listEventLog.ToAdd(1, $"Rule #{rule.OrderNum} '{rule.General.RuleName}' in progress...");
                // A disabled rule is skipped without consulting its go-on or stop options.
                if (rule.General.IsEnableRule == false)
                {
                    listEventLog.ToAdd(1, "'" + rule.General.RuleName + "' disabled, passed");
                    continue;
                }

                // The time range test uses local time and includes both ends. Example: a range
                // ending at 18:00 still matches at exactly 18:00:00 and no longer matches one tick
                // later.
                if (rule.Options.IsTimeRangeType == true)
                {
                    listEventLog.ToAdd(1, "Options IsTimeRangeType is true");
                    var dateTimeNow = DateTime.Now;
                    if (dateTimeNow >= rule.Options.TimeRange.StartDate && dateTimeNow <= rule.Options.TimeRange.EndDate)
                    {
                        listEventLog.ToAdd(1, $"Rule #{rule.OrderNum} '{rule.General.RuleName}' timeRange: {rule.Options.TimeRange.StartDate} - {rule.Options.TimeRange.EndDate} is match");
                    }
                    else
                    {
                        listEventLog.ToAdd(1, $"{rule.General.RuleName} timeRange: {rule.Options.TimeRange.StartDate} - {rule.Options.TimeRange.EndDate} is not match");
                        // Outside the range, IsNotAppliedType true moves on to the next rule,
                        // while false stops the whole rule loop, so no later rule is evaluated.
                        if (rule.Options.IsNotAppliedType == true)
                        {
                            continue;
                        }
                        else
                        {
                            listEventLog.ToAdd(1, $"Rule #{rule.OrderNum} '{rule.General.RuleName}' options IsNotAppliedType is  false, break from Time Range.");
                            break;
                        }
                    }
                }

                listEventLog.ToAdd(1, $"Running rule #{rule.OrderNum} '{rule.General.RuleName}'...");
                // The engine result alone decides whether the rule's actions run.
                var result = engine.RunSingleRule(rule, tci, listEventLog);
                listEventLog.ToAdd(1, $"Result is '{result}'");
                // A matching rule runs its actions; a non-matching rule goes straight to the go-on
                // or stop decision below.
                if (result)
                {
                    // Actions run in the order the rule lists them, and each one sees the message
                    // as the previous one left it.
                    foreach (var action in rule.Actions)
                    {
                        listEventLog.ToAdd(2, $"actionType:{action.ActionType} actionName:'{action.DisplayName}' in progress..");
                        // Only remote actions are acted on in this pass; signature and disclaimer
                        // actions are left for the categorized pass.
                        if (action.ActionType == ActionTypeEnum.RemoteAction)
                        {
                            // functionHeaderMissing stays fixed for the whole call, because the
                            // marker header is only added after the loop, so a later rule in this
                            // same pass can still run functions.
                            if (functionHeaderMissing == true)
                            {
                                listEventLog.ToAdd(2, "Same server is avaiable for mail header");
                                functionActionCount++;
                                // FirstOrDefault takes the first catalog entry with a matching
                                // RowGuid; a missing entry skips just this action.
                                var functionCondition = conditionResults.FirstOrDefault(x => x.RowGuid == action.ActionGuid);
                                if (functionCondition == null)
                                {
                                    listEventLog.ToAdd(2, $"{action.ActionGuid} not found, continue");
                                    continue;
                                }

                                // Every case ends in continue, and since the switch sits inside a
                                // foreach, continue moves to the next action rather than only
                                // leaving the switch. The operator text must equal one of the
                                // constants exactly, case included.
                                switch (functionCondition.OperatorType.ToString())
                                {
                                    case ModificationIfStartsWith:
                                        // functionCondition.Value holds the parameters as JSON; a
                                        // null result skips the action, while a parameter object
                                        // whose Value is null still runs and adds nothing, since
                                        // string concatenation treats null as empty.
                                        var parametersOfAddToBeginning = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(functionCondition.Value);
                                        if (parametersOfAddToBeginning == null)
                                        {
                                            listEventLog.ToAdd(2, "Subject value is  empty, continue");
                                            continue;
                                        }

                                        // Example: subject Quarterly report with value [EXT] and a
                                        // trailing space becomes [EXT] Quarterly report. The value
                                        // is added each time a matching function runs, so two
                                        // rules carrying this function add it twice.
                                        mailItem.Message.Subject = parametersOfAddToBeginning.Value + mailItem.Message.Subject;
                                        listEventLog.ToAdd(2, "subject '" + parametersOfAddToBeginning.Value + "' added to beginning");
                                        continue;

                                    case ModificationIfEndsWith:
                                        var parametersOfAddToEnd = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(functionCondition.Value);
                                        if (parametersOfAddToEnd == null)
                                        {
                                            listEventLog.ToAdd(2, "subject value is empty, continue");
                                            continue;
                                        }

                                        // Example: subject Invoice with value -2 gives Invoice-2;
                                        // nothing is placed between the two, so any space must be
                                        // part of the value.
                                        mailItem.Message.Subject = mailItem.Message.Subject + parametersOfAddToEnd.Value;
                                        listEventLog.ToAdd(1, "subject '" + parametersOfAddToEnd.Value + "' added to end");
                                        continue;

                                    case ModificationRemoveStartsWith:
                                        var parametersOfRemoveFromBeginning = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(functionCondition.Value);
                                        if (parametersOfRemoveFromBeginning == null)
                                        {
                                            listEventLog.ToAdd(2, "subject value is empty, continue");
                                            continue;
                                        }

                                        mailItem.Message.Subject = mailItem.Message.Subject.CropStart(parametersOfRemoveFromBeginning.Value);
                                        listEventLog.ToAdd(1, "subject '" + parametersOfRemoveFromBeginning.Value + "' removed from the start");
                                        continue;

                                    case ModificationRemoveEndsWith:
                                        var parametersOfRemoveFromEnd = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(functionCondition.Value);
                                        if (parametersOfRemoveFromEnd == null)
                                        {
                                            listEventLog.ToAdd(2, "subject value is empty, continue");
                                            continue;
                                        }

                                        mailItem.Message.Subject = mailItem.Message.Subject.CropEnd(parametersOfRemoveFromEnd.Value);
                                        listEventLog.ToAdd(1, "subject '" + parametersOfRemoveFromEnd.Value + "' removed from the end");
                                        continue;

                                    case ModificationReplaceKeyValueWith:
                                        var parametersOfReplaceKeyValueWith = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedKeyValueDto>(functionCondition.Value);
                                        if (parametersOfReplaceKeyValueWith == null)
                                        {
                                            listEventLog.ToAdd(2, "subject value is empty");
                                            continue;
                                        }
                                        // Key is a regular expression, not plain text, matched
                                        // without regard to case, and Value is a replacement
                                        // pattern in which $1 and similar refer to groups.
                                        // Example: subject RE: Budget with key ^re:\s* and value
                                        // Reply: becomes Reply:Budget. An invalid pattern makes
                                        // Regex.Replace throw ArgumentException, which this method
                                        // does not catch.
                                        var replacedSubject = Regex.Replace(mailItem.Message.Subject, parametersOfReplaceKeyValueWith.Key, parametersOfReplaceKeyValueWith.Value, RegexOptions.IgnoreCase);
                                        mailItem.Message.Subject = replacedSubject;
                                        listEventLog.ToAdd(2, "subject '" + parametersOfReplaceKeyValueWith.Key + "' replaced with '" + parametersOfReplaceKeyValueWith.Value + "'");
                                        continue;

                                    case ModificationRemoveKeyValue:
                                        var parametersOfRemoveKeyValue = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedKeyValueDto>(functionCondition.Value);
                                        if (parametersOfRemoveKeyValue == null)
                                        {
                                            listEventLog.ToAdd(2, "subject value is empty, continue");
                                            continue;
                                        }
                                        // Same matching as the replace case with an empty
                                        // replacement, so every match is removed. Example: key
                                        // \[ext\]\s* removes [EXT] and the space after it wherever
                                        // it appears.
                                        var removedSubject = Regex.Replace(mailItem.Message.Subject, parametersOfRemoveKeyValue.Key, "", RegexOptions.IgnoreCase);
                                        mailItem.Message.Subject = removedSubject;
                                        listEventLog.ToAdd(2, "subject '" + parametersOfRemoveKeyValue.Key + "' removed");
                                        continue;

                                    case ModificationToUpperCase:
                                        // Example: istanbul becomes İSTANBUL under tr-TR, where
                                        // the invariant culture would give ISTANBUL.
                                        mailItem.Message.Subject = mailItem.Message.Subject.ToUpper(turkeyCultureInfo);
                                        listEventLog.ToAdd(2, "Subject converted to uppercase");
                                        continue;

                                    case ModificationToLowerCase:
                                        mailItem.Message.Subject = mailItem.Message.Subject.ToLower(turkeyCultureInfo);
                                        listEventLog.ToAdd(2, "Subject converted to lowercase");
                                        continue;

                                    case ModificationSentenceCase:
                                        var sentenceCaseSubject = mailItem.Message.Subject;
                                        if (sentenceCaseSubject.IsNullOrEmpty())
                                        {
                                            listEventLog.ToAdd(2, "Subject is empty, continue");
                                            continue;
                                        }
                                        // Only the first character is raised and the rest lowered.
                                        // Example: hELLO WORLD becomes Hello world; a
                                        // one-character subject skips the lowering step.
                                        var sentenceCaseResult = char.ToUpper(sentenceCaseSubject[0], turkeyCultureInfo).ToString();
                                        if (sentenceCaseSubject.Length > 1)
                                        {
                                            sentenceCaseResult += turkeyCultureInfo.TextInfo.ToLower(sentenceCaseSubject.Substring(1));
                                        }

                                        mailItem.Message.Subject = sentenceCaseResult;
                                        listEventLog.ToAdd(2, "Subject converted to Sentence Case");
                                        continue;

                                    case ModificationTitleCaseType:
                                        var titleCaseSubject = mailItem.Message.Subject;
                                        if (titleCaseSubject.IsNullOrEmpty())
                                        {
                                            listEventLog.ToAdd(2, "Subject is empty , continue");
                                            continue;
                                        }
                                        // ToTitleCase leaves words written entirely in upper case
                                        // as they are, so the subject is lowered first. Example:
                                        // ANNUAL REPORT becomes Annual Report; without the
                                        // lowering it would stay ANNUAL REPORT.
                                        mailItem.Message.Subject = turkeyCultureInfo.TextInfo.ToTitleCase(turkeyCultureInfo.TextInfo.ToLower(titleCaseSubject));
                                        listEventLog.ToAdd(2, "Subject converted to Title Case");
                                        continue;

                                    case ModificationBodyAddTextBegin:
                                        // The parameter Value is text or markup placed in front of
                                        // the body.
                                        var parametersOfAddTextBegin = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(functionCondition.Value);
                                        if (parametersOfAddTextBegin == null)
                                        {
                                            listEventLog.ToAdd(2, "body value is empty, continue");
                                            continue;
                                        }
                                        // Every body function builds from the current body, so
                                        // when two body functions (or one and the tracking pixel)
                                        // run in one pass, the later write starts from the result
                                        // of the earlier one.
                                        var htmlWithBodyAdded = parametersOfAddTextBegin.Value + ToReadableBody(mailItem.Message.Body);
                                        // The combined text is the raw stored content with the
                                        // value in front, so for an HTML body the value sits
                                        // before the opening html tag. ModifyContent then converts
                                        // it to the body's own format and writes it back.
                                        ModifyContent(encoding, rule, mailItem, htmlWithBodyAdded);
                                        listEventLog.ToAdd(2, "Body '" + parametersOfAddTextBegin.Value + "' added to begining");
                                        continue;

                                    case ModificationBodyAddTextLast:
                                        var parametersOfAddTextLast = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(functionCondition.Value);
                                        if (parametersOfAddTextLast == null)
                                        {
                                            listEventLog.ToAdd(1, "Body value is empty, continue");
                                            continue;
                                        }
                                        // For an HTML body the value lands after the closing html
                                        // tag, at the very end of the raw content.
                                        var htmlWithBodyAppended = ToReadableBody(mailItem.Message.Body) + parametersOfAddTextLast.Value;
                                        ModifyContent(encoding, rule, mailItem, htmlWithBodyAppended);
                                        listEventLog.ToAdd(2, "Body '" + parametersOfAddTextLast.Value + "' added to end");
                                        continue;

                                    case ModificationBodyReplaceKeyValue:
                                        var parametersOfBodyReplaceKeyValue = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedKeyValueDto>(functionCondition.Value);
                                        if (parametersOfBodyReplaceKeyValue == null)
                                        {
                                            listEventLog.ToAdd(1, "Body value is empty, continue");
                                            continue;
                                        }
                                        // The pattern runs over the raw body, markup included, so
                                        // a key can match inside tags and attribute values as well
                                        // as visible text.
                                        var htmlWithBodyReplaced = Regex.Replace(ToReadableBody(mailItem.Message.Body), parametersOfBodyReplaceKeyValue.Key, parametersOfBodyReplaceKeyValue.Value, RegexOptions.IgnoreCase);
                                        ModifyContent(encoding, rule, mailItem, htmlWithBodyReplaced);
                                        listEventLog.ToAdd(2, "Body '" + parametersOfBodyReplaceKeyValue.Key + "' replaced with '" + parametersOfBodyReplaceKeyValue.Value + "'");
                                        continue;

                                    case ModificationBodyRemoveKeyValue:
                                        var parametersOfBodyRemoveKeyValue = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedKeyValueDto>(functionCondition.Value);
                                        if (parametersOfBodyRemoveKeyValue == null)
                                        {
                                            listEventLog.ToAdd(2, "Body value is empty, continue");
                                            continue;
                                        }
                                        var htmlWithBodyRemoved = Regex.Replace(ToReadableBody(mailItem.Message.Body), parametersOfBodyRemoveKeyValue.Key, "", RegexOptions.IgnoreCase);
                                        ModifyContent(encoding, rule, mailItem, htmlWithBodyRemoved);
                                        listEventLog.ToAdd(2, "Body '" + parametersOfBodyRemoveKeyValue.Key + "' removed");
                                        continue;

                                    case ModificationSetSender:
                                        var parametersOfSetSender = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(functionCondition.Value);
                                        if (parametersOfSetSender == null)
                                        {
                                            continue;
                                        }

                                        // A parameter object whose Value is empty is skipped with
                                        // a trace line; a null parameter object is skipped without
                                        // one.
                                        if (parametersOfSetSender.Value.IsNullOrEmpty())
                                        {
                                            listEventLog.ToAdd(2, "sender routing value is empty, continue");
                                            continue;
                                        }

                                        // Only a value that passes IsValidEmail changes the
                                        // envelope sender held in mailItem.FromAddress; the
                                        // message's From header is not touched here.
                                        if (parametersOfSetSender.Value.IsValidEmail())
                                        {
                                            mailItem.FromAddress = new RoutingAddress(parametersOfSetSender.Value);
                                        }

                                        listEventLog.ToAdd(2, "Sender changed to '" + parametersOfSetSender.Value + "'");
                                        continue;

                                    case ModificationAddToRecipients:
                                        var parametersOfAddToRecipients = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(functionCondition.Value);
                                        if (parametersOfAddToRecipients == null)
                                        {
                                            continue;
                                        }

                                        if (parametersOfAddToRecipients.Value.IsNullOrEmpty())
                                        {
                                            listEventLog.ToAdd(2, "recipient value is empty, continue");
                                            continue;
                                        }

                                        // The value is a comma-separated list; each trimmed entry
                                        // that passes IsValidEmail becomes an envelope recipient,
                                        // and other entries are dropped without a trace line. The
                                        // To header is left as it was, so no header names the
                                        // added recipient.
                                        var recipientAddsTrimArray = parametersOfAddToRecipients.Value.Split(',').TrimArray();
                                        foreach (var recipientAdd in recipientAddsTrimArray)
                                        {
                                            if (recipientAdd.IsValidEmail())
                                            {
                                                var routingAddress = new RoutingAddress(recipientAdd);
                                                mailItem.Recipients.Add(routingAddress);
                                            }
                                        }

                                        // The trace lists every entry from the value, valid or
                                        // not.
                                        var finalRecipientsAdds = string.Join(",", recipientAddsTrimArray);
                                        listEventLog.ToAdd(2, "added to recipients '" + finalRecipientsAdds + "'");
                                        continue;

                                    case ModificationRemoveFromRecipients:
                                        var parametersOfRemoveToRecipients = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(functionCondition.Value);
                                        if (parametersOfRemoveToRecipients == null)
                                        {
                                            continue;
                                        }

                                        if (parametersOfRemoveToRecipients.Value.IsNullOrEmpty())
                                        {
                                            listEventLog.ToAdd(2, "recipient value is empty, continue");
                                            continue;
                                        }

                                        var recipientRemovesTrimArray = parametersOfRemoveToRecipients.Value.Split(',').TrimArray();
                                        // Walks the envelope recipients from the end so a removal
                                        // does not shift the indexes still to visit. Each address
                                        // is compared, ignoring case, with every entry in the
                                        // list.
                                        for (int i = mailItem.Recipients.Count - 1; i >= 0; i--)
                                        {
                                            var recipient = mailItem.Recipients[i].Address;
                                            for (int j = 0; j < recipientRemovesTrimArray.Count(); j++)
                                            {
                                                if (recipient.ToString().Equals(recipientRemovesTrimArray[j], StringComparison.OrdinalIgnoreCase))
                                                {
                                                    mailItem.Recipients.Remove(recipient);
                                                }
                                            }
                                        }
                                        var finalRecipientsRemoves = string.Join(",", recipientRemovesTrimArray);
                                        listEventLog.ToAdd(2, "was removed from recipients '" + finalRecipientsRemoves + "'");
                                        continue;

                                    case ModificationAddToCC:
                                        var parametersOfAddToCC = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(functionCondition.Value);
                                        // A null parameter object or an empty value skips the
                                        // action without a trace line.
                                        if (parametersOfAddToCC == null || parametersOfAddToCC.Value.IsNullOrEmpty())
                                        {
                                            continue;
                                        }

                                        var recipientCCTrimArray = parametersOfAddToCC.Value.Split(',').TrimArray();
                                        // Header edits need the MIME document; without it the
                                        // action is skipped after the list is split.
                                        if (mailItem?.Message?.MimeDocument == null)
                                        {
                                            continue;
                                        }

                                        listEventLog.ToAdd(1, "Cc function entered (add)");
                                        // The root part's headers are the top-level message
                                        // headers.
                                        var headers = mailItem.Message.MimeDocument.RootPart.Headers;
                                        var existingRecipients = new List<string>();
                                        // Collects the addresses already in the Cc header by
                                        // walking its child nodes in order, first child then each
                                        // next sibling, reading each as a MimeRecipient.
                                        var ccHeader = headers.FindFirst(HeaderId.Cc);
                                        if (ccHeader != null)
                                        {
                                            // A Cc header with no parsed child node leaves the
                                            // existing list empty.
                                            var ccRecipient = ccHeader.FirstChild;
                                            if (ccRecipient != null)
                                            {
                                                var emailAddress = ((MimeRecipient)ccRecipient).Email;
                                                existingRecipients.Add(emailAddress);
                                                while (ccRecipient.NextSibling != null)
                                                {
                                                    ccRecipient = ccRecipient.NextSibling;
                                                    emailAddress = ((MimeRecipient)ccRecipient).Email;
                                                    existingRecipients.Add(emailAddress);
                                                }
                                            }
                                        }

                                        // The old Cc header is dropped and rebuilt from the
                                        // existing addresses followed by the new entries. Example:
                                        // Cc holding a and b with value c, d gives one header
                                        // listing a, b, c, d. New entries go into the header as
                                        // typed, without the IsValidEmail check applied to the
                                        // envelope below.
                                        headers.RemoveAll(HeaderId.Cc);
                                        existingRecipients.AddRange(recipientCCTrimArray);
                                        // One Cc header holds every address (AddHeader adds
                                        // only a header not yet present). IdnMapping turns
                                        // non-ASCII labels into their ASCII (punycode) form,
                                        // because AsciiTextHeader takes ASCII only.
                                        var ccAddress = new AsciiTextHeader("Cc", string.Join(", ", existingRecipients.Select(x => new IdnMapping().GetAscii(x))));
                                        mailItem.AddHeader(ccAddress);

                                        // The value is split again for the envelope step; each
                                        // valid entry is added to the envelope recipients so the
                                        // new Cc addresses receive the message.
                                        recipientCCTrimArray = parametersOfAddToCC.Value.Split(',').TrimArray();
                                        foreach (var recipient in recipientCCTrimArray)
                                        {
                                            if (recipient.IsValidEmail())
                                            {
                                                var routingAddress = new RoutingAddress(recipient);
                                                mailItem.Recipients.Add(routingAddress);
                                            }
                                        }

                                        var finalRecipients = string.Join(",", recipientCCTrimArray);
                                        // Refreshing tci.Headers lets conditions of later rules in
                                        // this pass see the new Cc header.
                                        tci.Headers = mailItem.GetHeaders();

                                        listEventLog.ToAdd(2, "'" + finalRecipients + "' added to Cc.");
                                        continue;

                                    case ModificationRemoveFromCC:
                                        var parametersOfRemoveFromCC = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(functionCondition.Value);
                                        if (parametersOfRemoveFromCC == null || parametersOfRemoveFromCC.Value.IsNullOrEmpty())
                                        {
                                            continue;
                                        }

                                        var recipientCCTrimArrayRemove = parametersOfRemoveFromCC.Value.Split(',').TrimArray();
                                        if (mailItem?.Message?.MimeDocument == null)
                                        {
                                            continue;
                                        }

                                        listEventLog.ToAdd(1, "Cc function entered (remove)");
                                        // Removal works on the raw header value, split on commas
                                        // and trimmed, rather than on parsed recipient nodes.
                                        var headersRemove = mailItem.Message.MimeDocument.RootPart.Headers;
                                        var existingCCRecipientsRemove = string.Empty;
                                        var ccHeaderRemove = headersRemove.FindFirst("Cc");
                                        if (ccHeaderRemove != null)
                                        {
                                            existingCCRecipientsRemove = ccHeaderRemove.Value;
                                        }

                                        // Each piece is compared as whole text, so a piece written
                                        // with a display name matches only an entry written the
                                        // same way. A missing or empty Cc header gives an empty
                                        // list.
                                        List<string> existingRecipientsList = existingCCRecipientsRemove.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                            .Select(addr => addr.Trim())
                                            .ToList();

                                        // Only entries that pass IsValidEmail are processed; the
                                        // rest leave both the header and the envelope alone.
                                        foreach (var item in recipientCCTrimArrayRemove)
                                        {
                                            if (item.IsValidEmail())
                                            {
                                                // The header is rewritten after each valid address,
                                                // so the final header reflects all removals. If no
                                                // address is valid, the header is left as it was.
                                                // The envelope recipient is removed as well, since
                                                // delivery comes from the envelope.
                                                existingRecipientsList.RemoveAll(addr => addr.Equals(item, StringComparison.OrdinalIgnoreCase));
                                                // Example: header a, b, c with value b gives a, c.
                                                // When the last address is removed, a Cc header with
                                                // empty text is still written.
                                                var updatedCcHeader = string.Join(", ", existingRecipientsList);
                                                headersRemove.RemoveAll("Cc");
                                                var newCcHeader = new TextHeader("Cc", updatedCcHeader);
                                                mailItem.AddHeader(newCcHeader);
                                                // ToList takes a snapshot first, so removing from
                                                // Recipients does not change the sequence being
                                                // enumerated; every envelope recipient equal to the
                                                // entry, ignoring case, is removed.
                                                foreach (var envelopeRecipient in mailItem.Recipients.Where(x => x.Address.ToString().Equals(item, StringComparison.OrdinalIgnoreCase)).ToList())
                                                {
                                                    mailItem.Recipients.Remove(envelopeRecipient.Address);
                                                }
                                            }
                                        }

                                        // Later rules' conditions see the reduced Cc header.
                                        tci.Headers = mailItem.GetHeaders();

                                        var finalRemoveFromCCRecipients = string.Join(",", recipientCCTrimArrayRemove);
                                        listEventLog.ToAdd(2, "'" + finalRemoveFromCCRecipients + "' removed from Cc");
                                        continue;

                                    case ModificationAddToBCC:
                                        var parametersOfAddToBCC = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(functionCondition.Value);
                                        // Bcc handling repeats the Cc steps with the Bcc header; a
                                        // null parameter object or empty value skips silently.
                                        if (parametersOfAddToBCC == null || parametersOfAddToBCC.Value.IsNullOrEmpty())
                                        {
                                            continue;
                                        }

                                        var recipientBCCTrimArray = parametersOfAddToBCC.Value.Split(',').TrimArray();
                                        if (mailItem?.Message?.MimeDocument == null)
                                        {
                                            continue;
                                        }

                                        listEventLog.ToAdd(1, "Bcc functions entered (add)");
                                        var headersBcc = mailItem.Message.MimeDocument.RootPart.Headers;
                                        var existingBccRecipients = new List<string>();
                                        // Existing Bcc addresses are read from the parsed child
                                        // nodes in document order.
                                        var bccHeader = headersBcc.FindFirst(HeaderId.Bcc);
                                        if (bccHeader != null)
                                        {
                                            var bccRecipient = bccHeader.FirstChild;
                                            if (bccRecipient != null)
                                            {
                                                var emailAddress = ((MimeRecipient)bccRecipient).Email;
                                                existingBccRecipients.Add(emailAddress);
                                                while (bccRecipient.NextSibling != null)
                                                {
                                                    bccRecipient = bccRecipient.NextSibling;
                                                    emailAddress = ((MimeRecipient)bccRecipient).Email;
                                                    existingBccRecipients.Add(emailAddress);
                                                }
                                            }
                                        }

                                        // Example: Bcc holding x with value y gives one Bcc header
                                        // listing x, y, each address passed through
                                        // IdnMapping.GetAscii as in the Cc case.
                                        headersBcc.RemoveAll(HeaderId.Bcc);
                                        existingBccRecipients.AddRange(recipientBCCTrimArray);
                                        var bccAddress = new AsciiTextHeader("Bcc", string.Join(", ", existingBccRecipients.Select(x => new IdnMapping().GetAscii(x))));
                                        mailItem.AddHeader(bccAddress);

                                        // Valid entries join the envelope so the blind copies are
                                        // delivered.
                                        recipientBCCTrimArray = parametersOfAddToBCC.Value.Split(',').TrimArray();
                                        foreach (var recipient in recipientBCCTrimArray)
                                        {
                                            if (recipient.IsValidEmail())
                                            {
                                                var routingAddress = new RoutingAddress(recipient);
                                                mailItem.Recipients.Add(routingAddress);
                                            }
                                        }

                                        // Refreshed so later rules in this pass see the new Bcc
                                        // header.
                                        tci.Headers = mailItem.GetHeaders();

                                        var finalBCCRecipients = string.Join(",", recipientBCCTrimArray);
                                        listEventLog.ToAdd(2, "'" + finalBCCRecipients + "' added to Bcc.");
                                        continue;

                                    case ModificationRemoveFromBCC:
                                        var parametersOfRemoveFromBCC = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(functionCondition.Value);
                                        if (parametersOfRemoveFromBCC == null || parametersOfRemoveFromBCC.Value.IsNullOrEmpty())
                                        {
                                            continue;
                                        }

                                        var recipientBCCTrimArrayRemove = parametersOfRemoveFromBCC.Value.Split(',').TrimArray();
                                        if (mailItem?.Message?.MimeDocument == null)
                                        {
                                            continue;
                                        }

                                        listEventLog.ToAdd(1, "Bcc function entered (remove)");
                                        var headersRemoveBcc = mailItem.Message.MimeDocument.RootPart.Headers;
                                        var existingBCCRecipientsRemove = string.Empty;
                                        // Bcc removal reads the raw header value and compares
                                        // whole trimmed pieces, ignoring case, just as the Cc
                                        // removal does.
                                        var bccHeaderRemove = headersRemoveBcc.FindFirst(HeaderId.Bcc);
                                        if (bccHeaderRemove != null)
                                        {
                                            existingBCCRecipientsRemove = bccHeaderRemove.Value;
                                        }

                                        List<string> existingBccRecipientsList = existingBCCRecipientsRemove.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                            .Select(addr => addr.Trim())
                                            .ToList();

                                        foreach (var item in recipientBCCTrimArrayRemove)
                                        {
                                            // For each valid entry the header is rewritten with
                                            // what remains, and matching envelope recipients are
                                            // removed from a snapshot list.
                                            if (item.IsValidEmail())
                                            {
                                                existingBccRecipientsList.RemoveAll(addr => addr.Equals(item, StringComparison.OrdinalIgnoreCase));
                                                var updatedBccHeader = string.Join(", ", existingBccRecipientsList);
                                                headersRemoveBcc.RemoveAll("Bcc");
                                                var newBccHeader = new TextHeader("Bcc", updatedBccHeader);
                                                mailItem.AddHeader(newBccHeader);
                                                foreach (var envelopeRecipient in mailItem.Recipients.Where(x => x.Address.ToString().Equals(item, StringComparison.OrdinalIgnoreCase)).ToList())
                                                {
                                                    mailItem.Recipients.Remove(envelopeRecipient.Address);
                                                }
                                            }
                                        }

                                        // Later rules' conditions see the reduced Bcc header.
                                        tci.Headers = mailItem.GetHeaders();

                                        var finalRemoveFromBCCRecipients = string.Join(",", recipientBCCTrimArrayRemove);
                                        listEventLog.ToAdd(2, "'" + finalRemoveFromBCCRecipients + "' removed from Bcc");
                                        continue;

                                    // Adds a hidden one-pixel image whose URL carries the
                                    // recipients, tenant, parameter key, timestamp, subject,
                                    // message id, a fresh GUID and a keyed hash. Nothing is
                                    // inserted when settings are missing, the URL is too long, or
                                    // the body has no closing body tag.
                                    case ModificationPixelTracking:
                                        listEventLog.ToAdd(2, "PT case active");
                                        var ptRecipients = mailItem.Recipients;
                                        // Skips messages with no envelope recipients.
                                        if (ptRecipients?.Count == 0)
                                        {
                                            listEventLog.ToAdd(2, "Recipients count is zero, continue");
                                            continue;
                                        }
                                        // Key becomes the da parameter, and Value, when not empty,
                                        // is used as the recipient list as given.
                                        var parametersOfModificationPixelTracking = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedKeyValueDto>(functionCondition.Value);
                                        if (parametersOfModificationPixelTracking == null)
                                        {
                                            listEventLog.ToAdd(2, "PixelTracking is empty, continue");
                                            continue;
                                        }
                                        // Both the tracking URL and the tenant GUID must be
                                        // configured; either one missing skips the action.
                                        if (SharedMemory.AppSettings.PixelTrackingUrl.IsNullOrEmpty())
                                        {
                                            listEventLog.ToAdd(2, "PixelTracking url is empty, continue");
                                            continue;
                                        }
                                        if (SharedMemory.AppSettings.PixelTrackingTenantGuid.IsNullOrEmpty())
                                        {
                                            listEventLog.ToAdd(2, "PixelTracking tenantGuid is empty, continue");
                                            continue;
                                        }

                                        var trackUrl = SharedMemory.AppSettings.PixelTrackingUrl;
                                        // tempGuid holds the parameter Key as text; it is sent as
                                        // da and is part of the hash input.
                                        var tempGuid = parametersOfModificationPixelTracking.Key;
                                        var tenantGuid = SharedMemory.AppSettings.PixelTrackingTenantGuid;
                                        var messageId = mailItem.Message?.MessageId;
                                        // A new GUID per insertion, so two insertions into the
                                        // same message produce different URLs and hashes.
                                        var pixelTrackingGuid = Guid.NewGuid();
                                        var toAddresses = parametersOfModificationPixelTracking.Value;
                                        // The timestamp is local time serialized by JsonHelper,
                                        // then URL-encoded below.
                                        var timestamp = Singleton<JsonHelper>.Instance.SerializeObject(DateTime.Now, false);
                                        var subject = mailItem.Message?.Subject;
                                        // With no explicit list, the recipients are gathered from
                                        // the envelope.
                                        if (toAddresses.IsNullOrEmpty())
                                        {
                                            // The URL is seen by every recipient, so the blind
                                            // copies named in the Bcc header are left out.
                                            var bccAddresses = new List<string>();
                                            // Walks the Bcc header's child nodes as a linked list;
                                            // a missing MIME document or Bcc header leaves the
                                            // list empty.
                                            for (var bccRecipient = mailItem.Message.MimeDocument?.RootPart.Headers.FindFirst(HeaderId.Bcc)?.FirstChild; bccRecipient != null; bccRecipient = bccRecipient.NextSibling)
                                            {
                                                bccAddresses.Add(((MimeRecipient)bccRecipient).Email);
                                            }

                                            var recipients = new StringBuilder();
                                            for (var i = 0; i < ptRecipients?.Count; i++)       // Even though it is unlikely to be zero, let us check it again.
                                            {
                                                // Case-insensitive membership check against the Bcc
                                                // addresses read above.
                                                if (bccAddresses.Contains(mailItem.Recipients[i].Address.ToString(), StringComparer.OrdinalIgnoreCase))
                                                {
                                                    continue;
                                                }

                                                recipients.Append(mailItem.Recipients[i].Address);
                                                recipients.Append('|');
                                            }

                                            // Example: envelope recipients a, b and c where c is
                                            // named in Bcc gives a|b; TrimEnd removes the
                                            // separator after the last address.
                                            toAddresses = recipients.ToString().TrimEnd('|');
                                        }

                                        // The hash input is the raw values of six fields joined
                                        // without separators in this fixed order, keyed with the
                                        // text of GuidConstants.ProductGuid; the timestamp is not
                                        // part of it.
                                        var hmacHash = string.Format("{0}{1}{2}{3}{4}{5}", toAddresses, tenantGuid, tempGuid, subject, messageId, pixelTrackingGuid).ToHMACHash(GuidConstants.ProductGuid.ToString());
                                        // Each value is URL-encoded on its own, while h is
                                        // appended as returned. Parameter order: to, tg, da, d, s,
                                        // mid, pg, h.
                                        var pixel =
                                            $"{trackUrl}?to={HttpUtility.UrlEncode(toAddresses)}" +
                                            $"&tg={HttpUtility.UrlEncode(tenantGuid)}" +
                                            $"&da={HttpUtility.UrlEncode(tempGuid)}" +
                                            $"&d={HttpUtility.UrlEncode(timestamp)}" +
                                            $"&s={HttpUtility.UrlEncode(subject)}" +
                                            $"&mid={HttpUtility.UrlEncode(messageId)}" +
                                            $"&pg={HttpUtility.UrlEncode(pixelTrackingGuid.ToString())}" +
                                            $"&h={hmacHash}";
                                        // The image is one pixel square and styled not to display.
                                        var insertHtml = $@"<img src=""{pixel}"" width=""1"" height=""1"" style=""display:none;"" />";
                                        // A URL over 2000 characters is not inserted; long
                                        // subjects and long recipient lists are what make it grow.
                                        if (pixel.Length > 2000)
                                        {
                                            insertHtml = string.Empty;
                                            listEventLog.ToAdd(2, "Pixel Tracking embed too long => " + pixel);
                                        }
                                        else
                                        {
                                            listEventLog.ToAdd(2, "Pixel Tracking embed success =>  " + pixel);
                                        }

                                        if (!insertHtml.IsNullOrEmpty())
                                        {
                                            // The image goes just before the first closing body
                                            // tag, found without regard to case; a body with no
                                            // such tag gets nothing.
                                            var pixelTrackingHtml = ToReadableBody(mailItem.Message.Body);
                                            var pixelTrackingIndex = pixelTrackingHtml.IndexOf("</body>", StringComparison.OrdinalIgnoreCase);
                                            if (pixelTrackingIndex != -1)
                                            {
                                                var htmlWithPixel = pixelTrackingHtml.Insert(pixelTrackingIndex, insertHtml);
                                                // ModifyContent converts the whole new HTML to the
                                                // body format and writes it.
                                                ModifyContent(encoding, rule, mailItem, htmlWithPixel);
                                            }
                                        }
                                        continue;

                                    // Operator texts matching no constant do nothing.
                                    default:
                                        continue;
                                }
                            }
                        }
                    }
                }

                // After a rule: if its conditions matched, IsAppliedType true goes on to the next
                // rule and false stops the loop; if they did not match, IsNotAppliedType false
                // stops the loop and anything else goes on. Example: a first rule that matches
                // with IsAppliedType false means no later rule is evaluated at all.
                if (result)
                {
                    if (rule.Options.IsAppliedType == true)
                    {
                        continue;
                    }
                    else
                    {
                        listEventLog.ToAdd(1, "'" + rule.General.RuleName + "' options applied type is false, break");
                        break;
                    }
                }
                else
                {
                    listEventLog.ToAdd(1, "'" + rule.General.RuleName + "' options applied type is true");
                    if (rule.Options.IsNotAppliedType == false)
                    {
                        listEventLog.ToAdd(1, "'" + rule.General.RuleName + "' options IsNotAppliedType false, break");
                        break;
                    }
                }
            }

            // The marker is added only when at least one remote action was attempted and none had
            // been marked before. The single & evaluates both operands, which for two bools gives
            // the same result as &&.
            if (functionActionCount > 0 & functionHeaderMissing == true)
            {
                var newHeader = new TextHeader(functionHeaderKey, "true");
                mailItem.AddHeader(newHeader);
                listEventLog.ToAdd(1, "FunctionHeaderKey '" + functionHeaderKey + "' added to mail header");
            }

            listEventLog.ToAdd(0, $"End of OnSubmit, return true");
            // Written through EventLogHelper.WriteLog with its default entry type rather than the
            // Warning level used on early returns.
            EventLogHelper.WriteLog(string.Join(Environment.NewLine, listEventLog.ToArray()));
            return true;
        }

        /// <summary>
        /// Categorized-stage pass that places signature and disclaimer templates. Return values
        /// follow the submit pass: false for a null converted item, mail item or message, true
        /// otherwise. Unlike submit, the exclusion check comes before verbose tracing, there is no
        /// pre-scan for actions, signed mail returns without any header, and every message reaching
        /// the end gets the processed-by header whether or not a rule matched.
        /// </summary>
        public bool RunAllRulesOnCategorized(TransportConvertedItem tci, MailItem mailItem)
        {
            listEventLog = new List<string>();
            listEventLog.ToAdd(0, "LannoBex transport agent OnCategorized was entered");
            listEventLog.ToAdd(0, string.Format("date:{0}, from: {1} messageId:{2}", mailItem?.Message?.Date, tci?.From?.Address, mailItem?.Message?.MessageId));
            if (tci == null)
            {
                listEventLog.ToAdd(0, "tci object is null, return false");
                WriteToEventLog(listEventLog, EventLogEntryType.Warning, SharedConstants.EventId_Warning);
                return false;
            }

            if (mailItem == null)
            {
                listEventLog.ToAdd(0, "mailItem null, return false");
                WriteToEventLog(listEventLog, EventLogEntryType.Warning, SharedConstants.EventId_Warning);
                return false;
            }

            if (mailItem.Message == null)
            {
                listEventLog.ToAdd(0, "mailItem message is null, return false");
                WriteToEventLog(listEventLog, EventLogEntryType.Warning, SharedConstants.EventId_Warning);
                return false;
            }

            // Same prefix exclusion as the submit pass, checked only for internal senders; an
            // excluded sender returns true with nothing written to the event log.
            if (tci.From.IsInternal)
            {
                var excludeSenders = GetCachedExludeSenders(PathConstants.NCExludeSendersJson);
                var goForward = true;
                var addressWithDomain = tci.From.Address.ToLowerInvariant();
                foreach (var excludeSender in excludeSenders)
                {
                    if (addressWithDomain.StartsWith(excludeSender.ToLowerInvariant()))
                    {
                        goForward = false;
                    }
                }

                if (!goForward)
                {
                    return true;
                }
            }

            // Verbose tracing for the tracing address, sharing the rotation counter with the
            // submit pass.
            if (SharedMemory.VerboseLogEnabled == 1)
            {
                listEventLog.ToAdd(1, "VerboseLog is active");
                if (SharedMemory.PipeLineTracingEmailAddress.ToLowerEng() == tci.From.Address.ToLowerEng())
                {
                    listEventLog.ToAdd(1, "'" + tci.From.Address + "' in pipeline tracing");
                    messageProcessedCount++;
                    if (messageProcessedCount % SharedMemory.MaxMessageCountInVerboseMod == 0)
                    {
                        Log = new FileLogHelper(PathConstants.TransportAgentLog);
                        listEventLog.ToAdd(1, $"\tMaxMessageCountInVerboseMod is {SharedMemory.MaxMessageCountInVerboseMod}, new log file created");
                    }

                    Log.WriteLog("== Subject ==");
                    Log.WriteLog(tci.Subject);

                    Log.WriteLog("== Body Type ==");
                    Log.WriteLog(Convert.ToString(mailItem.Message?.Body?.BodyFormat));

                    Log.WriteLog("== Body Charset ==");
                    Log.WriteLog(Convert.ToString(mailItem.Message?.Body?.CharsetName));

                    Log.WriteLog("== TCI ==");
                    Log.WriteLog(Singleton<JsonHelper>.Instance.SerializeObject(tci, false));

                    Log.WriteLog("=========");
                    listEventLog.ToAdd(1, "Verbose log finished");
                }
            }

            // Signed or encrypted mail returns true with its trace written at Information level;
            // no template is inserted and no header is added on this path.
            if (IsSignedMail(mailItem))
            {
                listEventLog.ToAdd(0, "Signed mail: " + mailItem.Message.MessageId + ", return true");
                if (SharedMemory.VerboseLogEnabled == 1)
                {
                    listEventLog.ToAdd(1, "VerboseLog is active");
                    messageProcessedCount++;
                    if (messageProcessedCount % SharedMemory.MaxMessageCountInVerboseMod == 0)
                    {
                        Log = new FileLogHelper(PathConstants.TransportAgentLog);
                        listEventLog.ToAdd(1, $"MaxMessageCountInVerboseMod is {SharedMemory.MaxMessageCountInVerboseMod}, new log file created");
                    }
                }

                WriteToEventLog(listEventLog, EventLogEntryType.Information);
                return true;
            }

            var turkeyCultureInfo = CultureInfo.GetCultureInfo("tr-TR");
            // Catalogs, function parameters and configuration all come from the shared cache;
            // signatures and disclaimers are looked up per action below.
            var signatures = GetCachedLoadCatalog(ActionTypeEnum.Signature);
            var disclaimers = GetCachedLoadCatalog(ActionTypeEnum.Disclaimer);
            var functions = GetCachedFunctionsCatalog();
            var config = GetCachedAllContainerModel();
            // One encoding for every template insertion in this call, read from the Content-Type
            // before any write.
            var encoding = GetEncodingFromMIME(mailItem);
            listEventLog.ToAdd(0, "Checking for rules...");
            // Rules run in stored order with the same enabled, time range and go-on or stop checks
            // as the submit pass.
            foreach (var rule in config.Rules)
            {
                listEventLog.ToAdd(1, $"Rule #{rule.OrderNum} '{rule.General.RuleName}' in progress...");
                if (rule.General.IsEnableRule == false)
                {
                    listEventLog.ToAdd(1, "'" + rule.General.RuleName + "' is disabled, passed");
                    continue;
                }

                // Same inclusive local-time range test as the submit pass; outside it,
                // IsNotAppliedType false stops the loop.
                if (rule.Options.IsTimeRangeType == true)
                {
                    listEventLog.ToAdd(1, "Options IsTimeRangeType is true");
                    var dateTimeNow = DateTime.Now;
                    if (dateTimeNow >= rule.Options.TimeRange.StartDate && dateTimeNow <= rule.Options.TimeRange.EndDate)
                    {
                        listEventLog.ToAdd(1, $"Rule #{rule.OrderNum} '{rule.General.RuleName}' timeRange: {rule.Options.TimeRange.StartDate} - {rule.Options.TimeRange.EndDate} is match");
                    }
                    else
                    {
                        listEventLog.ToAdd(1, $"'{rule.General.RuleName}' timeRange: {rule.Options.TimeRange.StartDate} - {rule.Options.TimeRange.EndDate} is not match, continue");
                        if (rule.Options.IsNotAppliedType == true)
                        {
                            continue;
                        }
                        else
                        {
                            listEventLog.ToAdd(1, $"Rule #{rule.OrderNum} '{rule.General.RuleName}' options IsNotAppliedType is  false, break from Time Range.");
                            break;
                        }
                    }
                }

                listEventLog.ToAdd(1, $"Running rule #{rule.OrderNum} '{rule.General.RuleName}'...");
                var result = engine.RunSingleRule(rule, tci, listEventLog);
                listEventLog.ToAdd(1, $"Result is '{result}'");
                if (result)
                {
                    foreach (var action in rule.Actions)
                    {
                        // The first switch only writes a trace line; a remote action gets a line
                        // saying it ran at submit and is otherwise ignored by the second switch.
                        switch (action.ActionType)
                        {
                            case ActionTypeEnum.RemoteAction:
                                listEventLog.ToAdd(2, $"actionType:{action.ActionType} actionName:'{action.DisplayName}' is run in OnSubmit");
                                break;

                            default:
                                listEventLog.ToAdd(2, $"actionType:{action.ActionType} actionName:'{action.DisplayName}' in progress..");
                                break;
                        }

                        // The second switch does the work; only signature and disclaimer actions
                        // change the message here.
                        switch (action.ActionType)
                        {
                            case ActionTypeEnum.Signature:
                                var headerKeySignature = "X-LannoBex-Signature";
                                var isActionApplied = true;
                                // A signature action finds its catalog entry by RowGuid; a missing
                                // entry logs and ends this action through break, which leaves the
                                // switch and moves to the next action.
                                var signature = signatures.FirstOrDefault(x => x.RowGuid == action.ActionGuid);
                                if (signature == null)
                                {
                                    listEventLog.ToAdd(2, $"Catalog '{action.ActionGuid}' is null, continue");
                                    break;
                                }

                                // With DontAddIfPresent, any header whose name starts with
                                // X-LannoBex-Signature blocks the stamp. That includes a header
                                // added by an earlier rule in this same pass, since tci.Headers is
                                // refreshed after each stamp.
                                if (signature is not null && signature.DontAddIfPresent == 1)
                                {
                                    listEventLog.ToAdd(2, "DontAddIfPresent is active");
                                    if (tci.Headers.FirstOrDefault(x => x.Name.ToLowerEng().StartsWith(headerKeySignature.ToLowerEng())) != null)
                                    {
                                        isActionApplied = false;
                                        listEventLog.ToAdd(2, "'" + signature.DisplayName + "' in header, passed");
                                    }
                                }

                                // A signature needs the sender's distinguished name, which is
                                // passed to RenderTemplate; a sender without one gets no signature
                                // and no header.
                                if (isActionApplied && !tci.From.DistinguieshedName.IsNullOrEmpty())
                                {
                                    // The template text comes from the cache, loaded on first use
                                    // per catalog entry.
                                    var signatureContent = GetCachedLoadTemplate(signature);
                                    var distinguishedName = tci.From.DistinguieshedName;
                                    var signatureRendered = signatureHelper.RenderTemplate(distinguishedName, signatureContent, false, mailItem);
                                    // The rendered signature is wrapped in a div whose id joins
                                    // the sender address and action GUID, then placed by
                                    // InsertContent at the position named by signature.Behaviour.
                                    // The returned trace lines go into this call's log.
                                    var signatureResult = InsertContent(encoding, rule, mailItem, $"<div id=\"LannoBexSignature_{tci.From.Address}_{action.ActionGuid}\">{signatureRendered}</div>", signature.Behaviour);
                                    foreach (var tag in signatureResult)
                                    {
                                        listEventLog.ToAdd(3, tag);
                                    }

                                    listEventLog.ToAdd(2, "Signature '" + signature.DisplayName + "' was pressed");
                                    // The stamp header's value is the message id, or empty text
                                    // when there is none.
                                    var pHeader = new TextHeader(headerKeySignature, mailItem.Message?.MessageId ?? "");
                                    mailItem.AddHeader(pHeader);
                                    listEventLog.ToAdd(2, "Signature header '" + headerKeySignature + "' added");
                                    // Rule conditions evaluated later in this pass also see the
                                    // refreshed header list.
                                    tci.Headers = mailItem.GetHeaders();
                                }

                                break;

                            case ActionTypeEnum.Disclaimer:
                                var headerKeyDisclamer = "X-LannoBex-Disclaimer";
                                var isDisclaimerApplied = true;
                                // Disclaimers follow the signature steps with two differences: a
                                // missing catalog entry breaks without a trace line, and the
                                // template is inserted as stored, without rendering and without
                                // needing a distinguished name.
                                var disclaimer = disclaimers.FirstOrDefault(x => x.RowGuid == action.ActionGuid);
                                if (disclaimer == null)
                                {
                                    break;
                                }

                                if (disclaimer is not null && disclaimer.DontAddIfPresent == 1)
                                {
                                    listEventLog.ToAdd(2, "\t\t\tDontAddIfPresent is active");
                                    if (tci.Headers.FirstOrDefault(x => x.Name.ToLowerEng().StartsWith(headerKeyDisclamer.ToLowerEng())) != null)
                                    {
                                        isDisclaimerApplied = false;
                                        listEventLog.ToAdd(2, "'" + disclaimer.DisplayName + "' in header, passed");
                                    }
                                }

                                if (isDisclaimerApplied)
                                {
                                    var disclaimerContent = GetCachedLoadTemplate(disclaimer);
                                    // Wrapped in a div whose id joins the sender address and
                                    // action GUID, and placed per disclaimer.Behaviour.
                                    var disclaimerResult = InsertContent(encoding, rule, mailItem, $"<div id=\"LannoBexDisclaimer_{tci.From.Address}_{action.ActionGuid}\">{disclaimerContent}</div>", disclaimer.Behaviour);
                                    foreach (var tag in disclaimerResult)
                                    {
                                        listEventLog.ToAdd(3, tag);
                                    }

                                    listEventLog.ToAdd(2, "Disclaimer '" + disclaimer.DisplayName + "' pressed");
                                    var dHeader = new TextHeader(headerKeyDisclamer, mailItem.Message?.MessageId ?? "");
                                    mailItem.AddHeader(dHeader);
                                    listEventLog.ToAdd(2, $"Disclaimer header '{dHeader}' added");
                                    // Later disclaimer actions with DontAddIfPresent now find this
                                    // stamp and skip.
                                    tci.Headers = mailItem.GetHeaders();
                                }

                                break;

                            default:
                                break;
                        }                        
                    }
                }

                // Same go-on or stop rule as the submit pass.
                if (result)
                {
                    if (rule.Options.IsAppliedType == true)
                    {
                        continue;
                    }
                    else
                    {
                        listEventLog.ToAdd(1, $"Rule #{rule.OrderNum} '{rule.General.RuleName}' options IsAppliedType is false, break");
                        break;
                    }
                }
                else
                {
                    if (rule.Options.IsNotAppliedType == false)
                    {
                        listEventLog.ToAdd(1, $"Rule #{rule.OrderNum} '{rule.General.RuleName}' options IsNotAppliedType is  false, break");
                        break;
                    }
                }
            }

            // Every message that gets here carries the processed-by header, even when no rule
            // matched.
            var processedHeader = new TextHeader("X-ProcessedBy-LannoBex", "true");
            mailItem.AddHeader(processedHeader);
            listEventLog.ToAdd(0, "LannoBex header added");
            listEventLog.ToAdd(0, $"End of OnCategorized, return true");
            WriteToEventLog(listEventLog, EventLogEntryType.Information);
            return true;
        }

        /// <summary>
        /// All collected lines become one event log entry, joined with the platform newline; the
        /// entry type and event id default to Information and 0.
        /// </summary>
        private void WriteToEventLog(List<string> listEventLog, EventLogEntryType logEntryType = EventLogEntryType.Information, int eventId = 0)
        {
            EventLogHelper.WriteLog(string.Join(Environment.NewLine, listEventLog.ToArray()), logEntryType, eventId);
        }

        /// <summary>
        /// Reads the current body, merges the template in at the position set by behaviourType, and
        /// writes the body back. It returns trace lines for the caller's log. Nothing is written
        /// when the body format or behaviour matches no case, or when the HTML separator insertion
        /// fails.
        /// </summary>
        private List<string> InsertContent(Encoding encoding, RuleModel rule, MailItem mailItem, string template, Guid behaviourType)
        {
            // Trace lines returned to the caller; errors caught here are reported through them as
            // well as through the file log.
            var tags = new List<string>();
            tags.Add($"Prepearing signature, insert content in progress");
            // With ReplaceHtmlCharactersEnabled the twelve Turkish letters become numeric
            // references before any format conversion. Example: Şubat becomes &#350;ubat.
            if (rule.Options.Encoding.ReplaceHtmlCharactersEnabled == 1)
            {
                tags.Add($"Options encoding replaceHtmlCharacters is active");
                template = ConvertTurkishCharacters(template);
            }

            var body = string.Empty;
            var newBody = string.Empty;
            // The current body is read with the encoding the caller chose from the Content-Type
            // header.
            using (var readStream = mailItem.Message.Body.GetContentReadStream())
            {
                using (var sr = new StreamReader(readStream, encoding))
                {
                    body = sr.ReadToEnd();
                }
            }

            var isContentEdited = false;
            // Each body format converts the template first and then places it; a format with no
            // case leaves isContentEdited false and the body as it was.
            switch (mailItem.Message.Body.BodyFormat)
            {
                #region[Text]

                case BodyFormat.Text:                   // Orginal message is text
                    tags.Add($"Message BodyFormat: Text");
                    // When the license check fails, a notice is appended to the template before
                    // conversion, so it appears in the same format as the template.
                    if (!LicenseHelper.IsLicenseAlive())
                    {
                        template += GetLicenseHasBeenExpired();
                    }

                    // The template becomes plain text, so its markup does not reach a text body.
                    template = HtmlToText(template, encoding);          // convert signature as Plain Text
                    // Each placement exists as a Turkish and an English behaviour id, compared as
                    // text; both ids of a pair take the same path, and any other id leaves the
                    // body unedited.
                    switch (behaviourType.ToString())
                    {
                        case BehaviourType.Turkish.PrependEnterpriceToMessage:
                        case BehaviourType.English.PrependEnterpriceToMessage:
                            tags.Add($"Content behaviourType prepend");
                            // Prepend: template, one blank line, then the original text.
                            newBody = template + "\n\n" + body;
                            isContentEdited = true;
                            break;

                        case BehaviourType.Turkish.PlaceBelowNewMessageBeforeSeperatorLine:
                        case BehaviourType.English.PlaceBelowNewMessageBeforeSeperatorLine:
                            tags.Add($"Content behaviourType seperator");
                            // Built-in reply and forward headings, extended with non-blank custom
                            // lines from the text divider file; Distinct removes repeats.
                            var dividers = new List<string>() { "-----Original Message-----", "Gönderen:", "Kimden:", "From:" };
                            var customLines = GetCachedDividers(PathConstants.NCDivTextJson);
                            if (customLines != null)
                            {
                                foreach (var line in customLines)
                                {
                                    if (!line.Trim().IsNullOrEmpty())
                                    {
                                        dividers.Add(line);
                                    }
                                }
                            }

                            dividers = dividers.Distinct().ToList();
                            var findBeginning = false;
                            var lines = new List<string>();
                            // Lines are split on LF with a trailing CR stripped; when a separator
                            // is found they are rejoined with LF only, so a CRLF body is written
                            // back with LF line ends.
                            var splittedContent = body.Split('\n');
                            var lastFor = splittedContent.Length;
                            // A line counts as a separator when its trimmed text starts with a
                            // divider, or starts with > or On and ends with a colon. lastFor keeps
                            // the index of the first such line, and every line is still copied
                            // into lines.
                            for (int i = 0; i < splittedContent.Length; i++)
                            {
                                string line = splittedContent[i].TrimEnd('\r');
                                foreach (var divider in dividers)
                                {
                                    if (line.Trim().StartsWith(divider))
                                    {
                                        // lastFor starts at the line count, so the first match
                                        // always sets it and later matches, having larger indexes,
                                        // never replace it.
                                        if (i < lastFor)
                                        {
                                            lastFor = i;
                                        }

                                        findBeginning = true;
                                        break;
                                    }
                                    else if (line.Trim().StartsWith(">") || line.Trim().StartsWith("On"))
                                    {
                                        if (line.Trim().EndsWith(":"))
                                        {
                                            if (i < lastFor)
                                            {
                                                lastFor = i;
                                            }

                                            findBeginning = true;
                                            break;
                                        }
                                    }
                                }

                                lines.Add(line);
                            }

                            if (findBeginning)
                            {
                                // Both inserts use the same index, so the template ends up before
                                // the blank line. Example: lines Hi, Thanks, blank, On Monday she
                                // wrote:, > old text become Hi, Thanks, blank, template, blank, On
                                // Monday she wrote:, > old text.
                                lines.Insert(lastFor, "");
                                lines.Insert(lastFor, template);
                                tags.Add($"Template added above the seperator");
                                newBody = string.Join("\n", lines);
                            }
                            else
                            {
                                // No separator found: the template is appended straight after the
                                // last character, with no line break between.
                                newBody = body + template;
                                tags.Add($"Template append to end of body. Not found any seperator");
                            }

                            isContentEdited = true;
                            break;

                        case BehaviourType.Turkish.PlaceAfterMessageNotSeperatorLine:
                        case BehaviourType.English.PlaceAfterMessageNotSeperatorLine:
                            // Appended after the message with one blank line between.
                            newBody = body + "\n\n" + template;
                            tags.Add($"Template append to end of body");
                            isContentEdited = true;
                            break;

                        default:
                            break;
                    }

                    break;

                #endregion

                #region[Rtf]

                case BodyFormat.Rtf:
                    tags.Add($"Message BodyFormat: Rtf");
                    if (!LicenseHelper.IsLicenseAlive())
                    {
                        template += GetLicenseHasBeenExpired();
                    }

                    // The template is converted to RTF before placement.
                    template = HtmlToRtf(template, encoding);
                    switch (behaviourType.ToString())
                    {
                        case BehaviourType.Turkish.PrependEnterpriceToMessage:
                        case BehaviourType.English.PrependEnterpriceToMessage:
                            // The template goes in front of the first paragraph, inside the
                            // document's outermost group, so the body stays one RTF document.
                            var firstParagraphIndex = body.IndexOf("\\pard");
                            // Without a \pard keyword the template is put in front of the whole
                            // body text.
                            if (firstParagraphIndex != -1)
                            {
                                newBody = body.Substring(0, firstParagraphIndex) + template + body.Substring(firstParagraphIndex);
                            }
                            else
                            {
                                newBody = template + "\n\n" + body;
                            }

                            tags.Add($"Template append to start of body");
                            isContentEdited = true;
                            break;

                        case BehaviourType.Turkish.PlaceBelowNewMessageBeforeSeperatorLine:
                        case BehaviourType.English.PlaceBelowNewMessageBeforeSeperatorLine:
                            var found = false;
                            // RTF separators: an underscore rule ending in a \line keyword plus
                            // reply headings, extended with non-blank lines from the same text
                            // divider file.
                            var dividersRtf = new List<string>() { "_____________________________________________\\line", "Gönderen:", "Kimden:", "From:" };
                            var lineDividers = GetCachedDividers(PathConstants.NCDivTextJson);
                            if (lineDividers != null)
                            {
                                foreach (var divider in lineDividers)
                                {
                                    if (!divider.Trim().IsNullOrEmpty())
                                    {
                                        dividersRtf.Add(divider);
                                    }
                                }
                            }

                            dividersRtf = dividersRtf.Distinct().ToList();
                            var seperatorHeadIndex = 0;
                            var lastIDx = body.Length - 1;
                            // For each separator found, the scan walks back from its first
                            // occurrence and stops at the second opening brace it meets, so the
                            // template lands before a whole enclosing group rather than inside
                            // one. lastIDx keeps the smallest such position across separators.
                            // Example: in ...{\f1 {\b From:}... the walk meets the brace of {\b,
                            // then that of {\f1, and the template goes before {\f1.
                            for (int i = 0; i < dividersRtf.Count; i++)
                            {
                                seperatorHeadIndex = body.IndexOf(dividersRtf[i]);
                                if (seperatorHeadIndex != -1)
                                {
                                    int c = 0;
                                    // The walk stops before index 0, so the document's opening
                                    // brace is never chosen; found is set only when at least one
                                    // brace was met.
                                    for (int x = seperatorHeadIndex; x > 0; x--)
                                    {
                                        if (body[x].Equals('{'))
                                        {
                                            c++;
                                            seperatorHeadIndex = x;
                                            found = true;
                                            if (c >= 2)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    // lastIDx starts at the last index and only moves down.
                                    if (seperatorHeadIndex <= lastIDx)
                                    {
                                        lastIDx = seperatorHeadIndex;
                                    }
                                }
                            }

                            // An RTF group holding two \par breaks, placed ahead of the template
                            // to leave blank space above it.
                            var newline = "{\\rtlch\\fcs1 \\af31507 \\ltrch\\fcs0 \\f31506\\cf0\\insrsid8541826\\charrsid8541826 \\par  \\par }";
                            if (found)
                            {
                                // Insertion at lastIDx: everything before it, the blank group, the
                                // template, then the separator's group and what follows.
                                newBody = body.Substring(0, lastIDx) + newline + template + body.Substring(lastIDx);
                                tags.Add($"Template added above the seperator");
                            }
                            else
                            {
                                // Without a separator, the template goes between the two braces of
                                // the last }} in the body, inside the outermost group. Example: a
                                // body ending \par }} becomes \par }, the blank group, the
                                // template, then the final }.
                                seperatorHeadIndex = body.LastIndexOf("}}");
                                if (seperatorHeadIndex != -1)
                                {
                                    newBody = body.Substring(0, seperatorHeadIndex + 1) + newline + template + body.Substring(seperatorHeadIndex + 1);
                                    tags.Add($"Template added above the seperator");
                                }
                                else
                                {
                                    // With no }} at all the template is appended to the end.
                                    newBody = body + template;
                                    tags.Add($"Template added to end of body (seperator not found)");
                                }
                            }

                            isContentEdited = true;
                            break;

                        case BehaviourType.Turkish.PlaceAfterMessageNotSeperatorLine:
                        case BehaviourType.English.PlaceAfterMessageNotSeperatorLine:
                            // The template goes just before the document's final closing brace,
                            // inside the outermost group.
                            var lastBraceIndex = body.LastIndexOf('}');
                            // Example: a body ending \par } becomes \par, the template, then the
                            // closing brace. With no brace at all the template follows after a
                            // blank line.
                            if (lastBraceIndex != -1)
                            {
                                newBody = body.Substring(0, lastBraceIndex) + template + body.Substring(lastBraceIndex);
                            }
                            else
                            {
                                newBody = body + "\n\n" + template;
                            }

                            tags.Add($"Template added to body");
                            isContentEdited = true;
                            break;

                        default:
                            break;
                    }

                    break;

                #endregion

                #region[Html]

                case BodyFormat.Html:
                    tags.Add($"Message BodyFormat: Html");
                    if (!LicenseHelper.IsLicenseAlive())
                    {
                        template += GetLicenseHasBeenExpired();
                    }

                    // With HeaderContentTypeEncodingEnabled the template is normalized in the
                    // rule's encoding and its Turkish letters become numeric references; otherwise
                    // it is normalized in the body's encoding.
                    if (rule.Options.Encoding.HeaderContentTypeEncodingEnabled == 1)
                    {
                        tags.Add($"Options encoding HeaderContentTypeEncoding is active");
                        // Encoding.GetEncoding throws ArgumentException for a name it does not
                        // know, and nothing in this method catches it here.
                        var oHeaderContentTypeEncoding = Encoding.GetEncoding(rule.Options.Encoding.HeaderContentTypeEncoding);
                        template = HtmlToHtml(template, oHeaderContentTypeEncoding);
                        template = ConvertTurkishCharacters(template);
                        tags.Add($"Converted to Turkish characters");
                    }
                    else
                    {
                        template = HtmlToHtml(template, encoding);
                    }

                    switch (behaviourType.ToString())
                    {
                        case BehaviourType.Turkish.PrependEnterpriceToMessage:
                        case BehaviourType.English.PrependEnterpriceToMessage:
                            // The template goes right after the > that closes the opening body
                            // tag, attributes included. Example: <html><body style=x><p>Hi gives
                            // <html><body style=x>, the template, then <p>Hi. With no body tag the
                            // template goes in front with a <br> after it.
                            var bodyTagIndex = body.ToLower().IndexOf("<body");
                            if (bodyTagIndex != -1)
                            {
                                for (int i = bodyTagIndex; i < body.Length; i++)
                                {
                                    if (body[i].Equals('>'))
                                    {
                                        newBody = body.Substring(0, i + 1) + template + body.Substring(i + 1);
                                        tags.Add($"Template added to prepend of body");
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                newBody = template + "<br>" + body;
                                tags.Add($"Template added to prepend of content");
                            }

                            isContentEdited = true;
                            break;

                        case BehaviourType.Turkish.PlaceBelowNewMessageBeforeSeperatorLine:
                        case BehaviourType.English.PlaceBelowNewMessageBeforeSeperatorLine:
                            // Errors here are logged and swallowed. isContentEdited is then left
                            // unset, so the body stays as it was.
                            try
                            {
                                // The instance separator list is copied, so custom lines from the
                                // HTML divider file, added with index 0, do not change it for
                                // later calls.
                                var conditions = new List<(string, int)>();
                                conditions.AddRange(htmlConditions.ToList());
                                var customLines = GetCachedDividers(PathConstants.NCDivHtmlJson);
                                if (customLines != null)
                                {
                                    foreach (var line in customLines)
                                    {
                                        conditions.Add((line, 0));
                                    }

                                    conditions = conditions.Distinct().ToList();
                                }

                                // Only the marker texts are passed to SeparatorRulesLoader; the
                                // insertion point is then decided inside SignatureInserter.
                                var separatorRules = SeparatorRulesLoader.FromArray(conditions.Select(x => x.Item1).ToList());
                                newBody = SignatureInserter.InsertContentBasedOnConditions(body, template, separatorRules, true);
                                tags.Add($"Template added above the seperator");
                                isContentEdited = true;
                            }
                            catch (Exception ex)
                            {
                                // The caught error's message goes to the file log at Error level
                                // and into the trace lines.
                                Log.WriteLog("InsertContent error with html:" + ex.Message, false, EventLogEntryType.Error);
                                tags.Add($"InsertContent error with html:" + ex.Message);
                            }

                            break;

                        case BehaviourType.Turkish.PlaceAfterMessageNotSeperatorLine:
                        case BehaviourType.English.PlaceAfterMessageNotSeperatorLine:
                            // The template goes before the first closing body tag, and a new
                            // </body> ends the result. Example: <body><p>Hi</p></body></html>
                            // gives <body><p>Hi</p>, the template, then </body>. Without the tag
                            // the template follows a <br>.
                            var closingBodyTagIndex = body.ToLower().IndexOf("</body>");
                            if (closingBodyTagIndex != -1)
                            {
                                newBody = body.Substring(0, closingBodyTagIndex) + template + $"</body>";
                                tags.Add($"Template append to body");
                            }
                            else
                            {
                                newBody = body + "<br>" + template;
                                tags.Add($"Template append to content");
                            }

                            isContentEdited = true;
                            break;

                        default:
                            break;
                    }

                    break;

                    #endregion
            }

            // The body is only written when a placement case ran; an unknown format or behaviour,
            // or a caught HTML insertion error, leaves it untouched.
            if (isContentEdited)
            {
                // The write encoding starts as a fresh instance of the read encoding, looked up by
                // its web name.
                var writeEncoding = Encoding.GetEncoding(encoding.WebName);
                // The rule can override the write encoding; only the written bytes change, since
                // this method leaves the Content-Type header as it is.
                if (rule.Options.Encoding.HeaderContentTypeEncodingEnabled == 1)
                {
                    writeEncoding = Encoding.GetEncoding(rule.Options.Encoding.HeaderContentTypeEncoding);
                    tags.Add($"Encoding changed to '" + rule.Options.Encoding.HeaderContentTypeEncoding + "'");
                }

                // A UTF-8 body is written without a byte order mark, which would otherwise land
                // in the content.
                if (writeEncoding is UTF8Encoding && encoding is UTF8Encoding)
                {
                    writeEncoding = new UTF8Encoding(false);
                }

                tags.Add($"MailItem '{mailItem.Message.MessageId}' writting...");
                try
                {
                    // Disposing the writer flushes the new text into the body's write stream
                    // before the stream itself is disposed.
                    using (var writeStream = mailItem.Message.Body.GetContentWriteStream())
                    {
                        using (var sw = new StreamWriter(writeStream, writeEncoding))
                        {
                            sw.Write(newBody);
                        }
                    }

                    tags.Add($"MailItem '{mailItem.Message.MessageId}' has been written.");
                }
                catch (Exception ex)
                {
                    // A write failure is logged to the file log and reported in the trace lines;
                    // it does not reach the caller.
                    Log.WriteLog("contentWriteStream error" + ex.Message, false, EventLogEntryType.Error);
                    tags.Add("contentWriteStream error" + ex.Message);
                }
            }

            return tags;
        }

        /// <summary>
        /// Replaces the whole body with newBody, which the caller builds as HTML-style text from
        /// the current body. The text is converted to the body's own format and written with the
        /// same encoding choice as InsertContent. An empty newBody leaves the body untouched.
        /// Nothing here is caught, so conversion or write errors propagate out of the submit pass.
        /// </summary>
        private void ModifyContent(Encoding encoding, RuleModel rule, MailItem mailItem, string newBody)
        {
            if (newBody.IsNullOrEmpty())
            {
                return;
            }

            var body = string.Empty;
            using (var readStream = mailItem.Message.Body.GetContentReadStream())
            {
                using (var sr = new StreamReader(readStream, encoding))
                {
                    body = sr.ReadToEnd();
                }
            }

            // A plain text body gets the HTML turned into text and an RTF body gets RTF; any other
            // format is written as given.
            switch (mailItem.Message.Body.BodyFormat)
            {
                case BodyFormat.Text:
                    newBody = HtmlToText(newBody, encoding);
                    break;

                case BodyFormat.Rtf:
                    newBody = HtmlToRtf(newBody, encoding);
                    break;

                case BodyFormat.Html:
                    // Same encoding choice as for the HTML template in InsertContent.
                    if (rule.Options.Encoding.HeaderContentTypeEncodingEnabled == 1)
                    {
                        var oHeaderContentTypeEncoding = Encoding.GetEncoding(rule.Options.Encoding.HeaderContentTypeEncoding);
                        newBody = HtmlToHtml(newBody, oHeaderContentTypeEncoding);
                        newBody = ConvertTurkishCharacters(newBody);
                    }
                    else
                    {
                        newBody = HtmlToHtml(newBody, encoding);
                    }

                    break;
            }

            // Write encoding chosen as in InsertContent: the read encoding by web name, or the
            // rule's encoding when enabled.
            var writeEncoding = Encoding.GetEncoding(encoding.WebName);
            if (rule.Options.Encoding.HeaderContentTypeEncodingEnabled == 1)
            {
                writeEncoding = Encoding.GetEncoding(rule.Options.Encoding.HeaderContentTypeEncoding);
            }

            // A UTF-8 body is written without a byte order mark, which would otherwise land in
            // the content.
            if (writeEncoding is UTF8Encoding && encoding is UTF8Encoding)
            {
                writeEncoding = new UTF8Encoding(false);
            }

            using (var writeStream = mailItem.Message.Body.GetContentWriteStream())
            {
                using (var sw = new StreamWriter(writeStream, writeEncoding))
                {
                    sw.Write(newBody);
                }
            }
        }

        /// <summary>
        /// Turns the twelve Turkish-specific letters into decimal numeric character references and
        /// leaves all other text as it is. Example: Güneş becomes G&amp;#252;ne&amp;#351;. A null
        /// input throws, since Replace is called on it.
        /// </summary>
        public string ConvertTurkishCharacters(string input)
        {
            return input.Replace("Ç", "&#199;").Replace("ç", "&#231;")
                .Replace("Ğ", "&#286;").Replace("ğ", "&#287;")
                .Replace("İ", "&#304;").Replace("ı", "&#305;")
                .Replace("Ö", "&#214;").Replace("ö", "&#246;")
                .Replace("Ş", "&#350;").Replace("ş", "&#351;")
                .Replace("Ü", "&#220;").Replace("ü", "&#252;");
        }

        /// <summary>
        /// Returns one of five HTML notices chosen at random, appended to templates when the
        /// license check fails. Every RandomGuid text in the chosen notice gets the same new GUID;
        /// the match is case-sensitive, so the randomguid and Randomguid placeholders stay as
        /// written.
        /// </summary>
        private string GetLicenseHasBeenExpired()
        {
            var enterprise = "<p><span style=\"color: #008000;\"><strong><em>This company uses LannoBex Email Signature to create a corporate signature.</em></strong></span><br /><span style=\"color: #008000;\"><strong><em>LannoBex is a product used for corporate signature and disclaimer management. For more information, please visit <a style=\"color: #008000;\" title=\"LannoBex\" href=\"https://signature-product.example\">https://signature-product.example <span style=\"color: #0000ff;\">&lt;RandomGuid&gt;</span></a></em></strong></span><br /><span style=\"color: #008000;\"><strong><em>This company uses the LannoBex's free version. To remove this text, you must obtain a license for LannoBex Email Signature.<span style=\"color: #0000ff;\">&lt;RandomGuid&gt;</span></em></strong></span></p>";
            enterprise += "<p>&nbsp;</p>";
            var enterpriseHotmailClient = "<p><span style=\"color: #0000ff;\"><strong><em>This company has been using LannoBex Email Signature for a very long time. &lt;RandomGuid&gt;</em></strong></span><br /><span style=\"color: #0000ff;\"><strong><em>LannoBex is a product used for corporate signature and disclaimer management. For more information, please visit https://signature-product.example.</em></strong></span><br /><span style=\"color: #0000ff;\"><strong><em>LannoBex is a free version. To remove this text, you need to obtain a license for LannoBex Email Signature. &lt;Randomguid&gt; </em></strong></span><span style=\"color: #0000ff; background-color: #ffffff;\"><strong><em><span style=\"color: #008000;\">For more information, please visit <a style=\"color: #008000; background-color: #ffffff;\" title=\"LannoBex\" href=\"https://signature-product.example\">https://signature-product.example</a></span></em></strong></span></p>";
            enterpriseHotmailClient += "<p>&nbsp;</p>";
            var enterpriseHotmailWeb = "<p><span style=\"color: #008000;\"><strong><em><span style=\"color: #0000ff;\">&lt;RandomGuid&gt;</span></em></strong></span></p>";
            enterpriseHotmailWeb += "<p><span style=\"color: #008000;\"><strong><em>This company's been using Next</em></strong></span><span style=\"color: #008000;\"><strong><em>Claimer Signature to automate a corporate signature.<br />LannoBex is a product used for corporate signature&nbsp; and disclaimer management. For more information, please visit <a style=\"color: #008000;\" title=\"LannoBex\" href=\"https://signature-product.example\">https://signature-product.example.<span style=\"color: #0000ff;\">&lt;RandomGuid&gt;</span></a><br />This company uses the LannoBex's free version. To remove this text, you must obtain a license for LannoBex Email Signature.</em></strong></span></p>";
            var free = "<p><span style=\"color: #008000;\"><strong><em>The signature above has been stamped by LannoBex Email Signature.<br />LannoBex is a product that used for corporate signature&nbsp; and disclaimer management. For more information, please visit <a style=\"color: #008000;\" title=\"LannoBex\" href=\"https://signature-product.example\">https://signature-product.example. <span style=\"color: #0000ff;\">&lt;RandomGuid&gt;</span></a><br />This company uses the LannoBex's free version. To remove this text, you must obtain a license for LannoBex Email Signature. </em></strong></span><span style=\"color: #008000;\"><strong><em><span style=\"color: #0000ff;\">&lt;RandomGuid&gt;</span></em></strong></span></p>";
            var mobileClient = "<p>&nbsp;</p>";
            mobileClient += "<p><span style=\"color: #99cc00; background-color: #ffffff;\"><strong><em>The sender's signature above has been added by LannoBex Email Signature. &lt;randomguid&gt;<br />LannoBex is a product that used for corporate signature&nbsp; and disclaimer management. For more information, please visit <a style=\"color: #99cc00; background-color: #ffffff;\" title=\"LannoBex\" href=\"https://signature-product.example\">https://signature-product.example.&lt;RandomGuid&gt;.</a><br />This company uses the LannoBex's free version. To remove this text, you must obtain a license for LannoBex Email Signature.&lt;randomguid&gt;</em></strong></span></p>";
            mobileClient += "<p><span style=\"color: #99cc00; background-color: #ffffff;\"><strong><em>&lt;RandomGuid&gt;</em></strong></span></p>";
            mobileClient += "<p>&nbsp;</p>";
            // A new Random on each call.
            Random rnd = new Random();
            List<string> items = new List<string>();
            items.Add(enterprise);
            items.Add(enterpriseHotmailClient);
            items.Add(enterpriseHotmailWeb);
            items.Add(free);
            items.Add(mobileClient);
            // Next with the item count returns 0 to 4, one index per notice.
            int r = rnd.Next(items.Count);
            return (items[r]).Replace("RandomGuid", Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Chooses the encoding used to read and write the body. Order: a Content-Type exactly
        /// equal to application/ms-tnef uses the body's charset; a Content-Type mentioning charset
        /// uses the parsed value; otherwise the body's CharsetName; otherwise
        /// SharedMemory.NonMimeCharset. Encoding.GetEncoding throws ArgumentException for an
        /// unknown name.
        /// </summary>
        public Encoding GetEncodingFromMIME(MailItem mailItem)
        {
            var contentType = mailItem.Message.MimeDocument.RootPart.Headers.FindFirst("Content-Type");
            if (contentType is not null)
            {
                var contentTypHeaderValue = contentType.Value;
                if (contentTypHeaderValue.ToLowerEng() == "application/ms-tnef")            // IRM VIP sender (ms-tnef encoded)
                {
                    return Encoding.GetEncoding(mailItem.Message.Body.CharsetName);
                }

                // Example: text/html; charset="iso-8859-9" starts after charset=, ends at the
                // string's end since no later semicolon follows, and trimming spaces and quotes
                // leaves iso-8859-9.
                if (contentTypHeaderValue.ToLower().Contains("charset"))                    //sample: Content-Type: text/html;charset=utf-8
                {
                    // Default used when the word charset appears without charset= after it.
                    string charset = "UTF-8";
                    int charsetIndex = contentTypHeaderValue.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                    if (charsetIndex != -1)
                    {
                        int charsetStart = charsetIndex + "charset=".Length;
                        int charsetEnd = contentTypHeaderValue.IndexOf(';', charsetStart);
                        if (charsetEnd == -1)
                        {
                            charsetEnd = contentTypHeaderValue.Length;
                        }

                        charset = contentTypHeaderValue.Substring(charsetStart, charsetEnd - charsetStart).Trim(new char[] { ' ', '"' }).Trim();
                    }

                    return Encoding.GetEncoding(charset);
                }
            }

            // Reached when there is no Content-Type header, or when it mentions no charset.
            if (!mailItem.Message.Body.CharsetName.IsNullOrEmpty())
            {
                return Encoding.GetEncoding(mailItem.Message.Body.CharsetName);
            }

            // Last resort: the charset named in SharedMemory.NonMimeCharset.
            return Encoding.GetEncoding(SharedMemory.NonMimeCharset);
        }

        /// <summary>
        /// Detects signed or encrypted mail: a top-level Content-Type equal to
        /// application/pkcs7-mime or multipart/signed, or any attachment whose name ends in .p7m,
        /// .p7s, .p7c or .p7z, or whose content type starts with application/pkcs7-mime. The first
        /// two tests compare the whole header value for equality after lowercasing.
        /// </summary>
        public bool IsSignedMail(MailItem mailItem)
        {
            if (mailItem is null || mailItem.Message is null)
            {
                return false;
            }

            var contentType = mailItem.Message.MimeDocument.RootPart.Headers.FindFirst("Content-Type");
            if (contentType is not null)
            {
                var contentTypHeaderValue = contentType.Value;
                if (contentTypHeaderValue.ToLowerEng() == "application/pkcs7-mime")
                {
                    return true;
                }

                if (contentTypHeaderValue.ToLowerEng() == "multipart/signed")
                {
                    return true;
                }
            }

            // Attachments are checked one by one; the first signature-like name or type returns
            // true.
            if (mailItem.Message.Attachments is not null)
            {
                foreach (var attachment in mailItem.Message.Attachments)
                {
                    var fileName = attachment.FileName ?? string.Empty;
                    if (fileName.EndsWith(".p7m", StringComparison.OrdinalIgnoreCase) ||
                        fileName.EndsWith(".p7s", StringComparison.OrdinalIgnoreCase) ||
                        fileName.EndsWith(".p7c", StringComparison.OrdinalIgnoreCase) ||
                        fileName.EndsWith(".p7z", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    if (attachment.ContentType is not null && attachment.ContentType.StartsWith("application/pkcs7-mime", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the whole body as text using the body's own charset, or UTF-8 when it has none; a
        /// null body gives an empty string.
        /// </summary>
        public string ToReadableBody(Body body)
        {
            var readable = string.Empty;
            if (body is null)
            {
                return readable;
            }

            // The charset here comes from the body itself, not from the Content-Type parsing in
            // GetEncodingFromMIME.
            var encoding = Encoding.GetEncoding(body.CharsetName ?? "utf-8");
            using (var readStream = body.GetContentReadStream())
            {
                using (var sr = new StreamReader(readStream, encoding))
                {
                    readable = sr.ReadToEnd();
                }
            }

            return readable;
        }

        /// <summary>
        /// Inserts contentToInsert before the earliest condition text found in html, ignoring case.
        /// Example: with a gmail_quote div at index 120 and &lt;/body&gt; at index 400, the content
        /// goes in at 120.
        /// </summary>
        public string InsertContentBasedOnConditions(string html, string contentToInsert, List<(string conditionText, int behaviorIndex)> conditions)
        {
            // insertPosition starts at the end, so html with no match gets the content appended.
            int insertPosition = html.Length;
            foreach (var condition in conditions)
            {
                int conditionIndex = html.IndexOf(condition.conditionText, StringComparison.OrdinalIgnoreCase);
                if (conditionIndex != -1 && conditionIndex < insertPosition)
                {
                    insertPosition = conditionIndex;
                }
            }

            return html.Insert(insertPosition, contentToInsert);
        }

        /// <summary>
        /// Normalizes HTML: encode the input with the given encoding, run the text converter with
        /// that input encoding, then decode the output bytes.
        /// </summary>
        private string HtmlToHtml(string htmlContent, Encoding encoding)
        {
            var result = string.Empty;
            using (var inputStream = new MemoryStream(encoding.GetBytes(htmlContent)))
            {
                using (var outputStream = new MemoryStream())
                {
                    var converter = new HtmlToHtml();
                    converter.InputEncoding = encoding;
                    converter.Convert(inputStream, outputStream);
                    // The output bytes are decoded with the same encoding that encoded the input.
                    result = encoding.GetString(outputStream.ToArray());
                }
            }

            return result;
        }

        /// <summary>
        /// Turns HTML into plain text through the same encode, convert, decode steps.
        /// </summary>
        private string HtmlToText(string htmlContent, Encoding encoding)
        {
            var result = string.Empty;
            using (var inputStream = new MemoryStream(encoding.GetBytes(htmlContent)))
            {
                using (var outputStream = new MemoryStream())
                {
                    var converter = new HtmlToText();
                    converter.InputEncoding = encoding;
                    converter.Convert(inputStream, outputStream);
                    result = encoding.GetString(outputStream.ToArray());
                }
            }

            return result;
        }

        /// <summary>
        /// Turns HTML into RTF through the same encode, convert, decode steps.
        /// </summary>
        private string HtmlToRtf(string htmlContent, Encoding encoding)
        {
            var result = string.Empty;
            using (var inputStream = new MemoryStream(encoding.GetBytes(htmlContent)))
            {
                using (var outputStream = new MemoryStream())
                {
                    var converter = new HtmlToRtf();
                    converter.InputEncoding = encoding;
                    converter.Convert(inputStream, outputStream);
                    result = encoding.GetString(outputStream.ToArray());
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the cached configuration, loading it with ModelHelper.LoadModel on a miss. A
        /// failed load caches an empty AllContainerModel, so later calls return that empty model
        /// without loading again, and this method never returns null.
        /// </summary>
        public AllContainerModel? GetCachedAllContainerModel()
        {
            var cacheKey = "CachedAllContainerModel";
            var cached = SharedMemory.Get<AllContainerModel>(cacheKey);
            if (cached == null)
            {
                var newCached = ModelHelper.LoadModel();
                if (newCached != null)
                {
                    SharedMemory.AddOrUpdate(cacheKey, newCached);
                    return newCached;
                }
                else
                {
                    cached = new AllContainerModel();
                    SharedMemory.AddOrUpdate(cacheKey, cached);
                }
            }

            return cached;
        }

        /// <summary>
        /// Same miss-then-load pattern per action type, keyed with the action type's name; a failed
        /// load caches an empty list.
        /// </summary>
        public List<TemplateCatalogItem>? GetCachedLoadCatalog(ActionTypeEnum actionType)
        {
            var cacheKey = $"CachedLoadCatalog-{actionType}";
            var cached = SharedMemory.Get<List<TemplateCatalogItem>>(cacheKey);
            if (cached == null)
            {
                var newCached = TemplateBrowseBusiness.LoadCatalog(actionType);
                if (newCached != null)
                {
                    SharedMemory.AddOrUpdate(cacheKey, newCached);
                    return newCached;
                }
                else
                {
                    cached = new List<TemplateCatalogItem>();
                    SharedMemory.AddOrUpdate(cacheKey, cached);
                }
            }

            return cached;
        }

        /// <summary>
        /// Loads function parameters into the cache on a miss; a null load caches an empty list,
        /// and later calls do not retry the load.
        /// </summary>
        public List<FunctionCondition>? GetCachedFunctionsCatalog()
        {
            var cacheKey = $"CachedFunctionsCatalog";
            var cached = SharedMemory.Get<List<FunctionCondition>>(cacheKey);
            if (cached == null)
            {
                var newCached = FunctionsBusiness.LoadParameters();
                if (newCached != null)
                {
                    SharedMemory.AddOrUpdate(cacheKey, newCached);
                    return newCached;
                }
                else
                {
                    cached = new List<FunctionCondition>();
                    SharedMemory.AddOrUpdate(cacheKey, cached);
                }
            }

            return cached;
        }

        /// <summary>
        /// Template text per catalog entry, keyed by RowGuid. On a miss the loader's own result is
        /// returned directly, and later calls read the cache. A null catalog item gives an empty
        /// string without touching the cache.
        /// </summary>
        public string? GetCachedLoadTemplate(TemplateCatalogItem oCatalog)
        {
            if (oCatalog == null)
            {
                return string.Empty;
            }

            var cacheKey = $"GetCachedLoadTemplate-{oCatalog.RowGuid}";
            var cached = SharedMemory.Get<string>(cacheKey);
            // An empty template is cached as the text "emptyTemplate", so it is not loaded again;
            // every call returns an empty string for it.
            if (cached == null)
            {
                var newCached = TemplateBrowseBusiness.LoadTemplateContent(oCatalog);
                if (!newCached.IsNullOrEmpty())
                {
                    SharedMemory.AddOrUpdate(cacheKey, newCached);
                }
                else
                {
                    SharedMemory.AddOrUpdate(cacheKey, "emptyTemplate");
                }

                cached = newCached;
            }

            return cached == "emptyTemplate" ? string.Empty : cached;
        }

        /// <summary>
        /// Non-blank lines of a divider file, cached under its file name only, so two paths ending
        /// in the same file name share one entry. A missing file caches an empty list, and a file
        /// created later is not read while that entry stays.
        /// </summary>
        public List<string>? GetCachedDividers(string filePath)
        {
            var cacheKey = $"CachedDivider-" + filePath.GetFileName();
            var cached = SharedMemory.Get<List<string>>(cacheKey);
            if (cached == null)
            {
                if (filePath.IsExists())
                {
                    var alllines = Singleton<FileHelper>.Instance.ReadAllLines(filePath);
                    var alllinesRemove = alllines.Where(x => !x.Trim().IsNullOrEmpty()).ToList();
                    SharedMemory.AddOrUpdate(cacheKey, alllinesRemove);
                    return alllinesRemove;
                }

                cached = new List<string>();
                SharedMemory.AddOrUpdate(cacheKey, cached);
            }

            return cached;
        }

        /// <summary>
        /// Non-blank lines of the sender exclusion file, with the same file-name key and the same
        /// caching of an empty list when the file does not exist.
        /// </summary>
        public List<string>? GetCachedExludeSenders(string filePath)
        {
            var cacheKey = $"CachedExludeSenders-" + filePath.GetFileName();
            var cached = SharedMemory.Get<List<string>>(cacheKey);
            if (cached == null)
            {
                if (filePath.IsExists())
                {
                    var alllines = Singleton<FileHelper>.Instance.ReadAllLines(filePath);
                    var alllinesRemove = alllines.Where(x => !x.Trim().IsNullOrEmpty()).ToList();
                    SharedMemory.AddOrUpdate(cacheKey, alllinesRemove);
                    return alllinesRemove;
                }

                cached = new List<string>();
                SharedMemory.AddOrUpdate(cacheKey, cached);
            }

            return cached;
        }
    }
}

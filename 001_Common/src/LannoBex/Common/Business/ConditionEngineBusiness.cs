/*
 * Decides whether a rule's conditions match a converted message and answers the cached directory
 * lookups those checks need. RunSingleRule runs the exception list and then the condition list
 * through RunOnConditions. RunOnConditions turns the rows into an expression of r1, r2 … tokens
 * joined by and/or, with parentheses per group (GetConditionString), and hands it to
 * ConditionEngineExpressionParserBusiness together with one delegate per row. Each delegate calls
 * RunCondition, which switches on the row's field and operator GUID strings, compares sender,
 * recipients, subject, body, headers, attachments or flags with the row's value, and appends the
 * outcome to RunnedConditionNames. Directory data comes from the GetCached* methods, which try
 * SharedMemory, then TurboCacheBusiness.ReadModel, then LdapHelper, and store misses as empty or
 * false entries so a repeated lookup is answered from SharedMemory.
 */
using LannoBex.Common.Item;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text;
using System.Linq;
using Microsoft.Win32;
using LannoBex.Common.Dtos;
using LannoBex.Common.Extensions;
using System;
using LannoBex.Common.Models;
using LannoBex.Common.Contants;
using LannoBex.Common.Helper;
using LannoBex.Common.DirectoryServicesManager;
using System.Text.RegularExpressions;

namespace LannoBex.Common.Business
{
    /// <summary>
    /// Instances carry state between calls: RunnedConditionNames is replaced at the start of every
    /// RunOnConditions call that has at least one row and is appended to by every RunCondition
    /// call, and cacheLog is created once per instance.
    /// </summary>
    public class ConditionEngineBusiness
    {
        public ConditionEngineBusiness()
        {
            // Starts with an empty list so that reading RunnedConditionNames before any rule has
            // run gives no entries rather than a null reference.
            RunnedConditionNames = new List<(Guid, bool)>();
            // The cache log file is resolved once per instance from the file-log folder and is
            // written only when SharedMemory.WillLogFileInformation is set, in the GetCached*
            // methods.
            cacheLog = new FileLogHelper("cacheLog.txt".ToAttachPath(PathConstants.FileLogPath));
        }

        /// <summary>
        /// Holds one (RowGuid, result) pair per RunCondition call, in the order the parser invoked
        /// the delegates. It is not reset when RunOnConditions gets an empty list, so after
        /// RunSingleRule it holds the last non-empty list's outcomes.
        /// </summary>
        public List<(Guid, bool)> RunnedConditionNames;

        /// <summary>
        /// Shared by all GetCached* methods to record cache hits, read-model hits and raw LDAP
        /// results for one instance.
        /// </summary>
        private FileLogHelper cacheLog;

        /// <summary>
        /// Liste de gelen kurallar sırasıyla parantez içine alınarak kurallar arası andOr condition manipülasyonu yapılmaktadır.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public string GetConditionString(List<GridConditionItem> list, bool showGroup)
        {
            // Builds the boolean text for the parser in four passes: drop trailing disabled rows,
            // blank the group of disabled rows, bundle consecutive rows with the same group, then
            // emit one rN token per enabled row with parentheses around each grouped bundle. Rows
            // N keep their 1-based position, so rN always points at the Nth row of the list passed
            // in, which is how RunOnConditions maps tokens to delegates.
            StringBuilder sbAll = new StringBuilder();

            var targetList = new List<GridConditionItem>();
            bool startEnabled = false;
            // A null or empty list skips all work and returns an empty string; RunOnConditions
            // treats that empty text as true.
            if (list != null && list.Count > 0)
            {
                try
                {
                    #region Close Post Open Color Rule All

                    // Walks backwards and starts copying at the last enabled row, so only trailing
                    // disabled rows are dropped and every earlier row, enabled or not, keeps its
                    // position. Example: enabled, disabled, enabled, disabled gives a target list
                    // of the first three rows, so numbering r1 to r3 still lines up with the
                    // original rows.
                    for (int i = list.Count - 1; i >= 0; i--)
                    {
                        if (startEnabled || list[i].IsEnabled)
                        {
                            targetList.Insert(0, list[i]);

                            startEnabled = true;
                        }
                    }

                    // Empty when every row is disabled; the method then returns an empty string
                    // after the final trim.
                    if (targetList.Count > 0)
                    {
                        // Clearing the group of a disabled row stops it from opening or closing a
                        // parenthesis and splits it off from neighbouring grouped rows. Example:
                        // groups 1, 1 (disabled), 1 become 1, empty, 1, giving three bundles.
                        for (int a = 0; a < targetList.Count; a++)
                        {
                            if (targetList[a].IsEnabled == false)
                            {
                                // This writes to the caller's GridConditionItem objects, so a list
                                // passed in keeps the blanked groups after the call.
                                targetList[a].Group = string.Empty;
                            }
                        }

                        // Each bundle gets a fresh Guid only as a unique key; the Guid value
                        // itself is never read, and the emitted order follows the enumeration of
                        // this dictionary.
                        var groups = new Dictionary<Guid, List<GridConditionItem>>();

                        Guid newGuid = Guid.NewGuid();
                        var newList = new List<GridConditionItem>();

                        groups.Add(newGuid, newList);

                        // Safe to index here because the target list was checked to hold at least
                        // one row.
                        newList.Add(targetList[0]);

                        for (int j = 1; j < targetList.Count; j++)
                        {
                            // Only adjacent rows are compared, so the same group text used in two
                            // separated places forms two bundles. Example: groups 1, empty, 1
                            // yield (r1) and r2 or (r3) rather than one parenthesis around rows 1
                            // and 3.
                            if (targetList[j - 1].Group == targetList[j].Group)
                            {
                                newList.Add(targetList[j]);
                            }
                            else
                            {
                                newGuid = Guid.NewGuid();
                                newList = new List<GridConditionItem>();
                                newList.Add(targetList[j]);

                                groups.Add(newGuid, newList);
                            }
                        }

                        // runCount rises for every row, including disabled ones that emit nothing,
                        // which keeps rN equal to the row's position; groupCount tracks which
                        // bundle is being written.
                        var runCount = 0;
                        var groupCount = 0;


                        foreach (var item in groups)
                        {
                            groupCount++;
                            for (int a = 0; a < item.Value.Count; a++)
                            {
                                runCount++;
                                // The operator written after rN is row N's own AndOr, so it joins
                                // that row to the next emitted token. The last row's AndOr was
                                // emptied by ConvertToGridConditionItem, and any dangling operator
                                // is cropped at the end.
                                string tmpAndOr = item.Value[a].AndOr.ToLower();
                                string tmpGroup = item.Value[a].Group;
                                string tmpGroupDisp = string.Empty;
                                // Group text is appended right after the token only for display;
                                // RunOnConditions passes false so the parser sees plain r1, r2
                                // names that match its dictionary keys.
                                if (showGroup)
                                {
                                    tmpGroupDisp = item.Value[a].Group;
                                }

                                // Rows without a group get no parenthesis, so an ungrouped bundle
                                // of rows is written as a flat sequence of tokens and operators.
                                string tmpOpen = tmpGroup.IsNullOrEmpty() ? string.Empty : "(";
                                string tmpClose = tmpGroup.IsNullOrEmpty() ? string.Empty : ")";

                                // The first row of a bundle opens the parenthesis even when it is
                                // disabled, so a grouped bundle always gets its opening bracket.
                                if (a == 0)
                                {
                                    sbAll.Append(tmpOpen);
                                    if (item.Value[a].IsEnabled)
                                    {
                                        // A one-row bundle closes its own parenthesis. Example: a
                                        // single enabled row 1 in group 1 with AndOr And gives
                                        // "(r1) and ".
                                        if (item.Value.Count == 1)
                                            sbAll.Append(string.Format("r{0}{1}{2} {3} ", runCount, tmpGroupDisp, tmpClose?? "", tmpAndOr));
                                        else
                                            sbAll.Append(string.Format("r{0}{1} {2} ", runCount, tmpGroupDisp, tmpAndOr));
                                    }
                                }
                                else if (a == item.Value.Count - 1)
                                {
                                    // A disabled last row emits no token, only the closing text,
                                    // which is empty because a disabled row's group was blanked
                                    // above.
                                    if (item.Value[a].IsEnabled == false)
                                    {
                                        if (groupCount == groups.Keys.Count)
                                        {
                                            var tmpManipulationString = sbAll.ToString().TrimCrLf().CropEnd("and").CropEnd("or").TrimCrLf();
                                            sbAll = new StringBuilder();
                                            sbAll.Append(tmpManipulationString);
                                        }
                                            sbAll.Append(tmpClose??"");
                                    }
                                    else
                                    {
                                        // An enabled last row writes its token, the closing
                                        // parenthesis and its operator. Example: rows 1 and 2 in
                                        // group 1 with And and Or give "(r1 and r2) or ".
                                        sbAll.Append(string.Format("r{0}{1}{2} {3} ", runCount, tmpGroupDisp, tmpClose??"", tmpAndOr));
                                    }
                                }
                                else
                                {
                                    // Middle rows emit a token only when enabled; disabled middle
                                    // rows leave no text, so the previous enabled row's operator
                                    // joins directly to the next enabled row.
                                    if (item.Value[a].IsEnabled)
                                        sbAll.Append(string.Format("r{0}{1} {2} ", runCount, tmpGroupDisp, tmpAndOr));
                                }
                            }
                        }
                    }

                    #endregion

                    // Removes a trailing and/or left by the last emitted row. Example: rows 1 and
                    // 2 enabled and row 3 disabled give "r1 and r2 or " because row 2's AndOr was
                    // not emptied; the crop leaves "r1 and r2".
                    var tmp = sbAll.ToString().TrimCrLf().CropEnd("and").CropEnd("or").TrimCrLf();
                    sbAll = new StringBuilder();
                    sbAll.Append(tmp);
                }
                catch { }
            }

            // Any exception in the building is swallowed, and the text built up to that point is
            // returned without the final crop.
            return sbAll.ToString();
        }

        /// <summary>
        /// RuleCondition classını GridCondition classına çevirmek için kullanılıyor.
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public List<GridConditionItem> ConvertToGridConditionItem(IList<RuleCondition> conditions)
        {
            // Produces one GridConditionItem per RuleCondition in the same order, so a
            // GridConditionItem's position matches the row index RunOnConditions uses for its rN
            // keys.
            var conditionItems = new List<GridConditionItem>();
            var conditionOrderNum = 0;
            // Null or empty input returns an empty list instead of throwing.
            if (conditions == null || conditions.Count == 0) { return conditionItems; }


            foreach (var item in conditions)
            {
                // OrderNum is 1-based and equals the rN number GetConditionString later writes for
                // this row.
                conditionOrderNum++;
                var rule = new GridConditionItem();

                rule.OrderNum = conditionOrderNum;
                rule.Group = item.Group;
                rule.RowGuid = item.RowGuid;
                // The field text is the part of the field's display text cut by LeftOrRight at
                // '-', then trimmed.
                rule.Field = ConditionHelper.GetText(item.FieldType).LeftOrRight('-', true, false).Trim();
                rule.Operator = ConditionHelper.GetText(item.OperatorType);
                rule.AndOr = ConditionHelper.GetText(item.AndOrType);

                // IsEnabled, Group and AndOr are the only members GetConditionString reads; Field,
                // Operator and Value serve the textual form of the row.
                rule.IsEnabled = item.IsEnabled;

                if (conditionOrderNum == conditions.Count) { rule.AndOr = string.Empty; }// Liste buranın sonu ise son zorunlu elemandaki lAndOr alanını Boşaltıyorum; Çünkü sözdizimi hatası oluşacaktır.

                // The outer switch picks the field by its GUID string and the inner switch picks
                // the operator; each case only fills Value with a string form of the stored value.
                // An unknown field or operator leaves Value unset but the row is still added.
                switch (item.FieldType.ToString())
                {
                    case "f70a73af-f29e-4891-b801-bd8be2d60b70": // Sender
                        switch (item.OperatorType.ToString())
                        {
                            // This operator GUID, labelled Binding All Data in RunCondition,
                            // carries no value, so Value stays unset.
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de":
                                break;
                            case "c14c68ed-4615-41af-b409-c3aa7e0a8a8f":
                                // Object-shaped values are converted to their DTO with
                                // ToSafeConvert and then stored through Convert.ToString, so the
                                // text is whatever that DTO's ToString produces.
                                SharedEmailAddressesDto cond_senderAdressIsIn = item.Value.ToSafeConvert<SharedEmailAddressesDto>();
                                rule.Value = Convert.ToString(cond_senderAdressIsIn);
                                break;
                            case "7b433134-727b-4668-9447-548ba6ceaa38":
                                SharedTextValueDto cond_senderDirectoryPathContains = item.Value.ToSafeConvert<SharedTextValueDto>();
                                rule.Value = Convert.ToString(cond_senderDirectoryPathContains);
                                break;
                            case "5ab42651-8e7d-448e-aa00-9f11cd54bd64":
                                SharedTextValueDto cond_senderIsAdGroup = item.Value.ToSafeConvert<SharedTextValueDto>();
                                rule.Value = Convert.ToString(cond_senderIsAdGroup);
                                break;
                            case "aece4c1b-dd67-4fa0-b452-8576269230de":
                                SharedActiveDirectoryFilterDto activeDirectoryFilter = item.Value.ToSafeConvert<SharedActiveDirectoryFilterDto>();
                                rule.Value = Convert.ToString(activeDirectoryFilter);
                                break;
                            case "c9107b7c-c032-4070-80e6-2c65933beb01":
                                SharedTextValueDto cond_senderIsInGroupAndNestedgroup = item.Value.ToSafeConvert<SharedTextValueDto>();
                                rule.Value = Convert.ToString(cond_senderIsInGroupAndNestedgroup);
                                break;
                            case "9bb74da9-96b4-4b1a-b3dc-5f80a70f482d":
                                SharedTextValueDto senderDNEndsWith = item.Value.ToSafeConvert<SharedTextValueDto>();
                                rule.Value = Convert.ToString(senderDNEndsWith);
                                break;
                            case "32887f06-d705-4909-bb14-f15a5258f897":
                                // Boolean values are serialized to JSON first and parsed back with
                                // ToBool, so Value holds the bool's string form.
                                var cond_msgInternal = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_msgInternal);
                                break;
                            case "e74225d8-0761-4297-916d-f095b8c948dc":
                                var cond_msgOutgoing = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_msgOutgoing);
                                break;
                            case "de4caa64-dbd8-44f8-b351-d194a2b0feb1":
                                var cond_senderDisabled = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_senderDisabled);
                                break;
                        }
                        break;
                    // Recipient rows accept the same operators as sender rows plus the blacklist
                    // operator, whose value converts to RecipientsBlackListManagerDto.
                    case "97c89188-dc02-4357-9314-b6b76658a811": // Recipients
                        switch (item.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de":
                                break;
                            case "c14c68ed-4615-41af-b409-c3aa7e0a8a8f":
                                SharedEmailAddressesDto cond_senderAdressIsIn = item.Value.ToSafeConvert<SharedEmailAddressesDto>();
                                rule.Value = Convert.ToString(cond_senderAdressIsIn);
                                break;
                            case "7b433134-727b-4668-9447-548ba6ceaa38":
                                SharedTextValueDto cond_senderDirectoryPathContains = item.Value.ToSafeConvert<SharedTextValueDto>();
                                rule.Value = Convert.ToString(cond_senderDirectoryPathContains);
                                break;
                            case "5ab42651-8e7d-448e-aa00-9f11cd54bd64":
                                SharedTextValueDto cond_senderIsAdGroup = item.Value.ToSafeConvert<SharedTextValueDto>();
                                rule.Value = Convert.ToString(cond_senderIsAdGroup);
                                break;
                            case "aece4c1b-dd67-4fa0-b452-8576269230de":
                                SharedActiveDirectoryFilterDto activeDirectoryFilter = item.Value.ToSafeConvert<SharedActiveDirectoryFilterDto>();
                                rule.Value = Convert.ToString(activeDirectoryFilter);
                                break;
                            case "c9107b7c-c032-4070-80e6-2c65933beb01":
                                SharedTextValueDto cond_senderIsInGroupAndNestedgroup = item.Value.ToSafeConvert<SharedTextValueDto>();
                                rule.Value = Convert.ToString(cond_senderIsInGroupAndNestedgroup);
                                break;
                            case "a4275dd6-a353-4f79-ba3e-9ef8a17f5580": // Blacklist
                                RecipientsBlackListManagerDto blackList = item.Value.ToSafeConvert<RecipientsBlackListManagerDto>();
                                rule.Value = Convert.ToString(blackList);
                                break;
                            case "9bb74da9-96b4-4b1a-b3dc-5f80a70f482d":
                                SharedTextValueDto senderDNEndsWith = item.Value.ToSafeConvert<SharedTextValueDto>();
                                rule.Value = Convert.ToString(senderDNEndsWith);
                                break;
                            case "32887f06-d705-4909-bb14-f15a5258f897":
                                var cond_msgInternal = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_msgInternal);
                                break;
                            case "e74225d8-0761-4297-916d-f095b8c948dc":
                                var cond_msgOutgoing = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_msgOutgoing);
                                break;
                            case "de4caa64-dbd8-44f8-b351-d194a2b0feb1":
                                var cond_senderDisabled = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_senderDisabled);
                                break;
                        }
                        break;
                    // The field GUID labelled Subject in RunCondition: equals and regex values
                    // convert as plain text, keyword values as a keyword list.
                    case "d5c879b7-5d44-4652-bef1-2d97ff8a533e":
                        switch (item.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de":
                                break;
                            case "f62c0b1e-044d-48f4-b3f5-504a8046423e":
                                SharedTextValueDto cond_subjectEquals = item.Value.ToSafeConvert<SharedTextValueDto>();
                                rule.Value = Convert.ToString(cond_subjectEquals);
                                break;
                            case "d5ae9c57-dea0-4c25-b1d0-a1776a04c49c":
                                SharedTextValueDto cond_subjectRegexPattern = item.Value.ToSafeConvert<SharedTextValueDto>();
                                rule.Value = Convert.ToString(cond_subjectRegexPattern);
                                break;
                            case "b08ca81d-9ee8-44f5-aa7f-e43f058a9751":
                                SharedEditKeywordsDto cond_subjectContainKeywords = item.Value.ToSafeConvert<SharedEditKeywordsDto>();
                                rule.Value = Convert.ToString(cond_subjectContainKeywords);
                                break;
                        }
                        break;
                    // The field GUID labelled BodyText in RunCondition supports only the keyword
                    // operator.
                    case "9e1bf0fc-7606-4485-ad16-da8d4407473a": 
                        switch (item.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de":
                                break;
                            case "b08ca81d-9ee8-44f5-aa7f-e43f058a9751":
                                SharedEditKeywordsDto cond_bodyContainKeywords = item.Value.ToSafeConvert<SharedEditKeywordsDto>();
                                rule.Value = Convert.ToString(cond_bodyContainKeywords);
                                break;
                        }
                        break;
                    // Direction operators store a bool here, although RunCondition compares only
                    // the message's direction and does not read the stored value.
                    case "98f4104b-a981-4d55-9cc1-028e6b246108": // Message Direction
                        switch (item.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de":
                                break;
                            case "32887f06-d705-4909-bb14-f15a5258f897":
                                var cond_directionInternal = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_directionInternal);
                                break;
                            case "758bfa38-c5fc-4ddc-afad-fe17a3d8faca":
                                var cond_directionOutgoing = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_directionOutgoing);
                                break;
                            case "63047b33-9013-4de1-b011-a9187494c6c2":
                                var cond_directionIncoming = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_directionIncoming);
                                break;
                        }
                        break;
                    // Header operators convert to the name, value or name-and-value DTOs that
                    // RunCondition deserializes for the same GUIDs.
                    case "62f4ec5d-2fef-4dee-966e-7feede35cf9f": // Message Header
                        switch (item.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de":
                                break;
                            case "97b8d772-06a9-4a10-a940-e0b737bcfd9f":
                                MessageHeaderNameDto cond_name = item.Value.ToSafeConvert<MessageHeaderNameDto>();
                                rule.Value = Convert.ToString(cond_name);
                                break;
                            case "33111932-7479-44fa-ab2e-a7df43f18986":
                                MessageHeaderValueDto cond_value = item.Value.ToSafeConvert<MessageHeaderValueDto>();
                                rule.Value = Convert.ToString(cond_value);
                                break;
                            case "c3aab42f-3b7b-4a3f-848f-f428e21ceb14":
                                MessageHeaderNameValueDto cond_nameValue = item.Value.ToSafeConvert<MessageHeaderNameValueDto>();
                                rule.Value = Convert.ToString(cond_nameValue);
                                break;
                        }
                        break;
                    // Message type operators store a bool string; RunCondition decides these by
                    // the message's type alone.
                    case "38a67f66-3a9d-4057-a49d-a7d8be18910b": // Message Type
                        switch (item.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de":
                                break;
                            case "5a43f1a2-c718-43f7-878e-b4ac71bd13a0":
                                var cond_newMessage = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_newMessage);
                                break;
                            case "52b96206-540a-4087-b20c-9dfef7e25b9c":
                                var cond_replyAndForward = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_replyAndForward);
                                break;
                            case "0155d4f5-9db4-4f6d-89cb-87bc47d274e4":
                                var cond_oof = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_oof);
                                break;
                            case "89f3740f-d6f0-4517-b345-54170856ba9a":
                                var cond_mettingRequest = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_mettingRequest);
                                break;
                        }
                        break;
                    // Attachment operators: the empty and not-empty checks hold bools, the
                    // extension check a keyword list, and both size checks an
                    // AttachmentSpecificSizeDto.
                    case "d47db4f8-c20c-4eac-be11-a8eca4b79730": // Attachment
                        switch (item.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de": // Binding All Data
                                break;
                            case "02ea9d4a-a9b2-4f17-a108-58f07dae834c":
                                var cond_attachmentEmpty = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_attachmentEmpty);
                                break;
                            case "d5ce92c5-982e-483b-93d7-bc43bcffded9":
                                var cond_attachmentNotEmpty = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_attachmentNotEmpty);
                                break;
                            case "2ee4e23f-870e-437a-ab52-1f74523c28d1":
                                SharedEditKeywordsDto cond_containAttachmentBySpecificExt = item.Value.ToSafeConvert<SharedEditKeywordsDto>();
                                rule.Value = Convert.ToString(cond_containAttachmentBySpecificExt);
                                break;
                            case "9ce001bf-bfe6-419e-9c9c-1e84e4166ab4":
                                AttachmentSpecificSizeDto cond_attachmentSpecificSize = item.Value.ToSafeConvert<AttachmentSpecificSizeDto>();
                                rule.Value = Convert.ToString(cond_attachmentSpecificSize);
                                break;
                            case "615826a2-8e0c-4b79-bb3d-eacd773ff6e5":
                                AttachmentSpecificSizeDto cond_attachmentSpecificTotalSize = item.Value.ToSafeConvert<AttachmentSpecificSizeDto>();
                                rule.Value = Convert.ToString(cond_attachmentSpecificTotalSize);
                                break;
                        }
                        break;
                    // The field GUID whose operators are labelled Is Encypted and Is Digitaly
                    // Signed; both store a bool string.
                    case "f17f6295-e48c-4c34-bf57-1a9187f18f51":
                        switch (item.OperatorType.ToString())
                        {
                            case "b72ea92a-cef2-434d-b5cc-9c48fbcf3d13": // Is Encypted
                                var cond_isEncrypted = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_isEncrypted);
                                break;
                            case "4c3e0c4a-3294-4498-a4c9-eb792a34d901": // Is Digitaly Signed
                                var cond_isDigitalySigned = Singleton<JsonHelper>.Instance.SerializeObject(item.Value).ToBool();
                                rule.Value = Convert.ToString(cond_isDigitalySigned);
                                break;
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de":
                                break;
                        }
                        break;
                }

                // Every input row produces exactly one output row, matched or not, so counts and
                // positions stay aligned with the input.
                conditionItems.Add(rule);
            }

            return conditionItems;
        }


        /// <summary>
        /// Gelen conditionların işletilmesi, and/or işlemlerinin uygulanması tüm işlem.
        /// </summary>
        /// <param name="ruleConditions"></param>
        /// <param name="tci"></param>
        /// <returns></returns>
        public ResultItem<bool> RunOnConditions(List<RuleCondition> ruleConditions, TransportConvertedItem tci)
        {
            // The result starts with Data false and is returned unchanged on success paths that
            // set Data, or with IsOk false and the exception message when anything in the try
            // block throws.
            ResultItem<bool> resultItem = new ResultItem<bool>(true, false, "");

            // An empty list counts as a match. RunSingleRule guards against this by also requiring
            // a positive count of enabled rows.
            if (ruleConditions.Count == 0)
            {
                resultItem.Data = true;
                return resultItem;
            }

            // Replaced before each evaluation so the list holds only this call's outcomes; the
            // early return above skips this, leaving the previous call's entries in place.
            RunnedConditionNames = new List<(Guid, bool)>();

            try
            {
                // The grid rows are used only to build the expression text; the RuleCondition
                // objects themselves are what the delegates evaluate.
                List<GridConditionItem> runnedConditions = ConvertToGridConditionItem(ruleConditions);

                // Maps token names to lazy checks: a RunCondition call happens only when the
                // parser's evaluation invokes that token's delegate.
                Dictionary<string, Func<bool>> dict = new Dictionary<string, Func<bool>>();

                for (int i = 0; i < ruleConditions.Count; i++)
                {
                    RuleCondition oCondition = ruleConditions[i];
                    // The key r{i+1} matches the rN number GetConditionString writes for row i.
                    // oCondition is declared inside the loop, so each lambda captures its own row
                    // rather than the last one.
                    dict.Add(string.Format("r{0}", i + 1), () => RunCondition(ref oCondition, tci));
                }

                // The parser receives the dictionary before parsing, so every rN in the expression
                // must have a key here; disabled rows also get a delegate but never appear in the
                // text.
                var parser = new ConditionEngineExpressionParserBusiness(dict);

                var expression = GetConditionString(runnedConditions, false);
                // When every row is disabled the expression is empty and the result is true, the
                // same as for an empty list.
                if (expression.IsNullOrEmpty())
                {
                    resultItem.Data = true;
                    return resultItem;
                }

                // Parse then Evaluate runs the delegates; each call appends to
                // RunnedConditionNames, so its order follows the parser's evaluation order.
                var result = parser.Parse(expression).Evaluate();
                resultItem.Data = result;
            }
            catch (Exception x)
            {
                // Errors are reported through IsOk and Message while Data keeps its last value,
                // which is false unless already set; RunSingleRule reads only Data.
                resultItem.IsOk = false;
                resultItem.Message = x.Message;
            }

            return resultItem;

        }

        /// <summary>
        /// <para>Tek bir kuralın çalıştırılması</para>
        /// </summary>
        /// <param name="ruleCondition"></param>
        /// <param name="tci"></param>
        /// <returns>Condition Logic Sonucu True / False</returns>

        bool RunCondition(ref RuleCondition ruleCondition, TransportConvertedItem tci)
        {
            // A null row or message gives false without adding anything to RunnedConditionNames.
            bool result = false;
            if (ruleCondition == null || tci == null) { return result; }


            try
            {
                // Every branch sets result from its own comparison; a field or operator GUID
                // without a case leaves result false, and a thrown exception is swallowed below
                // with result at its value up to the throw.
                switch (ruleCondition.FieldType.ToString())
                {
                    case "f70a73af-f29e-4891-b801-bd8be2d60b70": // Sender
                        #region
                        switch (ruleCondition.OperatorType.ToString())
                        {
                            // Binding All Data adds no test and returns false.
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de": // Binding All Data
                                break;
                            case "c14c68ed-4615-41af-b409-c3aa7e0a8a8f":// SenderAddressIsIn
                                {
                                    // The stored value object is serialized to JSON and
                                    // deserialized into the expected DTO, which turns whatever
                                    // shape Value holds into the typed form the check reads.
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_senderAdressIsIn = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedEmailAddressesDto>(_value);
                                    var valueArray = new List<string>();
                                    if (cond_senderAdressIsIn != null)
                                    {
                                        foreach (var x in cond_senderAdressIsIn.EmailAddresses)
                                        {
                                            // Each address entry may itself hold several entries
                                            // separated by ';'; empty pieces are removed and the
                                            // collected list is trimmed before matching.
                                            var arr = x.Trim().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                            valueArray.AddRange(arr);
                                        }

                                        valueArray = valueArray.TrimArray().ToList();
                                    }
                                    var andResult = false;
                                    // Any one pattern matching the sender address is enough;
                                    // patterns follow LikeSearch, so a plain entry needs the whole
                                    // address to be equal apart from case, and '*' at either end
                                    // widens it.
                                    foreach (var line in valueArray)
                                    {
                                        andResult = LikeSearch(line, tci.From.Address.ToTrim());
                                        if (andResult)
                                        {
                                            break;
                                        }
                                    }
                                    result = andResult;
                                }
                                break;
                            case "7b433134-727b-4668-9447-548ba6ceaa38": // SenderDirectoryPathContains
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_senderDirectoryPathContains = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(_value);
                                    bool innerResult = false;

                                    // When the message carries no DN for the sender, the DN is
                                    // taken from the directory by address; a result whose
                                    // ObjectGUID equals Guid.Empty is treated as not found and
                                    // leaves false.
                                    var distinguishedName = tci.From.DistinguieshedName;
                                    if (distinguishedName.IsNullOrEmpty())
                                    {
                                        var sender = GetCachedUser(tci.From.Address.ToTrim());
                                        if (sender != null && sender.ObjectGUID != Guid.Empty)
                                        {
                                            // The comparison is whole-string equality of the DN
                                            // with the trimmed value.
                                            innerResult = sender.DistinguishedName == cond_senderDirectoryPathContains.Value.ToTrim();
                                        }
                                    }
                                    else
                                    {
                                        innerResult = distinguishedName == cond_senderDirectoryPathContains.Value.ToTrim();
                                    }

                                    result = innerResult;
                                }
                                break;
                            case "5ab42651-8e7d-448e-aa00-9f11cd54bd64":// SenderIsAdGroup
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_senderIsAdGroup = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(_value);
                                    bool innerResult = false;

                                    // A sender DN equal to the trimmed value matches directly;
                                    // otherwise the result is whether the sender's address belongs
                                    // to a directory group, looked up through GetCachedIsADGroup.
                                    if (tci.From.DistinguieshedName == cond_senderIsAdGroup.Value.ToTrim())
                                    {
                                        innerResult = true;
                                    }
                                    else
                                    {
                                        innerResult = GetCachedIsADGroup(tci.From.Address);
                                    }

                                    result = innerResult;
                                }
                                break;
                            case "aece4c1b-dd67-4fa0-b452-8576269230de":
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    SharedActiveDirectoryFilterDto activeDirectoryFilter = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedActiveDirectoryFilterDto>(_value);
                                    bool innerResult = false;
                                    // Needs a sender address; the attribute named in the filter is
                                    // fetched for that address through
                                    // GetCachedPropertiesByFromAddress and missing attributes
                                    // leave false.
                                    if (!tci.From.Address.IsNullOrEmpty())
                                    {
                                        var properties = GetCachedPropertiesByFromAddress(tci.From.Address.ToTrim(), new List<string>() { activeDirectoryFilter.Attribute });

                                        if (properties != null && properties.Keys.Count > 0)
                                        {
                                            {
                                                if (properties.Keys.Contains(activeDirectoryFilter.Attribute))
                                                {
                                                    var choosenProperty = properties[activeDirectoryFilter.Attribute];

                                                    // Equal compares each attribute value trimmed and
                                                    // lower-cased with the filter value; Contains is
                                                    // true when any non-null value contains the filter
                                                    // value, both lower-cased. Example: values "Sales
                                                    // Team" with Contains "team" matches, with Equal it
                                                    // does not.
                                                    if (activeDirectoryFilter.ActiveDirectoryFilterConditionType == ActiveDirectoryFilterConditionType.Equal)
                                                    {
                                                        foreach (var val in choosenProperty)
                                                        {
                                                            if (Convert.ToString(val).ToTrim().ToLowerEng() == Convert.ToString(activeDirectoryFilter.Value).ToTrim().ToLowerEng())
                                                            {
                                                                innerResult = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else if (activeDirectoryFilter.ActiveDirectoryFilterConditionType == ActiveDirectoryFilterConditionType.Contains)
                                                    {
                                                        innerResult = choosenProperty.Any(x => x != null && x.ToString().ToTrim().ToLowerEng().Contains(activeDirectoryFilter.Value.ToTrim().ToLowerEng()));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    result = innerResult;
                                }
                                break;
                            case "c9107b7c-c032-4070-80e6-2c65933beb01":// SenderIsInGroupAndNestedgroup
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_senderIsInGroupAndNestedgroup = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(_value);
                                    bool innerResult = false;

                                    // Group membership is checked against the nested group list of
                                    // the sender's DN, taken from the message or, when missing,
                                    // from the directory by address; an empty group list leaves
                                    // false.
                                    var distinguishedName = tci.From.DistinguieshedName;
                                    if (distinguishedName.IsNullOrEmpty())
                                    {
                                        var sender = GetCachedUser(tci.From.Address.ToTrim());
                                        if (sender != null && sender.ObjectGUID != Guid.Empty)
                                        {
                                            distinguishedName = sender.DistinguishedName;
                                            var nestedGroups = GetCachedUserNestedGroupsByDistinguishedName(distinguishedName);
                                            if (nestedGroups != null && nestedGroups.Count > 0)
                                            {
                                                // List.Contains is an exact, case-sensitive
                                                // comparison, so the configured group text must
                                                // match the stored group DN character for character.
                                                innerResult = nestedGroups.Contains(cond_senderIsInGroupAndNestedgroup.Value);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var nestedGroups = GetCachedUserNestedGroupsByDistinguishedName(distinguishedName);
                                        if (nestedGroups != null && nestedGroups.Count > 0)
                                        {
                                            innerResult = nestedGroups.Contains(cond_senderIsInGroupAndNestedgroup.Value);
                                        }
                                    }

                                    result = innerResult;
                                }
                                break;
                            case "9bb74da9-96b4-4b1a-b3dc-5f80a70f482d":// SenderDNEndsWith
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var senderDNEndsWith = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(_value);
                                    bool innerResult = false;

                                    // Both paths normalize the DN with ToConvertDistinguishedName
                                    // before EndsWith; the DN from the directory path compares
                                    // with the trimmed value, the message DN path with the value
                                    // as stored.
                                    var distinguishedName = tci.From.DistinguieshedName;
                                    if (distinguishedName.IsNullOrEmpty())
                                    {
                                        var sender = GetCachedUser(tci.From.Address.ToTrim());
                                        if (sender != null && sender.ObjectGUID != Guid.Empty)
                                        {
                                            distinguishedName = sender.DistinguishedName.ToConvertDistinguishedName();
                                            innerResult = distinguishedName.EndsWith(senderDNEndsWith.Value.ToTrim());
                                        }
                                    }
                                    else
                                    {
                                        distinguishedName = distinguishedName.ToConvertDistinguishedName();
                                        if (!distinguishedName.IsNullOrEmpty())
                                        {
                                            innerResult = distinguishedName.EndsWith(senderDNEndsWith.Value);
                                        }
                                    }

                                    result = innerResult;
                                }
                                break;
                            case "32887f06-d705-4909-bb14-f15a5258f897": // IsInternal
                                var cond_msgInternal = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                // The stored bool selects the side: true matches an internal
                                // sender and false matches an external one.
                                result = cond_msgInternal.ToBool() == tci.From.IsInternal;
                                break;
                            case "e74225d8-0761-4297-916d-f095b8c948dc": // IsOutgoing
                                var cond_msgOutgoing = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                // The stored bool is compared with the negation of IsInternal, so
                                // true matches an external sender and false an internal one.
                                result = cond_msgOutgoing.ToBool() == !tci.From.IsInternal;
                                break;
                            case "de4caa64-dbd8-44f8-b351-d194a2b0feb1": // SenderDisabled
                                var cond_senderDisabled = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                {
                                    var innerResult = false;
                                    // Only internal senders are checked against the directory; an
                                    // external sender always yields false, and the stored value is
                                    // not compared.
                                    if (tci.From.IsInternal)
                                    {
                                        innerResult = GetCachedUserIsDisabled(tci.From.Address.ToTrim());
                                    }

                                    result = innerResult;
                                }
                                break;
                        }
                        #endregion
                        break;
                    case "97c89188-dc02-4357-9314-b6b76658a811": // Recipients 
                        #region
                        switch (ruleCondition.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de": // Binding All Data
                                break;
                            // True as soon as any recipient address matches any pattern; the outer
                            // loop stops once the inner one reports a match, so andResult keeps
                            // the true value.
                            case "c14c68ed-4615-41af-b409-c3aa7e0a8a8f": // RecipientAdressIsIn
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_recipients_RecipientAdressIsIn = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedEmailAddressesDto>(_value);
                                    var valueList = new List<string>();
                                    if (cond_recipients_RecipientAdressIsIn != null)
                                    {
                                        foreach (var x in cond_recipients_RecipientAdressIsIn.EmailAddresses)
                                        {
                                            // Same splitting as the sender check: entries holding
                                            // several addresses separated by ';' are expanded
                                            // before matching.
                                            var arr = x.Trim().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                            valueList.AddRange(arr);
                                        }

                                        valueList = valueList.TrimArray().ToList();
                                    }
                                    var andResult = false;
                                    foreach (var recipient in tci.Recipients)
                                    {
                                        var innerResult = false;
                                        foreach (var line in valueList)
                                        {
                                            // An empty recipient list or empty pattern list leaves
                                            // andResult false.
                                            andResult = LikeSearch(line, recipient.Address.ToTrim());
                                            if (andResult)
                                            {
                                                innerResult = true;
                                                break;
                                            }
                                        }

                                        if (innerResult)
                                        {
                                            break;
                                        }
                                    }

                                    result = andResult;
                                }
                                break;
                            // Only internal recipients are checked; each uses its own DN or one
                            // fetched by address, and the first recipient whose DN equals the
                            // trimmed value ends the loop with true.
                            case "7b433134-727b-4668-9447-548ba6ceaa38": // RecipientsDirectoryPathContains
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_recipientsRecipientsDirectoryPathContains = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(_value);
                                    var andResult = false;
                                    foreach (var recipient in tci.Recipients)
                                    {
                                        if (recipient.IsInternal)
                                        {
                                            var distinguishedName = recipient.DistinguieshedName;
                                            if (distinguishedName.IsNullOrEmpty())
                                            {
                                                var user = GetCachedUser(recipient.Address.ToTrim());
                                                if (user != null && user.ObjectGUID != Guid.Empty)
                                                {
                                                    andResult = user.DistinguishedName == cond_recipientsRecipientsDirectoryPathContains.Value.ToTrim();
                                                    if (andResult)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                andResult = distinguishedName == cond_recipientsRecipientsDirectoryPathContains.Value.ToTrim();
                                                if (andResult)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    result = andResult;
                                }
                                break;
                            // For each internal recipient, an exact DN match or a directory group
                            // hit on the recipient's address ends the loop with true; external
                            // recipients are skipped.
                            case "5ab42651-8e7d-448e-aa00-9f11cd54bd64":   // RecipientsIsAdGroup
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_recipients_RecipientsIsAdGroup = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(_value);
                                    var andResult = false;
                                    foreach (var recipient in tci.Recipients)
                                    {
                                        if (recipient.IsInternal)
                                        {
                                            if (recipient.DistinguieshedName == cond_recipients_RecipientsIsAdGroup.Value.ToTrim())
                                            {
                                                andResult = true;
                                                break;
                                            }
                                            andResult = GetCachedIsADGroup(recipient.Address);
                                            if (andResult)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    result = andResult;
                                }
                                break;
                            // Applies the attribute filter per internal recipient and stops at the
                            // first match; the attribute is requested for each recipient's own
                            // address.
                            case "aece4c1b-dd67-4fa0-b452-8576269230de":
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    SharedActiveDirectoryFilterDto activeDirectoryFilter = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedActiveDirectoryFilterDto>(_value);
                                    bool andResult = false;

                                    foreach (var recipient in tci.Recipients)
                                    {
                                        if (recipient.IsInternal)
                                        {
                                            bool innerResult = false;
                                            var properties = GetCachedPropertiesByFromAddress(recipient.Address.ToTrim(), new List<string>() { activeDirectoryFilter.Attribute });

                                            if (properties != null && properties.Keys.Count > 0)
                                            {
                                                if (properties.Keys.Contains(activeDirectoryFilter.Attribute))
                                                {
                                                    var choosenProperty = properties[activeDirectoryFilter.Attribute];

                                                    if (activeDirectoryFilter.ActiveDirectoryFilterConditionType == ActiveDirectoryFilterConditionType.Equal)
                                                    {
                                                        foreach (var val in choosenProperty)
                                                        {
                                                            if (Convert.ToString(val).ToTrim().ToLowerEng() == Convert.ToString(activeDirectoryFilter.Value).ToTrim().ToLowerEng())
                                                            {
                                                                andResult = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else if (activeDirectoryFilter.ActiveDirectoryFilterConditionType == ActiveDirectoryFilterConditionType.Contains)
                                                    {
                                                        andResult = choosenProperty.Any(x => x != null && x.ToString().ToTrim().ToLower().Contains(activeDirectoryFilter.Value.ToTrim().ToLower()));
                                                    }
                                                }
                                                // innerResult copies andResult only when properties
                                                // were found, and drives the break; andResult is
                                                // what the case returns.
                                                innerResult = andResult;
                                            }
                                            if (innerResult) { break; }
                                        }
                                    }
                                    result = andResult;
                                }
                                break;
                            // Same nested group test as the sender case, run per internal
                            // recipient with its DN from the message or the directory, stopping at
                            // the first recipient in the group.
                            case "c9107b7c-c032-4070-80e6-2c65933beb01":// RecipientIsInGroupAndNestedgroup
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_senderIsInGroupAndNestedgroup = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(_value);
                                    var andResult = false;
                                    foreach (var recipient in tci.Recipients)
                                    {
                                        if (recipient.IsInternal)
                                        {
                                            var distinguishedName = recipient.DistinguieshedName;
                                            if (distinguishedName.IsNullOrEmpty())
                                            {
                                                var sender = GetCachedUser(recipient.Address.ToTrim());
                                                if (sender != null && sender.ObjectGUID != Guid.Empty)
                                                {
                                                    distinguishedName = sender.DistinguishedName;
                                                    var nestedGroups = GetCachedUserNestedGroupsByDistinguishedName(distinguishedName);
                                                    if (nestedGroups != null && nestedGroups.Count > 0)
                                                    {
                                                        andResult = nestedGroups.Contains(cond_senderIsInGroupAndNestedgroup.Value);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                var nestedGroups = GetCachedUserNestedGroupsByDistinguishedName(distinguishedName);
                                                if (nestedGroups != null && nestedGroups.Count > 0)
                                                {
                                                    andResult = nestedGroups.Contains(cond_senderIsInGroupAndNestedgroup.Value);
                                                }
                                            }

                                            if (andResult)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    result = andResult;
                                }
                                break;
                            // Uses the same any-recipient, any-pattern matching as the address
                            // list, reading patterns from EmailsBlacklist.
                            case "a4275dd6-a353-4f79-ba3e-9ef8a17f5580": // RecipientsInBlackList
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_blackList = Singleton<JsonHelper>.Instance.DeserizalizeObject<RecipientsBlackListManagerDto>(_value);
                                    var valueList = new List<string>();
                                    if (cond_blackList != null)
                                    {
                                        foreach (var x in cond_blackList.EmailsBlacklist)
                                        {
                                            var arr = x.Trim().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                            valueList.AddRange(arr);
                                        }

                                        valueList = valueList.TrimArray().ToList();
                                    }
                                    var andResult = false;
                                    foreach (var recipient in tci.Recipients)
                                    {
                                        var innerResult = false;
                                        foreach (var line in valueList)
                                        {
                                            andResult = LikeSearch(line, recipient.Address.ToTrim());
                                            if (andResult)
                                            {
                                                innerResult = true;
                                                break;
                                            }
                                        }

                                        if (innerResult)
                                        {
                                            break;
                                        }
                                    }

                                    result = andResult;
                                }
                                break;
                            // For each internal recipient the message DN is normalized and tested
                            // with EndsWith against the value; no directory lookup is made when
                            // the DN is empty.
                            case "9bb74da9-96b4-4b1a-b3dc-5f80a70f482d":// RecipientDNEndsWith
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_recipients_RecipientDNEndsWith = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(_value);
                                    var andResult = false;
                                    foreach (var recipient in tci.Recipients)
                                    {
                                        if (recipient.IsInternal)
                                        {
                                            var distinguishedName = recipient.DistinguieshedName;
                                                distinguishedName = distinguishedName.ToConvertDistinguishedName();
                                                if (!distinguishedName.IsNullOrEmpty())
                                                {
                                                    andResult = distinguishedName.EndsWith(cond_recipients_RecipientDNEndsWith.Value);
                                                }
                                                if (andResult)
                                                {
                                                    break;
                                                }
                                        }
                                    }

                                    result = andResult;
                                }
                                break;
                            case "32887f06-d705-4909-bb14-f15a5258f897": // At Least One Recipient IsInternal
                                var cond_msgInternal = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                var _atLeastInternalRecipientResult = false;

                                foreach (var recipient in tci.Recipients)
                                {
                                    // True when any recipient's IsInternal equals the stored bool,
                                    // so false means at least one external recipient; no
                                    // recipients gives false.
                                    _atLeastInternalRecipientResult = cond_msgInternal.ToBool() == recipient.IsInternal;
                                    if (_atLeastInternalRecipientResult)
                                    {
                                        break;
                                    }
                                }
                                result = _atLeastInternalRecipientResult;
                                break;
                            case "e74225d8-0761-4297-916d-f095b8c948dc": // At Least One Recipient IsOutgoing
                                var cond_msgOutgoing = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                var _atLeastOutgoingRecipientResult = false;
                                foreach (var recipient in tci.Recipients)
                                {
                                    // The stored bool is compared with the negated IsInternal per
                                    // recipient, so true means at least one external recipient.
                                    _atLeastOutgoingRecipientResult = cond_msgOutgoing.ToBool() == !recipient.IsInternal;
                                    if (_atLeastOutgoingRecipientResult)
                                    {
                                        break;
                                    }
                                }
                                result = _atLeastOutgoingRecipientResult;
                                break;
                            // True when any internal recipient's account is disabled in the
                            // directory; external recipients are skipped and the stored value is
                            // not compared.
                            case "de4caa64-dbd8-44f8-b351-d194a2b0feb1": // At Least One Recipient Disabled
                                var cond_senderDisabled = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                {
                                    var innerResult = false;
                                    foreach (var recipient in tci.Recipients)
                                    {
                                        if (recipient.IsInternal)
                                        {
                                            innerResult = GetCachedUserIsDisabled(recipient.Address.ToTrim());
                                            if (innerResult)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    result = innerResult;
                                }
                                break;
                        }
                        #endregion
                        break;
                    case "d5c879b7-5d44-4652-bef1-2d97ff8a533e": // Subject 
                        switch (ruleCondition.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de": // Binding All Data
                                break;
                            case "f62c0b1e-044d-48f4-b3f5-504a8046423e": // Subject Equals
                                var cond_subjectEquals = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                // Case-insensitive, trimmed whole-subject equality.
                                result = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(cond_subjectEquals).Value.ToLowerEng().ToTrim() == tci.Subject.ToLowerEng().ToTrim();
                                break;
                            case "d5ae9c57-dea0-4c25-b1d0-a1776a04c49c":// SubjectRegexPattern
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_subjectRegexPattern = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedTextValueDto>(_value);
                                    bool logicResult = false;
                                    try
                                    {
                                        // An empty pattern or subject counts as no match and is
                                        // recorded like any other condition.
                                        if (!string.IsNullOrEmpty(cond_subjectRegexPattern?.Value) && !string.IsNullOrEmpty(tci?.Subject))
                                        {
                                            // The regex comes from SafeRegex.Get for the stored
                                            // pattern and is matched against the raw subject; a
                                            // bad pattern, a match timeout or any other error
                                            // gives false rather than failing the rule.
                                            var regex = LannoBex.Common.Extensions.SafeRegex.Get(cond_subjectRegexPattern.Value);
                                            logicResult = regex.IsMatch(tci.Subject);
                                        }
                                    }
                                    catch (ArgumentException)
                                    {
                                        logicResult = false;
                                    }
                                    catch (RegexMatchTimeoutException)
                                    {
                                        logicResult = false;
                                    }
                                    catch (Exception)
                                    {
                                        logicResult = false;
                                    }

                                    result = logicResult;
                                }
                                break;
                            // Keywords go through LikeSearch against the trimmed subject, so a
                            // bare keyword matches only a subject equal to it; '*keyword*' is
                            // needed for a containment test.
                            case "b08ca81d-9ee8-44f5-aa7f-e43f058a9751":
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_subjectContainKeywords = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedEditKeywordsDto>(_value);
                                    var valueList = new List<string>();
                                    if (cond_subjectContainKeywords != null)
                                    {
                                        foreach (var x in cond_subjectContainKeywords.Keywords)
                                        {
                                            var arr = x.Trim().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                            valueList.AddRange(arr);
                                        }

                                        valueList = valueList.TrimArray().ToList();
                                    }
                                    var andResult = false;
                                    foreach (var line in valueList)
                                    {
                                        andResult = LikeSearch(line, tci.Subject.ToTrim());
                                        if (andResult)
                                        {
                                            break;
                                        }
                                    }

                                    result = andResult;
                                }
                                break;
                        }
                        break;
                    // Same keyword matching as the subject case, applied to the trimmed body text.
                    case "9e1bf0fc-7606-4485-ad16-da8d4407473a": // BodyText
                        switch (ruleCondition.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de": // Binding All Data
                                break;
                            case "b08ca81d-9ee8-44f5-aa7f-e43f058a9751":
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_bodyContainKeywords = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedEditKeywordsDto>(_value);
                                    var valueLines = new List<string>();
                                    if (cond_bodyContainKeywords != null)
                                    {
                                        foreach (var value in cond_bodyContainKeywords.Keywords)
                                        {
                                            var arr = value.Trim().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                            valueLines.AddRange(arr);
                                        }

                                        valueLines = valueLines.TrimArray().ToList();
                                    }
                                    var andResult = false;
                                    foreach (var line in valueLines)
                                    {
                                        andResult = LikeSearch(line, tci.Body.ToTrim());
                                        if (andResult)
                                        {
                                            break;
                                        }
                                    }

                                    result = andResult;
                                }
                                break;
                        }
                        break;
                    // Direction checks read only the message's direction; the stored row value is
                    // not consulted.
                    case "98f4104b-a981-4d55-9cc1-028e6b246108": // Message Direction
                        switch (ruleCondition.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de":
                                break;
                            case "32887f06-d705-4909-bb14-f15a5258f897":
                                result = tci.MessageDirection == TransportMessageDirectionType.Internal;
                                break;
                            case "758bfa38-c5fc-4ddc-afad-fe17a3d8faca":
                                result = tci.MessageDirection == TransportMessageDirectionType.Outgoing;
                                break;
                            case "63047b33-9013-4de1-b011-a9187494c6c2":
                                result = tci.MessageDirection == TransportMessageDirectionType.Incoming;
                                break;
                        }
                        break;
                    case "62f4ec5d-2fef-4dee-966e-7feede35cf9f": // Message Header
                        switch (ruleCondition.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de":
                                break;
                            case "97b8d772-06a9-4a10-a940-e0b737bcfd9f":
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    var cond_name = Singleton<JsonHelper>.Instance.DeserizalizeObject<MessageHeaderNameDto>(_value);
                                    var cond_name_result = false;
                                    // The header name pattern is the text ConditionHelper returns
                                    // for the Pattern GUID, lower-cased; Condition selects equals,
                                    // contains, starts-with or ends-with, and any one header
                                    // matching is enough.
                                    var namePattern = ConditionHelper.GetText(cond_name.Pattern.ConditionGuid).ToLowerEng();
                                    switch (cond_name.Condition.ConditionGuid.ToString())
                                    {
                                        case "f62c0b1e-044d-48f4-b3f5-504a8046423e": // Has Header Equal
                                            cond_name_result = tci.Headers.Any(x => x.Name.ToLowerEng().Equals(namePattern));
                                            break;
                                        case "74609266-f487-4bd5-a94c-bcd543d5e11f": // Has Header Contains
                                            cond_name_result = tci.Headers.Any(x => x.Name.ToLowerEng().Contains(namePattern));
                                            break;
                                        case "f4be9764-ea16-4b34-b7a4-a6ce004a82cf": // Has Header Starts
                                            cond_name_result = tci.Headers.Any(x => x.Name.ToLowerEng().StartsWith(namePattern));
                                            break;
                                        case "5c2fde6b-353b-4078-84ac-b2cfa720d014": // Has Header Ends
                                            cond_name_result = tci.Headers.Any(x => x.Name.ToLowerEng().EndsWith(namePattern));
                                            break;
                                    }

                                    result = cond_name_result;
                                }
                                break;
                            case "33111932-7479-44fa-ab2e-a7df43f18986":
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    MessageHeaderValueDto cond_value = Singleton<JsonHelper>.Instance.DeserizalizeObject<MessageHeaderValueDto>(_value);
                                    var cond_value_result = false;
                                    // The configured value is lower-cased and compared with each
                                    // header value by the operator chosen in Condition; any header
                                    // matching gives true.
                                    switch (cond_value.Condition.ConditionGuid.ToString())
                                    {
                                        case "f62c0b1e-044d-48f4-b3f5-504a8046423e": // Has Value
                                            cond_value_result = tci.Headers.Any(x => x.Value.ToLowerEng().Equals(cond_value.Value.ToLowerEng()));
                                            break;
                                        case "74609266-f487-4bd5-a94c-bcd543d5e11f": // Has Value | Contains
                                            cond_value_result = tci.Headers.Any(x => x.Value.ToLowerEng().Contains(cond_value.Value.ToLowerEng()));
                                            break;
                                        case "f4be9764-ea16-4b34-b7a4-a6ce004a82cf": // Has Value | Starts
                                            cond_value_result = tci.Headers.Any(x => x.Value.ToLowerEng().StartsWith(cond_value.Value.ToLowerEng()));
                                            break;
                                        case "5c2fde6b-353b-4078-84ac-b2cfa720d014": // Has Value | Ends
                                            cond_value_result = tci.Headers.Any(x => x.Value.ToLowerEng().EndsWith(cond_value.Value.ToLowerEng()));
                                            break;
                                    }

                                    result = cond_value_result;
                                }
                                break;
                            case "c3aab42f-3b7b-4a3f-848f-f428e21ceb14":
                                {
                                    var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                    MessageHeaderNameValueDto cond_nameValue = Singleton<JsonHelper>.Instance.DeserizalizeObject<MessageHeaderNameValueDto>(_value);
                                    var cond_nameValue_result = false;
                                    var namePattern = ConditionHelper.GetText(cond_nameValue.NamePattern.ConditionGuid).ToLowerEng();
                                    // The outer switch chooses the value test and the inner one
                                    // the name test; both must hold on the same header. Example:
                                    // name contains "spam" and value equals "yes" needs one header
                                    // whose name contains spam and whose value is yes.
                                    switch (cond_nameValue.ValueCondition.ConditionGuid.ToString())
                                    {
                                        case "f62c0b1e-044d-48f4-b3f5-504a8046423e": // Equals
                                            switch (cond_nameValue.NameCondition.ConditionGuid.ToString())
                                            {
                                                case "f62c0b1e-044d-48f4-b3f5-504a8046423e": // '{0}' Name and With '{1}' Value Equals."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().Equals(namePattern) && x.Value.ToLowerEng().Equals(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                                case "74609266-f487-4bd5-a94c-bcd543d5e11f": // '{0}' Name Contains and With '{1}' Value Equals."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().Contains(namePattern) && x.Value.ToLowerEng().Equals(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                                case "f4be9764-ea16-4b34-b7a4-a6ce004a82cf": // '{0}' Name Starts with and With '{1}' Value Equals."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().StartsWith(namePattern) && x.Value.ToLowerEng().Equals(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                                case "5c2fde6b-353b-4078-84ac-b2cfa720d014": // '{0}' Name Ends With and With '{1}' Value Equals."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().EndsWith(namePattern) && x.Value.ToLowerEng().Equals(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                            }
                                            break;
                                        case "74609266-f487-4bd5-a94c-bcd543d5e11f": // Contains
                                            switch (cond_nameValue.NameCondition.ConditionGuid.ToString())
                                            {
                                                case "f62c0b1e-044d-48f4-b3f5-504a8046423e": // '{0}' Name and With '{1}' Value Contains."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().Equals(namePattern) && x.Value.ToLowerEng().Contains(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                                case "74609266-f487-4bd5-a94c-bcd543d5e11f": // '{0}' Name Contains and With '{1}' Value Contains."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().Contains(namePattern) && x.Value.ToLowerEng().Contains(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                                case "f4be9764-ea16-4b34-b7a4-a6ce004a82cf": // '{0}' Name Starts with and With '{1}' Value Contains."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().StartsWith(namePattern) && x.Value.ToLowerEng().Contains(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                                case "5c2fde6b-353b-4078-84ac-b2cfa720d014": // '{0}' Name Ends With and With '{1}' Value Contains."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().EndsWith(namePattern) && x.Value.ToLowerEng().Contains(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                            }
                                            break;
                                        case "f4be9764-ea16-4b34-b7a4-a6ce004a82cf": // Starts With
                                            switch (cond_nameValue.NameCondition.ConditionGuid.ToString())
                                            {
                                                case "f62c0b1e-044d-48f4-b3f5-504a8046423e": // '{0}' Name and With '{1}' Value Starts."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().Equals(namePattern) && x.Value.ToLowerEng().StartsWith(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                                case "74609266-f487-4bd5-a94c-bcd543d5e11f": // '{0}' Name Contains and With '{1}' Value Starts."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().Contains(namePattern) && x.Value.ToLowerEng().StartsWith(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                                case "f4be9764-ea16-4b34-b7a4-a6ce004a82cf": // '{0}' Name Starts with and With '{1}' Value Starts."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().StartsWith(namePattern) && x.Value.ToLowerEng().StartsWith(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                                case "5c2fde6b-353b-4078-84ac-b2cfa720d014": // '{0}' Name Ends With and With '{1}' Value Starts."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().EndsWith(namePattern) && x.Value.ToLowerEng().StartsWith(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                            }
                                            break;
                                        case "5c2fde6b-353b-4078-84ac-b2cfa720d014": // Ends With
                                            switch (cond_nameValue.NameCondition.ConditionGuid.ToString())
                                            {
                                                case "f62c0b1e-044d-48f4-b3f5-504a8046423e": // '{0}' Name and With '{1}' Value Ends."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().Equals(namePattern) && x.Value.ToLowerEng().EndsWith(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                                case "74609266-f487-4bd5-a94c-bcd543d5e11f": // '{0}' Name Contains and With '{1}' Value Ends."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().Contains(namePattern) && x.Value.ToLowerEng().EndsWith(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                                case "f4be9764-ea16-4b34-b7a4-a6ce004a82cf": // '{0}' Name Starts with and With '{1}' Value Ends."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().StartsWith(namePattern) && x.Value.ToLowerEng().EndsWith(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                                case "5c2fde6b-353b-4078-84ac-b2cfa720d014": // '{0}' Name Ends With and With '{1}' Value Ends."
                                                    cond_nameValue_result = tci.Headers.Any(x => x.Name.ToLowerEng().EndsWith(namePattern) && x.Value.ToLowerEng().EndsWith(cond_nameValue.ValueValue.ToLowerEng()));
                                                    break;
                                            }
                                            break;
                                    }

                                    result = cond_nameValue_result;
                                }
                                break;
                        }
                        break;
                    // Message type checks compare only the message's type; the stored value is not
                    // read.
                    case "38a67f66-3a9d-4057-a49d-a7d8be18910b": // Message Type
                        switch (ruleCondition.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de":
                                break;
                            case "5a43f1a2-c718-43f7-878e-b4ac71bd13a0":
                                result = tci.MessageType == TransportMessageType.NewEmail;
                                break;
                            case "52b96206-540a-4087-b20c-9dfef7e25b9c":
                                result = tci.MessageType == TransportMessageType.ReplyOrForward;
                                break;
                            case "0155d4f5-9db4-4f6d-89cb-87bc47d274e4":
                                result = tci.MessageType == TransportMessageType.OutOfOffice;
                                break;
                            case "89f3740f-d6f0-4517-b345-54170856ba9a":
                                result = tci.MessageType == TransportMessageType.MeetingRequest;
                                break;
                        }
                        break;
                    case "d47db4f8-c20c-4eac-be11-a8eca4b79730": // Attachment
                        switch (ruleCondition.OperatorType.ToString())
                        {
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de": // Binding All Data
                                break;
                            case "02ea9d4a-a9b2-4f17-a108-58f07dae834c":
                                var countIsNoneJson = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                var empty = Singleton<JsonHelper>.Instance.DeserizalizeObject<AttachmentSpecificSizeDto>(countIsNoneJson);
                                // With no attachment list result stays false; an existing empty
                                // list gives true.
                                if (tci.Attachments != null)
                                    result = tci.Attachments.Count == 0;
                                break;
                            case "d5ce92c5-982e-483b-93d7-bc43bcffded9":
                                var _value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                var notEmpty = Singleton<JsonHelper>.Instance.DeserizalizeObject<AttachmentSpecificSizeDto>(_value);
                                // True only for a non-null list with at least one attachment.
                                if (tci.Attachments != null)
                                    result = tci.Attachments.Count > 0;
                                else
                                    result = false;
                                break;
                            case "2ee4e23f-870e-437a-ab52-1f74523c28d1":
                                var value = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                var cond_containAttachmentBySpecificExt = Singleton<JsonHelper>.Instance.DeserizalizeObject<SharedEditKeywordsDto>(value);
                                bool logicResult = false;
                                if (tci.Attachments != null)
                                {
                                    // Attachment names are trimmed, stripped of leading '*' and
                                    // trailing ';', lower-cased and reduced by GetExtension;
                                    // keywords go through the same steps, so both sides are
                                    // comparable.
                                    var attachmentExtensions = tci.Attachments.Select(x => x.AttachmentFileName.Trim().TrimStart('*').TrimEnd(';').ToLowerEng().GetExtension()).Distinct();
                                    foreach (var keyword in cond_containAttachmentBySpecificExt.Keywords)
                                    {
                                        // Each keyword may hold several extensions separated by
                                        // ';'; the first matching one ends the inner loop, and
                                        // result stays true even though the outer loop continues.
                                        var extensions = keyword.Split(';').TrimArray();
                                        foreach (var ext in extensions)
                                        {
                                            if (attachmentExtensions.Contains(ext.Trim().TrimStart('*').TrimEnd(';').ToLowerEng().GetExtension()))
                                            {
                                                logicResult = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                result = logicResult;
                                break;
                            case "9ce001bf-bfe6-419e-9c9c-1e84e4166ab4":
                                var attachmentSpecificSizeJson = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                var cond_attachmentSpecificSize = Singleton<JsonHelper>.Instance.DeserizalizeObject<AttachmentSpecificSizeDto>(attachmentSpecificSizeJson);
                                bool anyAttachmentSizeInRange = false;
                                if (tci.Attachments != null)
                                {
                                    foreach (var a in tci.Attachments)
                                    {
                                        // Sizes are compared in whole kilobytes using integer
                                        // division. Example: 1,500,000 bytes becomes 1464, which
                                        // IsValidRange checks against FromSize and ToSize.
                                        if ((a.AttachmentFileSize / 1024L).IsValidRange(cond_attachmentSpecificSize.FromSize, cond_attachmentSpecificSize.ToSize))
                                        {
                                            anyAttachmentSizeInRange = true;
                                            break;
                                        }
                                    }
                                }
                                result = anyAttachmentSizeInRange;
                                break;
                            case "615826a2-8e0c-4b79-bb3d-eacd773ff6e5":
                                var attachmentSpecificTotalSizeJson = Singleton<JsonHelper>.Instance.SerializeObject(ruleCondition.Value);
                                var cond_attachmentSpecificTotalSize = Singleton<JsonHelper>.Instance.DeserizalizeObject<AttachmentSpecificSizeDto>(attachmentSpecificTotalSizeJson);

                                bool resultAttachmentSpecificTotalSize = false;
                                if (tci.Attachments != null)
                                {
                                    // The total adds each attachment's already truncated kilobyte
                                    // count. Example: two attachments of 1,800 bytes count 1 each,
                                    // giving 2, while their byte total of 3,600 would give 3.
                                    if (tci.Attachments.Sum(x => x.AttachmentFileSize / 1024L).IsValidRange(cond_attachmentSpecificTotalSize.FromSize, cond_attachmentSpecificTotalSize.ToSize))
                                    {
                                        resultAttachmentSpecificTotalSize = true;
                                    }
                                }
                                result = resultAttachmentSpecificTotalSize;
                                break;
                        }
                        break;
                    // Compares the message's secure-message type only; a message both encrypted
                    // and signed matches whichever single type SecureMessage holds.
                    case "f17f6295-e48c-4c34-bf57-1a9187f18f51":
                        switch (ruleCondition.OperatorType.ToString())
                        {
                            case "b72ea92a-cef2-434d-b5cc-9c48fbcf3d13": // Is Encypted
                                result = tci.SecureMessage == TransportSecureMessageType.Encrypted;
                                break;
                            case "4c3e0c4a-3294-4498-a4c9-eb792a34d901": // Is Digitaly Signed
                                result = tci.SecureMessage == TransportSecureMessageType.DigitalySigned;
                                break;
                            case "1de270b4-d10b-4da0-bbcc-c2dfa819d5de":
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
            }

            // Recorded even when the evaluation threw, so every invoked row leaves one entry
            // carrying its final result.
            RunnedConditionNames.Add((ruleCondition.RowGuid, result));

            // Verbose logging opens a new FileLogHelper per call and writes the row's GUID with
            // its result as one JSON line.
            if (SharedMemory.VerboseLogEnabled == 1)
            {
                var mailItemLog = new List<string>();

                mailItemLog.ToAdd(LogLevel.Low, $"Verbose Condition mode on");
                mailItemLog.ToAdd(LogLevel.Low, $"ConditionGuid: {ruleCondition.RowGuid} {result}");

                var transportAgentLog =new FileLogHelper(PathConstants.TransportAgentLog);
                transportAgentLog.WriteLog(Singleton<JsonHelper>.Instance.SerializeObject(mailItemLog));
            }

            return result;
        }


        /// <summary>
        /// Returns false for a null or disabled rule, or when the exception list matches; otherwise
        /// true only when there is at least one enabled condition and the condition list evaluates
        /// to true.
        /// </summary>
        public bool RunSingleRule(RuleModel oRule, TransportConvertedItem tci, List<string> listEventLog)
        {
            bool result = false;
            if (oRule != null)
            {
                if (!oRule.General.IsEnableRule) { return result; }

                {
                    // RunOnConditions yields true for an empty or all-disabled exception list, so
                    // the enabled count is needed before that true can block the rule.
                    var exceptionResult = this.RunOnConditions(oRule.Exceptions, tci).Data;
                    var enabledExceptionCount = oRule.Exceptions.Count(x => x.IsEnabled);
                    listEventLog.ToAdd(LogLevel.Low, $"Run in exception list: {exceptionResult} EnabledExceptionCount: {enabledExceptionCount}");

                    // Exceptions win: a matching exception list returns false without running the
                    // conditions.
                    if (enabledExceptionCount > 0 && exceptionResult)
                    {
                        if (listEventLog != null)
                            listEventLog.ToAdd(LogLevel.Low, "Rule in Exceptions list");

                        return false;
                    }
                }
                {
                    // Runs after the exceptions, so RunnedConditionNames afterwards holds the
                    // condition outcomes whenever the condition list is non-empty.
                    var conditionResult = this.RunOnConditions(oRule.Conditions, tci).Data;
                    var enabledConditionCount = oRule.Conditions.Count(x => x.IsEnabled);
                    listEventLog.ToAdd(LogLevel.Low, $"Run in condition list: {conditionResult} EnabledConditionCount: {enabledConditionCount}");

                    // Requiring enabled conditions stops a rule with no active conditions from
                    // matching through the empty-list true of RunOnConditions.
                    result = enabledConditionCount > 0 && conditionResult;
                }
            }

            return result;
        }

        /// <summary>
        /// Matches one configured pattern against one value, ignoring case, with '*' allowed only
        /// at the start and the end; it is shared by the address, blacklist and keyword checks.
        /// </summary>
        private bool LikeSearch(string line, string value)
        {
            // The pattern is trimmed and passed through CropEnd with ",", ";", "...", ".." and "."
            // in that order, trimming after each step.
            line = line.ToTrim();
            line = line.CropEnd(",").ToTrim();
            line = line.CropEnd(";").ToTrim();
            line = line.CropEnd("...").ToTrim();
            line = line.CropEnd("..").ToTrim();
            line = line.CropEnd(".").ToTrim();
            value = value.ToTrim();

            // An empty pattern or value never matches, so blank entries in a list cannot make a
            // condition true.
            if (line.IsNullOrEmpty() || value.IsNullOrEmpty())
            {
                return false;
            }

            // A '*' at both ends means containment of the inner text; this test comes first so
            // that such a pattern is not taken as a prefix or suffix test.
            if (line.StartsWith("*") && line.EndsWith("*"))
            {
                return value.ToLowerEng().Contains(line.CropStart("*").CropEnd("*").ToLowerEng());
            }

            // A trailing '*' only means the value starts with the text before it.
            if (line.EndsWith("*"))
            {
                return value.ToLowerEng().StartsWith(line.CropEnd("*").ToLowerEng());
            }
            // A leading '*' only means the value ends with the text after it.
            if (line.StartsWith("*"))
            {
                return value.ToLowerEng().EndsWith(line.CropStart("*").ToLowerEng());
            }

            // Without '*' the whole value must equal the pattern apart from case.
            return line.ToLowerEng() == value.ToLowerEng();
        }


        /// <summary>
        /// Cache kullanarak user bilgilerini getirir.
        /// Cache'de bulunamassa; direk LDAP'dan cekilir/
        /// </summary>
        /// <param name="fromAddress"></param>
        /// <returns></returns>
        public LdapUserItem GetCachedUser(string fromAddress)
        {
            // An empty address returns a fresh empty item without touching the cache.
            if (fromAddress.IsNullOrEmpty())
            {
                return new LdapUserItem();
            }

            // The key uses the lower-cased address, so addresses differing only in case share one
            // entry.
            var cacheKey = "AD-ADUser-" + fromAddress.ToLower();
            // A cached placeholder counts as a hit too, so an address that was not found earlier
            // is answered from SharedMemory without a new lookup while the entry stays.
            var sender = SharedMemory.Get<LdapUserItem>(cacheKey);
            if (SharedMemory.WillLogFileInformation && sender != null)
            {
                cacheLog.WriteLog($"GetCachedUser {cacheKey} cache'de bulundu");
            }

            if (sender == null)
            {
                // The read model is tried before LDAP; its record is mapped into an LdapUserItem
                // with the full record kept as OtherAttributes.
                if (TurboCacheBusiness.ReadModel != null && TurboCacheBusiness.ReadModel.TryGetUserRecordByMail(fromAddress, out var userRecord))
                {
                    if (SharedMemory.WillLogFileInformation)
                    {
                        cacheLog.WriteLog($"GetCachedUser {cacheKey} turbo cache'de bulundu");
                    }

                    var turboSender = new LdapUserItem
                    {
                        ObjectType = LdapItemTypeEnum.User,
                        Name = userRecord.ToGetValue<string>("name"),
                        ObjectGUID = userRecord.ToGetValue<string>("objectGUID").ToGuid(),
                        ObjectSid = userRecord.ToGetValue<string>("objectSID"),
                        SamAccountName = userRecord.ToGetValue<string>("sAMAccountName"),
                        UserPrincipalName = userRecord.ToGetValue<string>("userPrincipalName"),
                        DisplayName = userRecord.ToGetValue<string>("displayName"),
                        DistinguishedName = userRecord.ToGetValue<string>("distinguishedName"),
                        OtherAttributes = userRecord
                    };

                    // The DN is normalized before caching so that later EndsWith and equality
                    // checks on it see the same form as DNs normalized elsewhere.
                    turboSender.DistinguishedName = turboSender.DistinguishedName.ToConvertDistinguishedName();
                    SharedMemory.AddOrUpdate(cacheKey, turboSender);
                    return turboSender;
                }

                // LDAP is the last source; its result is cached only when its ObjectGUID is not
                // Guid.Empty.
                var tmpSender = LdapHelper.GetSingleUser(fromAddress);
                if (SharedMemory.WillLogFileInformation)
                {
                    cacheLog.WriteLog($"GetSinleUser({fromAddress})");
                    cacheLog.WriteLog(Singleton<JsonHelper>.Instance.SerializeObject(tmpSender));
                }
                if (tmpSender != null && tmpSender.ObjectGUID != Guid.Empty)
                {
                    SharedMemory.AddOrUpdate(cacheKey, tmpSender);
                    return tmpSender;
                }
                else
                {
                    // A miss is cached as an empty LdapUserItem, which callers tell apart by
                    // comparing ObjectGUID with Guid.Empty.
                    sender = new LdapUserItem();
                    SharedMemory.AddOrUpdate(cacheKey, sender);
                }
            }

            return sender;
        }

        /// <summary>
        /// Looks up a user by DN and makes sure the requested attributes are present, fetching only
        /// the missing ones when an entry is already cached.
        /// </summary>
        public LdapUserItem GetCachedUserByDistinguishedName(string distinguishedName, List<string> attributes = null)
        {
            if (string.IsNullOrWhiteSpace(distinguishedName))
            {
                return new LdapUserItem();
            }
            // The DN is normalized before the emptiness check and the key, so different spellings
            // of one DN share a cache entry.
            distinguishedName = distinguishedName.ToConvertDistinguishedName();
            if (string.IsNullOrWhiteSpace(distinguishedName))
            {
                return new LdapUserItem();
            }

            var cacheKey = "AD-ADUser-" + distinguishedName.ToLowerInvariant();
            var cachedResult = SharedMemory.Get<LdapUserItem>(cacheKey);

            if (SharedMemory.WillLogFileInformation && cachedResult != null)
            {
                cacheLog.WriteLog($"GetCachedUserByDistinguishedName {cacheKey} cache'de bulundu");
            }

            if (cachedResult == null)
            {
                try
                {
                    // A read-model hit is cached at once but returned only if every requested
                    // attribute is in the record; otherwise LDAP is queried with the full
                    // attribute list.
                    if (TurboCacheBusiness.ReadModel != null && TurboCacheBusiness.ReadModel.TryGetUserRecordByDn(distinguishedName, out var userRecord))
                    {
                        if (SharedMemory.WillLogFileInformation)
                        {
                            cacheLog.WriteLog($"GetCachedUserByDistinguishedName {cacheKey} turbo cache'de bulundu");
                        }

                        var turboUser = new LdapUserItem
                        {
                            ObjectType = LdapItemTypeEnum.User,
                            Name = userRecord.ToGetValue<string>("name"),
                            ObjectGUID = userRecord.ToGetValue<string>("objectGUID").ToGuid(),
                            ObjectSid = userRecord.ToGetValue<string>("objectSID"),
                            SamAccountName = userRecord.ToGetValue<string>("sAMAccountName"),
                            UserPrincipalName = userRecord.ToGetValue<string>("userPrincipalName"),
                            DisplayName = userRecord.ToGetValue<string>("displayName"),
                            DistinguishedName = userRecord.ToGetValue<string>("distinguishedName"),
                            OtherAttributes = userRecord
                        };

                        turboUser.DistinguishedName = turboUser.DistinguishedName.ToConvertDistinguishedName();

                        bool allAttributesExist = true;
                        foreach (var attr in attributes ?? new List<string>())
                        {
                            if (!userRecord.ContainsKey(attr))
                            {
                                allAttributesExist = false;
                                break;
                            }
                        }

                        SharedMemory.AddOrUpdate(cacheKey, turboUser);
                        if (allAttributesExist)
                        {
                            return turboUser;
                        }
                    }

                    // The LDAP result replaces any read-model entry stored a moment earlier under
                    // the same key.
                    var ldapUser = LdapHelper.GetADUserAttributesWithSearcher(distinguishedName, attributes);

                    if (ldapUser != null)
                    {
                        SharedMemory.AddOrUpdate(cacheKey, ldapUser);
                        return ldapUser;
                    }
                }
                catch (Exception ex)
                {
                    // Lookup errors go to the event log and the method continues to cache and
                    // return an empty user.
                    LannoBex.Common.Helper.EventLogHelper.WriteError($"GetCachedUserByDistinguishedName {distinguishedName} {ex.Message}");
                }

                // An empty item is cached when neither source answered, so the same DN is not
                // looked up again while the entry stays.
                var emptyUser = new LdapUserItem();
                SharedMemory.AddOrUpdate(cacheKey, emptyUser);
                return emptyUser;
            }
            else
            {
                // With no attributes requested the cached item is returned as is, placeholder or
                // not.
                if (attributes == null || attributes.Count == 0)
                {
                    return cachedResult;
                }

                // Attributes in LdapHelper.BaseAttributesLoaders (compared lower-cased) or already
                // in OtherAttributes are skipped, and duplicates are removed ignoring case.
                // Example: asking for department and Department when neither is cached fetches one
                // of them once.
                var missingAttributes = attributes
                    .Where(attr => !LdapHelper.BaseAttributesLoaders.Contains(attr.ToLowerInvariant()))
                    .Where(attr => !cachedResult.OtherAttributes.ContainsKey(attr))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                if (missingAttributes.Count > 0)
                {
                    try
                    {
                        // The extra attributes are read for the cached item's DN and merged into
                        // OtherAttributes; any failure is ignored and the cached item is returned
                        // without them.
                        var additionalAttributes = LdapHelper.GetAttributesWithSearcher(cachedResult.DistinguishedName, missingAttributes);

                        if (additionalAttributes.Keys.Count > 0)
                        {
                            foreach (var attr in additionalAttributes)
                            {
                                cachedResult.OtherAttributes[attr.Key] = attr.Value;
                            }

                            SharedMemory.AddOrUpdate(cacheKey, cachedResult);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }

                return cachedResult;
            }
        }


        /// <summary>
        /// Returns the DNs of groups the user belongs to, directly or through nesting, as given by
        /// the read model or LDAP; an empty list means none found.
        /// </summary>
        public List<string> GetCachedUserNestedGroupsByDistinguishedName(string distinguishedName)
        {
            // Normalizing first makes the key and the lookups use the same DN form as the rest of
            // the class.
            distinguishedName = distinguishedName.ToConvertDistinguishedName();
            if (string.IsNullOrWhiteSpace(distinguishedName))
            {
                return new List<string>();
            }

            // Cached lists, including empty ones, are returned without a new lookup.
            var cacheKey = "AD-NGDN-" + distinguishedName.ToLower();
            var groups = SharedMemory.Get<List<string>>(cacheKey);
            if (SharedMemory.WillLogFileInformation && groups != null)
            {
                cacheLog.WriteLog($"GetCachedUserNestedGroupsByDistinguishedName {cacheKey} cache'de bulundu");
            }

            if (groups == null)
            {
                if (TurboCacheBusiness.ReadModel != null)
                {
                    var turboGroups = TurboCacheBusiness.ReadModel.TryGetGroupsByUserDn(distinguishedName, out var groupDistinguishedNames)
                        ? new List<string>(groupDistinguishedNames)
                        : new List<string>();

                    // Only a non-empty read-model list is accepted; an empty one falls through to
                    // LDAP.
                    if (turboGroups.Count > 0)
                    {
                        if (SharedMemory.WillLogFileInformation)
                        {
                            cacheLog.WriteLog($"GetCachedUserNestedGroupsByDistinguishedName {cacheKey} turbo cache'de bulundu");
                        }

                        SharedMemory.AddOrUpdate(cacheKey, turboGroups);
                        return turboGroups;
                    }
                }

                // An LDAP result is cached when it has entries; a null or empty result is replaced
                // by an empty list.
                var tmpGroups = LdapHelper.GetNestedGroupsByDistinguishedName(distinguishedName);
                if (tmpGroups != null && tmpGroups.Count > 0)
                {
                    SharedMemory.AddOrUpdate(cacheKey, tmpGroups);
                    return tmpGroups;
                }
                else
                {
                    // Caching the empty list stops a user without groups from being looked up
                    // again while the entry stays.
                    groups = new List<string>();
                    SharedMemory.AddOrUpdate(cacheKey, groups);
                }
            }

            return groups;
        }


        /// <summary>
        /// Tells whether the address belongs to a directory group; the bool is wrapped in
        /// SharedBooleanValueDto because a null from SharedMemory.Get marks a miss, which a plain
        /// false could not.
        /// </summary>
        bool GetCachedIsADGroup(string fromAddress)
        {
            if (fromAddress.IsNullOrEmpty())
            {
                return false;
            }

            var cacheKey = "AD-IsADGroup-" + fromAddress.ToLower();
            var result = SharedMemory.Get<SharedBooleanValueDto>(cacheKey);
            if (SharedMemory.WillLogFileInformation && result != null)
            {
                cacheLog.WriteLog($"GetCachedIsADGroup {cacheKey} cache'de bulundu");
            }

            if (result == null)
            {
                result = new SharedBooleanValueDto(false);
                // A group record from the read model caches and returns true; no record falls
                // through to LDAP instead of caching false.
                if (TurboCacheBusiness.ReadModel != null)
                {
                    TurboCacheBusiness.ReadModel.TryGetGroupByMail(fromAddress, out var groupRecord);
                    if (groupRecord != null)
                    {
                        if (SharedMemory.WillLogFileInformation)
                        {
                            cacheLog.WriteLog($"GetCachedIsADGroup {cacheKey} turbo cache'de bulundu");
                        }

                        result.Data = true;
                        SharedMemory.AddOrUpdate(cacheKey, result);
                        return result.Data;
                    }
                }

                // The LDAP answer, true or false, is cached so either outcome is reused.
                result.Data = LdapHelper.IsADGroupByFromAddress(fromAddress);
                SharedMemory.AddOrUpdate(cacheKey, result);
            }

            return result.Data;
        }

        /// <summary>
        /// Tells whether the address's user account is disabled; an empty address gives false
        /// without caching.
        /// </summary>
        bool GetCachedUserIsDisabled(string fromAddress)
        {
            if (fromAddress.IsNullOrEmpty())
            {
                return false;
            }

            var cacheKey = "AD-IsADDisabledUser-" + fromAddress.ToLower();
            var result = SharedMemory.Get<SharedBooleanValueDto>(cacheKey);
            if (SharedMemory.WillLogFileInformation && result != null)
            {
                cacheLog.WriteLog($"GetCachedUserIsDisabled {cacheKey} cache'de bulundu");
            }

            if (result == null)
            {
                result = new SharedBooleanValueDto(false);

                if (TurboCacheBusiness.ReadModel != null && TurboCacheBusiness.ReadModel.TryGetUserRecordByMail(fromAddress, out var userRecord))
                {
                    if (SharedMemory.WillLogFileInformation)
                    {
                        cacheLog.WriteLog($"GetCachedUserIsDisabled {cacheKey} turbo cache'de bulundu");
                    }

                    // Bit 0x2 of userAccountControl is the directory's account-disabled flag.
                    // Example: 514 has it set and counts as disabled, while 512 does not.
                    var isDisabled = (userRecord.ToGetValue<int>("userAccountControl") & 0x2) != 0;
                    result.Data = isDisabled;

                    SharedMemory.AddOrUpdate(cacheKey, result);
                    return isDisabled;
                }

                // LDAP decides when the read model has no user for the address, and its answer is
                // cached.
                var isDisabledUser = LdapHelper.IsDisabledUser(fromAddress);
                result.Data = isDisabledUser;

                SharedMemory.AddOrUpdate(cacheKey, result);
            }

            return result.Data;
        }

        /// <summary>
        /// Returns attribute values for the address as lists keyed by attribute name, caching per
        /// address and fetching only attributes not cached yet.
        /// </summary>
        public Dictionary<string, List<object>> GetCachedPropertiesByFromAddress(string fromAddress, List<string> properties)
        {
            if (fromAddress.IsNullOrEmpty())
            {
                return new Dictionary<string, List<object>>();
            }

            // One entry per lower-cased address holds every attribute fetched so far for it,
            // growing as new attributes are requested.
            var cacheKey = "AD-CachedProperties-" + fromAddress.ToLower();
            var result = SharedMemory.Get<Dictionary<string, List<object>>>(cacheKey);

            if (SharedMemory.WillLogFileInformation && result != null)
            {
                cacheLog.WriteLog($"GetCachedPropertiesByFromAddress {cacheKey} cache'de bulundu");
            }

            if (result == null)
            {
                if (TurboCacheBusiness.ReadModel != null && TurboCacheBusiness.ReadModel.TryGetUserRecordByMail(fromAddress, out var userRecord))
                {
                    if (SharedMemory.WillLogFileInformation)
                    {
                        cacheLog.WriteLog($"GetCachedPropertiesByFromAddress {cacheKey} turbo cache'de bulundu");
                    }

                    // Each record value becomes a list: lists stay as they are, null becomes an
                    // empty list and any other value a one-item list.
                    var turboResult = userRecord.ToDictionary(kvp => kvp.Key, kvp =>
                    {
                        if (kvp.Value is List<object> list)
                        {
                            return list;
                        }

                        return kvp.Value == null ? new List<object>() : new List<object> { kvp.Value };
                    });

                    // The read-model map is cached regardless, but returned only if every
                    // requested property is present; otherwise LDAP is asked for all requested
                    // properties and its map replaces the cached one.
                    bool allPropertiesExist = true;
                    foreach (var property in properties)
                    {
                        if (!userRecord.ContainsKey(property))
                        {
                            allPropertiesExist = false;
                            break;
                        }
                    }

                    SharedMemory.AddOrUpdate(cacheKey, turboResult);
                    if (allPropertiesExist)
                    {
                        return turboResult;
                    }
                }

                // A null or empty LDAP result is stored as an empty map, so a later call for the
                // same address goes to the missing-properties path.
                var tmpResult = LdapHelper.GetPropertiesByFromAddress(fromAddress, properties);

                if (tmpResult == null || tmpResult.Count == 0)
                {
                    tmpResult = new Dictionary<string, List<object>>();
                }

                SharedMemory.AddOrUpdate(cacheKey, tmpResult);
                result = tmpResult;
            }
            else
            {
                // On a hit only the properties not yet cached are requested from LDAP, and
                // returned ones are added to the cached map before it is stored again.
                var missingProperties = new List<string>();
                foreach (var property in properties)
                {
                    if (!result.ContainsKey(property))
                    {
                        missingProperties.Add(property);
                    }
                }

                if (missingProperties.Count > 0)
                {
                    var additionalProperties = LdapHelper.GetPropertiesByFromAddress(fromAddress, missingProperties);
                    if (additionalProperties != null && additionalProperties.Count > 0)
                    {
                        foreach (var prop in additionalProperties)
                        {
                            result.Add(prop.Key, prop.Value);
                        }

                        SharedMemory.AddOrUpdate(cacheKey, result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Tells whether the DN belongs to a directory user; blank or unnormalizable input gives
        /// false without caching.
        /// </summary>
        public bool GetCachedIsADUserByDistinguishedName(string distinguishedName)
        {
            distinguishedName = distinguishedName.ToConvertDistinguishedName();
            if (string.IsNullOrWhiteSpace(distinguishedName))
            {
                return false;
            }

            var cacheKey = "AD-IsADUserByDistinguishedName-" + distinguishedName.ToLower();
            var result = SharedMemory.Get<SharedBooleanValueDto>(cacheKey);
            if (SharedMemory.WillLogFileInformation && result != null)
            {
                cacheLog.WriteLog($"GetCachedIsADUserByDistinguishedName {cacheKey} cache'de bulundu");
            }

            if (result == null)
            {
                result = new SharedBooleanValueDto(false);
                if (TurboCacheBusiness.ReadModel != null)
                {
                    // A read-model user caches and returns true; with no user the code falls
                    // through to LDAP instead of caching false.
                    TurboCacheBusiness.ReadModel.TryGetUserByDn(distinguishedName, out var userRecord);
                    result.Data = userRecord != null;

                    if (userRecord != null)
                    {
                        if (SharedMemory.WillLogFileInformation)
                        {
                            cacheLog.WriteLog($"GetCachedIsADUserByDistinguishedName {cacheKey} turbo cache'de bulundu");
                        }

                        SharedMemory.AddOrUpdate(cacheKey, result);
                        return result.Data;
                    }
                }

                // LDAP decides when the read model has no record or is not loaded, and its answer
                // is cached.
                var isAdUser = LdapHelper.IsADUserByDistinguishedName(distinguishedName);
                result.Data = isAdUser;
                SharedMemory.AddOrUpdate(cacheKey, result);
            }

            return result.Data;
        }

        /// <summary>
        /// Same flow as the user check but for groups: read-model group by DN first, then LDAP,
        /// with the answer cached.
        /// </summary>
        public bool GetCachedIsADGroupByDistinguishedName(string distinguishedName)
        {
            distinguishedName = distinguishedName.ToConvertDistinguishedName();
            if (string.IsNullOrWhiteSpace(distinguishedName))
            {
                return false;
            }

            var cacheKey = "AD-IsADGroupByDistinguishedName-" + distinguishedName.ToLower();
            var result = SharedMemory.Get<SharedBooleanValueDto>(cacheKey);
            if (SharedMemory.WillLogFileInformation && result != null)
            {
                cacheLog.WriteLog($"GetCachedIsADGroupByDistinguishedName {cacheKey} cache'de bulundu");
            }

            if (result == null)
            {
                result = new SharedBooleanValueDto(false);
                if (TurboCacheBusiness.ReadModel != null)
                {
                    // Only a found group record is cached from the read model; no record leads to
                    // the LDAP query.
                    TurboCacheBusiness.ReadModel.TryGetGroupByDn(distinguishedName, out var groupRecord);
                    if (groupRecord != null)
                    {
                        if (SharedMemory.WillLogFileInformation)
                        {
                            cacheLog.WriteLog($"GetCachedIsADGroupByDistinguishedName {cacheKey} turbo cache'de bulundu");
                        }

                        result.Data = true;
                        SharedMemory.AddOrUpdate(cacheKey, result);
                        return result.Data;
                    }
                }

                // The LDAP answer is cached in both cases, so a DN that is not a group is not
                // queried again while the entry stays.
                var isAdGroup = LdapHelper.IsADGroupByDistinguishedName(distinguishedName);
                result.Data = isAdGroup;
                SharedMemory.AddOrUpdate(cacheKey, result);
            }

            return result.Data;
        }

        /// <summary>
        /// Returns the DN of the group that owns the address, or an empty string when the address
        /// is blank.
        /// </summary>
        public string GetCachedIsADGroupByFromAddress(string fromAddress)
        {
            if (string.IsNullOrWhiteSpace(fromAddress))
            {
                return string.Empty;
            }

            var cacheKey = "AD-IsADGroupByFromAddress-" + fromAddress.ToLower();
            var result = SharedMemory.Get<SharedStringValueDto>(cacheKey);
            if (SharedMemory.WillLogFileInformation && result != null)
            {
                cacheLog.WriteLog($"GetCachedIsADGroupByFromAddress {cacheKey} cache'de bulundu");
            }

            if (result == null)
            {
                // The string is wrapped in SharedStringValueDto so a null from SharedMemory.Get
                // marks a miss while an empty DN can still be cached.
                result = new SharedStringValueDto("");
                if (TurboCacheBusiness.ReadModel != null)
                {
                    TurboCacheBusiness.ReadModel.TryGetGroupByMail(fromAddress, out var groupRecord);
                    if (groupRecord != null)
                    {
                        if (SharedMemory.WillLogFileInformation)
                        {
                            cacheLog.WriteLog($"GetCachedIsADGroupByFromAddress {cacheKey} turbo cache'de bulundu");
                        }

                        // A read-model hit returns the group's DN directly without storing it in
                        // SharedMemory.
                        return groupRecord.DN;
                    }
                }

                // The LDAP answer is cached even when empty, and that cached value is returned on
                // later calls for the same address.
                var groupDistinguishedName = LdapHelper.GetSingleGroup(fromAddress);
                result.Data = groupDistinguishedName;
                SharedMemory.AddOrUpdate(cacheKey, result);
            }

            return result.Data;
        }
    }
}

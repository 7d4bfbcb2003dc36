/*
 * Defines the fixed GUIDs and display texts for the choices a rule can be built from: which part
 * of a message to test, what test to apply, which header names and message types to check, what to
 * do with attachments, how to combine conditions, and which edit functions to run. The
 * Get…ConditionItem factories wrap one GUID, a sort order, a label and an enabled flag in a
 * ConditionItem. The Get…ConditionList methods put those items together into ordered lists, and
 * most of them start with the "-- Select --" None item and then drop any disabled entries. GetText
 * builds the shared AllGuids dictionary from the same lists the first time it is called, and
 * afterwards only reads it. GetFunctionsFieldTypesConditionList also depends on the license that
 * LicenseHelper returns.
 */
using LannoBex.Common.Configuration;
using LannoBex.Common.Helper;
using LannoBex.Common.Item;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LannoBex.Common.Business
{
    /// <summary>
    /// Static catalogue with no instances. AllGuids is the only state that changes at run time, and
    /// only GetText writes to it.
    /// </summary>
    public static class ConditionHelper
    {
        #region Guid Declarations

        /// <summary>
        /// Placeholder identifier for "nothing chosen yet". GetNoneConditionItem wraps it, and most
        /// lists below put it first at order 1, so GetText maps it to "-- Select --".
        /// </summary>
        public static Guid NoneGuid = Guid.Parse("1de270b4-d10b-4da0-bbcc-c2dfa819d5de");

        // Fields
        public static Guid FieldSenderGuid = Guid.Parse("f70a73af-f29e-4891-b801-bd8be2d60b70");
        /// <summary>
        /// The Field identifiers name the part of a message a condition looks at.
        /// GetFieldTypesConditionList offers the Sender through Secure Message fields, and the
        /// function lists reuse FieldSubjectGuid, FieldBodyGuid, FieldSenderGuid and
        /// FieldRecipientGuid.
        /// </summary>
        public static Guid FieldRecipientGuid = Guid.Parse("97c89188-dc02-4357-9314-b6b76658a811");
        public static Guid FieldSubjectGuid = Guid.Parse("d5c879b7-5d44-4652-bef1-2d97ff8a533e");
        public static Guid FieldBodyGuid = Guid.Parse("9e1bf0fc-7606-4485-ad16-da8d4407473a");
        public static Guid FieldMessageDirectionGuid = Guid.Parse("98f4104b-a981-4d55-9cc1-028e6b246108");
        public static Guid FieldMessageHeaderGuid = Guid.Parse("62f4ec5d-2fef-4dee-966e-7feede35cf9f");
        public static Guid FieldMessageTypeGuid = Guid.Parse("38a67f66-3a9d-4057-a49d-a7d8be18910b");
        public static Guid FieldAttachmentsGuid = Guid.Parse("d47db4f8-c20c-4eac-be11-a8eca4b79730");
        public static Guid FieldSecureMessageGuid = Guid.Parse("f17f6295-e48c-4c34-bf57-1a9187f18f51");
        /// <summary>
        /// Only GetAdvancedFunctions uses this identifier, and GetText never reads that list, so
        /// GetText(FieldPixelTrackingGuid) returns an empty string.
        /// </summary>
        public static Guid FieldPixelTrackingGuid = Guid.Parse("aca1aa76-77a4-44d0-bc32-99237987171c");

        // Child Fields
        public static Guid MatchesEmailAddressGuid = Guid.Parse("c14c68ed-4615-41af-b409-c3aa7e0a8a8f");
        /// <summary>
        /// The identifiers from here down to OrGuid are operators that several lists share. A GUID
        /// keeps the same label wherever it appears, so GetText needs to store each one only once.
        /// </summary>
        public static Guid IsActiveDirectoryUserGuid = Guid.Parse("7b433134-727b-4668-9447-548ba6ceaa38");
        public static Guid IsActiveDirectoryGroupGuid = Guid.Parse("5ab42651-8e7d-448e-aa00-9f11cd54bd64");
        public static Guid MatchesActiveDirectoryFilterGuid = Guid.Parse("aece4c1b-dd67-4fa0-b452-8576269230de");
        public static Guid IsMemberOfActiveDirectoryGroupGuid = Guid.Parse("c9107b7c-c032-4070-80e6-2c65933beb01");
        public static Guid BelongsToOrganizationalUnitGuid = Guid.Parse("9bb74da9-96b4-4b1a-b3dc-5f80a70f482d");
        public static Guid BelongsToBlackListGuid = Guid.Parse("a4275dd6-a353-4f79-ba3e-9ef8a17f5580");
        /// <summary>
        /// Appears in the sender, recipient and message direction lists, always as "Is Internal".
        /// GetText takes its text from the first of these lists, the sender list.
        /// </summary>
        public static Guid IsInternalGuid = Guid.Parse("32887f06-d705-4909-bb14-f15a5258f897");
        public static Guid IsExternalGuid = Guid.Parse("e74225d8-0761-4297-916d-f095b8c948dc");
        public static Guid DisabledInActiveDirectoryGuid = Guid.Parse("de4caa64-dbd8-44f8-b351-d194a2b0feb1");
        /// <summary>
        /// Used both for subject tests (GetSubjectConditionList) and for header value tests
        /// (GetMessageHeaderConditionList).
        /// </summary>
        public static Guid EqualsGuid = Guid.Parse("f62c0b1e-044d-48f4-b3f5-504a8046423e");
        public static Guid MatchesRegularExpressionGuid = Guid.Parse("d5ae9c57-dea0-4c25-b1d0-a1776a04c49c");
        public static Guid ContainsKeywordsGuid = Guid.Parse("b08ca81d-9ee8-44f5-aa7f-e43f058a9751");
        public static Guid IsOutgoingGuid = Guid.Parse("758bfa38-c5fc-4ddc-afad-fe17a3d8faca");
        public static Guid IsIncomingGuid = Guid.Parse("63047b33-9013-4de1-b011-a9187494c6c2");
        public static Guid MatchesNameGuid = Guid.Parse("97b8d772-06a9-4a10-a940-e0b737bcfd9f");
        public static Guid MatchesValueGuid = Guid.Parse("33111932-7479-44fa-ab2e-a7df43f18986");
        public static Guid MatchesNameAndValueGuid = Guid.Parse("c3aab42f-3b7b-4a3f-848f-f428e21ceb14");
        public static Guid ContainsGuid = Guid.Parse("74609266-f487-4bd5-a94c-bcd543d5e11f");
        public static Guid StartsWithsGuid = Guid.Parse("f4be9764-ea16-4b34-b7a4-a6ce004a82cf");
        public static Guid EndsWithsGuid = Guid.Parse("5c2fde6b-353b-4078-84ac-b2cfa720d014");
        /// <summary>
        /// AndGuid and OrGuid are the connectors in GetAndOrConditionList that join one condition
        /// to the next.
        /// </summary>
        public static Guid AndGuid = Guid.Parse("91cf6b18-02fb-4783-8986-d13e278c45b8");
        public static Guid OrGuid = Guid.Parse("b796cee7-1fb9-42dc-ad7f-6e90b6226b46");

        // MessageHeader Patterns
        public static Guid ARCAuthenticationResultsGuid = Guid.Parse("565d9b13-27b7-4619-8b5a-52e93042360d");
        /// <summary>
        /// For the header pattern identifiers, GetText returns the literal header name that
        /// GetMessageHeaderPatternConditionList gives each one.
        /// </summary>
        public static Guid AuthenticationResultsGuid = Guid.Parse("423d89a0-dd85-4b40-988d-b6248b7288d3");
        public static Guid ContentLanguageGuid = Guid.Parse("75b96398-6313-491c-a0b1-cf193f2f10b6");
        public static Guid ContentTypeGuid = Guid.Parse("1e719737-aec2-4582-a194-2b9d090a1f05");
        public static Guid DKIMSignatureGuid = Guid.Parse("952f4949-d423-4cfc-b96a-297771ce5f0b");
        public static Guid FromGuid = Guid.Parse("175b7c87-91dc-40dc-a65f-d5b136292657");
        public static Guid ImportanceGuid = Guid.Parse("01e8db44-0df4-4ece-adf1-76016a6bb073");
        public static Guid InReplyToGuid = Guid.Parse("f4003ce7-8650-4190-86b1-d3b7a1c605ce");
        public static Guid ListUnsubscribeGuid = Guid.Parse("93392bfd-0147-4c8e-b0cb-0c8b1cc8e537");
        public static Guid ListUnsubscribePostsGuid = Guid.Parse("f2d36a97-d1dd-4480-a3f4-3bfbaaa16a52");
        public static Guid MessageIDGuid = Guid.Parse("7280d498-ad90-481b-b6c4-c3499bfe7973");
        public static Guid PriorityGuid = Guid.Parse("8528308b-ae48-4fe8-8fa2-f68736ac539f");
        public static Guid ReceivedGuid = Guid.Parse("1f8714c3-1b5e-4688-98a1-049822357c97");
        public static Guid ReceivedSPFGuid = Guid.Parse("ae0fd80e-f16d-47df-8909-ffc4108a6572");
        public static Guid ReplyToGuid = Guid.Parse("95a04aa7-0cc6-46a8-8fc2-46857dd2ae5f");
        public static Guid ReturnPathGuid = Guid.Parse("0a70031c-4269-4620-8c34-c562dd113474");
        public static Guid SubjectGuid = Guid.Parse("c713e2d5-14ff-4795-99bb-5a76060dab3c");
        public static Guid ThreadTopicGuid = Guid.Parse("220aac92-32ad-452b-9356-7f7efd7c0f34");
        public static Guid ThreadIndexGuid = Guid.Parse("3ec35f98-b2a0-480b-845d-9fc3360c376a");
        public static Guid ToGuid = Guid.Parse("39b4941d-46f6-4c56-a1f0-61a82285b0ee");
        public static Guid XForefrontAntispamReportGuid = Guid.Parse("ca7f3a12-7e3c-48d1-b3d8-72844b4e739c");
        public static Guid XMicrosoftAntispamGuid = Guid.Parse("f262494a-d704-488c-9283-698fb8359f07");
        public static Guid XMSExchangeOrganizationAuthAsGuid = Guid.Parse("bfa03ed1-0fb5-4863-9dab-025ccf73203e");

        // Message Type
        public static Guid NewEmailGuid = Guid.Parse("5a43f1a2-c718-43f7-878e-b4ac71bd13a0");
        /// <summary>
        /// Offered by GetMessageTypeConditionList even though the Message Type field itself is
        /// disabled in GetFieldTypesConditionList.
        /// </summary>
        public static Guid ReplyForForwardGuid = Guid.Parse("52b96206-540a-4087-b20c-9dfef7e25b9c");
        public static Guid OutOfOfficeGuid = Guid.Parse("0155d4f5-9db4-4f6d-89cb-87bc47d274e4");
        public static Guid MeetingRequestGuid = Guid.Parse("89f3740f-d6f0-4517-b345-54170856ba9a");

        // Attachements
        public static Guid CountIsNoneGuid = Guid.Parse("02ea9d4a-a9b2-4f17-a108-58f07dae834c");
        /// <summary>
        /// The attachment identifiers are only labelled here. Any size limits or extensions must
        /// come from somewhere other than this class.
        /// </summary>
        public static Guid CountAtLeastOneGuid = Guid.Parse("d5ce92c5-982e-483b-93d7-bc43bcffded9");
        public static Guid AtLeastOneHasSpecifiedExtensionGuid = Guid.Parse("2ee4e23f-870e-437a-ab52-1f74523c28d1");
        public static Guid PerAttachmentSizeBetweenGuid = Guid.Parse("9ce001bf-bfe6-419e-9c9c-1e84e4166ab4");
        public static Guid AllAttachmentSizeBetweenGuid = Guid.Parse("615826a2-8e0c-4b79-bb3d-eacd773ff6e5");

        // Secure-Message
        public static Guid EncryptedGuid = Guid.Parse("b72ea92a-cef2-434d-b5cc-9c48fbcf3d13");
        /// <summary>
        /// GetSecureMessageConditionList enables both secure message options, but
        /// FieldSecureMessageGuid is disabled in the field list.
        /// </summary>
        public static Guid DigitallySignedGuid = Guid.Parse("4c3e0c4a-3294-4498-a4c9-eb792a34d901");


        // Behaviour's
        public static Guid PrependBehaviour = Guid.Parse("30917874-11cf-4ec1-b3d7-dad6a47796c0");
        public static Guid SeperatorBehaviour = Guid.Parse("8d2c3829-5515-4ab6-9872-5397b30ad2c1");
        public static Guid AppendBehaviour = Guid.Parse("8bd1aa38-8bf9-419e-adaf-5e38b6dc0f78");

        // Cleanup Functions (Subject, Body, Sender, Recipient)
        public static Guid FunctionSubject1Guid = Guid.Parse("670c9212-ed96-4a9b-b6d1-e552cce0cace");
        /// <summary>
        /// The numbered function identifiers have no meaning of their own beyond their labels in
        /// the matching Functions list. For example, FunctionSubject2Guid is "Add to end of
        /// subject" at order 3 in GetFunctionsSubjectConditionList.
        /// </summary>
        public static Guid FunctionSubject2Guid = Guid.Parse("79af78b8-8846-4d4a-a544-1c7a0a25e67b");
        public static Guid FunctionSubject3Guid = Guid.Parse("598c2cff-1ae0-4133-871f-a36591b05ab7");
        public static Guid FunctionSubject4Guid = Guid.Parse("3392d9d0-065d-483c-a13f-89a7c0b4f9dd");
        public static Guid FunctionSubject5Guid = Guid.Parse("b524bd8c-9f13-49be-a895-13498a0441a7");
        public static Guid FunctionSubject6Guid = Guid.Parse("55c0f616-3129-4074-962f-29b80672dbf5");
        public static Guid FunctionToUpperGuid = Guid.Parse("2cb255a4-99cb-4e88-b56b-144a2c0b5f6c");
        public static Guid FunctionToLowerGuid = Guid.Parse("a66e6a30-b995-4d3f-9356-f2f8dd7d71e7");
        public static Guid FunctionToSentenceGuid = Guid.Parse("d1f56f15-f3b7-414c-ade5-91d0b3410737");
        public static Guid FunctionToTitleCaseGuid = Guid.Parse("7a956255-d536-48a6-8476-b1434f44e187");

        /// <summary>
        /// Body functions 1 to 4 map in order to add to beginning, add to end, replace text and
        /// remove text, as labelled in GetFunctionsBodyConditionList.
        /// </summary>
        public static Guid FunctionBody1Guid = Guid.Parse("1b3bdec8-ad5d-4ede-99a0-7b96e9f0a1b3");
        public static Guid FunctionBody2Guid = Guid.Parse("6cd2dd80-bd88-4430-b68d-920cd66da0c5");
        public static Guid FunctionBody3Guid = Guid.Parse("ebeafecd-e47c-4563-b321-4c40ce457048");
        public static Guid FunctionBody4Guid = Guid.Parse("d9c01106-4d4e-4536-9c73-99a303e4fd41");

        /// <summary>
        /// The only sender function. GetFunctionsSenderConditionList labels it "Sender Routing".
        /// </summary>
        public static Guid FunctionSender1Guid = Guid.Parse("18a39fc3-09f4-493c-bf50-872e598e2812");

        /// <summary>
        /// Recipient functions 1 to 6 pair up as add and remove for To, Cc and Bcc, in that order,
        /// as labelled in GetFunctionsRecipientConditionList.
        /// </summary>
        public static Guid FunctionRecipient1Guid = Guid.Parse("131ba34a-a972-44d1-b746-7c002f6e9947");
        public static Guid FunctionRecipient2Guid = Guid.Parse("81b4abe0-81df-45f3-8144-3ca6e9e983c6");
        public static Guid FunctionRecipient3Guid = Guid.Parse("7e80828b-0aef-4265-9bd6-512d230868ea");
        public static Guid FunctionRecipient4Guid = Guid.Parse("7aec8561-6004-4a32-bbd2-a44f9b926e31");
        public static Guid FunctionRecipient5Guid = Guid.Parse("3069a264-e49d-4f9b-bcca-135f448c8416");
        public static Guid FunctionRecipient6Guid = Guid.Parse("01424506-2c6e-4ffa-9d1b-b19ca911ef2b");

        /// <summary>
        /// The only pixel tracking function, listed by GetFunctionsPixelTrackingConditionList.
        /// </summary>
        public static Guid FunctionPixelTracking1Guid = Guid.Parse("96a0f60d-f349-424a-ba8e-0e6990be3a4d");

        #endregion Guid Declarations

        #region Dictionary - Guid & Value

        /// <summary>
        /// Reverse lookup from GUID to display text, filled by GetText. An empty dictionary means
        /// it has not been built yet, so an entry added from outside before the first GetText call
        /// stops the build from ever running.
        /// </summary>
        public static Dictionary<Guid, string> AllGuids = new Dictionary<Guid, string>();

        #endregion Dictionary - Guid & Value

        #region Get Text

        /// <summary>
        /// Returns the label for a GUID, building AllGuids from the condition lists the first time
        /// it is called. Only enabled items in those lists can be found. For example,
        /// FieldMessageTypeGuid is created with false in GetFieldTypesConditionList and filtered
        /// out, so GetText returns an empty string for it.
        /// </summary>
        public static string GetText(Guid guid)
        {
            #region Create AllGuids

            // Create the dictionary only once
            if (AllGuids.Keys.Count == 0)
            {
                // The order of these calls matters: when two lists give the same GUID, the first
                // list added decides its text. Every list starts with the None item, so NoneGuid
                // is stored from GetNoneConditionList.
                var all = new List<ConditionItem>();
                all.AddRange(GetNoneConditionList());
                all.AddRange(GetFieldTypesConditionList());

                all.AddRange(GetSenderConditionList());
                all.AddRange(GetRecipientConditionList());
                all.AddRange(GetSubjectConditionList());
                all.AddRange(GetBodyConditionList());
                all.AddRange(GetMessageDirectionConditionList());

                all.AddRange(GetMessageHeaderOperatorConditionList());
                all.AddRange(GetMessageHeaderConditionList());
                all.AddRange(GetMessageHeaderPatternConditionList());
                all.AddRange(GetMessageTypeConditionList());
                all.AddRange(GetAttachmentsConditionList());
                all.AddRange(GetSecureMessageConditionList());
                all.AddRange(GetAndOrConditionList());

                all.AddRange(GetFunctionsSubjectConditionList());
                all.AddRange(GetFunctionsBodyConditionList());
                all.AddRange(GetFunctionsSenderConditionList());
                all.AddRange(GetFunctionsRecipientConditionList());
                all.AddRange(GetFunctionsPixelTrackingConditionList());

                // Whatever equality ConditionItem defines for Distinct, the key check below is
                // what stops Add from throwing on GUIDs that several lists share, such as
                // NoneGuid, EqualsGuid or IsInternalGuid.
                foreach (var item in all.Distinct().ToList())
                {
                    // Keeps the first text seen for a GUID and ignores any later copies.
                    if (!AllGuids.Keys.Contains(item.ConditionGuid))
                    {
                        AllGuids.Add(item.ConditionGuid, item.DisplayText);
                    }
                }
            }

            #endregion Create AllGuids

            // Lookup happens on every call, including the first call, which also builds the
            // dictionary.
            if (AllGuids.ContainsKey(guid))
            {
                return AllGuids[guid];
            }

            // An unknown GUID, a disabled one or one from a list GetText does not read
            // (behaviours, common or advanced functions) all return an empty string, not null.
            return string.Empty;
        }

        #endregion Get Text

        #region Common

        /// <summary>
        /// The behaviour items are always enabled, and GetBehaviourList does not filter them, so
        /// all three always appear in that list.
        /// </summary>
        public static ConditionItem GetPrependBehaviourConditionItem(int order)
        {
            return new ConditionItem(PrependBehaviour, order, "Prepend", true);
        }

        public static ConditionItem GetSeperatorBehaviourConditionItem(int order)
        {
            return new ConditionItem(SeperatorBehaviour, order, "Above the seperator", true);
        }

        public static ConditionItem GetAppendBehaviourConditionItem(int order)
        {
            return new ConditionItem(AppendBehaviour, order, "Append", true);
        }

        /// <summary>
        /// Defaults to order 1 because every list that includes the None item puts it first.
        /// </summary>
        public static ConditionItem GetNoneConditionItem(int order = 1)
        {
            return new ConditionItem(NoneGuid, order, "-- Select --", true);
        }

        /// <summary>
        /// Used only by GetAndOrConditionList, where order 2 places AND right after the None item.
        /// </summary>
        public static ConditionItem GetAndConditionItem(int order)
        {
            return new ConditionItem(AndGuid, order, "AND", true);
        }

        public static ConditionItem GetOrConditionItem(int order)
        {
            return new ConditionItem(OrGuid, order, "OR", true);
        }

        #endregion Common

        #region Sender Or Recipient

        // Fields Child Items
        public static ConditionItem GetMatchesEmailAddressConditionItem(int order)
        {
            // The sender and recipient tests below are all created enabled. The only thing that
            // changes between the two lists is the order each caller passes in.
            return new ConditionItem(MatchesEmailAddressGuid, order, "Matches Email Address", true);
        }
        public static ConditionItem GetIsActiveDirectoryUserConditionItem(int order)
        {
            return new ConditionItem(IsActiveDirectoryUserGuid, order, "Is ActiveDirectory User", true);
        }
        public static ConditionItem GetIsActiveDirectoryGroupConditionItem(int order)
        {
            return new ConditionItem(IsActiveDirectoryGroupGuid, order, "Is ActiveDirectory Group", true);
        }
        public static ConditionItem GetMatchesActiveDirectoryFilterConditionItem(int order)
        {
            return new ConditionItem(MatchesActiveDirectoryFilterGuid, order, "Matches ActiveDirectory Filter", true);
        }
        public static ConditionItem GetIsMemberOfActiveDirectoryGroupConditionItem(int order)
        {
            return new ConditionItem(IsMemberOfActiveDirectoryGroupGuid, order, "Is Member of ActiveDirectory Group", true);
        }
        public static ConditionItem GetBelongsToOrganizationalUnitConditionItem(int order)
        {
            return new ConditionItem(BelongsToOrganizationalUnitGuid, order, "Belongs to Organizational Unit", true);
        }
        public static ConditionItem GetBelongsToBlackListConditionItem(int order)
        {
            return new ConditionItem(BelongsToBlackListGuid, order, "Belongs to Black Lists", true);
        }
        public static ConditionItem GetIsInternalConditionItem(int order)
        {
            return new ConditionItem(IsInternalGuid, order, "Is Internal", true);
        }
        public static ConditionItem GetIsExternalConditionItem(int order)
        {
            return new ConditionItem(IsExternalGuid, order, "Is External", true);
        }
        public static ConditionItem GetDisabledInActiveDirectoryConditionItem(int order)
        {
            return new ConditionItem(DisabledInActiveDirectoryGuid, order, "Disabled in ActiveDirectory", true);
        }

        #endregion Sender Or Recipient

        #region Subject or Body

        /// <summary>
        /// Equals, Contains, Starts With and Ends With are the header value operators at orders 2
        /// to 5. Equals is also the second subject test.
        /// </summary>
        public static ConditionItem GetEqualsConditionItem(int order)
        {
            return new ConditionItem(EqualsGuid, order, "Equals", true);
        }

        public static ConditionItem GetContainsConditionItem(int order)
        {
            return new ConditionItem(ContainsGuid, order, "Contains", true);
        }

        public static ConditionItem GetStartsWithsConditionItem(int order)
        {
            return new ConditionItem(StartsWithsGuid, order, "Starts With", true);
        }

        public static ConditionItem GetEndsWithsConditionItem(int order)
        {
            return new ConditionItem(EndsWithsGuid, order, "Ends With", true);
        }

        /// <summary>
        /// The three header name and value operators default to order 1, but
        /// GetMessageHeaderOperatorConditionList passes orders 2, 3 and 4 so they come after the
        /// None item.
        /// </summary>
        public static ConditionItem GetMatchesNameConditionItem(int order = 1)
        {
            return new ConditionItem(MatchesNameGuid, order, "Matches name", true);
        }

        public static ConditionItem GetMatchesValueConditionItem(int order = 1)
        {
            return new ConditionItem(MatchesValueGuid, order, "Matches Value", true);
        }

        public static ConditionItem GetMatchesNameAndValueConditionItem(int order = 1)
        {
            return new ConditionItem(MatchesNameAndValueGuid, order, "Matches name and Value", true);
        }

        /// <summary>
        /// The regular expression and keyword tests are offered for the subject, and keywords alone
        /// are offered for the body.
        /// </summary>
        public static ConditionItem GetMatchesRegularExpressionConditionItem(int order)
        {
            return new ConditionItem(MatchesRegularExpressionGuid, order, "Matches Regular Expression", true);
        }

        public static ConditionItem GetContainsKeywordsConditionItem(int order)
        {
            return new ConditionItem(ContainsKeywordsGuid, order, "Contains Keywords", true);
        }

        #endregion Subject or Body

        #region Message Direction

        /// <summary>
        /// GetMessageDirectionConditionList puts these after Is Internal: Outgoing at order 3 and
        /// Incoming at order 4.
        /// </summary>
        public static ConditionItem GetIsOutgoingConditionItem(int order)
        {
            return new ConditionItem(IsOutgoingGuid, order, "Is Outgoing", true);
        }
        public static ConditionItem GetIsIncomingConditionItem(int order)
        {
            return new ConditionItem(IsIncomingGuid, order, "Is Incoming", true);
        }

        #endregion Message Direction

        /// <summary>
        /// A list holding only the None item. GetText reads it first so that NoneGuid is stored
        /// before any other list.
        /// </summary>
        public static List<ConditionItem> GetNoneConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Prepend, separator and append choices in orders 1 to 3. This list has no None item and
        /// no enabled filter, and GetText never reads it.
        /// </summary>
        public static List<ConditionItem> GetBehaviourList()
        {
            return new List<ConditionItem>
            {
                GetPrependBehaviourConditionItem(1),
                GetSeperatorBehaviourConditionItem(2),
                GetAppendBehaviourConditionItem(3),
            };
        }

        /// <summary>
        /// The top-level choice of which part of a message to test. The Where call drops the two
        /// entries created with false (Message Type and Secure Message), so the returned list has 9
        /// items: None plus 8 fields.
        /// </summary>
        public static List<ConditionItem> GetFieldTypesConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),

                new ConditionItem(FieldSenderGuid, 2, "Sender - A user/group sending a message", true),
                new ConditionItem(FieldRecipientGuid, 3, "Recipient - A user/group receiving a message", true),
                new ConditionItem(FieldSubjectGuid, 4, "Subject - Subject on an email", true),
                new ConditionItem(FieldBodyGuid, 5, "Body - Contents of an email", true),
                new ConditionItem(FieldMessageDirectionGuid, 6, "Message Direction - Internal, incoming or outgoing", true),
                new ConditionItem(FieldMessageHeaderGuid, 7, "Message Header - name and Values", true),
                new ConditionItem(FieldMessageTypeGuid, 8, "Message Type - A new email, reply or forward, meeting request etc.", false),
                new ConditionItem(FieldAttachmentsGuid, 9, "Attachments - Whether an email contains attachments of specific name, size, count etc", true),
                new ConditionItem(FieldSecureMessageGuid, 10, "Secure Message - Digitally signed encrypted", false),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Sender tests at orders 1 to 10, covering address matching, ActiveDirectory user, group,
        /// filter, membership and organizational unit, internal or external, and disabled accounts.
        /// </summary>
        public static List<ConditionItem> GetSenderConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),
                GetMatchesEmailAddressConditionItem(2),
                GetIsActiveDirectoryUserConditionItem(3),
                GetIsActiveDirectoryGroupConditionItem(4),
                GetMatchesActiveDirectoryFilterConditionItem(5),
                GetIsMemberOfActiveDirectoryGroupConditionItem(6),
                GetBelongsToOrganizationalUnitConditionItem(7),
                GetIsInternalConditionItem(8),
                GetIsExternalConditionItem(9),
                GetDisabledInActiveDirectoryConditionItem(10),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Same tests as the sender list, with the organizational unit test and the ones after it
        /// at orders 8 to 11.
        /// </summary>
        public static List<ConditionItem> GetRecipientConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),
                GetMatchesEmailAddressConditionItem(2),
                GetIsActiveDirectoryUserConditionItem(3),
                GetIsActiveDirectoryGroupConditionItem(4),
                GetMatchesActiveDirectoryFilterConditionItem(5),
                GetIsMemberOfActiveDirectoryGroupConditionItem(6),
                GetBelongsToOrganizationalUnitConditionItem(8),
                GetIsInternalConditionItem(9),
                GetIsExternalConditionItem(10),
                GetDisabledInActiveDirectoryConditionItem(11),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Subject tests: None, Equals, regular expression and keywords, at orders 1 to 4.
        /// </summary>
        public static List<ConditionItem> GetSubjectConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),
                GetEqualsConditionItem(2),
                GetMatchesRegularExpressionConditionItem(3),
                GetContainsKeywordsConditionItem(4),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// The body offers only keyword matching after the None item.
        /// </summary>
        public static List<ConditionItem> GetBodyConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),
                GetContainsKeywordsConditionItem(2),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Direction choices. Is Internal reuses the same GUID and text as the sender and recipient
        /// lists.
        /// </summary>
        public static List<ConditionItem> GetMessageDirectionConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),
                GetIsInternalConditionItem(2),
                GetIsOutgoingConditionItem(3),
                GetIsIncomingConditionItem(4),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Chooses whether a header test looks at the header name, its value or both.
        /// </summary>
        public static List<ConditionItem> GetMessageHeaderOperatorConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),
                GetMatchesNameConditionItem(2),
                GetMatchesValueConditionItem(3),
                GetMatchesNameAndValueConditionItem(4),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// The header name and value operators; GetText adds them to AllGuids.
        /// </summary>
        public static List<ConditionItem> GetMessageHeaderConditionList()
        {
            // Also passed to GetText, so these operators can be found there even though the same
            // GUIDs are already stored from earlier lists.
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),
                GetEqualsConditionItem(2),
                GetContainsConditionItem(3),
                GetStartsWithsConditionItem(4),
                GetEndsWithsConditionItem(5),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Order 11 is not used between List-Unsubscribe and List-Unsubscribe-Post. The display
        /// text is the literal header name, so it has to match the header as it appears in a
        /// message.
        /// </summary>
        public static List<ConditionItem> GetMessageHeaderPatternConditionList()
        {
            // A fixed set of 24 header names after the None item. Adding a header here also means
            // adding a GUID field above, and giving it an order that places it correctly among the
            // others.
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),

                new ConditionItem(ARCAuthenticationResultsGuid, 2, "ARC-Authentication-Results", true),
                new ConditionItem(AuthenticationResultsGuid, 3, "Authentication-Results", true),
                new ConditionItem(ContentLanguageGuid, 4, "Content-Language", true),
                new ConditionItem(ContentTypeGuid, 5, "Content-Type", true),
                new ConditionItem(DKIMSignatureGuid, 6, "DKIM-Signature", true),
                new ConditionItem(FromGuid, 7, "From", true),
                new ConditionItem(ImportanceGuid, 8, "Importance", true),
                new ConditionItem(InReplyToGuid, 9, "In-Reply-To", true),
                new ConditionItem(ListUnsubscribeGuid, 10, "List-Unsubscribe", true),
                new ConditionItem(ListUnsubscribePostsGuid, 12, "List-Unsubscribe-Post", true),
                new ConditionItem(MessageIDGuid, 13, "Message-ID", true),
                new ConditionItem(PriorityGuid, 14, "Priority", true),
                new ConditionItem(ReceivedGuid, 15, "Received", true),
                new ConditionItem(ReceivedSPFGuid, 16, "Received-SPF", true),
                new ConditionItem(ReplyToGuid, 17, "Reply-To", true),
                new ConditionItem(ReturnPathGuid, 18, "Return-Path", true),
                new ConditionItem(SubjectGuid, 19, "Subject", true),
                new ConditionItem(ThreadTopicGuid, 20, "Thread-Topic", true),
                new ConditionItem(ThreadIndexGuid, 21, "Thread-Index", true),
                new ConditionItem(ToGuid, 22, "To", true),
                new ConditionItem(XForefrontAntispamReportGuid, 23, "X-Forefront-Antispam-Report", true),
                new ConditionItem(XMicrosoftAntispamGuid, 24, "X-Microsoft-Antispam", true),
                new ConditionItem(XMSExchangeOrganizationAuthAsGuid, 25, "X-MS-Exchange-Organization-AuthAs", true),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// All four message types are enabled here. Whether users can reach this list depends on
        /// FieldMessageTypeGuid, which the field list disables.
        /// </summary>
        public static List<ConditionItem> GetMessageTypeConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),
                new ConditionItem(NewEmailGuid, 2, "New Email", true),
                new ConditionItem(ReplyForForwardGuid, 3, "Reply for Forward", true),
                new ConditionItem(OutOfOfficeGuid, 4, "Out of Office", true),
                new ConditionItem(MeetingRequestGuid, 5, "Meeting Request", true),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Attachment tests at orders 2 to 6: none, at least one, a given extension, and size
        /// ranges per attachment or for all attachments together.
        /// </summary>
        public static List<ConditionItem> GetAttachmentsConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),
                new ConditionItem(CountIsNoneGuid, 2, "Count is None", true),
                new ConditionItem(CountAtLeastOneGuid, 3, "Count at least one", true),
                new ConditionItem(AtLeastOneHasSpecifiedExtensionGuid, 4, "At least one has specified extension", true),
                new ConditionItem(PerAttachmentSizeBetweenGuid, 5, "Have specified per attachment size between", true),
                new ConditionItem(AllAttachmentSizeBetweenGuid, 6, "Have specified all attachment size between", true),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Encrypted and Digitally Signed follow the None item.
        /// </summary>
        public static List<ConditionItem> GetSecureMessageConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),
                new ConditionItem(EncryptedGuid, 2, "Encrypted", true),
                new ConditionItem(DigitallySignedGuid, 3, "Digitally Signed", true),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Connector choices for joining conditions: None, AND and OR.
        /// </summary>
        public static List<ConditionItem> GetAndOrConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),
                GetAndConditionItem(2),
                GetOrConditionItem(3),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Functions every license type gets. Orders 2 and 3 follow the None item that
        /// GetFunctionsFieldTypesConditionList adds at order 1.
        /// </summary>
        public static List<ConditionItem> GetCommonFunctions()
        {
            return new List<ConditionItem>
            {
                new ConditionItem(ConditionHelper.FieldSubjectGuid, 2, "Subject - Subject on an email", true),
                new ConditionItem(ConditionHelper.FieldBodyGuid, 3, "Body - Contents of an email", true),
            };
        }

        /// <summary>
        /// Functions only license type 1 gets. Orders 101 to 103 keep them after the common
        /// functions wherever order is used to sort.
        /// </summary>
        public static List<ConditionItem> GetAdvancedFunctions()
        {
            return new List<ConditionItem>
            {
                new ConditionItem(ConditionHelper.FieldSenderGuid, 101, "Sender - A user/group sending a message", true),
                new ConditionItem(ConditionHelper.FieldRecipientGuid, 102, "Recipient - A user/group receiving a message", true),
                new ConditionItem(ConditionHelper.FieldPixelTrackingGuid, 103, "Pixel Tracking", true),
            };
        }

        /// <summary>
        /// Builds the list of fields that functions can act on, depending on the current license.
        /// It always returns at least the None item, even when there is no license or the license
        /// type is not recognised.
        /// </summary>
        public static List<ConditionItem> GetFunctionsFieldTypesConditionList()
        {
            List<ConditionItem> list = new List<ConditionItem>();

            list.Add(GetNoneConditionItem(1));

            // Read on every call, with no caching here, so a license change shows up the next time
            // this list is built.
            LicenseInfoItem licenseInfoItem = LicenseHelper.GetLicenseInfo();
            // With no license, callers get only the None item.
            if (licenseInfoItem == null)
            {
                return list;
            }

            // This guard means the switch below only ever sees types that IsValidRange accepts for
            // 0 to 1. Any type it rejects returns the None item alone.
            if (licenseInfoItem.LicenseType.IsValidRange(0, 1) == false)
            {
                return list;
            }

            // Each case adds to the list rather than replacing it, so type 1 ends up with None,
            // Subject, Body, Sender, Recipient and Pixel Tracking, which is 6 items.
            switch (licenseInfoItem.LicenseType)
            {
                // Type 0 gets None, Subject and Body, which is 3 items.
                case 0:
                    list.AddRange(GetCommonFunctions());
                    break;
                case 1:
                    list.AddRange(GetCommonFunctions());
                    list.AddRange(GetAdvancedFunctions());
                    break;
            }
            // Filtering here covers every branch that reached the switch. All current function
            // entries are enabled, so nothing is dropped at present.
            list = list.Where(x => x.IsEnabled).ToList();

            return list;
        }

        /// <summary>
        /// Subject edits at orders 2 to 11: add text, crop, replace, remove and the four case
        /// changes, after the None item.
        /// </summary>
        public static List<ConditionItem> GetFunctionsSubjectConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),

                new ConditionItem(FunctionSubject1Guid, 2, "Add to beginning of subject", true),
                new ConditionItem(FunctionSubject2Guid, 3, "Add to end of subject", true),
                new ConditionItem(FunctionSubject3Guid, 4, "Crop start of subject", true),
                new ConditionItem(FunctionSubject4Guid, 5, "Crop end of subject", true),
                new ConditionItem(FunctionSubject5Guid, 6, "Replace text from subject", true),
                new ConditionItem(FunctionSubject6Guid, 7, "Remove text from subject", true),
                new ConditionItem(FunctionToUpperGuid, 8, "To Upper Case", true),
                new ConditionItem(FunctionToLowerGuid, 9, "To Lower Case", true),
                new ConditionItem(FunctionToSentenceGuid, 10, "To Sentence Case", true),
                new ConditionItem(FunctionToTitleCaseGuid, 11, "To Title Case", true),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Body edits: add to beginning, add to end, replace text and remove text, after the None
        /// item.
        /// </summary>
        public static List<ConditionItem> GetFunctionsBodyConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),

                new ConditionItem(FunctionBody1Guid, 2, "Add to beginning of body", true),
                new ConditionItem(FunctionBody2Guid, 3, "Add to end of body", true),
                new ConditionItem(FunctionBody3Guid, 4, "Replace text from body", true),
                new ConditionItem(FunctionBody4Guid, 5, "Remove text from body", true),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Sender functions: None plus Sender Routing.
        /// </summary>
        public static List<ConditionItem> GetFunctionsSenderConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),

                new ConditionItem(FunctionSender1Guid, 2, "Sender Routing", true),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Recipient functions at orders 2 to 7: add and remove for the To, Cc and Bcc recipient
        /// lists.
        /// </summary>
        public static List<ConditionItem> GetFunctionsRecipientConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),

                new ConditionItem(FunctionRecipient1Guid, 2, "Recipient Add", true),
                new ConditionItem(FunctionRecipient2Guid, 3, "Recipient Remove", true),
                new ConditionItem(FunctionRecipient3Guid, 4, "Cc Add", true),
                new ConditionItem(FunctionRecipient4Guid, 5, "Cc Remove", true),
                new ConditionItem(FunctionRecipient5Guid, 6, "Bcc Add", true),
                new ConditionItem(FunctionRecipient6Guid, 7, "Bcc Remove", true),
            }.Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Pixel tracking functions: None plus the one function that turns tracking on for
        /// recipients.
        /// </summary>
        public static List<ConditionItem> GetFunctionsPixelTrackingConditionList()
        {
            return new List<ConditionItem>
            {
                GetNoneConditionItem(1),

                new ConditionItem(FunctionPixelTracking1Guid, 2, "Tracking Active for Recipients", true),
            }.Where(x => x.IsEnabled).ToList();
        }
    }
}

/*
 * Lets a user compose a test message (sender, one recipient, subject, body, attachments, headers),
 * runs either one chosen rule or every rule against it, and shows a coloured log plus an HTML
 * preview with the templates of passing rules placed around the body. On load the inputs are
 * restored from a JSON file, and each validated run writes them back to that same file, so the
 * last test message reappears next time. A run builds a TransportConvertedItem, judges each rule
 * by its exceptions and then its conditions through RunRule and ConditionEngineBusiness, and for
 * passing rules gathers template HTML through GetCatalogGuids and GetUpDownSignatures. The
 * usedGuids list is reset per run and shared by those calls. LoadWeb then swaps in a new preview
 * browser, whose HTML btnShowSourceCode can display.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using LannoBex.Common.Business;
using LannoBex.Common.Contants;
using LannoBex.Common.Helper;
using LannoBex.Common.Item;
using LannoBex.Console.Common.Forms;
using LannoBex.Common.Models;
using Microsoft.Exchange.Data.Transport;
using LannoBex.Common.UIExtensions;
using LannoBex.Common;
using System.Drawing;

namespace LannoBex.Console.UI.Forms
{
    public partial class frmPolicyTester : Form
    {
        /// <summary>
        /// Rule chosen by the caller; a run tests only the rule whose RuleGuid equals this, unless
        /// the "Run all rules" box is checked.
        /// </summary>
        private Guid ruleGuid = new Guid();
        /// <summary>
        /// Only the starting state of the "Run all rules" box; at run time the checkbox itself
        /// decides, so the user can change it.
        /// </summary>
        private bool useAllRules = false;
        /// <summary>
        /// Template RowGuids already placed in the preview during the current run, read by
        /// GetUpDownSignatures for templates with DontAddIfPresent set; replaced with a new empty
        /// list at the start of each run.
        /// </summary>
        private List<Guid> usedGuids = new List<Guid>();

        /// <summary>
        /// Takes the rule to test and whether all rules should start out selected.
        /// </summary>
        public frmPolicyTester(Guid ruleGuid, bool useAllRules)
        {
            this.InitializeComponent();
            this.ruleGuid = ruleGuid;
            // Loads the whole model only to find the rule's display name; if no rule has that
            // guid, the label keeps its designer text "-".
            RuleModel rule = ModelHelper.LoadModel().Rules.FirstOrDefault(x => x.RuleGuid == ruleGuid);
            if (rule != null)
            {
                lblTestingRule.Text = rule.General.RuleName;
            }

            // Hidden until a run has filled the preview, and shown again at the end of
            // btnSave_Click.
            btnShowSourceCode.Visible = false;
            this.useAllRules = useAllRules;
        }

        private void frmPolicyTester_Load(object sender, EventArgs e)
        {
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            // Applies the shared colour scheme to every child control after the background colour
            // is set.
            this.Controls.ToSetColors();

            // BindModel runs before the checkbox is set, so any earlier test message is restored
            // before the form is shown.
            BindModel();
            cbRulAllRules.Checked = this.useAllRules;
        }

        /// <summary>
        /// Restores the last test message from the JSON file that btnSave_Click writes, so the two
        /// methods form a round trip; if the file does not exist, every field keeps its designer
        /// default.
        /// </summary>
        private void BindModel()
        {
            if (PathConstants.TransportConvertedItemSettingsJson.IsExists())
            {
                var content = FileHelper.Instance.ReadAllText(PathConstants.TransportConvertedItemSettingsJson);
                var model = JsonHelper.Instance.DeserizalizeObject<TransportConvertedItem>(content);

                // From is read without a null check, so the stored JSON has to contain a From
                // object.
                txtFrom.Text = model.From.Address;
                cbFromIsInternal.Checked = model.From.IsInternal;

                // Only the first recipient is shown, because a run always saves exactly one.
                if (model.Recipients != null && model.Recipients.Count > 0)
                {
                    txtTo.Text = model.Recipients[0].Address;
                    cbToIsInternal.Checked = model.Recipients[0].IsInternal;
                }

                txtSubject.Text = model.Subject;
                rtbBody.Text = model.Body;

                if (model.Attachments != null && model.Attachments.Count > 0)
                {
                    // BeginUpdate/EndUpdate keep the list from repainting once per added item.
                    lbAttachments.BeginUpdate();
                    foreach (var item in model.Attachments)
                    {
                        // The deserialized TransportAttachmentItem objects go into the list as
                        // they are; btnSave_Click later casts each list entry back to that type.
                        lbAttachments.Items.Add(item);
                    }
                    lbAttachments.EndUpdate();
                }
                if (model.Headers != null && model.Headers.Count > 0)
                {
                    lbHeaders.BeginUpdate();
                    foreach (var item in model.Headers)
                    {
                        // Stored as TransportHeaderItem objects for the same reason as the
                        // attachments.
                        lbHeaders.Items.Add(item);
                    }
                    lbHeaders.EndUpdate();
                }

            }

        }

        /// <summary>
        /// Adds one picked file as an attachment entry holding its full path and its size in bytes;
        /// the file's contents are not read here.
        /// </summary>
        private void btnAddFile_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.FileName = "*.*";
                dlg.Filter = "All Files (*.*)|*.*";
                dlg.FilterIndex = 0;
                dlg.RestoreDirectory = false;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    var file = new FileInfo(dlg.FileName);
                    var attachment = new TransportAttachmentItem();
                    attachment.AttachmentFileName = dlg.FileName;
                    // FileInfo.Length gives the size in bytes at the moment the file is picked.
                    attachment.AttachmentFileSize = file.Length;

                    lbAttachments.Items.Add(attachment);
                }

            }
        }

        private void btnRemoveFile_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so the button does nothing in that
            // case.
            if (lbAttachments.SelectedIndex != -1)
            {
                lbAttachments.Items.RemoveAt(lbAttachments.SelectedIndex);
            }
        }

        /// <summary>
        /// Asks for a header name and then a value through two input prompts; cancelling either
        /// prompt, or leaving the name empty, adds nothing.
        /// </summary>
        private void btnAddHeader_Click(object sender, EventArgs e)
        {
            var key = string.Empty;
            var value = string.Empty;

            if (UIHelper.Instance.ShowInput(ref key, "Enter Header Key") == DialogResult.OK)
            {
                if (!key.IsNullOrEmpty())
                {
                    // The value may be empty; only the name has to be non-empty.
                    if (UIHelper.Instance.ShowInput(ref value, "Enter Value") == DialogResult.OK)
                    {
                        var item = new TransportHeaderItem();
                        item.Name = key;
                        item.Value = value;

                        lbHeaders.Items.Add(item);
                    }
                }
            }

        }

        /// <summary>
        /// Removes the selected header entry, and does nothing when no entry is selected.
        /// </summary>
        private void btnRemoveHeader_Click(object sender, EventArgs e)
        {
            if (lbHeaders.SelectedIndex != -1)
            {
                lbHeaders.Items.RemoveAt(lbHeaders.SelectedIndex);
            }
        }


        /// <summary>
        /// Closes without saving anything; the JSON file changes only when a test is run.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs the test: validates both addresses, builds and saves the message model, evaluates
        /// the rules in model order, logs every step to rtb1, then renders the preview and the
        /// overall result.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Clears the condition and turbo caches so each run starts without cached data from an
            // earlier one.
            SharedMemory.Clear(SharedClearType.ConditionsCache | SharedClearType.TurboCache);

            // Addresses are trimmed before validation, but subject and body are used exactly as
            // typed.
            string fromAddress = this.txtFrom.Text.Trim();
            string toAddress = this.txtTo.Text.Trim();
            string subject = this.txtSubject.Text;
            string body = this.rtbBody.Text;
            bool fromIsInternal = cbFromIsInternal.Checked;
            bool toIsInternal = cbToIsInternal.Checked;

            // Checks run in a fixed order (from empty, from invalid, to empty, to invalid); the
            // first one that fails shows its warning and returns before the log is cleared or the
            // file is written.
            if (fromAddress.IsNullOrEmpty())
            {
                UIHelper.Instance.ShowWarning("'from' email adress can not be empty", "Warning");
                return;
            }
            else if (!fromAddress.IsValidEmail())
            {
                UIHelper.Instance.ShowWarning("'from' email adress is invalid", "Warning");
                return;
            }
            else if (toAddress.IsNullOrEmpty())
            {
                UIHelper.Instance.ShowWarning("'to' email adress can not be empty", "Warning");
                return;
            }
            else if (!toAddress.IsValidEmail())
            {
                UIHelper.Instance.ShowWarning("'to' email adress is invalid", "Warning");
                return;
            }




            // The log is cleared only once the input is valid.
            rtb1.Text = string.Empty;

            // The turbo cache is loaded only when the setting is 1 and it is not already in
            // memory; its size is then logged with thousands separators.
            if (SharedMemory.AppSettings.TurboCacheModeEnabled == 1 && TurboCacheBusiness.ReadModel == null)
            {
                rtb1.ToLog("Turbo Cache loading ...");
                TurboCacheBusiness.LoadTurboCacheModel2(PathConstants.DataPath);
                rtb1.ToLog(string.Format("Turbo Cache loaded {0:N0} bytes", TurboCacheBusiness.GetTurboCacheSize()));
            }

            // This one engine instance performs the user lookups below and every RunRule call of
            // this run.
            var engine = new ConditionEngineBusiness();

            #region "Write TransportConvertedItem"

            var model = new TransportConvertedItem();

            model.From.Address = fromAddress;
            model.From.IsInternal = fromIsInternal;


            // For an internal sender, a cached user with a non-empty ObjectGUID supplies the
            // distinguished name. A user returned with an empty ObjectGUID falls back to the first
            // group found for the address part picked by LeftOrRight('@', true). If no user is
            // returned, the name stays unset.
            if (model.From.IsInternal)
            {
                var user = engine.GetCachedUser(fromAddress);
                if (user != null && user.ObjectGUID != Guid.Empty)
                {
                    model.From.DistinguieshedName = user.DistinguishedName;
                }
                if (user != null && user.ObjectGUID == Guid.Empty)
                {
                    var groups = LdapHelper.GetAllGroups(fromAddress.LeftOrRight('@', true));
                    if (groups != null && groups.Count > 0)
                    {
                        model.From.DistinguieshedName = groups[0].DistinguishedName;
                    }
                }
            }

            model.Recipients = new List<TransportMailAddressItem>();
            var recipient = new TransportMailAddressItem();
            recipient.IsInternal = toIsInternal;
            recipient.Address = toAddress;
            // The recipient gets only the user lookup, with no group fallback, so its
            // distinguished name can stay unset.
            if (cbToIsInternal.Checked)
            {
                var user = engine.GetCachedUser(toAddress);
                if (user != null && user.ObjectGUID != Guid.Empty)
                {
                    recipient.DistinguieshedName = user.DistinguishedName;
                }
            }
            model.Recipients.Add(recipient);
            // The original recipients list is left empty on purpose; the test message only fills
            // Recipients.
            model.OriginalRecipients = new List<TransportMailAddressItem>();

            model.Subject = subject;
            model.Body = body;

            // Starts as Inside. Internal to internal keeps Inside, external to internal becomes
            // Inbound, and internal to external becomes Outbound. External to external matches no
            // branch and so also stays Inside.
            model.MessageDirection = TransportMessageDirectionType.Inside;
            if (fromIsInternal && toIsInternal) { }
            else if (!fromIsInternal && toIsInternal)
            {
                model.MessageDirection = TransportMessageDirectionType.Inbound;
            }
            else if (fromIsInternal && !toIsInternal)
            {
                model.MessageDirection = TransportMessageDirectionType.Outbound;
            }
            model.MessageType = TransportMessageType.Normal;
            model.SecureMessage = TransportSecureMessageType.Normal;


            model.Attachments = new List<TransportAttachmentItem>();
            foreach (var item in this.lbAttachments.Items)
            {
                // The `as` casts rely on both lists holding only the item types added by BindModel
                // and the add-buttons; any other type would be stored as null.
                model.Attachments.Add(item as TransportAttachmentItem);
            }

            model.Headers = new List<TransportHeaderItem>();
            foreach (var item in this.lbHeaders.Items)
            {
                model.Headers.Add(item as TransportHeaderItem);
            }

            var transportConvertedItemSettings = JsonHelper.Instance.SerializeObject(model, false);

            // The file written here is what BindModel reads the next time the form opens.
            FileHelper.Instance.WriteToFile(PathConstants.TransportConvertedItemSettingsJson, transportConvertedItemSettings);

            #endregion

            //Get catalog
            var signatureCatalog = TemplateBrowseBusiness.LoadCatalog(ActionTypeEnum.Signature);
            // Signature and disclaimer catalogs are merged, so a lookup by RowGuid finds a
            // template of either kind.
            var disclaimerCatalog = TemplateBrowseBusiness.LoadCatalog(ActionTypeEnum.Disclaimer);
            var templates = new List<TemplateCatalogItem>();
            templates.AddRange(signatureCatalog);
            templates.AddRange(disclaimerCatalog);

            var allModel = ModelHelper.LoadModel();
            var upSignatures = new List<string>();
            var downSignatures = new List<string>();
            // Resetting here means DontAddIfPresent suppresses repeats only within this one run.
            usedGuids = new List<Guid>();

            var appliedRuleNames = new List<string>();
            foreach (var rule in allModel.Rules)
            {
                // Rules are visited in the order of the model's Rules list, and the stop options
                // below depend on that order.
                if (this.cbRulAllRules.Checked || rule.RuleGuid == this.ruleGuid)
                {
                    // Disabled rules are logged and skipped, and never trigger the stop options.
                    if (!rule.General.IsEnableRule)
                    {
                        rtb1.ToLog("\"" + rule.General.RuleName + "\" was skipped because the rule is disabled", LogSeverityEnum.Warning);
                        continue;
                    }

                    // The current local time must lie between StartDate and EndDate, both
                    // inclusive; outside that range the rule is logged and skipped.
                    if (rule.Options.IsTimeRangeType)
                    {
                        var rightNow = DateTime.Now;
                        if (rightNow < rule.Options.TimeRange.StartDate || rightNow > rule.Options.TimeRange.EndDate)
                        {
                            rtb1.ToLog("\"" + rule.General.RuleName + "\" was skipped because timeRange \"" + rule.Options.TimeRange.StartDate.ToShortDateString() + "-" + rule.Options.TimeRange.EndDate.ToShortDateString() + "\" does not match on current date", LogSeverityEnum.Warning);
                            continue;
                        }

                    }

                    rtb1.ToLog("\"" + rule.General.RuleName + "\" is running..");

                    int index = 0;
                    // These two loops only log disabled exceptions and conditions by their 1-based
                    // position, for example "Exception order "2""; the filtering itself happens
                    // below.
                    foreach (var exception in rule.Exceptions)
                    {
                        index++;
                        if (!exception.IsEnabled)
                        {
                            rtb1.ToLog(string.Format("Exception order \"{0}\". was skipped becasue the condition is disabled", index), LogSeverityEnum.Warning);
                        }
                    }

                    index = 0;
                    foreach (var condition in rule.Conditions)
                    {
                        index++;
                        if (!condition.IsEnabled)
                        {
                            rtb1.ToLog(string.Format("Condition order \"{0}\". was skipped becasue the condition is disabled", index), LogSeverityEnum.Warning);
                        }
                    }

                    bool isPassed = true;
                    var exceptions = rule.Exceptions.Where(x => x.IsEnabled).ToList();
                    var conditions = rule.Conditions.Where(x => x.IsEnabled).ToList();

                    string resultString = string.Empty;
                    Color resultFontColor = Color.White;
                    Color resultBackColor = Color.Green;

                    // A rule with no enabled exceptions or conditions is logged and skipped, and
                    // so it also never reaches the stop options.
                    if (exceptions.Count == 0 && conditions.Count == 0)
                    {
                        rtb1.ToLog("\"" + rule.General.RuleName + "\" was skipped because have no any condition or exception", LogSeverityEnum.Warning);
                    }
                    else
                    {
                        // Exceptions are evaluated first, and matching them means the rule fails.
                        // If the exceptions pass, isPassed becomes false and the conditions are
                        // not run. If they fail, the conditions decide. A rule that has only
                        // exceptions, and whose exceptions fail, therefore passes.
                        if (exceptions.Count > 0)
                        {
                            var passed = RunRule(exceptions, engine, model);
                            resultString = passed ? "Pass" : "Fail";
                            resultFontColor = Color.White;
                            resultBackColor = passed ? Color.Green : Color.Red;

                            rtb1.ToLog("Exception result: " + resultString, fontColor: resultFontColor, backColor: resultBackColor);
                            isPassed = !passed;
                        }
                        if (isPassed && conditions.Count > 0)
                        {
                            var passed = RunRule(conditions, engine, model);

                            resultString = passed ? "Pass" : "Fail";
                            resultFontColor = Color.White;
                            resultBackColor = passed ? Color.Green : Color.Red;

                            rtb1.ToLog("Condition result: " + resultString, fontColor: resultFontColor, backColor: resultBackColor);

                            isPassed = passed;
                        }

                        resultString = isPassed ? "Pass" : "Fail";
                        resultFontColor = Color.White;
                        resultBackColor = isPassed ? Color.Green : Color.Red;
                        rtb1.ToLog("Rule result: " + resultString, fontColor: resultFontColor, backColor: resultBackColor);



                        // A passing rule records its "#order 'name'" label and adds its templates.
                        // The top pass runs before the bottom pass, and both share usedGuids.
                        if (isPassed)
                        {
                            appliedRuleNames.Add(string.Format("#{0} '{1}'", rule.OrderNum, rule.General.RuleName));

                            var catalogGuids = GetCatalogGuids(templates, rule);

                            upSignatures.AddRange(GetUpDownSignatures(templates, catalogGuids, model, rule, true));

                            downSignatures.AddRange(GetUpDownSignatures(templates, catalogGuids, model, rule, false));

                        }

                        // Stop options: a passed rule without IsAppliedType, or a failed rule
                        // without IsNotAppliedType, ends the loop, so later rules are not tested
                        // in that run.
                        if (isPassed)
                        {
                            if (rule.Options.IsAppliedType)
                            {
                                //normal behaviour
                            }
                            else
                            {
                                rtb1.ToLog("Rule passed but rule option have stop, break", fontColor: Color.Blue, backColor: Color.White);
                                break;
                            }
                        }
                        else
                        {
                            if (rule.Options.IsNotAppliedType)
                            {
                                //normal behaviour
                            }
                            else
                            {
                                rtb1.ToLog("Rule didn't passed but rule option have stop, break", fontColor: Color.Blue, backColor: Color.White);
                                break;
                            }
                        }
                    }
                }
            }

            // Lists every passing rule, or logs a warning when none passed.
            if (appliedRuleNames.Count > 0)
            {
                rtb1.ToLog("Applied rules: " + string.Join(", ", appliedRuleNames), fontColor: Color.Blue, backColor: Color.White);
            }
            else
            {
                rtb1.ToLog("No applied rules", LogSeverityEnum.Warning);
            }

            // Templates are joined with <br>. The top ones go before the body and the bottom ones
            // after it, and the body text is inserted into the HTML as it is.
            var upBody = string.Join("<br>", upSignatures.ToArray());
            var downBody = string.Join("<br>", downSignatures.ToArray());
            var finalBody = "<body>" + upBody + body + downBody + "</body>";

            LoadWeb(this.pnlWeb, finalBody);

            // The overall label shows Pass when at least one rule passed, even if other rules
            // failed.
            lblResult.Text = appliedRuleNames.Count > 0 ? "Pass" : "Fail";
            lblResult.ForeColor = appliedRuleNames.Count > 0 ? Color.Green : Color.Red;

            rtb1.ToLog("end of test");
            // Scrolls the log back to its first line after all the appends.
            rtb1.SelectionStart = 0;
            rtb1.ScrollToCaret();
            btnShowSourceCode.Visible = true;
        }

        /// <summary>
        /// Returns the RowGuids of the rule's Signature and Disclaimer actions whose template is in
        /// the catalog and whose "{RowGuid}.nc" file exists in that type's folder. Other action
        /// types are skipped, because `continue` inside the switch goes on to the next action. Two
        /// actions with the same template add its guid twice.
        /// </summary>
        private List<Guid> GetCatalogGuids(List<TemplateCatalogItem> templates, RuleModel oRule)
        {
            var catalogGuids = new List<Guid>();

            foreach (var action in oRule.Actions)
            {
                var path = string.Empty;
                switch (action.ActionType)
                {
                    case ActionTypeEnum.Signature: path = PathConstants.SignaturesPath; break;
                    case ActionTypeEnum.Disclaimer: path = PathConstants.DisclaimersPath; break;
                    default:
                        continue;
                }
                var tmpl = templates.FirstOrDefault(x => x.RowGuid == action.ActionGuid);
                if (tmpl != null && StringExtensions.ToAttachPath(string.Format(@"{0}.nc", tmpl.RowGuid), path).IsExists())
                {
                    catalogGuids.Add(tmpl.RowGuid);
                }
            }
            return catalogGuids;
        }

        /// <summary>
        /// Builds the rendered HTML for one side of the body. isUp=true keeps only templates with
        /// the first two Behaviour values, and false keeps those with the other four; a template
        /// with any other Behaviour value is never added.
        /// </summary>
        private List<string> GetUpDownSignatures(List<TemplateCatalogItem> templates, List<Guid> catalogGuids, TransportConvertedItem tci, RuleModel oRule, bool isUp)
        {
            var sigs = new List<string>();
            foreach (var guid in catalogGuids)
            {
                var tmpl = templates.FirstOrDefault(x => x.RowGuid == guid);
                if (tmpl != null)
                {
                    // The file is looked for in the signatures folder first and then in the
                    // disclaimers folder, whatever the action type was.
                    var filepath = StringExtensions.ToAttachPath(string.Format(@"{0}.nc", tmpl.RowGuid), PathConstants.SignaturesPath);
                    if (!filepath.IsExists())
                    {
                        filepath = StringExtensions.ToAttachPath(string.Format(@"{0}.nc", tmpl.RowGuid), PathConstants.DisclaimersPath);
                    }

                    if (filepath.IsExists())
                    {
                        string signatureBody = FileHelper.Instance.ReadAllText(filepath);

                        var esh = new EmailSignatureHelper();
                        // A new engine is created for each template. It is used only to find the
                        // sender's distinguished name when the message model has none: first a
                        // cached user with a non-empty ObjectGUID, otherwise the group lookup by
                        // sender address.
                        var engine = new ConditionEngineBusiness();
                        var distinguishedName = string.Empty;
                        if (tci.From.DistinguieshedName.IsNullOrEmpty())
                        {
                            var user = engine.GetCachedUser(tci.From.Address);
                            if (user == null || user.ObjectGUID == Guid.Empty)
                            {
                                distinguishedName = engine.GetCachedIsADGroupByFromAddress(tci.From.Address);
                            }
                            else
                            {
                                distinguishedName = user.DistinguishedName;
                            }
                        }
                        else
                        {
                            distinguishedName = tci.From.DistinguieshedName;
                        }

                        // The template is rendered for the resolved distinguished name before the
                        // rule's encoding options are applied.
                        var modifiedBody = esh.RenderTemplate(distinguishedName, signatureBody, true, null);
                        // The encoding options are on when their value is exactly 1. The first
                        // turns Turkish letters into numeric character references, and the second
                        // puts a div carrying the configured charset in front.
                        if (oRule.Options.Encoding.ReplaceHtmlCharactersEnabled == 1)
                        {
                            modifiedBody = ConvertTurkishCharacters(modifiedBody);
                        }
                        if (oRule.Options.Encoding.HeaderContentTypeEncodingEnabled == 1)
                        {
                            modifiedBody = "<div charset=\"" + oRule.Options.Encoding.HeaderContentTypeEncoding + "\"/>" + modifiedBody;
                        }

                        switch (tmpl.Behaviour.ToString())
                        {
                            case "30917874-11cf-4ec1-b3d7-dad6a47796c0":
                            case "cc028965-d874-4027-b15b-acc22e85dcc7":

                                if (isUp)
                                {
                                    // When DontAddIfPresent is 0 the template is always added.
                                    // Otherwise it is added only if no earlier passing rule in
                                    // this run already placed it. Either way its guid is recorded
                                    // afterwards.
                                    if (tmpl.DontAddIfPresent == 0)
                                    {
                                        sigs.Add(modifiedBody);
                                    }
                                    else
                                    {
                                        if (!usedGuids.Contains(tmpl.RowGuid))
                                        {
                                            sigs.Add(modifiedBody);
                                        }
                                    }
                                    usedGuids.Add(tmpl.RowGuid);
                                }

                                break;
                            case "8d2c3829-5515-4ab6-9872-5397b30ad2c1":
                            case "8987a1ae-8457-4751-92c1-79282f8cbe01":
                            case "8bd1aa38-8bf9-419e-adaf-5e38b6dc0f78":
                            case "b2744c7d-02a7-4545-8718-1013235ddfe0":

                                if (!isUp)
                                {
                                    if (tmpl.DontAddIfPresent == 0)
                                    {
                                        sigs.Add(modifiedBody);
                                    }
                                    else
                                    {
                                        if (!usedGuids.Contains(tmpl.RowGuid))
                                        {
                                            sigs.Add(modifiedBody);
                                        }
                                    }
                                    usedGuids.Add(tmpl.RowGuid);
                                }
                                break;
                        }



                    }
                }
            }
            return sigs;
        }

        /// <summary>
        /// Replaces each of the twelve Turkish letters with its HTML numeric character reference,
        /// so they no longer depend on the page encoding; other text is left unchanged.
        /// </summary>
        public string ConvertTurkishCharacters(string input)
        {
            return input.Replace("Ç", "&#199;")
                 .Replace("ç", "&#231;")
                 .Replace("Ğ", "&#286;")
                 .Replace("ğ", "&#287;")
                 .Replace("İ", "&#304;")
                 .Replace("ı", "&#305;")
                 .Replace("Ö", "&#214;")
                 .Replace("ö", "&#246;")
                 .Replace("Ş", "&#350;")
                 .Replace("ş", "&#351;")
                 .Replace("Ü", "&#220;")
                 .Replace("ü", "&#252;");
        }

        /// <summary>
        /// Logs the enabled items of the given list, runs them through the engine against the
        /// message, then logs each condition the engine reports as run, and returns the Data of the
        /// engine's result.
        /// </summary>
        private bool RunRule(List<RuleCondition> conditions, ConditionEngineBusiness engine, TransportConvertedItem tci)
        {
            List<GridConditionItem> gcItems = engine.ConvertToGridConditionItem(conditions);

            int index = 0;
            foreach (var gcItem in gcItems)
            {
                index++;
                if (gcItem.IsEnabled)
                {
                    // The r-number is the 1-based position in the converted grid list, counted
                    // over disabled items as well.
                    rtb1.ToLog($"r{index} => {gcItem.Field}-{gcItem.Operator} => DefinedValue:{gcItem.Value}");
                }
            }

            var result = engine.RunOnConditions(conditions, tci);

            // Each reported tuple carries a RowGuid and a detail. The guid is mapped to its
            // 1-based position in the conditions list; for example a match on the third entry logs
            // "r3 (detail)". A guid with no match logs just "r".
            foreach (var runnedItem in engine.RunnedConditionNames)
            {
                var rowGuid = runnedItem.Item1;

                var condition = "r";
                for (int i = 0; i < conditions.Count; i++)
                {
                    if (conditions[i].RowGuid == rowGuid)
                    {
                        condition += $"{i + 1} ({runnedItem.Item2})";
                        break;
                    }
                }

                rtb1.ToLog(condition);
            }

            return result.Data;
        }


        /// <summary>
        /// Replaces the panel's contents with a new browser showing the given HTML. The first call
        /// also removes the designer's wb1, and btnShowSourceCode reads this new browser as
        /// Controls[0].
        /// </summary>
        private void LoadWeb(Panel pnl, string body)
        {
            // The previous preview's browser is disposed, not only removed, so its native
            // resources are released.
            foreach (var old in pnl.Controls.OfType<Control>().ToList())
            {
                old.Dispose();
            }
            pnl.Controls.Clear();
            var wb1 = new WebBrowser();
            wb1.Dock = DockStyle.Fill;
            wb1.ScriptErrorsSuppressed = true;
            wb1.Navigate("about:blank");
            // The document is written right after navigating to about:blank.
            wb1.Document.Write(body);
            pnl.Controls.Add(wb1);
        }

        /// <summary>
        /// Shows the preview browser's DocumentText in a modal info window. The warning branch
        /// covers an empty panel, although the button stays hidden until the first run.
        /// </summary>
        private void btnShowSourceCode_Click(object sender, EventArgs e)
        {
            if (this.pnlWeb.Controls.Count > 0)
            {
                using (var frm = new frmInfo("Html Source", (this.pnlWeb.Controls[0] as WebBrowser).DocumentText))
                {
                    frm.ShowDialog();
                }
            }
            else
            {
                UIHelper.Instance.ShowWarning("Please run a test", "Warning");
            }

        }
    }
}

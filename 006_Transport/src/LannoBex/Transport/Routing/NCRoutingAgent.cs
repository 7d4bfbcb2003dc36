/*
 * Exchange routing agent that runs the rule engine on interpersonal messages at submit time and at
 * one later routing stage. The submit handler first applies one-shot cache maintenance requested
 * through the registry, and can reload the turbo cache from the local data path or from the master
 * server. It then runs the submit rules once and marks the message with a powered-by header. The
 * resolved and categorized handlers run the categorized rules, and SharedMemory.IsPerformance
 * decides which of the two does so. Each handler stops early when the configured bypass header is
 * present. Cache and turbo-cache state are static and shared, and each agent has its own
 * TransportBusiness.
 */
using Microsoft.Exchange.Data.Transport.Routing;
using LannoBex.Common.Business;
using LannoBex.Common.Contants;
using LannoBex.Common.Helper;
using LannoBex.Transport.Business;
using LannoBex.Transport.Extensions;
using Microsoft.Exchange.Data.Mime;
using System.Linq;
using System.Diagnostics;
using System;


namespace LannoBex.Transport.Routing
{
    public class NCRoutingAgent : RoutingAgent
    {

        private TransportBusiness transportBusiness;
        /// <summary>
        /// Subscribes four handlers. All events of this agent instance share the same
        /// TransportBusiness.
        /// </summary>
        public NCRoutingAgent()
        {
            transportBusiness = new TransportBusiness();
            this.OnSubmittedMessage += RoutingAgent_OnSubmittedMessage;
            this.OnResolvedMessage += RoutingAgent_OnResolvedMessage;
            this.OnRoutedMessage += RoutingAgent_OnRoutedMessage;
            this.OnCategorizedMessage += RoutingAgent_OnCategorizedMessage;
        }

        private void RoutingAgent_OnSubmittedMessage(SubmittedMessageEventSource source, QueuedMessageEventArgs e)
        {
            // Non-interpersonal messages skip everything below, including the registry-driven
            // cache maintenance.
            if (e.MailItem.Message.IsInterpersonalMessage)
            {
                // At verbose level 2 only, the key count and total cache size are logged for each
                // submitted message.
                if (SharedMemory.VerboseLogEnabled == 2)
                {
                    var memory = SharedMemory.GetCacheSize(); // tüm cache size debug/verbose level = 2 bilgi amaçlı
                    transportBusiness.Log.WriteLog($"CacheKeyCount: {SharedMemory.GetCacheKeyCount()} / CacheSize: {memory} byte", false, EventLogEntryType.Information, SharedConstants.EventId_Information);
                }

                // ForceNCAgentCacheClear acts as a one-shot request. A positive value triggers a
                // clear, and the value is written back to 0 right after, so the next message does
                // not clear again.
                var forceClearCache = Singleton<RegistryHelper>.Instance.GetValue<int>("ForceNCAgentCacheClear", 0);
                if (forceClearCache.Succeeded && forceClearCache.Value > 0)
                {
                    // The registry number is cast straight to SharedClearType, so its meaning
                    // comes from that enum's values.
                    SharedMemory.Clear((SharedClearType)forceClearCache.Value);
                    Singleton<RegistryHelper>.Instance.SetValue<int>("ForceNCAgentCacheClear", 0);

                    var turboCacheEnabled = Singleton<RegistryHelper>.Instance.GetValue<int>("TurboCacheModeEnabled", 0);
                    // The turbo cache is reloaded only when turbo mode is on and the clear request
                    // was exactly 1. Other clear values only clear and refresh.
                    if (turboCacheEnabled.Succeeded && turboCacheEnabled.Value == 1 && forceClearCache.Value == 1)
                    {


                        var settings = RegistryBusiness.GetRegistrySettings();
                        // InheritFromMaster 0 means this server is the master and loads from its
                        // local data path. Its size is logged only if a model was loaded.
                        if (settings.InheritFromMaster == 0)
                        {
                          TurboCacheBusiness.LoadTurboCacheModel2(PathConstants.DataPath);
                            if (TurboCacheBusiness.ReadModel != null) {
                                var memory = TurboCacheBusiness.GetTurboCacheSize();
                                EventLogHelper.WriteWarning($"TurboCache loaded on Master {memory:N0} bytes");
                            }
                        }
                        else
                        {
                            // slave olarak çalışıyorsa master sunucudan load etmesi lazım.
                            var configPath = settings.ConfigPath.ToAttachPath(settings.MasterServer);
                            // Whatever leading backslashes the combined path has are replaced by
                            // exactly two, so "server\share" and "\server\share" both become the
                            // UNC path "\\server\share".
                            configPath = @"\\" + configPath.TrimStart('\\');
                            var masterPath = @"Data".ToAttachPath(configPath);
                            // If the master share cannot be reached, an error is logged and the
                            // old turbo model stays in place.
                            if (System.IO.Directory.Exists(masterPath))
                            {
                                TurboCacheBusiness.LoadTurboCacheModel2(masterPath);
                                var memory = TurboCacheBusiness.GetTurboCacheSize();
                                EventLogHelper.WriteWarning($"TurboCache loaded on Slave {memory:N0} bytes");
                            }
                            else
                            {

                                EventLogHelper.WriteError($"Can not access turbo cache on master {masterPath}");
                            }
                        }

                    }
                    // With turbo mode off, a clear request of 1 drops the loaded turbo model.
                    if (turboCacheEnabled.Succeeded && turboCacheEnabled.Value == 0 && forceClearCache.Value == 1)
                    {
                        TurboCacheBusiness.ReadModel = null; // memory clear
                    }

                    // Runs after every clear request, whatever happened to the turbo cache.
                    SharedMemory.RefreshCache();
                }

                // The header list is read once and used for both the bypass check and the marker
                // check.
                var headers = e.MailItem.GetHeaders();

                // If the configured header name is present, compared after ToLowerEng on both
                // sides, the message is logged and left unprocessed.
                if (SharedMemory.CheckHeaderKeyNameEnabled == 1)
                {
                    var checkHeaderName = SharedMemory.CheckHeaderKeyName.ToLowerEng();
                    var checkItem = headers.FirstOrDefault(x => x.Name.ToLowerEng() == checkHeaderName);
                    if (checkItem != null)
                    {
                        EventLogHelper.WriteLog($"The mail was not processed by lannobex because it contained \"{SharedMemory.CheckHeaderKeyName}\" in the header section.");
                        return;
                    }
                }

                // A message that already carries the powered-by marker is not run through the
                // submit rules again.
                var item = headers.FirstOrDefault(x => x.Name.ToLowerEng() == "X-PoweredBy-LannoBex".ToLowerEng());
                if (item == null)
                {

                    var transportMail = e.MailItem.ToTransportConvertedItem(transportBusiness);

                    // At submit time the sender and every recipient are forced to internal, which
                    // overrides the flags ToTransportConvertedItem derived.
                    transportMail.From.IsInternal = true;

                    foreach (var recipientMail in transportMail.Recipients)
                    {
                        recipientMail.IsInternal = true;
                    }

                    // The rules run before the marker is added. AddHeader will not add a second
                    // copy of the marker if one is already present.
                    transportBusiness.RunAllRulesOnSubmit(transportMail, e.MailItem);

                    var header = new TextHeader("X-PoweredBy-LannoBex", "https://lannobex.example");
                    e.MailItem.AddHeader(header);
                }
            }
        }

        private void RoutingAgent_OnResolvedMessage(ResolvedMessageEventSource source, QueuedMessageEventArgs e)
        {
            if (e.MailItem.Message.IsInterpersonalMessage)
            {
                var headers = e.MailItem.GetHeaders();
                // If the processed-by header is present, this handler does nothing more.
                var item = headers.FirstOrDefault(x => x.Name.ToLowerEng() == "X-ProcessedBy-LannoBex".ToLowerEng());
                if (item != null)
                {
                    return;
                }

                if (SharedMemory.CheckHeaderKeyNameEnabled == 1)
                {
                    var checkHeaderName = SharedMemory.CheckHeaderKeyName.ToLowerEng();
                    var checkItem = headers.FirstOrDefault(x => x.Name.ToLowerEng() == checkHeaderName);
                    if (checkItem != null)
                    {

                        EventLogHelper.WriteLog($"The mail was not processed by lannobex because it contained \"{SharedMemory.CheckHeaderKeyName}\" in the header section.");
                        return;
                    }
                }
                // This test and the one in the categorized handler are complementary. For a given
                // IsPerformance setting only one of the two handlers runs the categorized rules:
                // this one when the value is 1.
                if (SharedMemory.IsPerformance == 1)
                {
                    var transportMail = e.MailItem.ToTransportConvertedItem(transportBusiness);
                    transportBusiness.RunAllRulesOnCategorized(transportMail, e.MailItem);
                }
            }
        }

        private void RoutingAgent_OnRoutedMessage(RoutedMessageEventSource source, QueuedMessageEventArgs e)
        {
            // Routed messages pass through with no action, even interpersonal ones.
            if (e.MailItem.Message.IsInterpersonalMessage)
            {

            }
        }

        private void RoutingAgent_OnCategorizedMessage(CategorizedMessageEventSource source, QueuedMessageEventArgs e)
        {
            if (e.MailItem.Message.IsInterpersonalMessage)
            {
                var headers = e.MailItem.GetHeaders();
                var item = headers.FirstOrDefault(x => x.Name.ToLowerEng() == "X-ProcessedBy-LannoBex".ToLowerEng());
                if (item != null)
                {
                    return;
                }

                if (SharedMemory.CheckHeaderKeyNameEnabled == 1)
                {
                    var checkHeaderName = SharedMemory.CheckHeaderKeyName.ToLowerEng();
                    var checkItem = headers.FirstOrDefault(x => x.Name.ToLowerEng() == checkHeaderName);
                    if (checkItem != null)
                    {
                        EventLogHelper.WriteLog($"The mail was not processed by lannobex because it contained \"{SharedMemory.CheckHeaderKeyName}\" in the header section.");
                        return;
                    }
                }
                // Runs the categorized rules here for every IsPerformance value other than 1, the
                // opposite of the resolved handler.
                if (SharedMemory.IsPerformance != 1)
                {
                    var transportMail = e.MailItem.ToTransportConvertedItem(transportBusiness);
                    transportBusiness.RunAllRulesOnCategorized(transportMail, e.MailItem);
                }
            }
        }
    }
}

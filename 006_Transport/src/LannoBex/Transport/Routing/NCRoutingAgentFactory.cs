/*
 * Exchange calls CreateAgent for routing agents. Each call builds a new NCRoutingAgent with its
 * own TransportBusiness, while SharedMemory state stays shared.
 */
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using LannoBex.Common.Helper;

namespace LannoBex.Transport.Routing
{
    public sealed class NCRoutingAgentFactory : RoutingAgentFactory
    {
        public override RoutingAgent CreateAgent(SmtpServer server)
        {
            return new NCRoutingAgent();
        }
    }
}

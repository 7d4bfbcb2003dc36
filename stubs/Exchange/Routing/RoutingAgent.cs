// Stand-in for Microsoft.Exchange.Data.Transport.Routing (RoutingAgentFactory, RoutingAgent, its
// events and event arguments) of the Exchange server's transport API, which cannot be had here.
// The events are protected as on the server; the public Raise* methods play the server's part of
// raising them, so a host outside this assembly can run an agent.
using Microsoft.Exchange.Data.Transport;

namespace Microsoft.Exchange.Data.Transport.Routing
{
    /// <summary>
    /// The source of the submitted event.
    /// </summary>
    public class SubmittedMessageEventSource
    {
        internal SubmittedMessageEventSource()
        {
        }
    }

    /// <summary>
    /// The source of the resolved event.
    /// </summary>
    public class ResolvedMessageEventSource
    {
        internal ResolvedMessageEventSource()
        {
        }
    }

    /// <summary>
    /// The source of the routed event.
    /// </summary>
    public class RoutedMessageEventSource
    {
        internal RoutedMessageEventSource()
        {
        }
    }

    /// <summary>
    /// The source of the categorized event.
    /// </summary>
    public class CategorizedMessageEventSource
    {
        internal CategorizedMessageEventSource()
        {
        }
    }

    /// <summary>
    /// Arguments of the queued-message events: the mail item in the pipeline.
    /// </summary>
    public class QueuedMessageEventArgs
    {
        /// <summary>
        /// Arguments for this mail item.
        /// </summary>
        public QueuedMessageEventArgs(MailItem mailItem)
        {
            MailItem = mailItem;
        }

        /// <summary>
        /// The mail item.
        /// </summary>
        public MailItem MailItem { get; }
    }

    public delegate void SubmittedMessageEventHandler(SubmittedMessageEventSource source, QueuedMessageEventArgs e);

    public delegate void ResolvedMessageEventHandler(ResolvedMessageEventSource source, QueuedMessageEventArgs e);

    public delegate void RoutedMessageEventHandler(RoutedMessageEventSource source, QueuedMessageEventArgs e);

    public delegate void CategorizedMessageEventHandler(CategorizedMessageEventSource source, QueuedMessageEventArgs e);

    /// <summary>
    /// Creates the routing agent the server runs.
    /// </summary>
    public abstract class RoutingAgentFactory
    {
        /// <summary>
        /// A new agent for this server.
        /// </summary>
        public abstract RoutingAgent CreateAgent(SmtpServer server);
    }

    /// <summary>
    /// An agent that sees each message as the server submits, resolves, routes and categorizes it.
    /// </summary>
    public abstract class RoutingAgent
    {
        protected event SubmittedMessageEventHandler OnSubmittedMessage;

        protected event ResolvedMessageEventHandler OnResolvedMessage;

        protected event RoutedMessageEventHandler OnRoutedMessage;

        protected event CategorizedMessageEventHandler OnCategorizedMessage;

        /// <summary>
        /// The server's step: the message was submitted.
        /// </summary>
        public void RaiseSubmittedMessage(QueuedMessageEventArgs e)
        {
            OnSubmittedMessage?.Invoke(new SubmittedMessageEventSource(), e);
        }

        /// <summary>
        /// The server's step: the recipients were resolved.
        /// </summary>
        public void RaiseResolvedMessage(QueuedMessageEventArgs e)
        {
            OnResolvedMessage?.Invoke(new ResolvedMessageEventSource(), e);
        }

        /// <summary>
        /// The server's step: the message was routed.
        /// </summary>
        public void RaiseRoutedMessage(QueuedMessageEventArgs e)
        {
            OnRoutedMessage?.Invoke(new RoutedMessageEventSource(), e);
        }

        /// <summary>
        /// The server's step: categorization is done.
        /// </summary>
        public void RaiseCategorizedMessage(QueuedMessageEventArgs e)
        {
            OnCategorizedMessage?.Invoke(new CategorizedMessageEventSource(), e);
        }
    }
}

using LannoBex.Transport.Routing;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using System;
using System.IO;
using System.Linq;

namespace LannoBex.Transport.Example
{
    /// <summary>
    /// Plays the mail server's part for the transport agent: reads a message with its envelope,
    /// creates the agent through its factory, raises the four routing events in the server's
    /// order and writes the message as the agent left it. The agent reads its rules, templates
    /// and lists from the Data folder beside LannoBex.Common.dll.
    /// </summary>
    internal static class Program
    {
        private const string SenderDnProperty = "Microsoft.Exchange.Transport.DirectoryData.Sender.distinguishedName";
        private const string RecipientDnProperty = "Microsoft.Exchange.Transport.DirectoryData.Id";

        /// <summary>
        /// Arguments: input .eml, output .eml, envelope sender, the sender's directory DN ("" for a
        /// sender outside the directory), then one argument per recipient (an internal recipient as
        /// address=DN).
        /// </summary>
        private static int Main(string[] args)
        {
            // Four fixed arguments plus at least one recipient. Too few arguments returns exit
            // code 2.
            if (args.Length < 5)
            {
                System.Console.Error.WriteLine("usage: LannoBex.Transport.Example.exe <in.eml> <out.eml> <sender> <senderDN|\"\"> <recipient[=DN]>...");
                return 2;
            }

            MailItem mailItem;
            using (var input = File.OpenRead(args[0]))
            {
                mailItem = new MailItem(input);
            }

            mailItem.FromAddress = new RoutingAddress(args[2]);
            // An empty DN leaves the sender property unset, which marks a sender outside the
            // directory.
            if (args[3].Length > 0)
            {
                mailItem.Properties[SenderDnProperty] = args[3];
            }

            foreach (var item in args.Skip(4))
            {
                // The text is split only at the first '=', so the DN keeps its own '=' signs:
                // "a@b=CN=A,DC=c" gives "a@b" and "CN=A,DC=c".
                var parts = item.Split(new[] { '=' }, 2);
                var recipient = mailItem.Recipients.Add(new RoutingAddress(parts[0]));
                if (parts.Length == 2)
                {
                    recipient.Properties[RecipientDnProperty] = parts[1];
                    // A recipient without a DN keeps the default category.
                    recipient.RecipientCategory = RecipientCategory.InSameOrganization;
                }
            }

            var agent = new NCRoutingAgentFactory().CreateAgent(new SmtpServer());
            var e = new QueuedMessageEventArgs(mailItem);
            // One event args object is passed to all four events, so each handler sees the changes
            // the earlier ones made.
            agent.RaiseSubmittedMessage(e);
            agent.RaiseResolvedMessage(e);
            agent.RaiseRoutedMessage(e);
            agent.RaiseCategorizedMessage(e);

            using (var output = File.Create(args[1]))
            {
                mailItem.Message.MimeDocument.WriteTo(output);
            }

            System.Console.WriteLine($"{args[1]} written ({mailItem.Recipients.Count} recipients)");
            return 0;
        }
    }
}

/*
 * Holds two string lists, recipients and emails, created empty so callers can add to them at once.
 */
using System.Collections.Generic;

namespace LannoBex.Common.Dtos
{
    public class RecipientsBlackListManagerDto
    {
        public List<string> RecipientsBlacklist { get; set; }
        public List<string> EmailsBlacklist { get; set; }
        public RecipientsBlackListManagerDto()
        {
            RecipientsBlacklist = new List<string>();
            EmailsBlacklist = new List<string>();
        }
        public override string ToString()
        {
            // If a list was set to null, ?.Count yields null and Format prints nothing there,
            // giving "Recipients  items".
            return string.Format("Recipients {0} items, Emails {1} items", RecipientsBlacklist?.Count, EmailsBlacklist?.Count);
        }
    }
}

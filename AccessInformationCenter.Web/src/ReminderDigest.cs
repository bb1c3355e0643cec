// Written from its caller (002 TaskService, once a day in the notification window): the product's
// reminder digest. It reminds each approver, in one mail, of the access requests still waiting for a
// decision. The requests are the rows of AccessRequest with Status 'Pending'; the mail goes through the
// SMTP server of the appSettings "SmtpServer" (and "SmtpPort", default 25), from "NotificationSender".
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Text;
using AccessInformationCenter.Model;

namespace AccessInformationCenter.Web
{
    public class ReminderDigest
    {
        public class PendingRequest
        {
            public string AccountName { get; set; }
            public string ResourceName { get; set; }
            public string ApproverEmail { get; set; }
            public DateTime RequestDate { get; set; }
        }

        /// <summary>
        /// A database or mail error is thrown to the caller.
        /// </summary>
        public void SendDigest()
        {
            var pending = new List<PendingRequest>();
            using (SqlConnection connection = Database.Open())
            using (var command = new SqlCommand(
                "SELECT AccountName, ResourceName, ApproverEmail, RequestDate FROM " + Database.TableName +
                " WHERE Status = @status", connection))
            {
                command.Parameters.AddWithValue("@status", Database.StatusPending);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        pending.Add(new PendingRequest
                        {
                            AccountName = reader.GetString(0),
                            ResourceName = reader.GetString(1),
                            ApproverEmail = reader.IsDBNull(2) ? null : reader.GetString(2),
                            RequestDate = reader.GetDateTime(3)
                        });
                    }
                }
            }

            string server = ConfigurationFile.GetAppSetting("SmtpServer");
            int port = int.TryParse(ConfigurationFile.GetAppSetting("SmtpPort"), out int configuredPort) ? configuredPort : 25;
            string sender = ConfigurationFile.GetAppSetting("NotificationSender");
            using (var client = new SmtpClient(server, port))
            {
                foreach (IGrouping<string, PendingRequest> digest in GroupByApprover(pending))
                {
                    using (var message = new MailMessage(sender, digest.Key, "Access requests awaiting your decision", FormatBody(digest)))
                    {
                        client.Send(message);
                    }
                    LogWriter.Write(LogWriter.LogLevel.Info, "Reminder digest of {0} requests sent to {1}",
                        new object[] { digest.Count(), digest.Key });
                }
            }
        }

        /// <summary>
        /// One digest per approver (addresses compared without case), oldest request first. A request
        /// without an approver address reminds nobody and is left out.
        /// </summary>
        public static IEnumerable<IGrouping<string, PendingRequest>> GroupByApprover(IEnumerable<PendingRequest> pending)
        {
            return pending
                .Where(r => !string.IsNullOrWhiteSpace(r.ApproverEmail))
                .OrderBy(r => r.RequestDate)
                .GroupBy(r => r.ApproverEmail.Trim(), StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private static string FormatBody(IEnumerable<PendingRequest> requests)
        {
            var body = new StringBuilder();
            foreach (PendingRequest request in requests)
            {
                body.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd}  {1} requests access to {2}",
                    request.RequestDate, request.AccountName, request.ResourceName));
            }
            return body.ToString();
        }
    }
}

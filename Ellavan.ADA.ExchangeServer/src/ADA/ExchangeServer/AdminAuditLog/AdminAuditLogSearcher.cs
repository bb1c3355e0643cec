using System;
using System.Collections.Generic;
using System.Management.Automation;
using Ellavan.Common.Powershell;

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    /// <summary>
    /// Pages through Search-AdminAuditLog for one time window: each call asks for ResultSize
    /// entries from the index where the previous page ended.
    /// </summary>
    public class AdminAuditLogSearcher
    {
        private readonly IPowershellConnection connection;
        private readonly DateTime startDate;
        private readonly DateTime endDate;
        private int startIndex;

        public AdminAuditLogSearcher(IPowershellConnection connection, DateTime startDate, DateTime endDate)
        {
            this.connection = connection;
            this.startDate = startDate;
            this.endDate = endDate;
            ResultSize = 1000;
        }

        public int ResultSize { get; set; }

        /// <summary>
        /// A full page reports that more entries may follow.
        /// </summary>
        public AdminAuditLogResponse GetEvents()
        {
            var events = new List<AdminAuditLogEvent>();
            using (IPowershellCommand command = connection.CreateCommand())
            {
                command.CommandText = AdminAuditLogCollector.SearchAdminAuditLogCmdlet;
                command.Parameters.Add(new PowershellCommandParameter("StartDate", startDate));
                command.Parameters.Add(new PowershellCommandParameter("EndDate", endDate));
                command.Parameters.Add(new PowershellCommandParameter("StartIndex", startIndex));
                command.Parameters.Add(new PowershellCommandParameter("ResultSize", ResultSize));
                foreach (PSObject row in command.Execute())
                {
                    var auditEvent = new AdminAuditLogEvent();
                    DataExtractor.FillDefaultValue(row, auditEvent);
                    events.Add(auditEvent);
                }
            }

            startIndex += events.Count;
            return new AdminAuditLogResponse(events, events.Count >= ResultSize);
        }
    }
}

/*
 * Reads the two attachment flags of a summary notification and wraps any read failure in
 * ConfigurationReadException. EmailRecipients is not touched here; MonitoringPlanReader fills it
 * afterwards from a separate EmailRecipients node on the plan.
 */
using System;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Common.Configuration.ModelReaders
{
    public static class SummaryNotificationReader
    {
        public static SummaryNotification Read(AuditCore.IACNode summaryNode)
        {
            try
            {
                return new SummaryNotification
                {
                    AttachDetailsAsCSV = summaryNode.GetBoolAttribute("AttachDetailsAsCSV"),
                    CompressAttachments = summaryNode.GetBoolAttribute("CompressAttachments")
                };
            }
            catch (Exception ex)
            {
                throw new ConfigurationReadException("Unable to read summary notification settings node", ex);
            }
        }
    }
}

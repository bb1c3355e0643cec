/*
 * Builds a MonitoringPlan from two configuration nodes. Identity, enabled flag, notification,
 * account and report settings come from the plan node, while the collection flags and scope items
 * come from the settings node. Required pieces are read inside one try block, so any failure there
 * surfaces as a single ConfigurationReadException. The optional notification and account sections
 * are read afterwards, and their exceptions pass through unwrapped. Scope items and email
 * recipients come from lazy iterators that hand each child node to its own reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Common.Configuration.ModelReaders
{
    public static class MonitoringPlanReader
    {
        internal static MonitoringPlan Read(AuditCore.IACNode planNode, AuditCore.IACNode settingsNode)
        {
            MonitoringPlan monitoringPlan;
            try
            {
                IACNode reportSetttingsNode;
                IACNode scopeItemsNode;
                monitoringPlan = new MonitoringPlan
                {
                    PlanId = planNode.Name,
                    Name = planNode.GetStringAttribute("MonitoringPlanName"),
                    Description = planNode.GetStringAttribute("Description"),
                    Enabled = planNode.GetBoolAttribute("IsEnabled")
                };

                monitoringPlan.CollectEnabled = settingsNode.GetBoolAttribute("CollectEnabled");
                monitoringPlan.SITEnabled = settingsNode.GetChildNode("SensitiveContentSettings", IACNodeRead.ReadMandatory).GetBoolAttribute("CollectEnabled");
                // The List is built inside the using block because ReadScopeItems is lazy: copying
                // forces every scope item to be read before the node is disposed, and a failure
                // during that enumeration is still caught and wrapped below.
                using (scopeItemsNode = settingsNode.GetChildNode("ScopeItems", IACNodeRead.ReadMandatory))
                {
                    monitoringPlan.ScopeItems = new List<ScopeItem>(ReadScopeItems(scopeItemsNode));
                }


                reportSetttingsNode = planNode.GetChildNode("ReportDispatcherSettings", IACNodeRead.ReadMandatory);
                monitoringPlan.ReportSettings = ReportingSettingsReader.Read(reportSetttingsNode);
            }
            catch (Exception ex)
            {
                throw new ConfigurationReadException("Unable to read general settings from MonitoringPlan", ex);
            }

            var notificationNode = planNode.GetChildNode("NotificationSettings", IACNodeRead.ReadOnly);
            if (notificationNode != null)
            {
                monitoringPlan.Notification = SummaryNotificationReader.Read(notificationNode);

                // Recipients sit in a child of the plan node, not of NotificationSettings. They
                // are read only when a notification section exists and the recipients node has at
                // least one child.
                var recipientsNode = planNode.GetChildNode("EmailRecipients", IACNodeRead.ReadOnly);
                if (recipientsNode != null && recipientsNode.ChildCount > 0)
                {
                    monitoringPlan.Notification.EmailRecipients =
                        new List<SummaryNotification.Recipient>(ReadEmails(recipientsNode));
                }
            }

            var accountOptionsNode = planNode.GetChildNode("AccountOptions", IACNodeRead.ReadOnly);
            if (accountOptionsNode != null)
            {
                monitoringPlan.EllavanAccount = AccountInfoReader.Read(accountOptionsNode);
            }

            return monitoringPlan;
        }

        internal static IEnumerable<ScopeItem> ReadScopeItems(AuditCore.IACNode scopeItemsNode)
        {
            // Only children whose NodeType equals SharePointScopeItem, ignoring case, become scope
            // items; other children are skipped.
            foreach (var scopeItemNode in scopeItemsNode.ChildrenDict.Values.Where(n => string.Equals(n.NodeType, "SharePointScopeItem", StringComparison.OrdinalIgnoreCase)))
            {
                yield return ScopeItemReader.Read(scopeItemNode);
            }
        }

        internal static IEnumerable<SummaryNotification.Recipient> ReadEmails(IACNode emailsNode)
        {
            foreach (var emailNode in emailsNode.ChildrenDict.Values)
            {
                yield return EmailReader.Read(emailNode);
            }
        }
    }
}

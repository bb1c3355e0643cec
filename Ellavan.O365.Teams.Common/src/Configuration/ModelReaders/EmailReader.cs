/*
 * Turns one e-mail node into a SummaryNotification.Recipient with its enabled flag and address.
 */
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using System;

namespace Ellavan.O365.Teams.Common.Configuration.ModelReaders
{
    public static class EmailReader
    {
        /// <summary>
        /// Public, unlike the other readers here. A failed attribute read is rethrown as
        /// ConfigurationReadException with the cause as the inner exception.
        /// </summary>
        public static SummaryNotification.Recipient Read(IACNode emailNode)
        {
            try
            {
                return new SummaryNotification.Recipient
                {
                    IsEnabled = emailNode.GetBoolAttribute(ConfigurationFields.IsEnabled),
                    Address = emailNode.GetStringAttribute(ConfigurationFields.Address)
                };
            }
            catch (Exception ex)
            {
                throw new ConfigurationReadException("Reading node failed", ex);
            }
        }
    }
}

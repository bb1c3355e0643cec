/*
 * Reads the four integer archive and retry settings from one node into AuditArchiveSettings.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Common.Configuration.ModelReaders
{
    public static class AuditArchiveSettingsReader
    {
        internal static AuditArchiveSettings Read(IACNode auditArchiveSettingsNode)
        {
            try
            {
                // All four attributes are read in one initializer. If any one fails, no object is
                // returned and the caller gets ConfigurationReadException wrapping the cause,
                // without a plan name.
                return new AuditArchiveSettings
                {
                    ActivityRecordCount = auditArchiveSettingsNode.GetIntAttribute(ConfigurationFields.MaxActivityCount),
                    RetryCount = auditArchiveSettingsNode.GetIntAttribute(ConfigurationFields.CollectionRetryCount),
                    RetryDelayMilliseconds = auditArchiveSettingsNode.GetIntAttribute(ConfigurationFields.CollectionRetryDelayMiliseconds),
                    RetryDelayMultiplier = auditArchiveSettingsNode.GetIntAttribute(ConfigurationFields.CollectionRetryDelayMultiplierMiliseconds),
                };
            }
            catch (Exception ex)
            {
                // ConfigurationManager does not catch this, so it reaches the caller of
                // GetAuditArchiveSettings.
                throw new ConfigurationReadException("Reading node failed", ex);
			}
		}
    }
}

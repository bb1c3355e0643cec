/*
 * Reads the database version from the meta settings node into MetaSettings. ConfigurationManager
 * calls it only when that node exists, and a failed integer read is rethrown as
 * ConfigurationReadException wrapping the cause.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Common.Configuration.ModelReaders
{
    public static class MetaSettingsReader
    {
        internal static MetaSettings Read(IACNode metaSettingsNode)
        {
            try
            {
                return new MetaSettings
                {
                    DatabaseVersion = metaSettingsNode.GetIntAttribute(ConfigurationFields.DatabaseVersion),
                };
            }
            catch (Exception ex)
            {
                throw new ConfigurationReadException("Reading node failed", ex);
			}
		}
    }
}

/*
 * Maps the report dispatcher node onto ReportingSettings: SQL Server instance, database, user
 * name, password and authentication mode, plus two flags. The EncryptedPassword attribute is
 * passed through SecureHelper.ConvertToSecureString instead of being stored as a plain string. Any
 * failure while reading is rethrown as ConfigurationReadException, with the original as the inner
 * exception.
 */
using System;
using System.Configuration;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Common.Configuration.ModelReaders
{
    public static class ReportingSettingsReader
    {
        public static ReportingSettings Read(AuditCore.IACNode reportNode)
        {
            try
            {
                return new ReportingSettings
                {
                    UseDefault = reportNode.GetBoolAttribute("UseDefault", true),
                    Enabled = reportNode.GetBoolAttribute("CollectEnabled"),
                    SqlServerInstance = reportNode.GetStringAttribute("SQLServerInstance"),
                    Database = reportNode.GetStringAttribute("SQLServerDB"),
                    UserName = reportNode.GetStringAttribute("UserName"),
                    Password = SecureHelper.ConvertToSecureString(reportNode.GetStringAttribute("EncryptedPassword")),
                    WindowsAuthentication = reportNode.GetBoolAttribute("IntegratedSecurity"),
                };
            }
            catch (Exception ex)
            {
                throw new ConfigurationReadException("Unable to read reporting settings node", ex);
            }
        }
    }
}

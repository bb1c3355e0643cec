/*
 * Converts administrator audit log settings to and from an AuditConfiguration with a single entry.
 * The first Convert turns each property into a string setting. The second writes such settings
 * back onto an AdminAuditLogSettings object, matching names case-insensitively. The age limit
 * travels as whole days, and each list travels as one value per item.
 */
using System;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Services;
using Ellavan.Common.ExchangeServer.AdministratorAuditLogging;


namespace Ellavan.ADA.PreflightAudit.Handler
{
    internal static class AuditLogSettingsConverter
    {
        /// <summary>
        /// Marker value added when a cmdlet or parameter list is empty, so the setting still
        /// carries one value.
        /// </summary>
        internal static string NotDefined = "NotDefined";

        #region interface

        /// <summary>
        /// The result always has the type CmdletExecutionLoggingWithDefaultProperties and one entry
        /// with five or six settings.
        /// </summary>
        internal static AuditConfiguration Convert(AdminAuditLogSettings obj)
        {
            var config = new AuditConfiguration("CmdletExecutionLoggingWithDefaultProperties");

            var entry = new AuditEntry();

            config.Entries.Add(entry);

            var setting1 = new AuditSetting("AdminAuditLogEnabled");
            setting1.Values.Add(obj.AdminAuditLogEnabled.ToString());
            entry.Settings.Add(setting1);

            var setting2 = new AuditSetting("AdminAuditLogAgeLimit");
            // Rounds to whole days; for example, 90.6 days gives "91". Math.Round rounds halves to
            // even, so 2.5 days gives "2".
            setting2.Values.Add(Math.Round(obj.AdminAuditLogAgeLimit.TotalDays).ToString());
            entry.Settings.Add(setting2);

            // LogLevel None produces no LogLevel setting, so the reverse Convert leaves that
            // property unchanged.
            if (obj.LogLevel != LogLevel.None)
            {
                var setting3 = new AuditSetting("LogLevel");
                setting3.Values.Add(obj.LogLevel.ToString());
                entry.Settings.Add(setting3);
            }

            var setting4 = new AuditSetting("AdminAuditLogCmdlets");

            foreach (var item in obj.AdminAuditLogCmdlets)
                setting4.Values.Add(item);

            if (!setting4.Values.Any())
                setting4.Values.Add(AuditLogSettingsConverter.NotDefined);

            entry.Settings.Add(setting4);

            var setting5 = new AuditSetting("AdminAuditLogExcludedCmdlets");

            foreach (var item in obj.AdminAuditLogExcludedCmdlets)
                setting5.Values.Add(item);

            if (!setting5.Values.Any())
                setting5.Values.Add(AuditLogSettingsConverter.NotDefined);

            entry.Settings.Add(setting5);

            var setting6 = new AuditSetting("AdminAuditLogParameters");

            foreach (var item in obj.AdminAuditLogParameters)
                setting6.Values.Add(item);

            if (!setting6.Values.Any())
                setting6.Values.Add(AuditLogSettingsConverter.NotDefined);

            entry.Settings.Add(setting6);

            return config;
        }

        /// <summary>
        /// Applies the first entry's settings and ignores unknown names. Scalars read only their
        /// first value, and First() throws if there are no entries or a setting has no values.
        /// </summary>
        internal static void Convert(AdminAuditLogSettings adminAuditSettings, AuditConfiguration auditConfiguration)
        {
            
            foreach (var setting in auditConfiguration.Entries.First().Settings)
            {
                if (setting.Name.EqualsOrdinalIgnoreCase("AdminAuditLogEnabled"))
                {
                    // Convert.ToBoolean accepts "True" or "False" in any case, as the first
                    // Convert writes them; any other text throws FormatException.
                    adminAuditSettings.AdminAuditLogEnabled = System.Convert.ToBoolean(setting.Values.First());
                    continue;
                }

                if (setting.Name.EqualsOrdinalIgnoreCase("AdminAuditLogAgeLimit"))
                    adminAuditSettings.AdminAuditLogAgeLimit = TimeSpan.FromDays(System.Convert.ToInt32(setting.Values.First()));

                else if (setting.Name.EqualsOrdinalIgnoreCase("LogLevel"))
                {
                    LogLevel level;

                    // An unparseable level leaves the current LogLevel in place.
                    if (Enum.TryParse(setting.Values.First(), out level))
                        adminAuditSettings.LogLevel = level;
                }
                else if (setting.Name.EqualsOrdinalIgnoreCase("AdminAuditLogCmdlets"))
                {
                    // In this branch and the two below, values are appended as given to the
                    // existing collection, which is not cleared first.
                    foreach (var val in setting.Values)
                        adminAuditSettings.AdminAuditLogCmdlets.Add(val);
                }
                else if (setting.Name.EqualsOrdinalIgnoreCase("AdminAuditLogExcludedCmdlets"))
                {
                    foreach (var val in setting.Values)
                        adminAuditSettings.AdminAuditLogExcludedCmdlets.Add(val);
                }
                else if (setting.Name.EqualsOrdinalIgnoreCase("AdminAuditLogParameters"))
                {
                    foreach (var val in setting.Values)
                        adminAuditSettings.AdminAuditLogParameters.Add(val);
                }
            }
        }
        #endregion
    }
}

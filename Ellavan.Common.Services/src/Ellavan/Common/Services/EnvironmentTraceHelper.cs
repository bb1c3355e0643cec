/*
 * Writes an environment summary to Trace: the OS description, machine and user identity, processor
 * count, CLR version, local time zone details, the given assembly's file version and the process
 * id. A separate .NET Framework line follows when any versions are found. Each time-zone lookup
 * has its own try, so a failure there only blanks or defaults that one field. Any other exception
 * stops the rest and is traced as an error.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Ellavan.Common.Services
{
    public class EnvironmentTraceHelper
    {
        public static void TraceEnvironmentInformation(Assembly assemb)
        {
            try
            {
                string osVersion = EnvironmentHelper.GetOsVersion();
                DateTimeOffset now = DateTimeOffset.Now;

                string tzDisplayName = null;
                TimeSpan tzOffset = TimeSpan.Zero;
                bool isInDaylightSavings = false;

                try
                {
                    tzOffset = TimeZoneInfo.Local.GetUtcOffset(now);
                }
                catch
                {
                    // Fallback estimate taken from the gap between the local and UTC time of day
                    // instead of the zone rules.
                    tzOffset = DateTime.Now.TimeOfDay - DateTime.UtcNow.TimeOfDay;
                }

                try
                {
                    tzDisplayName = TimeZoneInfo.Local.DisplayName;
                }
                catch
                {
                    tzDisplayName = string.Empty;
                }

                try
                {
                    // On failure the flag keeps its initial false.
                    isInDaylightSavings = TimeZoneInfo.Local.IsDaylightSavingTime(now);
                }
                catch
                {

                }

                // If the assembly has no AssemblyFileVersionAttribute, the lookup returns null and
                // reading Version throws, so the outer catch logs an error and no summary is
                // traced.
                var fileVersion = ((AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(assemb, typeof(AssemblyFileVersionAttribute))).Version;

                // Only the whole-hours part of the offset is printed, so an offset of +05:30
                // appears as 5.
                Trace.TraceInformation(
                    @"OS: " + osVersion + Environment.NewLine +
                    @"Machine Name: " + Environment.MachineName + Environment.NewLine +
                    @"User Domain Name: " + Environment.UserDomainName + Environment.NewLine +
                    @"User Account: " + Environment.UserName + Environment.NewLine +
                    @"UserInteractive: " + Environment.UserInteractive + Environment.NewLine +
                    @"Processors: " + Environment.ProcessorCount + Environment.NewLine +
                    @"CLR: " + (Environment.Version != null ? Environment.Version.ToString() : null) + Environment.NewLine +
                    @"Time Zone: " + tzDisplayName + Environment.NewLine +
                    @"Time Zone Offset: " + tzOffset.Hours + Environment.NewLine +
                    @"Daylight Saving Time: " + isInDaylightSavings + Environment.NewLine +
                    @"Assembly version: " + fileVersion + Environment.NewLine +
                    @"Process: " + Process.GetCurrentProcess().Id
                    );
                TraceFlusher.Flush();

                // The .NET line is traced only when the registry scan returns a non-empty list.
                string strDotNetVersion = EnvironmentHelper.GetDotNetVersion();
                if (!string.IsNullOrEmpty(strDotNetVersion))
                {
                    Trace.TraceInformation(@".NET Framework: " + strDotNetVersion);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception on TraceEnvironmentInformation " + ex.ToString());
            }
        }
    }
}

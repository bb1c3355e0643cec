/*
 * Sets up file tracing for a process. The shorter overloads fill the missing container and scope
 * values with Guid.Empty and empty strings, then call the full InitTracing. That method packs the
 * values into a TracingContext, computes the trace file suffix, and passes ApplyToProvider to
 * CollectorPathsProviderHelper.ExecuteAction, which opens the trace folder and prepares the dumps
 * file. UpdateSettings then applies the log size from the registry and the trace level from the
 * TraceLevelOverride setting, and it can be called again later to reload them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Ellavan.Auditing.Services;
using Ellavan.AuditCoreHelpers;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Tracing;

namespace Ellavan.ADA.Common.Tracing
{
    public class AdTraceHelper
    {
        public static void InitTracing(Guid auditSystemId, string suffix = null)
        {
            InitTracing(auditSystemId, Guid.Empty, string.Empty, suffix);
        }

        public static void InitTracing(Guid auditSystemId, Guid containerId, string containerName, string suffix = null)
        {
            InitTracing(auditSystemId, containerId, containerName, Guid.Empty, string.Empty, suffix);
        }

        public static void InitTracing(Guid auditSystemId, Guid containerId, string containerName, Guid scopeItemId, string scopeItemName, string suffix = null)
        {
            AdTraceHelper.TracingContext context = new AdTraceHelper.TracingContext {
                AuditSystemId = auditSystemId,
                ContainerId = containerId,
                ContainerName = containerName,
                ScopeItemId = scopeItemId,
                ScopeItemName = scopeItemName
            };
            // The table is keyed by the application's short name; every audited system traced here
            // (AD, GP, Exchange, or none yet) is the auditor's, "aa".
            var appTypeDictionary = new Dictionary<String, String>() { { "aa", "ADAuditor" }, { "ama", "ADManager" }, { "om", "UserManager" } };
            // The base name is the "aa" entry's value, with "_" and the caller's suffix appended
            // only when a suffix is given; for suffix "svc" the name gains "_svc". The container
            // and scope IDs are then passed to GetTraceFileSuffix as well.
            context.TraceSuffix = TraceFilePropertiesHelper.GetTraceFileSuffix(appTypeDictionary["aa"] + (String.IsNullOrEmpty(suffix) ? String.Empty : "_" + suffix), context.ContainerId, context.ScopeItemId);
            CollectorPathsProviderHelper.ExecuteAction(new Action<ICollectorPathsProvider>(context.ApplyToProvider));
            UpdateSettings();
        }

        /// <summary>
        /// The trace folder comes from the provider's logs path for the audit system, narrowed by
        /// container and scope. The dumps file is named after the entry assembly: for
        /// "Collector.exe" with suffix "x" it is "Collector_x_dumps", and without a suffix it is
        /// "Collector_dumps".
        /// </summary>
        private static void InitProviderTracing(ICollectorPathsProvider provider, Guid auditSystemId, Guid containerId, string containerName, Guid scopeItemId, string traceSuffix, string scopeItemName)
        {
            string cns;
            var text = traceSuffix;
            string tracePath = TraceFilePropertiesHelper.GetTracePath(provider.GetLogsPath(auditSystemId), containerId, containerName, scopeItemId, scopeItemName);
            string folderPath = tracePath;
            string traceFileSuffix = text;
            ReopenableTraceManager.InitTracing(folderPath, traceFileSuffix);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            if (String.IsNullOrEmpty(traceSuffix))
            {
                string entryFileName = fileNameWithoutExtension;
                cns = entryFileName;
            }
            else {
                string entryBaseName = fileNameWithoutExtension;
                cns = entryBaseName + "_"+ traceSuffix;
            }
            string dumpsFileName = cns;
            dumpsFileName += "_dumps";
            ADDumperClass.PrepareTracing(tracePath, dumpsFileName);
        }

        public static void UpdateSettings()
        {
            ReopenableTraceManager.UpdateTraceParams(new TracingSettingsLoader(null, new Func<string, TracingSettings>(LoadTracingSettings)).GetSettings());
        }

        /// <summary>
        /// Starts from the factory defaults. The registry LogSize replaces the default log size
        /// only when the key opens, and 100 is used only when the key exists but lacks the value.
        /// Any registry error, including a value that is not an integer, is swallowed and the
        /// default log size stays.
        /// </summary>
        private static TracingSettings LoadTracingSettings(string settingsName)
        {
            RegistryKey registryKey;
            TracingSettings tracingSettings = TracingSettingsFactory.CreateDefaultTracingSettings();
            int logSize = 100;
            try
            {
                
                RegistryKey openSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Constants.RootKeysManagerKey);
                registryKey = openSubKey;
                if (registryKey != null)
                {
                    logSize = (int)registryKey.GetValue("LogSize", (object)logSize);
                    tracingSettings.LogSize =logSize ;
                }
            }
            catch
            {
            }
            tracingSettings.Level = RichTraceLevelConverter.ToRichTraceLevel(AdTraceHelper.GetTraceLevel());
            return tracingSettings;
        }

        /// <summary>
        /// The override is accepted only when its integer is a defined TraceLevel, 0 (Off) through
        /// 4 (Verbose). A value of 4 gives Verbose, while 7 or a missing setting gives Info.
        /// </summary>
        private static System.Diagnostics.TraceLevel GetTraceLevel()
        {
            System.Diagnostics.TraceLevel defaultValue = System.Diagnostics.TraceLevel.Info;
            object registryDBSetting = DB_Utils.GetRegistryDBSetting(string.Empty, "TraceLevelOverride", "RegAADService");
            if (registryDBSetting != null && Enum.IsDefined(typeof(System.Diagnostics.TraceLevel), Convert.ToInt32(registryDBSetting)))
            {
                defaultValue = (System.Diagnostics.TraceLevel)Enum.Parse(typeof(System.Diagnostics.TraceLevel), registryDBSetting.ToString());
            }
            return defaultValue;

        }
        
        /// <summary>
        /// Carries the InitTracing arguments so that ApplyToProvider can run as an Action that
        /// takes only the provider.
        /// </summary>
        private sealed class TracingContext
        {
            public Guid AuditSystemId;
            public Guid ContainerId;
            public string ContainerName;
            public Guid ScopeItemId;
            public string TraceSuffix;
            public string ScopeItemName;

            internal void ApplyToProvider(ICollectorPathsProvider provider)
            {
                AdTraceHelper.InitProviderTracing(provider, this.AuditSystemId, this.ContainerId, this.ContainerName, this.ScopeItemId, this.TraceSuffix, this.ScopeItemName);
            }
        }
    }
}

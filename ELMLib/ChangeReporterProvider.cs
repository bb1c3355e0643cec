// Part of ELMLib, missing from the tree and written from its caller 089 (the ELM change-reporter
// provider): a managed object's rule collection (one Rules.xml in its rules folder), the rest of the
// rule, filter and task members the provider sets, the filter of a provider's platforms, the registry
// names it reads and the syslog service's refresh.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Xml.Serialization;
using EllaVanLib;
using Microsoft.Win32;
using sessioninterfaces.ComputerCollectionTypes;

namespace ELMLib
{
    public partial class Filter
    {
        public string Description { get; set; } = string.Empty;
    }

    public partial class Rule
    {
        public string Description { get; set; } = string.Empty;
        /// <summary>Whether the rule mails its alerts (the ELM provider's new rules do).</summary>
        public bool SendAlerts { get; set; }

        /// <summary>The collection the rule was read into or added to; null for a rule of none.</summary>
        [XmlIgnore]
        public RuleCollection RuleCollection { get; set; }

        /// <summary>The archiving rule of a new managed object: every event of every log.</summary>
        public static Rule GetDefaultArchivingRule()
        {
            Rule rule = new Rule { Name = "Archiving", Type = RuleType.Archiving };
            rule.IncludingFilters.Add(new Filter { Name = "All events", EventLog = "*" });
            return rule;
        }
    }

    public partial class TaskSmtpSettings
    {
        // Stored in TaskInfo.xml under the task's own names (TaskInfo.SmtpServer ...).
        [XmlIgnore] public string Server { get; set; } = string.Empty;
        [XmlIgnore] public int Port { get; set; } = 25;
        [XmlIgnore] public bool UseAuthentication { get; set; }
        [XmlIgnore] public string Login { get; set; } = string.Empty;
        [XmlIgnore] public string Password { get; set; } = string.Empty;
        [XmlIgnore] public bool UseSSL { get; set; }
        [XmlIgnore] public bool UseSSLImplicit { get; set; }
    }

    public partial class TaskInfo
    {
        /// <summary>The change-reporter console's data folder (089 sets it from the console's repository settings).</summary>
        public string CommonRepositoryPath { get; set; } = string.Empty;

        /// <summary>The task of a managed object; a new one when none is configured yet.</summary>
        public static TaskInfo Load(string name)
        {
            if (!File.Exists(GetTaskFile(name)))
                return new TaskInfo { Profile = name };
            return Load(name, null);
        }
    }

    public partial class SessionProvider
    {
        /// <summary>Deletes all the sessions of a managed object (its Sessions folder).</summary>
        public void Clear(string storageDataPath, string managedObjectName)
        {
            string sessions = Path.Combine(storageDataPath, managedObjectName, "Sessions");
            if (Directory.Exists(sessions))
                Directory.Delete(sessions, true);
            AllSessions.Clear();
        }
    }

    /// <summary>The rules of one managed object, kept in &lt;folder&gt;\Rules.xml; adding, removing and saving a rule writes the file.</summary>
    public class RuleCollection : List<Rule>
    {
        public const string RulesFileName = "Rules.xml";
        private readonly string folder;

        public RuleCollection(string folder)
        {
            this.folder = folder;
            string file = Path.Combine(folder, RulesFileName);
            if (File.Exists(file))
                foreach (Rule rule in XmlUtility.XmlStr2Obj<List<Rule>>(File.ReadAllText(file)))
                    Add(rule, false);
        }

        /// <summary>Whether any of the ELM rules is on.</summary>
        public bool Enabled
        {
            get { return this.Any(r => r.Type == RuleType.ELMRule && r.Enabled); }
        }

        public new void Add(Rule rule)
        {
            Add(rule, true);
        }

        public new bool Remove(Rule rule)
        {
            bool removed = base.Remove(rule);
            rule.RuleCollection = null;
            Write();
            return removed;
        }

        /// <summary>Writes the collection with the rule's changes.</summary>
        public void Save(Rule rule)
        {
            Write();
        }

        private void Add(Rule rule, bool write)
        {
            rule.RuleCollection = this;
            base.Add(rule);
            if (write)
                Write();
        }

        private void Write()
        {
            Directory.CreateDirectory(folder);
            XmlUtility.WriteToFile(XmlUtility.Obj2XmlStr(new List<Rule>(this)), Path.Combine(folder, RulesFileName));
        }
    }

    /// <summary>Keeps the computers on the platforms a provider supports.</summary>
    public class SharedObjectFilter
    {
        private readonly List<Platform> platforms;

        public SharedObjectFilter(IEnumerable<Platform> platforms)
        {
            this.platforms = platforms.ToList();
        }

        public List<DiscoverySharedObject> FilterSupportedSharedObjects(List<DiscoverySharedObject> sharedObjects)
        {
            return sharedObjects.Where(o => platforms.Any(p => p.Name == o.Platform.Name)).ToList();
        }
    }

    /// <summary>The registry value names of the syslog service's settings.</summary>
    public static class ELMConfigurator
    {
        /// <summary>The folder of the syslog filters (a folder per managed object), under the service's "Settings - Advanced" key.</summary>
        public const string PATH_SYSLOG_PATH = "SyslogPath";
    }

    public static class RegistryPaths
    {
        /// <summary>The tasks' database settings, a key per task (RegistryHelper.GetDatabaseSettingsRegistryKey).</summary>
        public const string DatabasePath = Helpers.RegistryHelper.ProviderKeyPath + @"\Database";
    }

    public static class RegistryKeys
    {
        /// <summary>A value of HKLM\keyPath; null when the key or value is missing.</summary>
        public static object ReadKey(string valueName, string keyPath)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                return key == null ? null : key.GetValue(valueName);
        }
    }

    public static class elm_lib
    {
        public const string SyslogServiceName = "EllaVan_Syslog";
        /// <summary>The custom service command on which the syslog service reads its settings again.</summary>
        public const int SyslogUpdateCommand = 128;

        /// <summary>The managed object's key under the product's key, made when missing.</summary>
        public static RegistryKey GetMORegistryKey(string managedObjectName)
        {
            return Registry.LocalMachine.CreateSubKey(Helpers.RegistryHelper.ProviderKeyPath + @"\" + managedObjectName);
        }

        /// <summary>Whether the event descriptions are written for the managed object (its key's "ShowDescription").</summary>
        public static bool GetWriteDescriptionsState(string managedObjectName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Helpers.RegistryHelper.ProviderKeyPath + @"\" + managedObjectName))
                return key != null && Convert.ToInt32(key.GetValue("ShowDescription", 0)) != 0;
        }

        /// <summary>Tells the running syslog service to read its settings again; a failure is traced.</summary>
        public static void UpdateSyslogService()
        {
            try
            {
                using (ServiceController service = new ServiceController(SyslogServiceName))
                    service.ExecuteCommand(SyslogUpdateCommand);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Syslog service update error: " + e.Message);
            }
        }
    }

    public static class funcs
    {
        /// <summary>The licensed items: the computers of all the configured tasks.</summary>
        public static int GetLicensedItemsCount()
        {
            return Funcs.GetSheduleTasks().Sum(t => TaskInfo.Load(t.Name).Computers.Count);
        }
    }
}

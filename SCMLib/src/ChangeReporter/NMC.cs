// Part of SCMLib as the Windows Server change-reporter provider (139) knows it, missing from the tree and
// written from 139's calls: what the console (NMC) shows of the edition: the items its licence counts and
// the changes a configuration reports, in words.
using System;
using System.Collections.Generic;
using System.IO;
using EllaVan.ChangeReporterProviderInterfaces;
using SCMLib.TaskInfo;
using SCMLib.TaskInfo.Version2;

namespace SCMLib.NMC
{
    public static class LicHelper
    {
        /// <summary>The licensed items: the servers of all the edition's tasks, each counted once.</summary>
        public static LicensedItemsCounter ItemsCounter
        {
            get { return new LicensedItemsCounter(CountServers); }
        }

        private static int CountServers()
        {
            HashSet<string> servers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string folder = Funcs.GetXmlPath(Globals.Edition);
            if (!Directory.Exists(folder))
                return 0;
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                CTaskInfo task = TaskInfoLoader.Load(Path.GetFileNameWithoutExtension(file));
                if (task == null)
                    continue;
                foreach (BaseEntry entry in task.EntryList)
                    servers.Add(entry.Name);
            }
            return servers.Count;
        }
    }

    /// <summary>The kinds of change a configuration reports, in words, separated by commas.</summary>
    public class MonInfoRepresentation
    {
        private readonly Configuration configuration;

        public MonInfoRepresentation(Configuration configuration)
        {
            this.configuration = configuration;
        }

        public override string ToString()
        {
            List<string> names = new List<string>();
            foreach (ReportFlags flag in Enum.GetValues(typeof(ReportFlags)))
                if (configuration.Audit[flag])
                    names.Add(flag.ToString());
            return string.Join(", ", names);
        }
    }
}

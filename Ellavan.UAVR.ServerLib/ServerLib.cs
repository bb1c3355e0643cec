// Part of Ellavan.UAVR.ServerLib, missing from the tree and written from its callers (157, 175).
using System;
using System.IO;
using System.Net;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.UAVR.ConfigServer;
using Ellavan.UAVR.ConfigurationModel;
using Ellavan.UAVR.ServerLib.Licensing;

namespace UAVR.ServerLib
{
    public static class ProductInfo
    {
        /// <summary>The product id that the UAVR server's archive records carry (its collector guid).</summary>
        public static readonly Guid ProductId = new Guid("{D5CC610A-EDAA-482C-8C93-BB85112BCC49}");

        /// <summary>
        /// The licence kept in the configuration store for the UAVR collector (158
        /// ConfigurationHelper.GetLicense); with no licence there, one that is not valid.
        /// </summary>
        public static LicenseInfo GetLicenseInfo()
        {
            var path = string.Format(@"{0}\{1}\Info", ConfigSettingsConstants.LicensePath, ConfigSettingsConstants.CollectorGuid);
            using (var node = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(path))
                if (node == null)
                    return new LicenseInfo("None", DateTime.MinValue);

            var license = ConfigurationHelper.GetLicense();
            try
            {
                return new LicenseInfo(license.Type, license.ExpirationDate);
            }
            finally
            {
                license.Dispose();
            }
        }
    }
}

namespace Ellavan.UAVR.ServerLib.Licensing
{
    public class LicenseInfo
    {
        public LicenseInfo(string type, DateTime expirationDate)
        {
            Type = type;
            ExpirationDate = expirationDate;
        }

        public string Type { get; }

        public DateTime ExpirationDate { get; }

        /// <summary>Whole days until the licence expires (0 once it has).</summary>
        public int LicenseDaysLeft => Math.Max(0, (int)(ExpirationDate.Date - DateTime.Today).TotalDays);

        /// <summary>Valid through its expiration day.</summary>
        public bool IsValid => DateTime.Today <= ExpirationDate.Date;

        public bool IsOutOfCompliance => !IsValid;
    }
}

namespace Ellavan.UAVR.ServerLib
{
    /// <summary>The item ids of a monitored item (what kind of item a session was recorded for).</summary>
    public static class AuditableItemId
    {
        public const string FS = "FS";
        public const string EXCHANGE = "EXCHANGE";
        public const string AD = "AD";
    }

    /// <summary>Names shared by the server and the audit archive.</summary>
    public static class Constant
    {
        public const string AuditItemTypeFileSystem = "Windows Server";
        public const string AuditItemTypeExchange = "Exchange Server";
        public const string AuditItemTypeAD = "Domain Controller";
        public const string PropertyNameRunAsUser = "RunAsUser";
        public const string SessionStorageNodeIdAttribute = "SessionStorageNodeId";
        public const string SessionTagAttribute = "SessionTag";
    }

    public static class Constants
    {
        /// <summary>The event log the UAVR server writes to, and its source.</summary>
        public const string EVENT_LOG_UAVR = "Ellavan Auditor";
        public const string EVENT_LOG_UAVR_SOURCE = "Ellavan Auditor UAVR Server";
    }

    /// <summary>Where the server keeps files within the archive.</summary>
    public static class ServerFileLocations
    {
        public const string SessionStorageSubfolder = "Sessions";
    }

    /// <summary>
    /// The server's own files, in "UAVR Server" under the data path (FileLocations.DataPathResolver,
    /// set at start), and its short-term data.
    /// </summary>
    public static class FileLocations
    {
        public static IDataPathResolver DataPathResolver { get; set; }

        static string ServerFolder
        {
            get
            {
                var folder = Path.Combine(DataPathResolver.GetBaseDataPath(), "UAVR Server");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>The computer registry (agents and their owners).</summary>
        public static string AgentStorage => Path.Combine(ServerFolder, "Agents.xml");

        /// <summary>The state of the managed objects' tasks.</summary>
        public static string ManagedObjectStateStorage => Path.Combine(ServerFolder, "ManagedObjects.xml");

        /// <summary>The item each downloaded session was recorded for.</summary>
        public static string SessionsMap => Path.Combine(ServerFolder, "SessionsMap.txt");

        /// <summary>The computers left out of each managed object (written by an administrator).</summary>
        public static string AgentsOmitListsStorage => Path.Combine(ServerFolder, "OmitLists.xml");

        /// <summary>The short-term data of a managed object.</summary>
        public static string GetShortTermStorage(string managedObject) =>
            Path.Combine(DataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm), "UAVR", managedObject);
    }

    /// <summary>A lock taken and released around a piece of work.</summary>
    public interface ILockPolicy
    {
        void Lock();

        void Unlock();
    }

    /// <summary>A lock of this process (a monitor).</summary>
    public class MonitorResourceLock : ILockPolicy
    {
        readonly object syncRoot = new object();

        public void Lock() => Monitor.Enter(syncRoot);

        public void Unlock() => Monitor.Exit(syncRoot);
    }

    /// <summary>
    /// A schedule that starts at a time of day and repeats every interval: e.g. 08:00 every 6 hours
    /// gives 08:00, 14:00, 20:00, 02:00 (UTC).
    /// </summary>
    public class SlidingSchedule
    {
        public SlidingSchedule(TimeSpan firstStartTimeOfDay, TimeSpan interval)
        {
            FirstStartTimeOfDay = firstStartTimeOfDay;
            Interval = interval;
        }

        public TimeSpan FirstStartTimeOfDay { get; }

        public TimeSpan Interval { get; }

        /// <summary>The first start at or after now: today's start time, or tomorrow's when it has passed.</summary>
        public DateTime ComputeFirstStartTime(DateTime now)
        {
            var first = now.Date + FirstStartTimeOfDay;
            return first >= now ? first : first.AddDays(1);
        }

        /// <summary>The first start after now, counting intervals from the first start (the first start while it lies ahead).</summary>
        public DateTime ComputeNextStartTime(DateTime firstStartTime, DateTime now)
        {
            if (now < firstStartTime || Interval <= TimeSpan.Zero)
                return firstStartTime;
            var passed = (now - firstStartTime).Ticks / Interval.Ticks + 1;
            return firstStartTime + TimeSpan.FromTicks(passed * Interval.Ticks);
        }
    }
}

namespace Ellavan.UAVR.ServerLib.Helpers
{
    /// <summary>Joins fields into one line and splits it back; a separator or escape inside a field is escaped.</summary>
    public static class StringEscapeUtils
    {
        const char Separator = '|';
        const char Escape = '\\';

        public static string JoinUnescapeData(string[] parts) =>
            string.Join(Separator.ToString(), Array.ConvertAll(parts, x => (x ?? string.Empty)
                .Replace(Escape.ToString(), new string(Escape, 2)).Replace(Separator.ToString(), Escape.ToString() + Separator)));

        public static string[] SplitEscapeString(string line)
        {
            var parts = new System.Collections.Generic.List<string>();
            var current = new System.Text.StringBuilder();
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == Escape && i + 1 < line.Length)
                    current.Append(line[++i]);
                else if (line[i] == Separator)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else
                    current.Append(line[i]);
            }
            parts.Add(current.ToString());
            return parts.ToArray();
        }
    }

    public static class DnsNameResolver
    {
        /// <summary>The host's full DNS name; false (and the name unchanged) when it can't be resolved.</summary>
        public static bool SafeConvertNameToHostname(string name, out string dnsName)
        {
            try
            {
                dnsName = Dns.GetHostEntry(name).HostName;
                return true;
            }
            catch (Exception)
            {
                dnsName = name;
                return false;
            }
        }
    }
}

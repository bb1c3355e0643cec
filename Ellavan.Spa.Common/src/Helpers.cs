// Written from its callers (141, 120): the file, time, registry and event log helpers of
// Ellavan.Spa.Common, missing from the tree.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Serialization;
using Ellavan.Common.Sit.CreationPolicy;
using Microsoft.Win32;

namespace Ellavan.Spa.Common
{
    public static partial class TimeUtils
    {
        /// <summary>Parses the ISO 8601 round-trip text; a UTC time comes back as UTC.</summary>
        public static DateTime ParseFromIsoFormat(string source)
        {
            return DateTime.Parse(source, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>The ISO 8601 round-trip text of the time.</summary>
        public static string ToIsoFormat(this DateTime value)
        {
            return value.ToString("o", CultureInfo.InvariantCulture);
        }
    }

    public static class XmlUtils
    {
        public static void SaveObject<T>(string fileName, T obj)
        {
            using (var stream = File.Create(fileName))
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
        }

        public static T LoadObject<T>(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }

    public static class JsonUtils
    {
        public static void SaveObject<T>(string fileName, T obj, Encoding encoding)
        {
            File.WriteAllText(fileName, new DataContractHelper<T>(encoding).SerializeToJson(obj), encoding);
        }
    }

    /// <summary>Data contract serialization of T to text in the given encoding.</summary>
    public partial class DataContractHelper<T>
    {
        private readonly Encoding encoding;

        public DataContractHelper(Encoding encoding)
        {
            this.encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
        }

        public string SerializeToJson(T obj)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, encoding, false))
                    new DataContractJsonSerializer(typeof(T)).WriteObject(writer, obj);
                return encoding.GetString(stream.ToArray());
            }
        }
    }

    public static class RegistryHelper
    {
        /// <summary>The value under HKLM\key in the 32-bit registry view, or default(T) when absent.</summary>
        public static T Read32Node<T>(string key, string valueName)
        {
            using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var subKey = root.OpenSubKey(key))
            {
                var value = subKey?.GetValue(valueName);
                return value == null ? default(T) : (T)value;
            }
        }
    }

    /// <summary>Writes events to the Windows event log under the given source and log.</summary>
    public class EventLogWrapper : IEventLogWriter
    {
        private readonly EventLog eventLog;

        public EventLogWrapper(string source, string logName)
        {
            eventLog = new EventLog(logName) { Source = source };
        }

        public void WriteEvent(long id, int category, EventLogEntryType type, string[] parameters)
        {
            eventLog.WriteEvent(new EventInstance(id, category, type), parameters);
        }

        public void Dispose()
        {
            eventLog.Dispose();
        }
    }

    /// <summary>A creation policy that calls the given function.</summary>
    public class CreationPolicyAdapter<T> : ICreationPolicy<T>
    {
        private readonly Func<T> create;

        public CreationPolicyAdapter(Func<T> create)
        {
            this.create = create ?? throw new ArgumentNullException(nameof(create));
        }

        public T Create()
        {
            return create();
        }
    }
}

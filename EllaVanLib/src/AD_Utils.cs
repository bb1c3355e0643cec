// Part of the product's EllaVanLib assembly, which is missing from the tree: the text helpers that
// the NOMBA snapshot writer and settings call. EscapeString is the snapshot escaping the product uses
// elsewhere (054 StringEscaper); EncodeString keeps a value on one line of a snapshot record.
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ellavan.Common.Services.IO;

namespace EllaVanLib
{
    public static partial class AD_Utils
    {
        public static string EscapeString(string str)
        {
            return StringEscaper.EscapeString(str);
        }

        /// <summary>Whether the value matches the pattern, '*' standing for any run of characters, case ignored (004 EventManager).</summary>
        public static bool IsInWildcards(string value, string wildcard) => Ellavan.Common.Services.Text.RegExHelper.IsInWildcards(value, wildcard);

        /// <summary>The domain's DNS name and the distinguished name of its naming context, read from its RootDSE (004 EventManager).</summary>
        public static void GetDomainParameters(string domainName, ref string dnsDomainName, ref string dnDomainName)
        {
            using (var rootDse = new System.DirectoryServices.DirectoryEntry("LDAP://" + domainName + "/RootDSE"))
                dnDomainName = (string)rootDse.Properties["defaultNamingContext"].Value;
            dnsDomainName = string.Join(".", dnDomainName.Split(',').Where(p => p.Trim().StartsWith("DC=", System.StringComparison.OrdinalIgnoreCase)).Select(p => p.Trim().Substring(3)));
        }

        /// <summary>The text with its snapshot escapes undone (054 StringEscaper).</summary>
        public static string UnescapeString(string str)
        {
            return StringEscaper.UnescapeString(str);
        }

        /// <summary>
        /// The value with every reserved character escaped; null is written as empty.
        /// </summary>
        public static string EncodeString(string str)
        {
            return str == null ? string.Empty : StringEscaper.EscapeString(str);
        }

        /// <summary>
        /// The non-empty, trimmed lines of a text file; a missing file gives an empty list.
        /// </summary>
        public static List<string> LoadTxtToList(string path)
        {
            var result = new List<string>();
            if (!File.Exists(path))
                return result;
            foreach (var line in File.ReadAllLines(path))
            {
                var item = line.Trim();
                if (item.Length > 0)
                    result.Add(item);
            }
            return result;
        }

        /// <summary>A time as the product writes it in file names (054 DateTimeFunctions).</summary>
        public static string ConstructFileName(System.DateTime time)
        {
            return time.ToString(Ellavan.Common.Services.Time.DateTimeFunctions.UnderscoreDateTimeFormatWithoutMs, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The trigger of a change reporter's real-time task: it starts the engine when the system
        /// starts, and the engine then keeps watching.
        /// </summary>
        public static TaskScheduler.Trigger GetRealTimeTrigger()
        {
            return new TaskScheduler.Trigger(TaskScheduler.TriggerType.OnSystemStart);
        }
    }
}

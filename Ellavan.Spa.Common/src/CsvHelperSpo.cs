// Written from its callers (126's snapshot entities, which name it Ellavan.Spa.Common.CsvHelper):
// the SharePoint Online form of the CSV line helper. Join / Split / m_delimiter are those of
// Ellavan.Spa.Common.Obsolete.Meissa_9_96.CsvHelper (one format); JoinArray packs a list of values
// into one field as a CSV record of its own, and SplitArray gives the list back.
using System;
using System.Collections.Generic;
using System.Linq;
using MeissaCsv = Ellavan.Spa.Common.Obsolete.Meissa_9_96.CsvHelper;

namespace Ellavan.Spa.Common
{
    public static class CsvHelper
    {
        public const char m_delimiter = MeissaCsv.m_delimiter;

        public static string Join(params string[] values) => MeissaCsv.Join(values);

        /// <summary>
        /// The callers name the field count expectedCount, totalItems (the Pollux snapshot entities)
        /// or numberOfParts (the Meissa ones); the one given is used.
        /// </summary>
        public static string[] Split(string value, int expectedCount = -1, int totalItems = -1, int numberOfParts = -1)
            => MeissaCsv.Split(value, expectedCount >= 0 ? expectedCount : totalItems >= 0 ? totalItems : numberOfParts);

        public static string JoinArray<T>(IEnumerable<T> values, Func<T, string> toString)
        {
            return MeissaCsv.Join((values ?? Enumerable.Empty<T>()).Select(toString).ToArray());
        }

        public static T[] SplitArray<T>(string value, Func<string, T> parse)
        {
            if (string.IsNullOrEmpty(value))
                return new T[0];
            int count = 1;
            bool quoted = false;
            foreach (char c in value)
            {
                if (c == '"')
                    quoted = !quoted;
                else if (c == m_delimiter && !quoted)
                    count++;
            }
            return MeissaCsv.Split(value, count).Select(parse).ToArray();
        }
    }
}

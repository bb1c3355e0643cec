/*
 * Builds snapshot map entries from file names. The text before the first "PS_" marker, stripped of
 * leading J and K characters, must be exactly fourteen digits; such a name yields a
 * SnapshotMapData built from that text, the file name's hash code and the file size.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Ellavan.O365.AzureAd.Snapshot
{
    internal class FileBasedSnapshotMap : SnapshotMap
    {
        public FileBasedSnapshotMap(Ellavan.Common.Services.IO.PositionableStreamReader stream) : base(stream)
        {
        }

        protected override SnapshotMapData Parse(string fileName, long fileSize)
        {
            return GetData(fileName, fileSize);
        }

        public static SnapshotMapData GetData(string fileName, long fileSize)
        {
            string date = null;

            SnapshotMapData data = null;
            int psPath = fileName.IndexOf("PS_");

            // An index of 0 (the name starts with "PS_") or -1 (no marker) leaves data null.
            // Example: "J20200101120000PS_a" gives "20200101120000", which passes the check.
            if (psPath > 0)
            {
                try
                {
                    string dateStr = fileName.Substring(0, psPath).TrimStart('J', 'K');

                    date = dateStr;

                    if (IsCorrectDate(date))
                    {
                        data = new SnapshotMapData(date, fileName.GetHashCode(), fileSize);
                    }
                }
                catch (Exception e)
                {
                    // Failures are only traced as a warning, and null is returned.
                    Trace.TraceWarning("Failed parse file {0} {1}", fileName, e);
                }
            }

            return data;
        }

        private static bool IsCorrectDate(string date)
        {
            if (date == null)
            {
                return false;
            }

            // Only the digit counts are checked, so a value such as month 13 still matches.
            var regex = new Regex(@"^(\d{4})(\d{2})(\d{2})(\d{2})(\d{2})(\d{2})$");

            return regex.IsMatch(date);
        }
    }
}

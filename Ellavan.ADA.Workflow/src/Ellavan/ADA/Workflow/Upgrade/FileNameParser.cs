// Added: missing from the tree; written from its callers (the AAL, event and snapshot file comparers
// and ShortTermAalSettingsUpdater). It reads the times back out of the names the repository writes:
// AAL files as AALRepositoryManager.ConstructAALFileName names them (SERVER_from_to_written.fAAL,
// times as decimal DWORDs), event files as StringFunctions.ConstructEventFileName names them
// (dc.startRN.start.endRN.end.es4, hex fields), snapshots as ADSnaps_Shared_functions reads them.
using System;
using System.Globalization;
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Workflow.Upgrade
{
    internal static class FileNameParser
    {
        public static DateTime GetEndDateOfAALFile(string fileName)
        {
            return DateTimeUtils.DWORDToTime(uint.Parse(GetAalField(fileName, 2), CultureInfo.InvariantCulture));
        }

        public static DateTime GetTimeWrittenOfAALFile(string fileName)
        {
            return DateTimeUtils.DWORDToTime(uint.Parse(GetAalField(fileName, 1), CultureInfo.InvariantCulture));
        }

        public static DateTime GetEndDateOfEventFile(string fileName)
        {
            string[] fields = Path.GetFileNameWithoutExtension(fileName).Split('.');
            if (fields.Length < 5)
                throw new FormatException("Not an event file name: " + fileName);
            return DateTimeUtils.DWORDToTime(uint.Parse(fields[fields.Length - 1], NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        public static DateTime ParseSnapshotDateTime(string fileName)
        {
            return ADSnaps_Shared_functions.ParseSnapshotDateTime(fileName);
        }

        /// <summary>The field counted from the end of the name (1 = the time written); the server name may hold '_'.</summary>
        private static string GetAalField(string fileName, int fromEnd)
        {
            string[] fields = Path.GetFileNameWithoutExtension(fileName).Split('_');
            if (fields.Length < 4)
                throw new FormatException("Not an AAL file name: " + fileName);
            return fields[fields.Length - fromEnd];
        }
    }
}

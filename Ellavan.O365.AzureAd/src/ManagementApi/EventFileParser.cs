/*
 * Turns an event file name into an EventFile by splitting the name without its extension on
 * underscores. The first two parts are read as hex numbers and turned into times, and the third
 * part is read as a GUID. Parse throws a FormatException when the name cannot be read, while
 * TryParse returns false; both use the same private parser, which returns null on failure.
 */
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureAd.Properties;
using System;
using System.IO;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public static class EventFileParser
    {
        /// <summary>
        /// Throws FormatException with the file name in the message when the name does not fit the
        /// pattern.
        /// </summary>
        public static EventFile Parse(string fileName)
        {
            var parsedEventFile = ParseEventFile(fileName);
            if (parsedEventFile == null)
            {
                throw new FormatException(string.Format(Resources.FileParseError, fileName));
            }
            return parsedEventFile;
        }

        /// <summary>
        /// Returns false and a null eventFile on an unreadable name, and never throws for that
        /// reason.
        /// </summary>
        public static bool TryParse(string fileName, out EventFile eventFile)
        {
            eventFile = ParseEventFile(fileName);
            return eventFile != null;
        }

        private static EventFile ParseEventFile(string fileName)
        {
            Guid guid = Guid.Empty;
            DateTime creationDate;
            DateTime eventTimeWritten;
            var canParse = TryParseEventFileName(fileName, out guid, out creationDate, out eventTimeWritten);
            if (!canParse)
            {
                return null;
            }
            return new EventFile()
            {
                LastEventTimeWritten = eventTimeWritten,
                FileName = fileName,
                CreationTime = creationDate,
                LastEventGuid = guid
            };
        }

        /// <summary>
        /// Example: a path ending in "0000000A_00000014_&lt;guid&gt;.ext" gives the parts
        /// "0000000A", "00000014" and the GUID text, and 10 and 20 are passed to DWORDToTime. Parts
        /// after the third are ignored.
        /// </summary>
        private static bool TryParseEventFileName(string fileName, out Guid guid, out DateTime creationTimeUTC, out DateTime eventTimeWrittenUTC)
        {
            creationTimeUTC = DateTime.MinValue;
            eventTimeWrittenUTC = DateTime.MinValue;
            guid = Guid.Empty;
            // GetFileNameWithoutExtension removes the directory and the last extension, so the
            // folder path never takes part in the split.
            string[] file = Path.GetFileNameWithoutExtension(fileName).Split('_');
            // A name with fewer than two underscores, such as "a_b", is rejected.
            if (file.Length < 3)
            {
                return false;
            }

            // A part that is not valid hex makes the name unreadable, so false is returned.
            uint uintValue;
            uint eventTimeValue;
            try
            {
                uintValue = Convert.ToUInt32(file[0], 16);
                eventTimeValue = Convert.ToUInt32(file[1], 16);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            // The first hex part becomes the creation time and the second becomes the last event
            // time written.
            creationTimeUTC = DateTimeFunctions.DWORDToTime(uintValue);

            uintValue = eventTimeValue;
            eventTimeWrittenUTC = DateTimeFunctions.DWORDToTime(uintValue);

            // The result of the GUID parse is not checked, so the method returns true even when
            // the third part is not a GUID.
            GuidServices.TryParse(file[2], out guid);

            return true;
        }
    }
}

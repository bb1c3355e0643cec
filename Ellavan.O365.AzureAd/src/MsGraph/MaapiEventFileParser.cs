using Ellavan.O365.AzureAd.ManagementApi;
using System;
using System.IO;
using System.Xml.Schema;

using Ellavan.O365.AzureAd.Properties;

namespace Ellavan.O365.AzureAd.MsGraph
{
    /// <summary>
    /// Class for parsing a management activity event file.
    /// </summary>
    public class MaapiEventFileParser
    {
        /// <exception cref="ArgumentNullException"><paramref name="fileName"/> is null.</exception>
        /// <exception cref="FormatException">Format of the <paramref name="fileName"/> file is not correct.</exception>
        /// <exception cref="FileNotFoundException">File <paramref name="fileName"/> doesn't exist.</exception>
        public static EventFile Parse(string fileName)
        {
            // Failure to parse is reported as FormatException carrying the file name.
            if (!EventFileParser.TryParse(fileName, out EventFile eventFile))
            {
                throw new FormatException(string.Format(Resources.FileParseError, fileName));
            }

            // Exchange the CreationTime and LastEventTimeWritten fields in the event file model since,
            // despite their names, CreationTime is the time for the last written log event, while
            // LastEventTimeWritten is the time when the file was last updated.
            (eventFile.CreationTime, eventFile.LastEventTimeWritten) = (eventFile.LastEventTimeWritten, eventFile.CreationTime);

            return eventFile;
        }

        /// <summary>
        /// Same as Parse, but returns false instead of throwing; the time fields are swapped only
        /// on success.
        /// </summary>
        public static bool TryParse(string fileName, out EventFile eventFile)
        {
            if (!EventFileParser.TryParse(fileName, out eventFile))
            {
                return false;
            }

            // Exchange the CreationTime and LastEventTimeWritten fields in the event file model since,
            // despite their names, CreationTime is the time for the last written log event, while
            // LastEventTimeWritten is the time when the file was last updated.
            (eventFile.CreationTime, eventFile.LastEventTimeWritten) = (eventFile.LastEventTimeWritten, eventFile.CreationTime);

            return true;
        }
    }
}

using System;
using System.IO;
using System.Globalization;
using Ellavan.Common.Services.Time;

namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Represents Time file manager.
    /// </summary>
    public class DumpTimeFileManager : ITimeFileManager
    {
        private string _extension;
        private readonly string _directory;

        /// <summary>
        /// Initializes a new instance of the class using the specified directory and extension.
        /// </summary>
        /// <param name="directory">A directory to store a file.</param>
        /// <param name="extension">An extension of a file; "dump" when not given (011, 014 and 017
        /// give only the directory), as for the dumps that Factories writes.</param>
        public DumpTimeFileManager(string directory, string extension = "dump")
        {
            _directory = directory;
            SetExtension(extension);
        }

        /// <summary>
        /// Gets an extension of a file.
        /// </summary>
        public string Extension
        {
            get { return _extension; }
        }

        private void SetExtension(string value)
        {
            _extension = value;
        }

        /// <summary>
        /// Creates a new file path string by the specified <see cref="DateTime"/>.
        /// </summary>
        /// <param name="fileTime">A file</param>
        /// <returns>Returns a formatted full filepath.</returns>
        public virtual string CreateFilePath(DateTime fileTime)
        {
            var result = string.Empty;
            var isExists = true;
            // New random suffixes are tried until the name is free; the check and the later
            // creation are not atomic.
            while (isExists)
            {
                result = Path.Combine(_directory, GetFileName(fileTime));
                isExists = File.Exists(result);
            }

            return result;
        }

        private string GetFileName(DateTime fileTime)
        {
            var utcNow = DateTimeFunctions.DateTimeToUtcFullUnderscoreString(fileTime);
            var guid = Guid.NewGuid();
            // A hash of a new GUID gives the suffix; it may be negative, giving a name such as
            // 2024_01_02_03_04_05_678--00001234.
            var number = guid.GetHashCode();
            var suffix = number.ToString(@"00000000");
            return string.Concat(utcNow, "-", suffix, ".", Extension);
        }

        /// <summary>
        /// Gets a file's DateTime from the file's path.
        /// </summary>
        public DateTime GetFileTime(string filePath)
        {
            return ConvertTimestampToDateTime(Path.GetFileNameWithoutExtension(filePath));
        }

        /// <summary>
        /// Converts a timestamp to <see cref="DateTime"/>. It handles different
        /// types of timestamps depending on the version of the reading filed (Older versions may not contain fraction part).
        /// </summary>
        /// <param name="timestamp"> A timestamp to convert. </param>
        /// <returns> Returns a valid <see cref="DateTime"/> converted from the <paramref name="timestamp"/>. </returns>
        public static DateTime ConvertTimestampToDateTime(string timestamp)
        {
            // The part after the first dash is dropped; a dash at index 0 leaves the string
            // unchanged.
            var index = timestamp.IndexOf('-');
            if (index > 0)
                timestamp = timestamp.Substring(0, index);

            // The millisecond format is tried first and the result is marked UTC; older names
            // without milliseconds fall back to the shared parser.
            if (DateTime.TryParseExact(timestamp, "yyyy_MM_dd_HH_mm_ss_fff", null, DateTimeStyles.None, out var result))
                 return DateTime.SpecifyKind(result, DateTimeKind.Utc);

            return DateTimeFunctions.UtcUnderscoreStringToDateTime(timestamp);
        }

        public static bool TryConvertTimestampToDateTime(string timestamp, out DateTime result)
        {
            var index = timestamp.IndexOf('-');
            if (index > 0)
                timestamp = timestamp.Substring(0, index);

            if (DateTime.TryParseExact(timestamp, "yyyy_MM_dd_HH_mm_ss_fff", null, DateTimeStyles.None, out result))
            {
                result = DateTime.SpecifyKind(result, DateTimeKind.Utc);
                return true;
            }

            if (DateTimeFunctions.TryParseUtcUnderscoreStringToDateTime(timestamp, out result))
            {
                result = DateTime.SpecifyKind(result, DateTimeKind.Utc);
                return true;
            }

            // The form that the file and snapshot folder names are written in
            // (DateTimeToUtcFullUnderscoreString, five fraction digits).
            if (DateTime.TryParseExact(timestamp, DateTimeFunctions.FullUnderscoreDateTimeFormat, null, DateTimeStyles.None, out result))
            {
                result = DateTime.SpecifyKind(result, DateTimeKind.Utc);
                return true;
            }

            // On failure the result is MinValue and no exception is thrown.
            result = DateTime.MinValue;
            return false;
        }
    }
}

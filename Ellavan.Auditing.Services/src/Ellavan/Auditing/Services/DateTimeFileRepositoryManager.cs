using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Services.Time;

namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Represents an directory manager to create file path using <see cref="DateTime"/> as a file name.
    /// </summary>
    public class DateTimeFileRepositoryManager
    {
        private readonly string _extension;
        private string _directory;

        /// <summary>
        /// Initializes a new instance of the class using the specified directory and extension.
        /// </summary>
        /// <param name="directory"> A directory to store a file. </param>
        /// <param name="extension"> An extension of a file. </param>
        public DateTimeFileRepositoryManager(string directory, string extension)
        {
            this.SetDirectory(directory);
            this._extension = extension;
        }

        /// <summary>
        /// Gets an directory to store a file.
        /// </summary>
        public string Directory
        {
            get { return _directory; }
        }

        private void SetDirectory(string value)
        {
            this._directory = value;
        }

        /// <summary>
        /// Creates file path using the specified <see cref="DateTime"/>.
        /// </summary>
        /// <param name="dateTime"> A time of a file. </param>
        /// <returns> Returns a formatted full filepath. </returns>
        public string CreateFilePath(DateTime dateTime)
        {
            return CreateFilePath(DateTimeFunctions.DateTimeToUtcUnderscoreStringWithoutMs(dateTime));
        }


        /// <summary>
        /// Extracts a file's <see cref="DateTime"/> from the file path.
        /// </summary>
        /// <param name="path"> A file path to extract a <see cref="DateTime"/>. </param>
        /// <returns> A file's <see cref="DateTime"/>. </returns>
        public static DateTime GetFileDateTime(string path)
        {
            var filepath = path;
            // The file name without its extension must be the UTC underscore timestamp written by
            // CreateFilePath.
            var dateString = DateTimeFunctions.UtcUnderscoreStringToDateTime(Path.GetFileNameWithoutExtension(filepath));
            return dateString;
        }

        /// <summary>
        /// Gets all files with the specified file directory.
        /// </summary>
        /// <returns> Returns a list of all files. </returns>
        public virtual IList<string> GetFiles()
        {
            // A missing directory yields an empty list rather than an exception.
            if (!System.IO.Directory.Exists(Directory))
                return new List<string>();

            var files = new List<string>();
            // The extension goes into the search pattern without a leading dot.
            var dumpFiles = System.IO.Directory.GetFiles(Directory, $"*.{_extension}", SearchOption.TopDirectoryOnly);
            foreach (var file in dumpFiles)
            {
                // The pattern match is filtered again so that only names truly ending in the
                // extension are kept.
                if (file.EndsWith(_extension, StringComparison.OrdinalIgnoreCase))
                    files.Add(file);
            }

            return files;
        }

        protected string CreateFilePath(string fileNameWithoutExtension)
        {
            const string separator = ".";
            return Path.Combine(Directory, fileNameWithoutExtension + separator + _extension);
        }
    }
}

/*
 * Describes one entry of a zip archive: its name, whether it is a directory, its compression
 * level, and the sizes, time, attributes, extra field and CRC the archive code fills in through
 * setters. Name and directory flag are fixed at construction. The internal helpers turn these into
 * on-disk values: directories get the Directory attribute and are stored with no compression,
 * while files are deflated. CleanEntryName turns a file-system path into a relative, forward-slash
 * entry name.
 */
using System;
using System.IO;

namespace Ellavan.Common.Compression
{
    public class ZipArchiveEntry
    {
        private readonly string name;
        private string comment;
        private DateTime modifiedTime;
        private long unCompressedSize;
        private long compressedSize;
        private FileAttributes fileAttributes;
        private readonly bool isDirectory;
        private byte[] extraField;
        private CompressionLevel level;
        private uint crc;

        /// <summary>
        /// Entries made this way always get CompressionLevel.Default.
        /// </summary>
        public ZipArchiveEntry(string name, bool isDirectory)
            : this(name, CompressionLevel.Default, isDirectory)
        {
        }

        public ZipArchiveEntry(string name, CompressionLevel level, bool isDirectory = false)
        {
            this.name = name;
            this.isDirectory = isDirectory;

            SetLevel(level);
        }

        public string Name
        {
            get { return name; }
        }

        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        public DateTime ModifiedTime
        {
            get { return modifiedTime; }
            set { modifiedTime = value; }
        }

        public long UnCompressedSize
        {
            get { return unCompressedSize; }
            set { unCompressedSize = value; }
        }

        public long CompressedSize
        {
            get { return compressedSize; }
            set { compressedSize = value; }
        }

        public FileAttributes FileAttributes
        {
            get { return fileAttributes; }
            set { fileAttributes = value; }
        }

        public bool IsDirectory
        {
            get { return isDirectory; }
        }

        public byte[] ExtraField
        {
            get { return extraField; }
            set { extraField = value; }
        }

        public CompressionLevel Level
        {
            get { return level; }
        }

        void SetLevel(CompressionLevel level)
        {
            this.level = level;
        }

        public uint Crc
        {
            get { return crc; }
            set { crc = value; }
        }

        /// <summary>
        /// Changes the entry as well as reading it: for a directory it ORs Directory into the
        /// stored FileAttributes, so the property keeps that flag afterwards.
        /// </summary>
        internal FileAttributes GetExternalFileAttributes()
        {
            if (IsDirectory)
            {
                FileAttributes = FileAttributes | FileAttributes.Directory;
                return FileAttributes;
            }

            return FileAttributes;
        }
        
        /// <summary>
        /// Example on Windows: "C:\dir\file.txt" loses its root "C:\" and becomes "dir\file.txt",
        /// then "dir/file.txt". Null or empty input throws, but a name of only slashes such as "//"
        /// comes back as an empty string.
        /// </summary>
        public static string CleanEntryName(string entryName)
        {
            if(string.IsNullOrEmpty(entryName))
            {
                throw new ArgumentException("Invalid entry name");
            }

            if (Path.IsPathRooted(entryName))
            {
                // Path.GetPathRoot gives the root prefix, such as a drive or a leading separator,
                // so cutting its length leaves a relative path.
                entryName = entryName.Substring(Path.GetPathRoot(entryName).Length);
            }

            // Backslashes become forward slashes, so the leading-slash loop below also catches
            // names that began with a backslash.
            entryName = entryName.Replace("\\", "/");

            while (entryName.Length > 0 && entryName[0] == '/')
            {
                // Strip off leading /'s
                entryName = entryName.Remove(0, 1);
            }

            return entryName;
        }

        /// <summary>
        /// Directories carry no data, so they are stored with no compression; every other entry is
        /// deflated.
        /// </summary>
        internal CompressionMethod GetCompressionMethod()
        {
            if (!this.IsDirectory) return CompressionMethod.Deflated;
            return CompressionMethod.NoCompression;
        }

        string MakeDirectoryPath(string directoryPath)
        {
            if (HasDirectorySeparatorAtTheEnd(directoryPath)) return directoryPath;
            
            return Path.Combine(directoryPath, Path.DirectorySeparatorChar.ToString());
        }

        bool HasDirectorySeparatorAtTheEnd(string directoryPath)
        {
            return directoryPath.LastIndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) == directoryPath.Length - 1;
        }
    }
}

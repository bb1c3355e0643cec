using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Ellavan.ADA.Common.Properties;

namespace Ellavan.ADA.Common.EventFileEngine
{
    /// <devdoc> 
    ///    This class represents a Ellavan event file entry.
    /// </devdoc>
    [Serializable]
    public class EllaVanEventFile: IComparable<EllaVanEventFile>
    {
        /// <summary>
        /// Chosen by the boolean constructors; the file-name constructor leaves it false unless
        /// asked, so parse failures are only traced.
        /// </summary>
        private bool throwOnParseError;
        protected long longSize;
        protected string fileName;
        protected string filePath;
        protected DateTime startDT;
        protected DateTime endDT;
        protected DateTime timeWritten;
        string extension;
        uint firstRecordNumber;
        uint lastRecordNumber;
        string computerName;

        public EllaVanEventFile(bool throwOnParseError)
        {
            this.throwOnParseError = throwOnParseError;
        } 

        public EllaVanEventFile()
            : this(false)
        {
        }

        /// <devdoc>
        /// Создает EllaVanEventFile для указанного файла
        /// </devdoc>
         public EllaVanEventFile(string fileName, bool throwOnParseError = false)
             : this(throwOnParseError)
         {
             // These defaults survive a failed parse: empty computer name, zero record numbers and
             // DateTime.MinValue for both times.
             string computername = string.Empty;
             DateTime queryStart = DateTime.MinValue;
             uint firstRecNum = 0;
             DateTime queryEnd = DateTime.MinValue;
             uint lastRecNum = 0;
             try
             {
                 ParseEventFileName(fileName, out computername, out firstRecNum, out queryStart, out lastRecNum, out queryEnd);
             }
             catch (Exception ex)
             {
                 if (throwOnParseError)
                 {
                     throw;
                 }
                 Trace.TraceWarning("Fail to parse event file {0}. {1}", fileName, ex);                
             }

             ComputerName = computername;
             startDT = queryStart;
             endDT = queryEnd;
             FirstRecordNumber = firstRecNum;
             LastRecordNumber = lastRecNum;

             // Extension, directory and short name are taken from the full path even when parsing
             // the name failed.
             SetExtension(Path.GetExtension(fileName));
             FilePath = Path.GetDirectoryName(fileName);
             FileName = Path.GetFileName(fileName);

         }

        /// <devdoc>
        ///    Размер файла в байтах
        /// </devdoc>
        public long LongSize
        {
            get { return longSize; }
            set { longSize = value; }
        }
        /// <devdoc>
        ///    Полный путь к файлу
        /// </devdoc>
        public string FullPath
        {
            get { return Path.Combine(filePath, fileName); }
        }
        /// <devdoc>
        ///    Короткое имя файла
        /// </devdoc>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        /// <devdoc>
        ///    Путь к файлу без имени файла
        /// </devdoc>
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }
        /// <devdoc>
        ///  Start date and time of events contained in file
        /// </devdoc>
        public DateTime StartDT
        {
            get { return startDT; }
            set { startDT = value; }
        }
        /// <devdoc>
        ///  End date and time of events contained in file 
        /// </devdoc>        
        public DateTime EndDT
        {
            get { return endDT; }
            set { endDT = value; }
        }
        /// <devdoc>
        ///  Returns the time when the file was last written to.
        /// </devdoc>
        public DateTime TimeWritten
        {
            get { return timeWritten; }
            set { timeWritten = value; }
        }
        /// <devdoc>
        ///  Extension of file
        /// </devdoc>       
        public string Extension
        {
            get { return extension; }
        }

        private void SetExtension(string extension)
        {
            this.extension = extension;
        }

        /// <devdoc>
        ///    The number of the first record in the file, taken from the file name.
        /// </devdoc>
        public uint FirstRecordNumber
        {
            get { return firstRecordNumber; }
            set { firstRecordNumber = value; }
        }
        /// <devdoc>
        ///    The number of the last record in the file, taken from the file name.
        /// </devdoc>
        public uint LastRecordNumber
        {
            get { return lastRecordNumber; }
            set { lastRecordNumber = value; }
        }
        /// <devdoc>
        ///  The name of DC from which the event log were retrieved.
        /// </devdoc>    
        public string ComputerName
        {
            get { return computerName; }
            set { computerName = value; }
        }
        /// <summary>
        /// Orders files by the end time of their events; the start time and the record numbers play
        /// no part.
        /// </summary>
        public virtual int CompareTo(EllaVanEventFile other)
        {
            return endDT.CompareTo(other.endDT);
        }

        private static void ParseEventFileName(string filename, out string controllername, out uint firstRecNum, out DateTime timecollectfrom, out uint lastRecNum, out DateTime timecollectto)
        {
            filename = Path.GetFileName(filename);
            // Groups 1 to 4 are hex fields: first record, start time, last record, end time, each
            // of at least eight characters.
            Match regmatch = Regex.Match(filename, @"[^\d]{6,8}([\d{8,}a-f{8,}]{8,})_([\d{8,}a-f{8,}]{8,})-([\d{8,}a-f{8,}]{8,})_([\d{8,}a-f{8,}]{8,})", RegexOptions.IgnoreCase);
            if (!regmatch.Success)
                throw new Exception(Properties.Resources.STR_ERR_INVALID_FILENAME);
            // The name prefix ends where the first-record field begins; the character just before
            // it is the separating dot and is dropped.
            int pos = filename.IndexOf(regmatch.Groups[1].Value.Trim());
            if(pos > 0)//computer name starts at position 0 
                controllername = filename.Substring(0, pos - 1);//-1 because need to omit a dot
            else controllername = string.Empty;

            // The fields are read as uint, so a field whose value does not fit in 32 bits throws
            // OverflowException.
            firstRecNum = uint.Parse(regmatch.Groups[1].Value, System.Globalization.NumberStyles.HexNumber);
            try
            {
                // For a dotted prefix only the second dot-separated segment is kept, for example
                // "a.dc01.x" gives "dc01".
                if (controllername.Contains("."))
                    controllername = controllername.Split(".".ToCharArray())[1]; 
            }
            catch { controllername = string.Empty; }
            timecollectfrom = ConverFILETIME64ToDateTime(uint.Parse(regmatch.Groups[2].Value, System.Globalization.NumberStyles.HexNumber));
            lastRecNum = uint.Parse(regmatch.Groups[3].Value, System.Globalization.NumberStyles.HexNumber);
            timecollectto = ConverFILETIME64ToDateTime(uint.Parse(regmatch.Groups[4].Value, System.Globalization.NumberStyles.HexNumber));
            // Removes leading or trailing dots left by the split.
            controllername = controllername.Trim('.');
        }

        /// <summary>
        /// Takes seconds since 1970-01-01 UTC. The seconds are scaled to 100 ns ticks and the
        /// FILETIME of 1970 is added, so 0 gives 1970-01-01 00:00:00 UTC.
        /// </summary>
        private static DateTime ConverFILETIME64ToDateTime(uint filetime)
        {
            return DateTime.FromFileTimeUtc((filetime * 10000000L) +116444736000000000);
        }
    }
}

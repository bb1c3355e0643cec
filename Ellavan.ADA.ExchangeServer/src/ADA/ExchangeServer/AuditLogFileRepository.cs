using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.ExchangeServer
{
    /// <summary>
    /// The audit log files of one repository folder with one extension. A file is named
    /// "computer_start_end_written" plus the extension, each time as eight hex digits, in the
    /// order that AuditLogEventFile.Parse reads them.
    /// </summary>
    public class AuditLogFileRepository
    {
        private readonly string repository;
        private readonly string extension;

        public AuditLogFileRepository(string repository, string extension)
        {
            this.repository = repository;
            this.extension = extension;
        }

        public static string Format(DateTime startTime, DateTime endTime, DateTime timeWritten, string computer, string extension)
        {
            return string.Format("{0}_{1:X8}_{2:X8}_{3:X8}{4}", computer,
                DateTimeFunctions.TimeToDWORD(startTime), DateTimeFunctions.TimeToDWORD(endTime),
                DateTimeFunctions.TimeToDWORD(timeWritten), extension);
        }

        /// <summary>
        /// Files whose names do not parse are left out; the rest are sorted by their end time.
        /// </summary>
        public IList<AuditLogEventFile> GetOrderedFiles()
        {
            var result = new List<AuditLogEventFile>();
            if (!Directory.Exists(repository))
            {
                return result;
            }

            foreach (string fileName in Directory.GetFiles(repository, "*" + extension, SearchOption.TopDirectoryOnly))
            {
                AuditLogEventFile file;
                if (AuditLogEventFile.TryParse(fileName, out file))
                {
                    result.Add(file);
                }
            }

            result.Sort();
            return result;
        }
    }
}

/*
 * Writes CSV rows to a new file or to a supplied StreamWriter, formatting each cell with
 * CsvHelper.FormatValue and joining cells with commas. A non-null field list is written as the
 * first row when the writer is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils;

namespace Ellavan.O365.Teams.Snapshots
{
    public class CsvWriter : IDisposable
    {
        private readonly string _fileName;

        private readonly StreamWriter _writer;

        public CsvWriter(string folderPath, string name, string[] fields)
        {
            _fileName = name + ".csv";
            FileUtil.EnsureFolder(folderPath, false);
            // File.Create overwrites any existing file of the same name.
            _writer = new StreamWriter(File.Create(Path.Combine(folderPath, _fileName)));
            if (fields != null)
            {
                WriteRow(fields);
            }
        }

        /// <summary>
        /// Dispose also disposes this writer, so the caller hands over its ownership.
        /// </summary>
        public CsvWriter(StreamWriter writer, string[] fields)
        {
            _writer = writer;
            if (fields != null)
            {
                WriteRow(fields);
            }
        }

        public void WriteRow(IEnumerable<object> content)
        {
            var formattedContent = content.Select(o => CsvHelper.FormatValue(o));
            Write(formattedContent);
        }

        public void Flush()
        {
            _writer.Flush();
        }

        public void Dispose()
        {
            _writer.Dispose();
        }

        /// <summary>
        /// Each row is logged at debug level before it is written with a line terminator.
        /// </summary>
        private void Write(IEnumerable<string> row)
        {
            var rowString = string.Join(",", row);
            Logger.Debug(rowString);
            _writer.WriteLine(rowString);
        }
    }
}

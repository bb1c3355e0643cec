// Part of Ellavan.IUT.Library, missing from the tree and written from its caller (005
// InactiveUserReportMailer): the user list as a CSV file, built by a report builder that a director
// drives (SendReportMailWithCsv).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;

namespace Ellavan.IUT.Library
{
    /// <summary>A CSV file being written; values are quoted where they hold a comma, a quote or a line break.</summary>
    public class CsvFile : IDisposable
    {
        private StreamWriter writer;

        public string FileName { get; private set; }

        public CsvFile(string fileName)
        {
            FileName = fileName;
            writer = new StreamWriter(fileName, false, Encoding.UTF8);
        }

        public void WriteRow(string[] values)
        {
            writer.WriteLine(string.Join(",", values.Select(Quote)));
        }

        /// <summary>Ends the writing, so that the file can be read (attached).</summary>
        public void Close()
        {
            if (writer != null)
            {
                writer.Dispose();
                writer = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        private static string Quote(string value)
        {
            value = value ?? string.Empty;
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }

    public abstract class ReportBuilder
    {
        public abstract void BuildHeader(string[] columns);

        public abstract void BuildUser(ADInactUserTracker.SUserInfo user);

        /// <summary>The finished report: the path of the file to attach.</summary>
        public abstract string GetReport();
    }

    public class CsvReportBuilder : ReportBuilder
    {
        private readonly CsvFile file;

        public CsvReportBuilder(CsvFile file)
        {
            this.file = file;
        }

        public override void BuildHeader(string[] columns)
        {
            file.WriteRow(columns);
        }

        public override void BuildUser(ADInactUserTracker.SUserInfo user)
        {
            file.WriteRow(ADInactUserTracker.Cells(user));
        }

        public override string GetReport()
        {
            file.Close();
            return file.FileName;
        }
    }

    public static class ReportDirector
    {
        /// <summary>The column captions, then one row per user in the list's order. The template is not read for a CSV report.</summary>
        public static void Construct(ReportBuilder builder, ArrayList users, CustomMailReportIut cmri)
        {
            builder.BuildHeader(ADInactUserTracker.Columns);
            foreach (ADInactUserTracker.SUserInfo user in users)
                builder.BuildUser(user);
        }
    }
}

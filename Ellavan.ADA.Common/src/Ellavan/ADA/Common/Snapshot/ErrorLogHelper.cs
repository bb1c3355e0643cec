/*
 * Tells whether an error log file has any non-whitespace content. CheckLogForErrors reads the
 * whole file and trims it. CheckLogForErrorsSafe first checks for a missing name or file, and
 * turns any exception into a traced warning and a false result.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Ellavan.ADA.Common.Snapshot
{
    public class ErrorLogHelper
    {
        public static bool CheckLogForErrors(string fileError)
        {
            bool result = false;
            FileInfo fileInfo = new FileInfo(fileError);
            // An empty file returns false without being opened. FileInfo.Length throws for a
            // missing file, which the safe variant checks for first.
            if (fileInfo.Length == 0L)
            {
                return result;
            }
            if (fileInfo.Length > 0L)
            {
                string text;
                StreamReader streamReader = new StreamReader(System.IO.File.OpenRead(fileError));
                try
                {
                    if (streamReader.BaseStream.Length > 0L)
                    {
                        text = streamReader.ReadToEnd();
                        // A file holding only spaces and line breaks, such as "  \r\n", trims to
                        // empty and counts as no errors.
                        if (text!=null) 
                        result = !string.IsNullOrEmpty(text.Trim());
                    }
                }
                finally
                {
                    streamReader.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Runs <see cref="CheckLogForErrors"/> silently.
        /// </summary>
        /// <param name="fileError">File error</param>
        /// <returns>Returns true if something has logged in the file; otherwise, false.</returns>
        public static bool CheckLogForErrorsSafe(string fileError)
        {
            bool result = false;
            try
            {
                // A null or empty name and a nonexistent file each return false after a warning,
                // before any read.
                if (string.IsNullOrEmpty(fileError))
                {
                    Trace.TraceWarning("The error file isn't specified.");
                    return result;
                }
                if (!System.IO.File.Exists(fileError))
                {
                    Trace.TraceWarning("The error file {0} doesn't exist.", fileError ?? string.Empty);
                    return result;
                }
                result = CheckLogForErrors(fileError);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Failed to check log for errors: {0}.", ex.ToString());
            }
            return result;
        }

    }
}

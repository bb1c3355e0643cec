/*
 * Parses key/value lines from an in-memory string with the same rules and markers as
 * TxtFileReader, but with no file or lock, and it does not write.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common.Packages;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class StringDataReader : IDataReader
    {
        private readonly string _content;

        public StringDataReader(string content)
        {
            this._content = content;
        }

        /// <summary>
        /// Taken from TxtFileReader so both readers agree on the line format.
        /// </summary>
        public static readonly char CommentChar = TxtFileReader.commentChar;
        public static readonly string SeparatorChar = TxtFileReader.separatorChar;

        public List<string> GetKeysOnly(bool readCommentedRows)
        {
            var data = new List<string>();

            foreach (KeyValuePair<string, string> pair in GetData(readCommentedRows))
                data.Add(pair.Key);

            return data;
        }
        
        /// <summary>
        /// Same parsing as TxtFileReader.GetData: lines are trimmed and the first ';' splits key
        /// from value. Blank lines are skipped, as are '#' lines unless requested, and for a
        /// repeated key the last line wins.
        /// </summary>
        public Dictionary<string, string> GetData(bool readCommentedRows)
        {
            string inputLine;
            var data = new Dictionary<string, string>();

            try
            {
                // A null content makes StringReader throw; the outer catch traces it and an empty
                // dictionary is returned.
                using (var streamReader = new StringReader(this._content))
                {
                    while ((inputLine = streamReader.ReadLine()) != null)
                    {
                        try
                        {
                            inputLine = inputLine.Trim();
                            if (string.IsNullOrEmpty(inputLine) || 
                                (!readCommentedRows && inputLine.TrimStart().ElementAt(0) == CommentChar))
                            {
                                continue;
                            }

                            if (inputLine.IndexOf(SeparatorChar) == -1)
                            {
                                data[inputLine] = string.Empty;
                            }
                            else
                            {
                                var key = inputLine.Substring(0, inputLine.IndexOf(SeparatorChar));
                                var value = inputLine.Substring(inputLine.IndexOf(SeparatorChar) + 1);

                                key = key.Trim();
                                value = value.Trim();
                                data[key] = value;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad line is traced and skipped, and parsing continues.
                            Trace.TraceWarning("String line is unreadable: {0} ({1}). ({2})", inputLine, ex.Message, ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The whole content string goes into the trace message.
                Trace.TraceError("String read {0} failed. {1}", this._content, ex.ToString());
            }

            return data;
        }

        /// <summary>
        /// Writing is not supported: the call only traces an error and returns without throwing, so
        /// the data passed in is discarded.
        /// </summary>
        public void WriteData(Dictionary<string, string> data)
        {
            Trace.TraceError("Operation WriteData is not supported for StringDataReader");
        }
    }
}

/*
 * Loads key/value settings from text and turns them into grouped attribute values. TxtFileReader
 * parses a file line by line into a dictionary. The text before the first ';' is the key and the
 * rest is the value, and blank lines are skipped, as are lines starting with '#' unless they are
 * asked for. It writes a dictionary back in the same format. Reading and writing both run inside a
 * named single-instance lock derived from the reader's filename. ValueContainer pulls the
 * dictionary from an IDataReader once, when it is built, and groups each entry under its class and
 * attribute name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.ADA.Common.Packages;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services.Security;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class TxtFileReader : IDataReader
    {
        /// <summary>
        /// Target path; the write-only Filename property can replace it, which also changes the
        /// lock handle computed from it.
        /// </summary>
        private string _filename;

        public TxtFileReader(string filename)
        {
            this._filename = filename;
        }

        /// <summary>
        /// StringDataReader reuses both markers, so the two readers accept the same line format.
        /// </summary>
        public static readonly char commentChar = '#';
        public static readonly string separatorChar = ";";

        public string Filename
        {
            set
            {
                this._filename = value;
            }
        }

        /// <summary>
        /// Builds the lock name from a fixed prefix and the SHA-1 hash of the current filename, so
        /// readers holding the same path string share one lock name.
        /// </summary>
        private string GetFileLockHandle()
        {
            var fileLockHandle = $"{nameof(Ellavan)}.{nameof(ADA)}.{nameof(Common)}.{Hash.CreateSHA1Hash(_filename)}";
            return fileLockHandle;
        }

        /// <summary>
        /// Runs a full GetData parse and keeps only the keys, so the same skipping and duplicate
        /// rules apply.
        /// </summary>
        public List<string> GetKeysOnly(bool readCommentedRows)
        {
            var data = new List<string>();

            foreach (KeyValuePair<string, string> pair in GetData(readCommentedRows))
                data.Add(pair.Key);

            return data;
        }

        /// <summary>
        /// Returns an empty dictionary when the file does not exist. Read failures are traced
        /// rather than thrown, so callers get a dictionary back, possibly a partial one.
        /// </summary>
        public Dictionary<string, string> GetData(bool readCommentedRows)
        {
            string inputLine;
            var data = new Dictionary<string, string>();

            try
            {
                if (File.Exists(this._filename))
                {
                    using (var interlocker = new SingleInstance(GetFileLockHandle()))
                    {
                        // Asks for the lock with an infinite timeout before the file is opened;
                        // WriteData asks for the same handle.
                        interlocker.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

                        using (var streamReader = new StreamReader(this._filename, Encoding.Default))
                        {
                            while ((inputLine = streamReader.ReadLine()) != null)
                            {
                                try
                                {
                                    inputLine = inputLine.Trim();
                                    // The line is already trimmed, so a comment is recognised only
                                    // by '#' as its first character. With readCommentedRows true,
                                    // such a line is parsed like any other, e.g. '#Name;x' gives
                                    // the key '#Name'.
                                    if (string.IsNullOrEmpty(inputLine) || 
                                        (!readCommentedRows && inputLine.TrimStart().ElementAt(0) == commentChar))
                                    {
                                        continue;
                                    }

                                    // A line with no separator becomes a key with an empty value,
                                    // e.g. 'Users' gives Users -> ''.
                                    if (inputLine.IndexOf(separatorChar) == -1)
                                    {
                                        data[inputLine] = string.Empty;
                                    }
                                    else
                                    {
                                        // Only the first ';' splits the line, so 'a ; b;c' gives
                                        // key 'a' and value 'b;c' after trimming.
                                        var key = inputLine.Substring(0, inputLine.IndexOf(separatorChar));
                                        var value = inputLine.Substring(inputLine.IndexOf(separatorChar) + 1);

                                        key = key.Trim();
                                        value = value.Trim();
                                        // Indexer assignment means a repeated key keeps the value
                                        // from its last line instead of throwing.
                                        data[key] = value;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failing line is traced and skipped, and reading continues
                                    // with the next line.
                                    System.Diagnostics.Trace.TraceWarning("File line is unreadable: {0} ({1}). ({2})", inputLine, ex.Message, ex.StackTrace);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures opening or reading the file; entries parsed before the failure
                // are still returned.
                System.Diagnostics.Trace.TraceError("File read {0} failed. {1} ({2})", _filename, ex.Message, ex.StackTrace);
            }

            return data;
        }

        /// <summary>
        /// A null or empty filename throws before any file is touched.
        /// </summary>
        public void WriteData(Dictionary<string, string> data)
        {
            if (string.IsNullOrEmpty(_filename))
                throw new Exception("No filename has been specified.");

            WriteData(data, _filename);
        }

        /// <summary>
        /// Unlike GetData, failures here are traced and then rethrown, so the caller sees them.
        /// </summary>
        public void WriteData(Dictionary<string, string> data, string filename)
        {
            try
            {
                using (var interlocker = new SingleInstance(GetFileLockHandle()))
                {
                    interlocker.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

                    // append is false, so the file is replaced by exactly the dictionary's
                    // entries.
                    using (var streamWriter = new StreamWriter(filename, false, Encoding.UTF8))
                    {
                        foreach (var key in data.Keys)
                        {
                            var line = string.Empty;
                            line = key;

                            // An empty value is written as a bare key, which GetData parses back
                            // to the same key with an empty value.
                            if (data[key] != string.Empty)
                            {
                                line += separatorChar + data[key];
                            }

                            streamWriter.WriteLine(line);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Error writing file '{0}': {1}", filename, ex.ToString());
                throw;
            }
        }
    }

    /// <summary>
    /// Exposes the reader's entries as PropAttribute groups keyed 'ClassName|AttributeName'. Each
    /// group holds every PropAttributeValue whose name resolved to that pair.
    /// </summary>
    public class ValueContainer : EllaVanContainer
    {
        IDataReader dataReader;
        Dictionary<string, PropAttribute> attributeValues;

        public ValueContainer()
        {
            attributeValues = new Dictionary<string, PropAttribute>();
        }

        /// <summary>
        /// Reads the source once; later changes to the underlying data are not seen unless a new
        /// container is built.
        /// </summary>
        public ValueContainer(IDataReader dataReader, bool readCommentedRows)
        {
            this.dataReader = dataReader;
            Dictionary<string, string> data = new Dictionary<string, string>();
            
            data = dataReader.GetData(readCommentedRows);
            BuildAttributeCollection(data);
        }


        public Dictionary<string, PropAttribute> AttributeValues
        {
            get
            {
                return attributeValues;
            }
        }

        /// <summary>
        /// Rebuilds the map from scratch. Each key is trimmed and passed by ref to
        /// GetPrefixesWithValues, which may rewrite it before it names the new PropAttributeValue.
        /// The entry's value becomes the ReportValue.
        /// </summary>
        private void BuildAttributeCollection(Dictionary<string, string> data)
        {
            attributeValues = new Dictionary<string, PropAttribute>();
            string inputLine;

            foreach (var key in data.Keys)
            {
                inputLine = key;

                try
                {
                    string temp = inputLine.Trim();
                    Dictionary<EllaVanPrefixes, string> prefArray = new Dictionary<EllaVanPrefixes, string>();

                    prefArray = GetPrefixesWithValues(ref temp);
                    PropAttributeValue pv = new PropAttributeValue(temp);
                    pv.Prefixes = prefArray;
                    // The lookup uses the original key, since temp may have been changed above.
                    pv.ReportValue = data[inputLine].Trim();

                    this.AddAttribute(pv);
                }
                catch (Exception ex)
                {
                    // A key that fails to convert is traced and skipped, leaving the other entries
                    // in place.
                    System.Diagnostics.Trace.TraceWarning("Folder file line is unreadable: {0} ({1})", inputLine, ex.ToString());
                }

            }
        }

        /// <summary>
        /// Groups values by class and attribute. The first value for a pair creates its
        /// PropAttribute, and later ones are appended to the same Attributes list. For example, two
        /// keys resolving to User|mail end up in one group with two values.
        /// </summary>
        private void AddAttribute(PropAttributeValue newPV)
        {
            string key = newPV.ClassName + "|" + newPV.AttributeName;
            if (!attributeValues.ContainsKey(key))
            {
                PropAttribute newPA = new PropAttribute();
                newPA.ClassName = newPV.ClassName;
                newPA.AttributeName = newPV.AttributeName;
                attributeValues.Add(key, newPA);
            }

            attributeValues[key].Attributes.Add(newPV);
        }

    }
}

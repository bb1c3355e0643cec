/*
 * Streams event-log entries out of a repository folder: the reader lists the files that pass the
 * filter, each existing file is opened through CompressedFile as UTF-8 text, and each line becomes
 * an entry tagged with the controller name parsed from the file name. Entries are produced lazily,
 * so no file is read until the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.Common.Services.IO; 

namespace Ellavan.ADA.Common.EventFileEngine
{
    public class RepositoryEventLogManager : IEventLogManager
    {
        #region private members
        private IFilter<EllaVanEventFile> _filter;
        private PropNameCache _prop;

        private string _repositoryPath;
        #endregion

        public RepositoryEventLogManager(string domainName, string repositoryPath, IFilter<EllaVanEventFile> filter)
        {
            _filter = filter;
            _repositoryPath = repositoryPath;
            _prop = new PropNameCache(domainName);
        }

        public IEnumerable<ELEntry> GetEntries()
        {
            // The enumerator is driven by hand so the finally block can dispose it even when the
            // caller stops enumerating early.
            IEnumerator<string> enumFileNames = EventFileRepositoryReader.GetEventLogFiles(_repositoryPath, _filter).GetEnumerator();
            try
            {
                while (enumFileNames.MoveNext())
                {
                    string filename = enumFileNames.Current;
                    if (!File.Exists(filename))
                        continue;
                    // A name that does not parse is only traced by this constructor, so the file
                    // is still read and its entries may get an empty controller name.
                    EllaVanEventFile ellaVanEventFile = new EllaVanEventFile(filename);

                    Trace.TraceInformation("Parse Event File {0}", filename);
                    ELEntry.ConfigurationInformation configInfo = null;

                    StreamReader sr = null;
                    try
                    {
                        sr = new CompressedFile(filename).BeginUsingStreamReaderStd(Encoding.UTF8);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning("Could not parse {0}. Reason: {1}", filename, ex);
                        // A file that cannot be opened is skipped, and the remaining files are
                        // still read.
                        continue;
                    }
                   
                    using(sr)
                    {
                        while (sr.EndOfStream == false)
                        {
                            string line = sr.ReadLine();
                            if (line == null)
                                continue;

                            ELEntry entry = new ELEntry(line, configInfo, _prop);
                            // Lower-casing gives every entry the same controller name whatever
                            // case the file name used.
                            entry.DomainControllerName = ellaVanEventFile.ComputerName.ToLower();
                            yield return entry;
                        }
                    }
                    Trace.TraceInformation("Done with file {0}");
                    ellaVanEventFile = null;
                    configInfo = null;
                    sr = null;
                }
            }
            finally
            {
                enumFileNames.Dispose();
                enumFileNames = null; 
            }
        }
    }
}

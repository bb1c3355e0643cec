/*
 * Keeps a process-wide cache of domain controller lists, keyed first by list file name and then by
 * domain name, loading each list from a text file in the EllaVan data folder on first request.
 * SaveDcList writes names back to disk, appending to an existing file or creating folder and file,
 * but does not update the cache, so a list already cached does not see names saved later.
 * DomainDCList also carries validDC, which callers set on the cached instance to remember a
 * working controller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using System.Linq;

namespace Ellavan.ADA.Common.DirectorySynchronization
{
    public class DirSyncDcListContainer
    {
        /// <summary>
        /// Mutable holder handed out by reference from the cache, so a caller's change to validDC
        /// or dcLists is seen by every later GetDcList for the same file and domain.
        /// </summary>
        public class DomainDCList
        {
            public string validDC = null;
            public List<string> dcLists = new List<string>();
        }

        /// <summary>
        /// Outer key is the list file name and inner key the domain name, both compared with the
        /// default case-sensitive string comparer.
        /// </summary>
        private static Dictionary<string, Dictionary<string, DomainDCList>> domainValidDCContainer = new Dictionary<string, Dictionary<string, DomainDCList>>();

        public static DomainDCList GetDcList(string domainName, string strDCListFileName)
        {
            System.Diagnostics.Trace.TraceInformation("DirSyncDcListContainer.GetDcList by list file " + strDCListFileName);
            Dictionary<string, DomainDCList> dictDomainDC = null;

            DomainDCList domainDCList = null;

            // The per-file dictionary is created on first request even when the load below fails,
            // leaving an empty inner entry.
            if (!domainValidDCContainer.ContainsKey(strDCListFileName))
            {
                dictDomainDC = new Dictionary<string, DomainDCList>();
                domainValidDCContainer.Add(strDCListFileName, dictDomainDC);
            }
            else
            {
                dictDomainDC = domainValidDCContainer[strDCListFileName];
            }

            // Only successful loads are cached; when the folder lookup returns empty or reading
            // throws, null is returned and the next call for this domain tries the disk again.
            if (dictDomainDC.ContainsKey(domainName))
            {
                domainDCList = dictDomainDC[domainName];
                System.Diagnostics.Trace.TraceInformation("DirSyncDcListContainer.GetDcList Found DC list from memory by file " + strDCListFileName);
            }
            else
            {
                try
                {
                    string strNWFolder = GetEllavanFolder(domainName, strDCListFileName);

                    if (!string.IsNullOrEmpty(strNWFolder))
                    {
                        domainDCList = new DomainDCList();

                        System.Diagnostics.Trace.TraceInformation("DirSyncDcListContainer.GetDcList File to read {0}", Path.Combine(strNWFolder, strDCListFileName));
                        // The file is read through OmitContainer over a TxtFileReader, and its
                        // Properties list becomes dcLists.
                        OmitContainer container = new OmitContainer(new TxtFileReader(Path.Combine(strNWFolder, strDCListFileName)),false);
                        domainDCList.dcLists = container.Properties;
                        // Indexer assignment rather than Add, so storing never throws on an
                        // existing key.
                        dictDomainDC[domainName] = domainDCList;
                    }
                    else
                    {
                        System.Diagnostics.Trace.TraceWarning("DirSyncDcListContainer.GetDcList Cannot find EllaVan folder");
                    }

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning("DirSyncDcListContainer - Cannot get dcList from disk. File name - {0} Exception - {1}", strDCListFileName, ex.ToString());
                }
            }

            // A null result is logged as <empty>; a loaded but empty list logs as an empty string.
            System.Diagnostics.Trace.TraceInformation("DirSyncDcListContainer.GetDcList Domain Name - {0}, DC list file - {1}, DC list content - {2}", domainName,strDCListFileName, domainDCList == null ? "<empty>" : String.Join(", ", domainDCList.dcLists.ToArray()));
            return domainDCList;
        }

        public static void SaveDcList(string domainName, List<string> dcList, string strDCListFileName)
        {
            // Null or empty lists are ignored, so no empty file is ever created.
            if ((dcList != null) && (dcList.Count > 0))
            {
                try
                {
                    // Saving uses the managed-object data folder, while loading uses
                    // GetEllavanFolder, so the two paths can differ.
                    string strNWFolder = GetDataManagedFolder(domainName);
                    string strFileName = Path.Combine(strNWFolder, strDCListFileName);

                    // An existing file is appended to, so saving a controller already listed adds
                    // another line with the same name.
                    if (File.Exists(strFileName))
                    {
                        InternalWriteListToFileAppend(strFileName, dcList);
                    }
                    else
                    {
                        if (!Directory.Exists(strNWFolder))
                        {
                            Ellavan.ADA.Common.IO.DirectoryHelper.CreateDirectory(strNWFolder);
                        }

                        // Each name becomes one line, written in list order.
                        InternalWriteListToFileCreate(strFileName, dcList);
                    }
                }
                catch (Exception ex)
                {
                    // Failures, including folder creation, are logged and swallowed; the caller
                    // cannot tell the list was not written.
                    System.Diagnostics.Trace.TraceError("DirSyncDcListContainer - Cannot save dcList to disk. Exception - {0}", ex.ToString());
                }
            }
        }

        private static void InternalWriteListToFileCreate(string strFile, List<string> dcList)
        {
            // FileShare.Read lets other readers open the file during the write; disposing the
            // writer flushes and closes the stream.
            using (FileStream sw = new FileStream(strFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            {
                using (StreamWriter stream = new StreamWriter(sw))
                {
                    foreach (string sLine in dcList)
                    {
                        stream.WriteLine(sLine);
                    }
                }
            }
        }

        private static void InternalWriteListToFileAppend(string strFile, List<string> dcList)
        {
            using (FileStream sw = new FileStream(strFile, FileMode.Append, FileAccess.Write, FileShare.Read))
            {
                using (StreamWriter stream = new StreamWriter(sw))
                {
                    foreach (string sLine in dcList)
                    {
                        stream.WriteLine(sLine);
                    }
                }
            }
        }
        
        private static string GetEllavanFolder(string domainName, string strFileListName)
        {
            // Resolves the load folder from the default session provider and the Data folder kind;
            // a null or empty result makes GetDcList skip loading.
            return FileFolderOperations.GetEllaVanFileFolder(eSessionProvider.eProvDefault, EllaVanFolders.Data, domainName, strFileListName);
        }

        private static string GetDataManagedFolder(string domainName)
        {
            // Resolves the folder SaveDcList writes into.
            return FileFolderOperations.GetDataFolderForManagedObject(eSessionProvider.eProvDefault, EllaVanFolders.Data, domainName, false);
        }
    }
}

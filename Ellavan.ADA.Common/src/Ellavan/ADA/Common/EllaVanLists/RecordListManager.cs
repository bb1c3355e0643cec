/*
 * Loads and appends line-based lists, each kept per list name and domain in the omit-lists data
 * folders. A static cache, shared by every instance and keyed by lower-cased list name and then
 * lower-cased domain, holds the loaded lists. LoadData returns a copy of the cached list, or reads
 * the file through OmitContainer and caches it. SaveData first calls LoadData so the cache is
 * filled, drops records already cached, adds the remainder to the cache and then appends them to
 * the file or creates it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class RecordListManager : Ellavan.ADA.Common.ActiveDirectoryServices.IRecordsManager
    {
        private string _domainName;
        private string _listName;
        public RecordListManager(string domainName, string listName)
        {
            _domainName = domainName;
            _listName = listName;
        }
        /// <summary>
        /// Shape is cachedLists[list][domain], which holds that list's records for that domain.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<string>>> cachedLists = new Dictionary<string, Dictionary<string, List<string>>>();
        public List<string> LoadData()
        {
            Trace.TraceInformation("Load data for list {0} on domain {1}", _listName, _domainName);
            List<string> lst = new List<string>();
            // Returns the cached list object itself, or null when the list name or domain has not
            // been cached.
            lst = this.GetCachedList(_domainName, _listName);
            if (lst != null)
            {
                Trace.TraceInformation("Data loaded from cache");
            }
            else
            {
                // A failed or pathless load leaves this empty list, and nothing is cached, so the
                // next call tries the file again.
                lst = new List<string>();//For  exceptions as well as for case when file location not found

                try
                {
                    string filePath = GetEllaVanFileFolder(_domainName, _listName);
                    Trace.TraceInformation("Data path = {0}", filePath);
                    if (string.IsNullOrEmpty(filePath) == false)
                    {
                        Trace.TraceInformation("File path {0}", Path.Combine(filePath, _listName));
                        // The list read here becomes the cache entry itself, unless it is empty,
                        // in which case nothing is cached.
                        OmitContainer omc = new OmitContainer(new TxtFileReader(Path.Combine(filePath, _listName)), false);
                        lst = omc.Properties;
                        this.AddOrUpdateCachedList(_domainName, _listName, lst);
                    }
                    else
                    {
                        Trace.TraceWarning("No valid path found");
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceWarning("Failure: {0}", e.ToString());
                }
            }

            Trace.TraceInformation("Finally loaded list {0}",
                string.Join(";", lst.ToArray()));
            // Returning a copy keeps callers from changing the cached list.
            return new List<string>(lst);
        }

        /// <summary>
        /// Save data list
        /// </summary>
        public void SaveData(List<string> dcList)
        {
            // Called only to make sure the cache holds the file's records before filtering; its
            // result is not used.
            LoadData();
            // Removes entries from the caller's list in place, using case-sensitive string
            // equality.
            RemoveAlreadyExistingRecords(dcList);
            if (dcList != null)
            {
                if (dcList.Count > 0)
                {
                    // The cache is updated before the file is written, so a write failure leaves
                    // records in the cache that the file lacks. When the list had no cache entry,
                    // the caller's list object itself is stored.
                    this.AddOrUpdateCachedList(_domainName, _listName, dcList);
                    try
                    {
                        string dataFolderPath = GetDataFolderForManagedObject(_domainName);

                        string filepath = Path.Combine(dataFolderPath, _listName);
                        // The write folder comes from GetDataFolderForManagedObject, while
                        // LoadData reads from the folder given by GetEllaVanFileFolder.
                        if (File.Exists(filepath))
                        {
                            AppendToFile(filepath, dcList);
                        }
                        else
                        {
                            if (!Directory.Exists(dataFolderPath))
                            {
                                Ellavan.ADA.Common.IO.DirectoryHelper.CreateDirectory(dataFolderPath);
                            }
                            CreateAndWriteFile(filepath, dcList);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError("{0}", e.ToString());
                    }
                }
            }
        }

        private void RemoveAlreadyExistingRecords(List<string> dcList)
        {
            if (dcList != null && dcList.Count > 0)
            {
                List<string> preloadedOmitList = GetCachedList(_domainName, _listName);

                if (preloadedOmitList != null)
                {
                    if (preloadedOmitList.Count > 0)
                    {
                        // Walks backwards so that RemoveAt does not shift entries not yet checked.
                        // For example, removing index 2 of 4 leaves indexes 0 and 1 unchanged for
                        // the next steps.
                        for (int i = dcList.Count - 1; i >= 0; i--)
                        {
                            if (preloadedOmitList.Contains(dcList[i]))
                            {
                                dcList.RemoveAt(i);
                            }
                        }
                    }
                }

            }
        }

        private List<string> GetCachedList(string domainName, string listName)
        {
            List<string> currentList = null;

            // Lower-casing both keys makes cache lookups ignore case. A null name or domain throws
            // here.
            if (cachedLists.ContainsKey(listName.ToLower()))
            {
                Dictionary<string, List<string>> currentListPerDomain = cachedLists[listName.ToLower()];
                if (currentListPerDomain.ContainsKey(domainName.ToLower()))
                {
                    currentList = currentListPerDomain[domainName.ToLower()];
                }
            }

            return currentList;
        }

        private void AddOrUpdateCachedList(string domainName, string listName, List<string> newList)
        {
            // An empty list, domain or list name leaves the cache untouched. Otherwise a new list
            // name gets a new inner dictionary, a known domain has the records appended, and a new
            // domain under a known list is added.
            if (!string.IsNullOrEmpty(domainName) && !string.IsNullOrEmpty(listName) && newList.Count > 0)
            {
                Dictionary<string, List<string>> newListPerDomain = new Dictionary<string, List<string>>();

                newListPerDomain.Add(domainName.ToLower(), newList);

                if (!cachedLists.ContainsKey(listName.ToLower()))
                {
                    cachedLists.Add(listName.ToLower(), newListPerDomain);
                }
                else if (cachedLists[listName.ToLower()].ContainsKey(domainName.ToLower()))
                {
                    cachedLists[listName.ToLower()][domainName.ToLower()].AddRange(newList);
                }
                else
                {
                    cachedLists[listName.ToLower()].Add(domainName.ToLower(), newList);
                }
            }
        }

        public void CreateAndWriteFile(string filename, List<string> dcList)
        {
            // OpenOrCreate does not truncate an existing file; SaveData calls this only when the
            // file does not exist.
            using (FileStream fs = new FileStream(filename, FileMode.OpenOrCreate,
            FileAccess.Write, FileShare.Read))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    foreach (string str in dcList)
                    {
                        sw.WriteLine(str);
                    }
                }
            }
        }

        public void AppendToFile(string filename, List<string> dcList)
        {
            using (StreamWriter sw = new StreamWriter(
                File.Open(filename, FileMode.Append, FileAccess.Write, FileShare.Read)))
            {
                // The leading line break makes the new records start on their own line even if the
                // file did not end with one; if it did, an empty line is left between the old and
                // new records.
                sw.WriteLine();
                foreach (string str in dcList)
                {
                    sw.WriteLine(str);
                }
            }
        }
        private string GetEllaVanFileFolder(string domainName, string listName)
        {
            // The result may be empty, and LoadData then treats the list as having no file.
            string ellaVanFileFolder = FileFolderOperations.GetEllaVanFileFolder(
                Ellavan.ADA.Common.eSessionProvider.espADCR,
                Ellavan.ADA.Common.EllaVanFolders.OmitLists,
                domainName,
                listName);
            return ellaVanFileFolder;
        }
        private string GetDataFolderForManagedObject(string domainName)
        {
            string dataFolderPath = FileFolderOperations.GetDataFolderForManagedObject(
                Ellavan.ADA.Common.eSessionProvider.espADCR,
                Ellavan.ADA.Common.EllaVanFolders.OmitLists,
                domainName, false);
            return dataFolderPath;
        }
    }
}

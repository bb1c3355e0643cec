/*
 * Decides which event files should be processed next for each computer. Paths become
 * EllaVanEventFile objects through EllaVanFileConvertationManager.ConvertFiles and are grouped by
 * ComputerName. Each group is then compared either with a caller-supplied reference file
 * (FilterEventFiles) or with the file remembered per server from the previous call
 * (FilterFilesForRealTime). LeaveLatestEventFile trims a group to its single newest file, and that
 * file becomes the baseline handed back to the caller through lastServers for the next cycle.
 * GroupFilesByServer and FilterFilesForRealTime log failures through Trace and return partial
 * results instead of throwing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EventFileEngine
{
    public class LatestFileFilter
    {
        /// <summary>
        /// Runs the single-reference overload once per entry of latest and appends each result in
        /// that order, so elnames is converted again for every reference file; an empty latest
        /// yields an empty list and converts nothing.
        /// </summary>
        public static IList<EllaVanEventFile> FilterEventFiles(IEnumerable<string> elnames, IEllaVanFileConverter converter, IEnumerable<EllaVanEventFile> latest)
        {
            EllaVanEventFile lt = null;
            List<EllaVanEventFile> files = new List<EllaVanEventFile>();
            foreach (EllaVanEventFile l in latest)
            {
                lt = l;

                files.AddRange(FilterEventFiles(elnames, converter, lt));
            }
            return files;
            
        }

        /// <summary>
        /// Converts the raw names first, then applies the reference-file filter below to the
        /// converted list.
        /// </summary>
        public static IList<EllaVanEventFile> FilterEventFiles(IEnumerable<string> elnames, IEllaVanFileConverter converter, EllaVanEventFile latest)
        {
             return FilterEventFiles(EllaVanFileConvertationManager.ConvertFiles(elnames, converter), latest);
             
        }

        /// <summary>
        /// Keeps a file only when its ComputerName matches latest's, ignoring case, and CompareTo
        /// places it after latest; files for other computers are dropped and the input order of the
        /// rest is preserved.
        /// </summary>
        public static IList<EllaVanEventFile> FilterEventFiles(IEnumerable<EllaVanEventFile> elnames, EllaVanEventFile latest)
        {
            
            EllaVanEventFile file = null;

            List<EllaVanEventFile> files = new List<EllaVanEventFile>();

            foreach (EllaVanEventFile el in elnames)
            {
                file = el;

                if (!file.ComputerName.EqualsCaseInsensitive(latest.ComputerName))
                    continue;

                // The test is strict (> 0), so the reference file itself and anything comparing
                // equal to it are never returned.
                if (file.CompareTo(latest) > 0)
                {
                    files.Add(file);
                }

            }
            return files;
            
        }

        /// <summary>
        /// Groups the converted files by server, then trims each group in place to its newest file,
        /// so every returned entry holds exactly one file.
        /// </summary>
        public static IList<EllaVanFileByServer> LeaveLastEventFileForServer(IEnumerable<string> elnames, IEllaVanFileConverter converter)
        {
           List<EllaVanFileByServer> ellaVanfilesbyserver = GroupFilesByServer(EllaVanFileConvertationManager.ConvertFiles(elnames, converter));
           foreach (EllaVanFileByServer fileByServer in ellaVanfilesbyserver)
               LeaveLatestEventFile(fileByServer.files);
           return ellaVanfilesbyserver;

        }

        /// <summary>
        /// Builds groups in the order each computer first appears. computers and the result list
        /// grow together, so a name's index in computers is the index of its group, which is what
        /// lets IndexOf in the else branch find the right group. Matching uses List.Contains with
        /// default string equality, so it is case-sensitive, unlike the check in FilterEventFiles.
        /// </summary>
        private static List<EllaVanFileByServer> GroupFilesByServer(List<EllaVanEventFile> files)
        {
            List<string> computers = new List<string>();
            List<EllaVanFileByServer> ellaVanfilesbyserver = new List<EllaVanFileByServer>();
            foreach (EllaVanEventFile file in files)
            {
                try
                {
                    // Null entries from the converter are skipped without creating a group.
                    if (file != null)
                    {
                        if (!computers.Contains(file.ComputerName))
                        {
                            computers.Add(file.ComputerName);
                            EllaVanFileByServer fileByServer = new EllaVanFileByServer(file.ComputerName);
                            fileByServer.files.Add(file);
                            ellaVanfilesbyserver.Add(fileByServer);
                        }
                        else
                        {
                            ellaVanfilesbyserver[computers.IndexOf(file.ComputerName)].files.Add(file);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // An exception on one file is logged and only that file is left out; grouping
                    // continues with the next one.
                    Trace.TraceWarning(@"Error parsing file {0}", new object[] { e.ToString() });
                }
            }
            computers.Clear();
            return ellaVanfilesbyserver;
        }


        /// <summary>
        /// Скрипт для определения последних файлов, которые будут подвергнуты аналзу (метод опрашивающий папку последний файл для каждого сервера).
        ///  для каждого сервера запоминается его последний обработанный файл.
        /// </summary>
        /// <param name="elnames">список имен файлов и время их создания(файлов найденных для анализа)</param>
        /// <param name="lastServers">список имен файлов для каждого сервера,
        /// которые вычислились на предыдущем цикле, или как использовались </param>
        public List<string> FilterFilesForRealTime(List<string> elnames, IEllaVanFileConverter converter, ref List<EllaVanFileByServer> lastServers)
        {
            // Returns the full paths to process this cycle and updates lastServers, which keeps
            // one remembered file per server between calls; ref lets a null list be replaced by a
            // new one the caller keeps. Null or empty elnames gives an empty result and leaves
            // lastServers untouched.
            List<string> files = new List<string>();

            try
            {
                if (elnames != null && elnames.Count > 0)
                {
                    if (lastServers == null)
                        lastServers = new List<EllaVanFileByServer>();

                    List<EllaVanFileByServer> fileByServer = GroupFilesByServer(EllaVanFileConvertationManager.ConvertFiles(elnames, converter));

                    // Both lists are sorted with EllaVanFileByServer's own comparison; the Find
                    // below scans linearly and does not rely on that order.
                    fileByServer.Sort();

                    lastServers.Sort();
                    Trace.TraceInformation(@"LatestFileFilter.FilterFilesForRealTime: fileByServer count {0}");

                    foreach (EllaVanFileByServer k in fileByServer)
                    {
                        TraceHelper.TraceVerbose(string.Format(@"FindLastServer. Current server {0}", k.serverName));
                        //ищем последний записанный файл для данного сервера.
                        if (k.files.Count > 0 )
                        {
                            //Последний записанный файл с предыдущей итерации.
                            EllaVanFileByServer last = lastServers.Find(p => p.serverName == k.serverName);
                            // With a remembered file, only files that CompareTo places after it
                            // are returned. Example: remembered file R and new files a, b, c where
                            // only b and c compare greater than R: the paths of b and c are
                            // returned, then the group is cut to its newest file and that file
                            // replaces R for the next call.
                            if (last != null  && last.files.Count > 0)
                            {
                                EllaVanEventFile now = last.files[0];
                                TraceHelper.TraceVerbose(string.Format(@"LatestFileFilter.FilterFilesForRealTime: last file name {0}", now.FullPath));
                                TraceHelper.TraceVerbose(string.Format(@"LatestFileFilter.FilterFilesForRealTime: last file time {0}", now.EndDT));

                                //Находим и добавляем файлы, созднные после него.
                                foreach (EllaVanEventFile file in k.files)
                                {
                                    if (file.CompareTo(now) > 0)
                                    {
                                        TraceHelper.TraceVerbose(string.Format(@"LatestFileFilter.FilterFilesForRealTime: Add file name {0}", file.FullPath));
                                        TraceHelper.TraceVerbose(string.Format(@"LatestFileFilter.FilterFilesForRealTime: last file time {0}", file.EndDT));
                                        TraceHelper.TraceVerbose(@"LatestFileFilter.FilterFilesForRealTime: Add file mode {0}");
                                        files.Add(file.FullPath);
                                    }

                                }

                                // Must run after the loop, since it shrinks the group to one file;
                                // k.files.Last() is then that single newest file, written into the
                                // existing entry rather than replacing it.
                                LeaveLatestEventFile(k.files);
                                last.files[0] = k.files.Last();
                            }
                            else
                            {
                                // First sighting of a server, or a stored entry holding no file:
                                // only the newest file of this batch is returned, older ones are
                                // not, and the trimmed group object itself is stored in
                                // lastServers as the baseline.
                                TraceHelper.TraceVerbose(@"LatestFileFilter.FilterFilesForRealTime: first search");
                                LeaveLatestEventFile(k.files);
                                lastServers.Add(k);
                                foreach (EllaVanEventFile file in k.files)
                                {
                                    TraceHelper.TraceVerbose(string.Format(@"LatestFileFilter.FilterFilesForRealTime: Add file name {0}", file.FullPath));
                                    files.Add(file.FullPath);
                                }
                            }
                        } else
                        {
                            TraceHelper.TraceVerbose(@"LatestFileFilter.FilterFilesForRealTime: 0 EventFiles returned");

                        }
                    }

                }
            }
            catch (System.Exception e)
            {
                // Any exception ends the loop; paths collected so far are still returned and
                // lastServers keeps whatever updates were already made.
                Trace.TraceWarning(@"LatestFileFilter.FilterFilesForRealTime: Error filtering file {0}", new object[] { e.ToString() });
            }
            return files;

        }


        public static void LeaveLatestEventFile(List<EllaVanEventFile> files)
        {
            // The sort key is chosen from the first file alone: EndDT when its Extension equals
            // EllaVanConstants.EVTXExtension, otherwise TimeWritten, and the whole list is sorted
            // by that key.
            if (CollectionHelpers.HasItems(files) && EllaVanConstants.EVTXExtension.Equals(files[0].Extension))
                files.Sort((a, b) => a.EndDT.CompareTo(b.EndDT));
            else
                files.Sort((a, b) => a.TimeWritten.CompareTo(b.TimeWritten));

            // Keeps only the last element, the one with the greatest key. Example: .evtx files
            // ending at 1:00, 3:00 and 2:00 sort to 1:00, 2:00, 3:00 and only the 3:00 file
            // remains. List.Sort is not stable, so among equal keys which file survives is not
            // fixed; a list of one file is only sorted.
            if (files.Count > 1)
            {
                EllaVanEventFile last = files.Last();
                files.Clear();
                files.Add(last);
            }

        }

      
    }


}

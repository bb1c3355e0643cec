/*
 * Merges small gzip event dumps for one server and log into a single file covering their combined
 * record and time range, and provides a static helper that deletes leftover files by extension.
 * Run lists the matching ".adev1" files, GetSmallDumpsFileList sorts them, drops those at or
 * before _fromfileName and builds the combined name, and ZipFilesToFile decompresses each source
 * into one compressed output. A second pass then merges the ".adevt" counterparts of the sources
 * that merged without error. All file work runs inside an impersonation context built from the
 * supplied token, and the resulting name is published through ResultFileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Ellavan.Common.Compression;
using ELMLib;
using ELMLib.Impersonation;
using RepositoryLib;



namespace EventManager
{
    using System.Security;


    /// <summary>
    /// Liching Small (*.adevt) log files to Big (*.adev2)
    /// </summary>
    public class SmallDumpsArchiver
    {
        /// <summary>
        /// Delete temp files, created in repository with a custom extension
        /// </summary>
        /// <param name="path">repository path</param>
        /// <param name="fileExtension">custom extension</param>
        public static void DeleteCustomFiles(string path, string fileExtension)
        {
            // Only the top directory is searched; a file that fails to delete is logged by
            // DeleteFile, and the loop goes on with the rest.
            var files = new List<string>(Directory.GetFiles(path, "*" + fileExtension, SearchOption.TopDirectoryOnly));
            string fileToDelete = null;

            foreach (var file in files)
            {
                fileToDelete = file;
                DeleteFile(fileToDelete);
            }
        }

        // Impersonation data token
        private readonly IImpersonationToken _impersonationToken;

        // Path to *.adevt file to join
        private readonly string _fromfileName;
        private readonly List<string> _joinedFiles = new List<string>();

        // repository path
        private readonly string _repository = string.Empty;

        // computer server name
        private readonly string _serverName = string.Empty;

        // event log name
        private readonly string _logName = string.Empty;

        // Result of archiving
        private string _joinFileName = string.Empty;

        /// <summary>
        /// The constructor only stores its arguments; Run returns early if the repository, server
        /// or log name is null or empty.
        /// </summary>
        public SmallDumpsArchiver(string repositoryPath, string serverName, string logName, string fromfileName, IImpersonationToken impersonationAAToken)
        {
            _repository = repositoryPath;
            _serverName = serverName;
            _logName = logName;
            _fromfileName = fromfileName;
            _impersonationToken = impersonationAAToken;
        }

        public string RepositoryPath
        {
            get { return _repository; }
        }
        public string ServerName
        {
            get { return _serverName; }
        }
        public string LogName
        {
            get { return _logName; }
        }
        public string FromFileName
        {
            get { return _fromfileName; }
        }
        /// <summary>
        /// This stays empty until a run either merges files or finds fewer than two to merge.
        /// </summary>
        public string ResultFileName
        {
            get { return _joinFileName; }
        }
        public List<string> JoinedFiles
        {
            get { return _joinedFiles; }
        }

        // Run in thread with AutoResetEvent
        public void Run(object state)
        {
            AutoResetEvent resetEvent = null;
            // A state that is not an AutoResetEvent makes the method return without archiving and
            // without signalling.
            AutoResetEvent signal = state as AutoResetEvent;

            resetEvent = signal;

            // The single object parameter matches the WaitCallback delegate shape, so the waiting
            // side learns of completion only through this event.
            if (resetEvent == null) return;

            try
            {
                Run();
            }
            finally
            {
                // The event is set whether Run() returns normally or throws.
                resetEvent.Set();
            }
        }


        // Get all process files from repository that are ready to unite
        private List<string> GetNextURPDFilesList(string maskFiles, List<string> skipFiles, bool isAudit)
        {
            string computerPath = Path.Combine(_repository, _serverName);
            // A missing server folder gives an empty list rather than an exception.
            if (!Directory.Exists(computerPath))
            {
                return new List<string>();
            }
            string hashcode = LogsInfoManager.LogsInfo.GetHashCode(_logName);
            var urpdFiles = new List<string>(
                Directory.GetFiles(computerPath, hashcode + "*" + maskFiles, SearchOption.TopDirectoryOnly));

            var urpdFilesList = new List<string>();
            foreach (string sourceFileName in urpdFiles)
            {
                // Files whose names TryParse1 rejects, or whose full paths are in skipFiles, are
                // left out.
                string[] unparsedFileName = SafeRepository.TryParse1(Path.GetFileName(sourceFileName));
                if (unparsedFileName != null && !skipFiles.Contains(sourceFileName))
                {
                    // The entry is relative to the repository: the server, then the log name for
                    // audit listings or the hash code otherwise, then the full source path minus
                    // its first parsed token and one separator. For example, an 8-character token
                    // drops the first 9 characters.
                    string ready = _serverName + "\\" + ((isAudit) ? _logName : hashcode) + "\\" + sourceFileName.Substring(unparsedFileName[0].Length + 1);
                    urpdFilesList.Add(ready);
                }
            }

            return urpdFilesList;
        }


        // Get all *.adevt files from repository file except of _fromfileName
        private List<string> GetSmallDumpsFileList(List<string> adevtFilesList, out string JoinFileName)
        {
            var adevtFileNames = adevtFilesList.ConvertAll(s => new AdevtFile(s));
            // Sorting by AdevtFile order lets the first and last entries give the range start and
            // end.
            adevtFileNames.Sort();

            // Remove all file, creates after someone call RESET
            if (!string.IsNullOrEmpty(_fromfileName))
            {
                Tracer.TraceInfo(10, string.Format("FILE TO SKIP {0}", _fromfileName));
                AdevtFile AdevtFileMaxAllowed = new AdevtFile(_fromfileName);
                adevtFileNames.RemoveAll(delegate(AdevtFile dumpFileName)
                {
                    // Only files that sort strictly after _fromfileName are kept.
                    return dumpFileName.CompareTo(AdevtFileMaxAllowed) <= 0;
                });
            }

            string repositoryComputerPath = Path.Combine(_repository, _serverName);
            var fileNameList = new List<string>();
            // At least two files are needed to merge; otherwise the returned list is empty, and
            // CreateAdevt2 stops.
            if (adevtFileNames.Count < 2)
            {
                // This tests the unfiltered input, so files that all sort at or before
                // _fromfileName still update _joinFileName from a fresh ".adev1" listing.
                if (adevtFilesList.Count > 0)
                {
                    var adevtFilesList1 = GetNextURPDFilesList(".adev1", new List<string>(), false);
                    // Set last processed dump file
                    _joinFileName = Path.GetFileName(adevtFilesList1[adevtFilesList1.Count - 1]);
                }
                JoinFileName = string.Empty;
            }
            else
            {
                // The combined name takes the start record and date of the first sorted file and
                // the end record and date of the last. For example, dumps covering records 1–100
                // and 101–250 give a name spanning 1 to 250.
                JoinFileName = Path.Combine(repositoryComputerPath,
                    AdevtFile.CreateNewFileName(LogsInfoManager.LogsInfo.GetHashCode(_logName),
                        adevtFileNames[0].StartRecordNumber,
                        adevtFileNames[0].StartDateTime,
                        adevtFileNames[adevtFileNames.Count-1].EndRecordNumber,
                        adevtFileNames[adevtFileNames.Count-1].EndDateTime));

                // Source paths are rebuilt from the parsed fields, in sorted order, so they follow
                // the CreateNewFileName pattern rather than the listed names.
                fileNameList = adevtFileNames.ConvertAll(delegate(AdevtFile f) { return Path.Combine(repositoryComputerPath, AdevtFile.CreateNewFileName(LogsInfoManager.LogsInfo.GetHashCode(_logName), f.StartRecordNumber, f.StartDateTime, f.EndRecordNumber, f.EndDateTime)); });
            }

            return fileNameList;
        }

        // Zip small dumps files from list to file
        private List<string> ZipFilesToFile(IEnumerable<string> fileList, string gzipFileName)
        {
            Tracer.TraceInfo(10, "Resulting file Name: " + gzipFileName);
            Stream sourceFile = null;
            Stream destinationFile = null;
            FileStream destinationFileStream1;
            byte[] buffer;
            const int bufferLength = 4096;
            var skipFilesList = new List<string>();
          

            try
            {
               
                // Creating and closing the file leaves an empty destination in place before the
                // compressed stream is opened on it by name.
                destinationFileStream1 = File.Create(gzipFileName);
                destinationFileStream1.Close();

                destinationFile = new GZipStream(gzipFileName, Ellavan.Common.Compression.CompressionMode.Compress, Ellavan.Common.Compression.CompressionLevel.Default);
                foreach (var fileName in fileList)
                {
                    int len;
                    try
                    {
                        Tracer.TraceInfo(10, "Source File: " + fileName);
                        // A source that is not gzip data is renamed with ".notready", not deleted
                        // and not reported in the skip list.
                        if (!GzipFileSource.IsGzipFile(fileName))
                        {
                            Tracer.TraceInfo(10, "Source file is not GZipStream. Rename it!");
                            File.Move(fileName, fileName + ".notready");
                            continue;
                        }
                        sourceFile = new GZipStream(fileName, Ellavan.Common.Compression.CompressionMode.Decompress, Ellavan.Common.Compression.CompressionLevel.Default);

                        using (var sourceFileReader = new BinaryReader(sourceFile))
                        {
                            buffer = new byte[bufferLength];
                            // Data is decompressed from the source and recompressed into the
                            // destination in 4096-byte chunks.
                            while ((len = sourceFileReader.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                destinationFile.Write(buffer, 0, len);
                            }
                        }
                        // The source is deleted only after its whole content has been copied.
                        DeleteFile(fileName);
                    }
                    catch (Exception ex)
                    {
                        // Failed sources are returned, so the caller can leave their counterparts
                        // out of the second pass.
                        skipFilesList.Add(fileName);
                        Tracer.TraceError(0,
                            String.Format("Error join of !{0}! to gzip file.\n{1}", fileName, ex));
                    }
                    finally
                    {
                        if (sourceFile != null) sourceFile.Close();
                        // Only sources that merged without error are deleted.
                    }
                }
                
            }
            catch (Exception ex)
            {
                Tracer.TraceError(0, String.Format("Error creation of destination file!\n{0}", ex));
            }
            finally
            {
                // The destination is closed before the rename, so the data is complete under the
                // final name.
                if (destinationFile != null) destinationFile.Close();

                // Every ".notready" is stripped from the path, so a name such as "name.notready"
                // is renamed to "name".
                string resultFileName = gzipFileName.Replace(".notready", string.Empty);
                File.Move(gzipFileName, resultFileName);
            }

            return skipFilesList;
        }

        // Remove folder from list and return new list
        private List<string> RemoveFilesFromList(List<string> fullList, List<string> subList)
        {
            // The caller's list is changed in place; each Remove drops only the first matching
            // entry.
            foreach (var file in subList) fullList.Remove(file);

            return fullList.ConvertAll(delegate(string fileName)
            {
                // Every ".adev1" in a path is replaced, giving the matching ".adevt" file for the
                // second merge.
                return fileName.Replace(".adev1",".adevt");
            });
        }

        // Create an Event dump file list to join
        public void Run()
        {
            Tracer.TraceInfo(10, "Creating Event dump: Computer = " + _logName + ", Log=" + _serverName);

            if (string.IsNullOrEmpty(_logName) || string.IsNullOrEmpty(_serverName) || string.IsNullOrEmpty(_repository))
            {
                return;
            }

            // The impersonation context is disposed when CreateAdevt2 returns or throws, so all
            // listing, reading, deleting and renaming happen under the token.
            using (var ctx = new ImpersonationContext(_impersonationToken))
            {
                CreateAdevt2();
            }
        }

        // Prepare
        private void CreateAdevt2()
        {
            List<string> adevt1List = null;
            List<string> skipFilesList = new List<string>();
            string resultingFile = string.Empty;

            try
            {
                // 0. Get the list of the files
                adevt1List = GetNextURPDFilesList(".adev1", new List<string>(), true);

                // 1. Extract min, max and file Name
                adevt1List = GetSmallDumpsFileList(adevt1List, out resultingFile);

                // 2. If not Min then skip
                if (adevt1List.Count < 2) return;

                // Merging is written to a ".notready" name and renamed only at the end of
                // ZipFilesToFile.
                skipFilesList = ZipFilesToFile(adevt1List, resultingFile + ".notready");
                _joinFileName = _serverName + @"\" + Path.GetFileName(resultingFile);

                Tracer.TraceInfo(10, "ADEVT2 File created: !" + _serverName + "!, !" + _logName + "!, ! " + _joinFileName);
            }
            catch (Exception ex)
            {
                Tracer.TraceError(0, string.Format("Error to extract all adevt dumps to adev2 file!\n{0}", ex));
            }

            // 5. Copy URPD files to big file
            try
            {
                // Check for all zipped files
                adevt1List = RemoveFilesFromList(adevt1List, skipFilesList);

                // The ".adevt" counterparts go to a file named from the result path with ".adev1"
                // removed; this pass also runs after a failure in the first try block.
                CopyListToGZipFile(adevt1List, resultingFile.Replace(".adev1",string.Empty));
            }
            catch (Exception ex)
            {
                Tracer.TraceError(0, string.Format("Error to extract all urpd dumps to adev2 file!\n{0}", ex));
            }
        }

        // Copy all adev2 from list to adev2 repository file
        private void CopyListToGZipFile(List<string> listFiles, string resultFileName)
        {
            ZipFilesToFile(listFiles, resultFileName);
        }

        private static void DeleteFile(string deleteTitle)
        {
            FileInfo orFileInfo = null;
            Exception orEx = null;

            try
            {
                var fileToDelete = new FileInfo(deleteTitle);
                orFileInfo = fileToDelete;

                // Reading Length needs the file to exist, so a missing file goes to the catch
                // block and is logged; no exception leaves this method.
                Tracer.TraceInfo(10, string.Format("Delete file {0} (length {1} bytes)", deleteTitle, fileToDelete.Length));
                string filename = deleteTitle;
                File.Delete(filename);
            }
            catch (Exception ex)
            {
                orEx = ex;
                Tracer.TraceError(0, string.Format("Error to delete file {0}\n{1}", deleteTitle, orEx.ToString()));
            }
        }
    }
}

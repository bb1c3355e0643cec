/*
 * Merges small compressed event dump files of one server into larger gzip archives.
 * MergeDumpsByServer sorts the inputs and skips any that are already large. For each remaining
 * input, CopyFilesContent appends its lines to a working .arv file and widens the set's record and
 * date range. When the working file reaches the size limit, and once more at the end,
 * CreateMergedFile compresses it into an archive named from that range and deletes the working
 * file and the inputs it took in. The _arrFilesWereMerged list carries those input paths from
 * CopyFilesContent to CreateMergedFile, and the finally blocks of both methods delete *.bad files
 * from the output directory.
 */
namespace Ellavan.ADA.Common.EventFileEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    using IO;
    using Ellavan.Common.Compression;
    using CompressedFile = Ellavan.Common.Services.IO.CompressedFile;

    public class SmallDumpsMerger
    {
        /// <summary>
        /// Size limit for one working file: a set is flushed once the working file's length reaches
        /// it, and an input whose stream alone reaches it is not merged into an empty set.
        /// </summary>
        private long _longMaxTotalSize;

        private List<string> _arrFilesToDelete = new List<string>();
        /// <summary>
        /// Full paths of inputs appended into the current working file; CreateMergedFile deletes
        /// them after writing the archive, and both finally blocks clear the list.
        /// </summary>
        private List<string> _arrFilesWereMerged = new List<string>();

        //the file that we'll soon write to must be smaller than this amount of bytes
        private long m_longMinDumpSize = 1024 * 1024 * 20;

        /// <summary>
        /// Directory that holds the working file and the archives, and the one swept for *.bad
        /// files.
        /// </summary>
        private string m_strPathToWrite = string.Empty;
        private string m_strServerName = string.Empty;

        //these files will be merged
        private List<EllaVanEventFile> m_arrFileDetailsToMerge = new List<EllaVanEventFile>();

        public SmallDumpsMerger(string sPath, string serverName, List<EllaVanEventFile> eventFiles, long longMaxTotalSize)
        {
            this.m_strPathToWrite = sPath;
            this.m_strServerName = serverName;
            // The list is kept by reference, so the in-place Sort in MergeDumpsByServer also
            // reorders the caller's list.
            this.m_arrFileDetailsToMerge = eventFiles;
            this._longMaxTotalSize = longMaxTotalSize;
        }

        public long longMaxTotalSize => this._longMaxTotalSize;

        public void MergeDumpsByServer()
        {
            Trace.TraceInformation("Merging dump files for {0}:", this.m_strServerName);

            // This return is outside the try, so the *.bad sweep in finally does not run when the
            // inputs, server name or path are empty.
            if ((this.m_arrFileDetailsToMerge.Count == 0) ||
                string.IsNullOrEmpty(this.m_strServerName) ||
                string.IsNullOrEmpty(this.m_strPathToWrite))
            {
                return;
            }

            try
            {
                // Sorting puts the files in EllaVanEventFile's own order, so each archive gets
                // the earliest StartDT and first record number of the run it gathers.
                this.m_arrFileDetailsToMerge.Sort();

                // This return is inside the try, so the finally block still sweeps *.bad files; a
                // single input is left untouched.
                if (this.m_arrFileDetailsToMerge.Count < 2)
                {
                    return; //no need to create bigger file
                }

                // The set being built: FileName is a random .arv name in the output directory,
                // created on disk by CopyFilesContent, and LongSize mirrors that working file's
                // length.
                EllaVanEventFile curNewFileSet = new EllaVanEventFile();
                curNewFileSet.LongSize = 0;
                curNewFileSet.ComputerName = this.m_strServerName;
                curNewFileSet.FilePath = this.m_strPathToWrite;
                curNewFileSet.FileName = Path.ChangeExtension(Path.GetRandomFileName(), ".arv");

                //now let's merge the small files
                foreach (EllaVanEventFile details in this.m_arrFileDetailsToMerge)
                {
                    //if we got here there should be something to merge
                    EllaVanEventFile curDetails = details;
                    string infoFile = Path.Combine(curDetails.FilePath, curDetails.FileName);
                    CompressedFile curReader = new CompressedFile(infoFile);

                    // Inputs of 1024*1024*20 = 20,971,520 bytes or more on disk are skipped, so
                    // they are neither appended nor deleted.
                    if (new FileInfo(infoFile).Length >= this.m_longMinDumpSize)
                    {
                        //it is big enough, no need to merge it
                        Trace.TraceInformation("X File {0} is big enough not to merge it", Path.Combine(curDetails.FilePath, curDetails.FileName));
                        continue;
                    }

                    //append the file content to the new file
                    this.CopyFilesContent(curNewFileSet, curDetails, curReader);

                    // E.g. with a 50 MB limit and inputs of 18, 19 and 15 MB, the working file
                    // passes 50 MB after the third and is archived; the range fields are reset and
                    // a new random name starts the next set, while ComputerName and FilePath stay.
                    if (curNewFileSet.LongSize >= this.longMaxTotalSize)
                    {
                        //flush data to new file
                        this.CreateMergedFile(curNewFileSet);

                        //clear current file data
                        curNewFileSet.LongSize = 0;
                        curNewFileSet.FirstRecordNumber = 0;
                        curNewFileSet.LastRecordNumber = 0;
                        curNewFileSet.StartDT = DateTime.MinValue;
                        curNewFileSet.EndDT = DateTime.MinValue;
                        curNewFileSet.FileName = Path.ChangeExtension(Path.GetRandomFileName(), ".arv");
                    }
                }

                // Writes the last, partly filled set; LongSize becomes non-zero as soon as one
                // input is merged.
                if ((curNewFileSet.LongSize != 0) ||
                    ((curNewFileSet.StartDT != DateTime.MinValue) && (curNewFileSet.EndDT != DateTime.MinValue)))
                {
                    this.CreateMergedFile(curNewFileSet);
                }

                //the merged files are not needed any more - get free of them
                foreach (string sFileName in this._arrFilesWereMerged)
                {
                    // CreateMergedFile clears the list on every call, so only inputs recorded
                    // since its last call can still be listed here; a failed delete is logged and
                    // the loop goes on.
                    try
                    {
                        File.Delete(sFileName);
                    }
                    catch (Exception exDeleteFile)
                    {
                        Trace.TraceError("X Error deleting file file '{0}': {1}\r\n{2}", sFileName, exDeleteFile.Message, exDeleteFile.StackTrace);
                    }
                }

                Trace.TraceInformation(string.Format(Resources.ADCR_RESOURCES.COMBINING_ROT_FILES_SUCCESSFULLY_FINISHED, this.m_strServerName));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after success, after the return for fewer than two inputs and after an
                // exception: every *.bad file at the top level of the output directory is deleted,
                // and failures are only logged as warnings.
                string[] srBadFilesArr = Directory.GetFiles(this.m_strPathToWrite, "*.bad", SearchOption.TopDirectoryOnly);

                foreach (string sFullFileName in srBadFilesArr)
                {
                    try
                    {
                        File.Delete(sFullFileName);
                    }
                    catch (Exception b)
                    {
                        Trace.TraceWarning("X Error deleting file file '{0}': {1}\r\n{2}", sFullFileName, b.Message, b.StackTrace);
                    }
                }
                // Leaves the instance with an empty list for a later call.
                this._arrFilesWereMerged.Clear();
            }
        }

        /// <summary>
        /// Compresses a set's working file into an archive in the output directory, then deletes
        /// the working file and the inputs listed in _arrFilesWereMerged. Failures are logged and
        /// not rethrown, so MergeDumpsByServer goes on to reset the set.
        /// </summary>
        private void CreateMergedFile(EllaVanEventFile newFileDetails)
        {
            FileStream curWriter = null;
            byte[] curData = null;
            string arvArchiveFile = string.Empty;
            int lngCount = 0;
            try
            {
                // The archive name comes from the server name and the set's first and last record
                // numbers, StartDT and EndDT, so those fields must be set before this call.
                arvArchiveFile = Path.Combine(this.m_strPathToWrite, StringFunctions.ConstructEventFileName(this.m_strServerName, newFileDetails.FirstRecordNumber, newFileDetails.StartDT, newFileDetails.LastRecordNumber, newFileDetails.EndDT));

                using (curWriter = File.OpenRead(Path.Combine(newFileDetails.FilePath, newFileDetails.FileName)))
                {
                    // The working file is copied in 4096-byte chunks into this compression stream;
                    // Read returns 0 only at the end of the file.
                    using (GZipStream gzipStream = new GZipStream(arvArchiveFile, CompressionMode.Compress, CompressionLevel.Default))
                    {
                        //Create a new byte array to store the data from the binary file into
                        curData = new byte[4096];

                        //Read the wOriginal.Size from the Read method of the stream
                        //based on the length of the array we created above
                        while ((lngCount = curWriter.Read(curData, 0, curData.Length)) != 0)
                        {
                            //Write the data from the saved NewData array to the gzip stream
                            gzipStream.Write(curData, 0, lngCount);
                        }
                    }
                }
                // Only after the archive stream is closed is the working file deleted, followed by
                // each merged input, with each delete failure logged separately.
                Trace.TraceInformation("C Dump file {0} was successfully created", arvArchiveFile);

                //comment this to leave files after the merging operation
                File.Delete(Path.Combine(newFileDetails.FilePath, newFileDetails.FileName));

                //delete merged files after completing the process
                foreach (string sFileName in this._arrFilesWereMerged)
                {
                    try
                    {
                        File.Delete(sFileName);
                    }
                    catch (Exception exDeleteFile)
                    {
                        Trace.TraceError("X Error deleting file file '{0}': {1}\r\n{2}", sFileName, exDeleteFile.Message, exDeleteFile.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("X Cannot create a dump file from merging operation. Error is {0}\r\n{1}", ex.Message, ex.StackTrace);
                // Clearing the list here means that, after a failure before the deletes, the
                // inputs stay on disk.
                this._arrFilesWereMerged.Clear();
            }
            finally
            {
                // Same *.bad sweep as in MergeDumpsByServer, run whether or not the archive was
                // written.
                string[] srBadFilesArr = Directory.GetFiles(this.m_strPathToWrite, "*.bad", SearchOption.TopDirectoryOnly);

                foreach (string sFullFileName in srBadFilesArr)
                {
                    try
                    {
                        File.Delete(sFullFileName);
                    }
                    catch (Exception b)
                    {
                        Trace.TraceWarning("X Error deleting file file '{0}': {1}\r\n{2}", sFullFileName, b.Message, b.StackTrace);
                    }
                }
                this._arrFilesWereMerged.Clear();
            }
        }

        /// <summary>
        /// Appends one input's lines to the set's working file and extends the set's range and
        /// size. On an error the working file is trimmed back, and the outer catch swallows the
        /// error, so the caller moves on to the next input.
        /// </summary>
        private void CopyFilesContent(EllaVanEventFile newFileDetails, EllaVanEventFile curDetails, CompressedFile curReader)
        {
            StreamWriter curWriter = null;
            bool bMergeable = true;

            try
            {
                // An empty set (StartDT still MinValue), or an input that starts earlier than the
                // set, resets the start of the range to this input.
                if ((newFileDetails.StartDT == DateTime.MinValue) ||
                    (curDetails.StartDT < newFileDetails.StartDT))
                {
                    //we have already got a newFileDetails lng we must find the most ancient date
                    //save this quete to the new dump file
                    try
                    {
                        // File.Create makes the working file, or truncates an existing one to zero
                        // bytes, before the append below.
                        File.Create(Path.Combine(newFileDetails.FilePath, newFileDetails.FileName)).Dispose();

                        newFileDetails.StartDT = curDetails.StartDT;
                        newFileDetails.FirstRecordNumber = curDetails.FirstRecordNumber;
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("X Cannot create a dump file to perform merging operation. Error is {0}\r\n{1}", ex.Message, ex.StackTrace);
                        throw;
                    }
                }

                string strWorkFile = Path.Combine(newFileDetails.FilePath, newFileDetails.FileName);
                // Length before this append, kept so that a failure can cut the file back to it.
                long lngStartLength = File.Exists(strWorkFile) ? new FileInfo(strWorkFile).Length : 0;

                try
                {
                    bool bChanged = false;

                    // Opened in append mode (second argument true).
                    using (curWriter = new StreamWriter(Path.Combine(newFileDetails.FilePath, newFileDetails.FileName), true))
                    {
                        using (var stream = curReader.BeginUsingStream())
                        {
                            // An input that alone reaches the size limit on an empty set is not
                            // appended, does not update the range and is not deleted.
                            if ((newFileDetails.LongSize == 0) && (stream.Length >= this.longMaxTotalSize))
                            {
                                bMergeable = false;
                            }

                            using (StreamReader curFileQueue = new StreamReader(stream))
                            {
                                //only non-zero dump files can be here
                                curWriter.AutoFlush = true;

                                // Lines are copied one by one and rewritten with the writer's line
                                // ending, so the last line gets a terminator even if the input had
                                // none.
                                while (bMergeable && !curFileQueue.EndOfStream)
                                {
                                    bChanged = true;
                                    string strContent = curFileQueue.ReadLine();
                                    curWriter.WriteLine(strContent);
                                }
                            }

                            // The finalizing marker line is appended after each input that yielded
                            // at least one line.
                            if (bChanged)
                            {
                                curWriter.WriteLine(Resources.ADCR_RESOURCES.ADA_EVENT_DUMP_FILE_FINALIZING_CHAR);
                            }
                        }
                    }

                    // Only a merged input moves the end of the range to its EndDT and
                    // LastRecordNumber and is listed for deletion.
                    if (bMergeable)
                    {
                        //this file can be deleted, we have already merged it into the bigger one
                        newFileDetails.EndDT = curDetails.EndDT;
                        newFileDetails.LastRecordNumber = curDetails.LastRecordNumber;

                        FileInfo curFInfo = new FileInfo(Path.Combine(newFileDetails.FilePath, newFileDetails.FileName));
                        // LongSize is the working file's whole length on disk, the value
                        // MergeDumpsByServer compares with the size limit.
                        newFileDetails.LongSize = curFInfo.Length;

                        this._arrFilesWereMerged.Add(Path.Combine(curDetails.FilePath, curDetails.FileName));
                    }
                    else
                    {
                        Trace.TraceInformation("X File {0} is the same it was, nothing added to a new file", Path.Combine(curDetails.FilePath, curDetails.FileName));
                        // Clearing StartDT undoes the start set above, so the next input starts
                        // the range again and recreates the working file.
                        newFileDetails.StartDT = DateTime.MinValue;
                    }
                }
                catch (Exception ex)
                {
                    this._arrFilesToDelete.Add(Path.Combine(newFileDetails.FilePath, newFileDetails.FileName));
                    if (File.Exists(strWorkFile))
                    {
                        // E.g. if the working file held 5,000 bytes and 1,200 more were written
                        // before the error, SetLength(5000) removes them, leaving only whole
                        // inputs.
                        using (FileStream fsTrim = new FileStream(strWorkFile, FileMode.Open, FileAccess.Write))
                        {
                            fsTrim.SetLength(lngStartLength);
                        }
                    }
                    Trace.TraceError("X Cannot append a file {0} to a new dump file to perform merging operation. Error is {1}\r\n{2}", Path.Combine(curDetails.FilePath, curDetails.FileName), ex.Message, ex.StackTrace);
                    // The rethrow lands in the outer catch, which swallows it; the failed input is
                    // not listed as merged and so is not deleted.
                    throw;
                }
            }
            catch
            {
            }
        }

    }
}

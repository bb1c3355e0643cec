/*
 * Stores TeamsObject collections as time-stamped files in one directory, using a JSON text
 * serializer. Save writes every object through a transactional writer and commits once at the end,
 * into a path DumpTimeFileManager builds from the current UTC time. LoadLastFile lazily reads
 * items back from the last file in the directory listing. DoRetention keeps the MaxFileCount
 * newest files, ordered by the file manager's time, and deletes the others.
 */
using Ellavan.Auditing.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.Services.IO;
using System.Linq;



namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    public partial class TeamsGuidCollectionFileStorage
    {
        private const int MaxFileCount = 3;

        private readonly DumpTimeFileManager fileManager; 
        private readonly string directory;
        private readonly TextSerializer<TeamsObject> serializer = new TextSerializer<TeamsObject>(new JsonObjectTextConveter<TeamsObject>());

        public TeamsGuidCollectionFileStorage(string directory)
        {
            this.directory = directory;
            fileManager = new DumpTimeFileManager(directory, l.mg(1794127392));
        }

        public IEnumerable<TeamsObject> LoadLastFile()
        {
            // The last file is taken in listing order; unlike DoRetention, nothing is sorted by
            // time here.
            var files = FileHelper.SafeEnumerateFiles(Directory.GetFiles(directory, У(54974))).ToList();
            if (!files.Any())
                yield break;
            // As an iterator, the reader opens on first enumeration and is disposed when
            // enumeration ends or is abandoned.
            using (var reader = new SerializablePositionalCollectionReader<TeamsObject>(files.Last(), serializer))
            {
                while (!reader.EndOfStorage)
                {
                    yield return reader.ReadItem();
                }
            }
        }

        public void Save(IEnumerable<TeamsObject> objects)
        {
            var writer = new TransactionalWriter<TeamsObject>(fileManager.CreateFilePath(DateTime.UtcNow), serializer);
            foreach (TeamsObject o in objects)
            {
                writer.Append(o);
            }
            // Commit is reached only after every object has been appended; an exception while
            // enumerating objects skips it.
            writer.Commit();
        }


        public void DoRetention()
        {
            Trace.TraceInformation(string.Format(У(54950), MaxFileCount));
            var FileList = Directory.GetFiles(this.directory, У(54974)).ToList();
            int i;
            // With MaxFileCount or fewer files, nothing is deleted.
            if (FileList.Count <= MaxFileCount)
                return;
            // Sorts newest first. Example: five files with MaxFileCount 3 delete indices 3 and 4,
            // the two oldest.
            FileList.Sort((fileName1, fileName2) =>
                fileManager.GetFileTime(fileName2).CompareTo(fileManager.GetFileTime(fileName1)));
            for (i = MaxFileCount; i < FileList.Count; ++i)
            {
                Trace.TraceInformation(У(54982) + FileList[i] + У(54410));
                FileHelper.DeleteFileSafe(FileList[i]);
            }
        }
    }
}

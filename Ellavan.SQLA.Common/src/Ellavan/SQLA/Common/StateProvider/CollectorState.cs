/*
 * Persists per-task collector state in an XML file under a given folder. Every read and write runs
 * inside a named mutex built from the moId, so processes using the same moId take turns on the
 * file. In memory the state is a dictionary keyed by TaskId, while on disk it is a CollectorState
 * holding a flat task list. UpdateState loads, changes and saves under a single mutex hold, so
 * another writer cannot slip in between the read and the write.
 */
namespace Ellavan.SQLA.Common.StateProvider
{
    using Helpers;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    [Serializable]
    public class CollectorState
    {
        public CollectorState()
        {
            // The task list starts non-null, so a fresh state serializes and iterates without null
            // checks.
            Tasks = new List<TaskState>();
        }
        [XmlArray(ElementName = "Tasks", IsNullable = true)]
        public List<TaskState> Tasks { get; set; }
    }
    public class CollectorStateStorage
    {
        private readonly string stateFolderPath;
        private readonly string stateFilePath;
        private readonly string stateFileName = "CollectionState.xml";
        private readonly string mutexName;
        private readonly XmlSerializer serializer;

        public CollectorStateStorage(string savePath, string moId)
        {
            if (string.IsNullOrEmpty(savePath))
            {
                throw new ArgumentNullException("savePath");
            }
            if (string.IsNullOrEmpty(moId))
            {
                throw new ArgumentNullException("moId");
            }
            stateFolderPath = savePath;
            // The path is joined with a backslash, so savePath "C:\State" gives
            // "C:\State\CollectionState.xml".
            stateFilePath = stateFolderPath + @"\" + stateFileName;
            // For example, moId "42" gives the mutex name "DCState42".
            mutexName = "DCState" + moId;
            serializer = new XmlSerializer(typeof(CollectorState));
        }
        public IDictionary<string, TaskState> Load()
        {
            return SyncHelper.ExecuteWithMutex(() => LoadInternal(), mutexName);
        }
        public void Save(IDictionary<string, TaskState> state)
        {
            SyncHelper.ExecuteWithMutex(() => SaveState(state), mutexName);
        }
        public void UpdateState(string taskId, TaskState state)
        {
            SyncHelper.ExecuteWithMutex(() =>
            {
                // The code calls LoadState rather than Load because it already runs inside the
                // mutex.
                var allState = LoadState();
                if (allState.ContainsKey(taskId))
                {
                    // This is an upsert: an existing task's entry is replaced, and a new task is
                    // added.
                    allState[taskId] = state;
                }
                else
                {
                    allState.Add(taskId, state);
                }
                SaveState(allState);
            }, mutexName);

        }
        private IDictionary<string, TaskState> LoadState()
        {
            var result = new Dictionary<string, TaskState>();
            if (File.Exists(stateFilePath))
            {
                // A factory producing an empty CollectorState is passed to FileHelper as the
                // fallback value.
                var cs = FileHelper.Load<CollectorState>(stateFilePath, serializer, () => new CollectorState());
                foreach (var t in cs.Tasks)
                {
                    // Dictionary.Add throws if two saved tasks share a TaskId or if a TaskId is
                    // null.
                    result.Add(t.TaskId, t);
                }
            }
            return result;
        }
        private void SaveState(IDictionary<string, TaskState> state)
        {
            // Only the values are written and the dictionary keys are dropped, so each TaskState's
            // own TaskId must match its key to reload correctly.
            var cs = new CollectorState() { Tasks = state.Values.ToList() };
            if (!Directory.Exists(stateFolderPath))
            {
                Directory.CreateDirectory(stateFolderPath);
            }
            FileHelper.Save(stateFilePath, serializer, cs);
        }
        private IDictionary<string, TaskState> LoadInternal()
        {
            return LoadState();
        }
    }
}

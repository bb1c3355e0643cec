// Part of CollectEngineLib, the interop of ELM's native collect engine (a COM server of the
// product: remote event-log reading, agents, and file packing), missing from the tree and written
// from its callers (004 EventManager): the interfaces and classes they use. The COM server itself
// is a native Windows component that is not here, so creating any of its classes fails as COM
// does when a class is not registered (REGDB_E_CLASSNOTREG), and the callers' error paths run.
using System;
using System.Runtime.InteropServices;

namespace CollectEngineLib
{
    internal static class NotRegistered
    {
        internal const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        internal static COMException Error(string className) =>
            new COMException("The collect engine class " + className + " is not registered (the native ELM collect engine is not installed).", REGDB_E_CLASSNOTREG);
    }

    public interface ICollectEngine
    {
        CollectSession CreateSession(string serverName, bool useAgents, bool resolveNames, bool writeAgentsToAppLog);
    }

    public interface ICollectEngine_3 : ICollectEngine { }

    public interface CollectSession
    {
        string AddTask(string taskDescription);
        void Run(string productCode);
        object GetTaskResult(string taskName);
    }

    public interface ITaskConfig
    {
        void SetSavePath(string path);
        void SetEventLog(string eventLog);
        void SetLastPosition(uint firstRecord, uint lastRecord);
        void SetFilter(string filter);
        bool SeekLastFirstRun { get; set; }
        int PreferredAPI { get; set; }
        bool ResolveSIDs { get; set; }
        void CollectEventResources(bool collect);
        void ResolveComputerName(bool resolve);
        void UseCompactLogName(string compactName);
        string Commit();
    }

    public interface IComputerInfo
    {
        string Domain { get; }
        string FullName { get; }
        int Type { get; }
        int VersionMajor { get; }
        int VersionMinor { get; }
    }

    public interface ILogInfo
    {
        string Name { get; }
        string DisplayName { get; }
        bool Enabled { get; }
        uint NumOfRecords { get; }
    }

    public interface ITaskResult
    {
        void Init(object result);
        bool LastEventFound { get; }
        int ErrorCode { get; }
        string ErrorText { get; }
        string EventFileName { get; }
        string EventLog { get; }
        string Warning { get; }
        IComputerInfo ComputerInfo { get; }
    }

    public interface ITaskResult2 : ITaskResult
    {
        object LogInfoList { get; }
    }

    public class CollectEngine_3Class : ICollectEngine_3
    {
        public CollectEngine_3Class() => throw NotRegistered.Error(nameof(CollectEngine_3Class));
        public CollectSession CreateSession(string serverName, bool useAgents, bool resolveNames, bool writeAgentsToAppLog) => throw NotRegistered.Error(nameof(CollectEngine_3Class));
    }

    public class CollectEngine : ICollectEngine
    {
        public CollectEngine() => throw NotRegistered.Error(nameof(CollectEngine));
        public CollectSession CreateSession(string serverName, bool useAgents, bool resolveNames, bool writeAgentsToAppLog) => throw NotRegistered.Error(nameof(CollectEngine));
    }

    public class TaskConfigClass : ITaskConfig
    {
        public TaskConfigClass() => throw NotRegistered.Error(nameof(TaskConfigClass));
        public void SetSavePath(string path) { }
        public void SetEventLog(string eventLog) { }
        public void SetLastPosition(uint firstRecord, uint lastRecord) { }
        public void SetFilter(string filter) { }
        public bool SeekLastFirstRun { get; set; }
        public int PreferredAPI { get; set; }
        public bool ResolveSIDs { get; set; }
        public void CollectEventResources(bool collect) { }
        public void ResolveComputerName(bool resolve) { }
        public void UseCompactLogName(string compactName) { }
        public string Commit() => throw NotRegistered.Error(nameof(TaskConfigClass));
    }

    public class TaskResultClass : ITaskResult
    {
        public TaskResultClass() => throw NotRegistered.Error(nameof(TaskResultClass));
        public void Init(object result) { }
        public bool LastEventFound => false;
        public int ErrorCode => NotRegistered.REGDB_E_CLASSNOTREG;
        public string ErrorText => string.Empty;
        public string EventFileName => string.Empty;
        public string EventLog => string.Empty;
        public string Warning => string.Empty;
        public IComputerInfo ComputerInfo => null;
    }

    public class TaskResult2Class : TaskResultClass, ITaskResult2
    {
        public object LogInfoList => null;
    }

    /// <summary>Packs a collected log into the engine's compressed archive format.</summary>
    public class FileCompressClass
    {
        public FileCompressClass() => throw NotRegistered.Error(nameof(FileCompressClass));
        public void PackFile(string targetFile, string sourceFile) => throw NotRegistered.Error(nameof(FileCompressClass));
    }
}

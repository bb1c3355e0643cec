// Written from its callers: the generated string table of this assembly (SR.GetString(SR.Name)),
// whose .resx is not in the tree. Each name holds its plain text; the templates keep the
// placeholders their callers fill.
internal static class SR
{
    internal const string AcquiringLockTemplate = "Acquiring lock {0}";
    internal const string Action = "action";
    internal const string ApplicationSettingsArchiveLock = "NationalCloudsConfiguration";
    internal const string BackupFilePathTemplate = "{0}.bak";
    internal const string FailedReadCustomTemplateFile = "Failed to read the custom template file: ";
    internal const string FilePath = "filePath";
    internal const string LockAcquisitionFailed = "Failed to acquire the lock";
    internal const string LockAkquired = "Lock {0} acquired";
    internal const string LockFail = "Lock {0} failed: {1}";
    internal const string MutexName = "mutexName";
    internal const string MutexNameTemplate = "Global\\{0}";
    internal const string ParameterNullOrEmpty = " is null or empty";
    internal const string Path = "path";
    internal const string PathRequired = "A path is required";
    internal const string PreviousProcessAbandonedMutex = "A previous process abandoned the mutex";
    internal const string Store = "store";
    internal const string StoredValueFailedRead = "Failed to read the stored value from {0}: {1}";
    internal const string StoredValueMissingOrEmpty = "The stored value {0} is missing or empty";
    internal const string StoredValueSuccessfullyRead = "{0} read from {1}: {2}";
    internal const string StoredValueWrite = "Writing {0} to {1}";

    internal static string GetString(string name)
    {
        return name;
    }
}

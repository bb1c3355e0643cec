namespace Ellavan.Common.Sit
{
    /// <summary>
    /// Members have implicit values 0 to 4 in declaration order; reordering changes stored or
    /// serialized values.
    /// The aliases below were lost from the decompiled tree; their callers (060, 064) show which
    /// value each stands for: a historical session stored in the SQL database is Uploaded, one
    /// kept in the remote (archive) storage but not in the database is NotUploaded. NeverStarted
    /// has a value of its own, which the session state writer refuses to store.
    /// </summary>
    public enum SessionState
    {
        None,
        NotUploaded,
        UploadInProgress,
        Uploaded,
        NeverStarted,

        Unknown = None,
        ReadyToCommit = NotUploaded, Processing = NotUploaded, Archived = NotUploaded, Sending = NotUploaded,
        RunInProgress = UploadInProgress, PartiallyUploaded = UploadInProgress,
        Completed = Uploaded, Complete = Uploaded, Succeeded = Uploaded, StoredInSqlDatabase = Uploaded
    }
}

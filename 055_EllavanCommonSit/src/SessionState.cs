namespace Ellavan.Common.Sit
{
    /// <summary>
    /// Members have implicit values 0 to 3 in declaration order; reordering changes stored or
    /// serialized values.
    /// </summary>
    public enum SessionState
    {
        None,
        NotUploaded,
        UploadInProgress,
        Uploaded
    }
}

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter
{
    /// <summary>
    /// Written from its one user, SnapshotReaderFactory: the message of a snapshot whose format
    /// version no reader handles ({0} the version this build writes, {1} the snapshot's).
    /// </summary>
    internal static class ResourceProvider
    {
        internal static class Message
        {
            internal static class VersionInfo
            {
                internal const string MismatchMessage = "Snapshot version {1} is not supported; this version reads up to {0}.";
            }
        }
    }
}

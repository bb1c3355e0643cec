/*
 * Declares zero-session settings: an integer upload limit, upload quorum and maximum database id,
 * plus a TimeSpan server lifetime and two upload duration quorums, one of them initial.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces
{
    using System;

    public interface IZeroSessionSettings
    {
        int UploadLimit { get; }

        int UploadQuorum { get; }

        int MaxDatabaseId { get; }

        TimeSpan ServerLifetime { get; }

        TimeSpan UploadDurationQuorum { get; }

        TimeSpan InitialUploadDurationQuorum { get; }
    }
}

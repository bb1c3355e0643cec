/*
 * Lists Aic snapshot stages as bit flags.
 */
namespace Ellavan.Spa.Common.Sit.Task.Container
{
    using System;

    [Flags]
    internal enum AicSnapshotStatus
    {
        Creating = 1,

        UploadingToDatabase = 1 << 1,

        CopyToAicSession = 1 << 2,

        /// <summary>
        /// Removing is 2 | 4 = 6, so a flag test for UploadingToDatabase or CopyToAicSession also
        /// matches it; Unknown is 6 | 16 = 22.
        /// </summary>
        Removing = UploadingToDatabase | CopyToAicSession,
        
        Unknown = Removing | 16
    }
}

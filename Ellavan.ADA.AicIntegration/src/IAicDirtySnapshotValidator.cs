/*
 * Judges whether a snapshot is dirty by data size, and records uploads.
 */
using System;

namespace Ellavan.ADA.AicIntegration
{
    internal interface IAicDirtySnapshotValidator
    {
        bool IsDirty(long dataSize);

        void Update(DateTime lastUploadTime, long dataSize);
    }
}

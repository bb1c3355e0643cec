/*
 * Read-only view of a snapshot: its name, its time, and its error log name.
 */
using System;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public interface ISnapshotInformation
    {
        string Name { get; }

        DateTime TimeOfSnapshot { get; }

        string ErrorLogName { get; }
    }
}

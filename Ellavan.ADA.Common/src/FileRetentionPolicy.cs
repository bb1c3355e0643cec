/*
 * Applies retention to snapshot files in one folder. It passes the folder, a resource string, the
 * retention period, the snapshot date parser and File.Delete to a shared retention helper.
 */
using System.IO;
using System.Diagnostics;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;

internal sealed class FileRetentionPolicy : IRetentionPolicy
{
    private readonly int _snaRetPeriod;
    private readonly string _snapsPath;
    private readonly RetentionHelper _helper = new RetentionHelper();

    public FileRetentionPolicy(string snapsPath, int snaRetPeriod)
    {
        _snapsPath = snapsPath;
        _snaRetPeriod = snaRetPeriod;
    }

    public void PerformRetention()
    {
        Trace.TraceInformation(ResourceStrings.GetString(-1403105796), _snapsPath, _snaRetPeriod);

        // File.Delete is given as the removal action, so files the helper selects are deleted
        // outright.
        _helper.PerformFileRetention(
            _snapsPath, 
            ResourceStrings.GetString(-1403106279), 
            _snaRetPeriod, 
            ADSnaps_Shared_functions.TryParseSnapshotDateTime, 
            File.Delete);
    }
}

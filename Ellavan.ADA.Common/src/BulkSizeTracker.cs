/*
 * Returns a bulk size that starts at 100 and never falls, rising to the registry admin log bulk
 * size when that is larger.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Registry;

internal sealed class BulkSizeTracker
{
    private int _diff;
    public BulkSizeTracker()
    {
        _diff = 100;
    }
    public int SyncBulkSize()
    {
        // The value from before the update is returned. With a registry value of 500, the first
        // call gives 100 and later calls give 500.
        int retVal = _diff;

        if (_diff < Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.AdminLogBulkSize)
        {
            _diff = Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.AdminLogBulkSize;
        }

        return retVal;
    }
}

// Lost class of Ellavan.Cancellation, written from its caller (Directories.GetObjectPath): the fixed path of
// a directory entry that names no directory. Its text is lost; like the other builders' paths without an
// object, it is "Not available".
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal static class IoString
    {
        internal const string MANIFEST_RESOURCE_NAME = ActivityRecordDirector.NotAvailable;
    }
}

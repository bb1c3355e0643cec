// Missing from the tree; written from its one caller (RunTimestampRecorder): the store path of a
// node directly under the root, and the node the classification service stamps with its run time.
// The service's settings stand under its broker name (087 MaintenanceWorker.ServiceName,
// 077 ConfigStorePaths.IxdevoTaxonomiesNode), so that node is the service's own.
namespace Ellavan.CommonAPI.Common
{
    internal static class TypeNodes
    {
        public const string configuration = "IxdevoClassificationApiService";
    }

    internal static class PathNodeAssistant
    {
        /// <summary>"\name\": a path one level below the root, in the store's form.</summary>
        public static string path1(string name)
        {
            return "\\" + name + "\\";
        }
    }
}

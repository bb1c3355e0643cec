// Part of Ellavan.DataClassification.Common, missing from the tree; written from its callers
// (072 SmartNotificationManager; 078, 081, 086, 088 read their settings and status files there).
// The data-classification service's folders under the product data path, through 071's
// AddonDataPathAccessor. The tree names no folder for it: "DataClassification" is chosen here.
using Ellavan.CommonAPI.Common;

namespace Ellavan.DataClassification.Common
{
    public static class ProductDataPathAccessor
    {
        private const string ProductFolderName = "DataClassification";

        /// <summary>Folder of the service's settings and status files; created if missing.</summary>
        public static string ProductProgramDataPath => AddonDataPathAccessor.ProductProgramDataPath(ProductFolderName);

        /// <summary>Folder of the service's logs; created if missing.</summary>
        public static string ProductLogsPath => AddonDataPathAccessor.ProductLogsPath(ProductFolderName);
    }
}

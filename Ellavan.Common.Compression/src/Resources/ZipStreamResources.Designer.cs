// Written for the build: ZipArchiveStream names these two strings and no copy of this class or its
// .resx stood in the tree. Same form as the other resource classes beside it.
namespace Ellavan.Common.Compression.Resources {
    using System;

    internal class ZipStreamResources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.Equals(null, resourceMan)) {
                    resourceMan = new global::System.Resources.ResourceManager("Ellavan.Common.Compression.Resources.ZipStreamResources", typeof(ZipStreamResources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0}: {1}. Only Compress and CompressAddInZip open an archive for packing..
        /// </summary>
        internal static string InvalidModeForPacking {
            get {
                return ResourceManager.GetString("InvalidModeForPacking", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown compression mode.
        /// </summary>
        internal static string UnknownCompressionMode {
            get {
                return ResourceManager.GetString("UnknownCompressionMode", resourceCulture);
            }
        }
    }
}

using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Ellavan.Spa.Common.Sit.Properties
{
    [DebuggerNonUserCode]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    internal partial class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Ellavan.Spa.Common.Sit.Properties.Resources", typeof(global::Ellavan.Spa.Common.Sit.Properties.Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string DatabaseFacadeResourceNotAvailableExceptionMessage
        {
            get
            {
                return ResourceManager.GetString("DatabaseFacadeResourceNotAvailableExceptionMessage", resourceCulture);
            }
        }

        internal static string HistoricalSnapshotInconsistencyAtSiteCollectionLevel
        {
            get
            {
                return ResourceManager.GetString("HistoricalSnapshotInconsistencyAtSiteCollectionLevel", resourceCulture);
            }
        }

        internal static string HistoricalSnapshotMissingObjectsAtSiteCollectionLevel
        {
            get
            {
                return ResourceManager.GetString("HistoricalSnapshotMissingObjectsAtSiteCollectionLevel", resourceCulture);
            }
        }

        internal static string ImportHistoricalErrorAtSiteCollectionLevel
        {
            get
            {
                return ResourceManager.GetString("ImportHistoricalErrorAtSiteCollectionLevel", resourceCulture);
            }
        }

        internal static string ImportLatestErrorAtSiteCollectionLevel
        {
            get
            {
                return ResourceManager.GetString("ImportLatestErrorAtSiteCollectionLevel", resourceCulture);
            }
        }

        internal static string LatestSnapshotInconsistencyAtSiteCollectionLevel
        {
            get
            {
                return ResourceManager.GetString("LatestSnapshotInconsistencyAtSiteCollectionLevel", resourceCulture);
            }
        }

        internal static string LatestSnapshotMissingObjectsAtSiteCollectionLevel
        {
            get
            {
                return ResourceManager.GetString("LatestSnapshotMissingObjectsAtSiteCollectionLevel", resourceCulture);
            }
        }

        internal static string RiskAssessmentMetricsUploadFailed
        {
            get
            {
                return ResourceManager.GetString("RiskAssessmentMetricsUploadFailed", resourceCulture);
            }
        }
    }
}

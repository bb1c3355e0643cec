namespace Ellavan.Common.Sit.Manager.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // StronglyTypedResourceBuilder class via a tool like ResGen or Visual Studio.
    // To add or remove a member, edit your .ResX file then rerun ResGen
    // with the /str option, or rebuild your VS project.
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0"), DebuggerNonUserCode()]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager(j.kd(-964572925), typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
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

        internal static string CheckDatabaseAvailabilityDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572900), resourceCulture);
            }
        }

        internal static string CleanImpersonationCacheDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572855), resourceCulture);
            }
        }

        internal static string CleanSnapshotCollectorDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572512), resourceCulture);
            }
        }

        internal static string CleanUnavailableContainersDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572520), resourceCulture);
            }
        }

        internal static string CleanZeroSessionDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572428), resourceCulture);
            }
        }

        internal static string CollectSnapshotDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572458), resourceCulture);
            }
        }

        internal static string ConfigurationProviderName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572663), resourceCulture);
            }
        }

        internal static string CreateHistoricalSessionDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572567), resourceCulture);
            }
        }

        internal static string DatabaseProviderName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572608), resourceCulture);
            }
        }

        internal static string ExecuteUISitCommandDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572243), resourceCulture);
            }
        }

        internal static string ExtendedOperationErrorFormat
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572288), resourceCulture);
            }
        }

        internal static string FailedToGetValueFromProviderMessageFormat
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572187), resourceCulture);
            }
        }

        internal static string ForceInitialCollectDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572203), resourceCulture);
            }
        }

        internal static string HandleUISitCommandDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572408), resourceCulture);
            }
        }

        internal static string HistoricalSessionCreationHasBeenMissed
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572308), resourceCulture);
            }
        }

        internal static string HistoricalSessionSnapshotHasNotBeenFound
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964572325), resourceCulture);
            }
        }

        internal static string InitiateCollectionDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964574072), resourceCulture);
            }
        }

        internal static string InitiateCollectionForFailedItemsDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573972), resourceCulture);
            }
        }

        internal static string ItemsCollectServiceNotRegistratedExceptionMessageFormat
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573986), resourceCulture);
            }
        }

        internal static string LocalSessionsProviderName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964574180), resourceCulture);
            }
        }

        internal static string NumberOfCollectedItemsExceeded
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964574084), resourceCulture);
            }
        }

        internal static string OperationErrorFormat
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964574125), resourceCulture);
            }
        }

        internal static string OptimizeDatabaseDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573764), resourceCulture);
            }
        }

        internal static string PathProviderName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573794), resourceCulture);
            }
        }

        internal static string RefreshConfigurationDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573721), resourceCulture);
            }
        }

        internal static string RefreshLocalSessionsProviderDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573731), resourceCulture);
            }
        }

        internal static string RefreshRemoteSessionsProviderDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573941), resourceCulture);
            }
        }

        internal static string RemoteSessionsProviderName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573832), resourceCulture);
            }
        }

        internal static string RemoveExpiredHistoricalSessionsDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573861), resourceCulture);
            }
        }

        internal static string RemoveHistoricalSessionDisplayNameFormat
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573558), resourceCulture);
            }
        }

        internal static string SynchronizeDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573445), resourceCulture);
            }
        }

        internal static string SynchronizeUIStateDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573498), resourceCulture);
            }
        }

        internal static string UpdateStatusDateTimeDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573638), resourceCulture);
            }
        }

        internal static string UpdateUIStateDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573680), resourceCulture);
            }
        }

        internal static string UploadHistoricalSessionDisplayNameFormat
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573583), resourceCulture);
            }
        }

        internal static string UploadHistoricalSessionOnRemoteStorageDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573266), resourceCulture);
            }
        }

        internal static string UploadItemHistoricalSessionDisplayNameFormat
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573290), resourceCulture);
            }
        }

        internal static string UploadSnapshotToZeroSessionDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573221), resourceCulture);
            }
        }

        internal static string UploadZeroSessionToDatabaseDisplayName
        {
            get
            {
                return ResourceManager.GetString(j.kd(-964573386), resourceCulture);
            }
        }
    }
}

/*
 * Builds the omit and property containers used by auditing from configuration list files for one
 * domain. Each public method maps a fixed file name to a path through GetFileLines and hands that
 * path to a loader in EllavanListFactory, ListKeyLoader or ContainerLoader2. Several methods nest
 * these results inside CompositeOmitContainer instances and pass the flag given at each call as
 * is. The two UI-backed methods first fetch lists from the shared UiOmitListManager and fall back
 * to the file-only containers when that list is null or empty. Nothing is cached: every call
 * builds a new container.
 */
using System.IO;
using Ellavan.ADA.Common.Data_Readers;
using Ellavan.ADA.Common.EllaVanLists.Advanced.Omit;
using Ellavan.ADA.Common.EllaVanLists.Trans;
using Ellavan.AuditCoreHelpers.OmitLists;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EllavanLists
{
	public class ListContainersLoader
	{
		// file lists names
		private static string m_omitReportErrors = "ADA_OmitErrorsReport.txt";
		private static string m_omitExchangeReportErrors = "ADA_OmitErrorsExchangeReport.txt";
		private static string m_omitGpo = "ADA_OmitGPOPreference.txt";
		private static string m_omitProperty = "ADA_OmitProperty.txt";
		private static string m_omitSitPermissionProperty = "ADA_OmityPropertySitPermission.txt";
		private static string m_omitGpObject = "ADA_OmitGPObject.txt";
		private static string m_omitNetBios = "ADA_NetBiosOmitServerList.txt";
		private static string m_omitFqdn = "ADA_OmitFQDN.txt";
		private static string m_omitactiveDirectoryObject = "ADA_OmitActiveDirectoryObject.txt";
		private static string m_omitReportProperty = "ADA_OmitReportProperty.txt";
		private static string m_omitStores = "ADA_OmitExchangeStores.txt";
		private static string m_exchangeProperty = "ADA_OmitExchangeProperty.txt";
        private static string m_omitRenameProperties = "ADA_OmitOnRenameProperty.txt";
        private static string m_rollbackOmitProperty = "ADA_RollbackOmitProperty.txt";
	    private static string m_exchangeAddedPath = "ADA_ExchangeAdded.txt";
	    private static string m_psErrorCodes = "PS_Error_Codes.txt";
		private static string m_aalUnomitComputerAccount = "ADA_AALNoOmitComputerAccount.txt";
        private static string m_aalMultiValues = "ADA_AALNoOmitMultiValues.txt";
		private static string m_omitComputer = "ADA_OmitADComputerObject.txt";
        private static string m_auditSitPermissionObject = "ADA_AuditSitPermissionObject.txt";
		private static string m_omitUserGpoPath = "ADA_OmitGPOPath.txt";
		private static string m_omitADUser = "ADA_OmitADUsers.txt";
        private static string m_propName = "ADA_PropName.txt";
		private static string m_addedProps = "ProcessAddedObjects.txt";
	    private static string m_changedProps = "ProcessModifiedObjects.txt";
	    private static string m_deletedProps = "ProcessDeletedObjects.txt";
		private static string m_dirSync = "ADA_DirSyncProperty.txt";
	    private static string m_sitPropTrans = "ADA_PropertyTranslate.txt";
		/// <summary>
		/// Domain passed to the path lookup when no directory is given.
		/// </summary>
		private readonly string m_domainName;
        /// <summary>
        /// When null or empty, lists are located under Configuration by the executing module;
        /// otherwise file names are joined directly to this directory.
        /// </summary>
        private readonly string m_directory;
		/// <summary>
		/// Filled on first use by InitializeUiHelper; only the two Ui* methods read it.
		/// </summary>
		private IUiOmitListManager m_manager;

		// if string directory equals null, then we get lsts from --> execute module
		// if string directory not equals null, then we get lists from the specified directory
		public ListContainersLoader(string domainName, string directory = null)
		{
			m_domainName = domainName;
		    m_directory = directory;
		}

		public IOmitContainer OmitReportErrorsContainer()
		{
            return EllavanListFactory.LoadValueList(GetFileLines(m_omitReportErrors));
		}

		public IOmitContainer OmitExchangeReportErrorsContainer()
		{
            return EllavanListFactory.LoadValueList(GetFileLines(m_omitExchangeReportErrors));
		}

		public IOmitContainer GroupPolicyOmitContainer()
		{
            return EllavanListFactory.LoadValueList(GetFileLines(m_omitGpo));
		}

		public IOmitContainer GroupPolicyObjectOmitContainer()
		{
            return EllavanListFactory.LoadValueList(GetFileLines(m_omitGpObject));
        }

		public IOmitContainer ExchangeNetBiosServerOmitContainer()
		{
            return EllavanListFactory.LoadValueList(GetFileLines(m_omitNetBios));
		}

		public IOmitContainer ExchangeFqdnServerOmitContainer()
		{
            return EllavanListFactory.LoadValueList(GetFileLines(m_omitFqdn));
		}

        public IOmitContainer OmitOnRenamePropertyContainer()
        {
            return EllavanListFactory.LoadKeys(GetFileLines(m_omitRenameProperties));
        }

		#region property container

		public IOmitContainer OmitPropertyContainer()
		{
            IOmitContainer propOmitContainer = EllavanListFactory.LoadKeys(GetFileLines(m_omitProperty));
            IOmitContainer propUnOmitContainer = EllavanListFactory.LoadKeys(GetFileLines(m_omitSitPermissionProperty));
            return new CompositeOmitContainer(propOmitContainer, propUnOmitContainer, true);
		}

        // dirSync OmitProperties
        public IOmitContainer DirSyncOmitPropertyContainer()
	    {
	        // Result nests as composite(composite(omit-property, sit-permission property, true),
	        // property-name keys, true).
	        IOmitContainer omitContainer = OmitPropertyContainer();
            IOmitContainer dirSyncUnomitContainer = DirSyncSpecialUnomitPropertyContainer();
            return new CompositeOmitContainer(omitContainer, dirSyncUnomitContainer, true);
        }

        public IOmitContainer DirSyncSpecialUnomitPropertyContainer()
        {
            return EllavanListFactory.LoadKeys(GetFileLines(m_propName));
	    }

        /// <summary>
        /// Reports whether both files behind OmitPropertyContainer resolve to existing paths;
        /// nothing is loaded.
        /// </summary>
        public bool CheckOmitPropertyContainerSources()
        {
            return File.Exists(GetFileLines(m_omitProperty)) &&
                    File.Exists(GetFileLines(m_omitSitPermissionProperty));
        }

		// site OmitProperties
        public IOmitContainer OmitSitPropertyContainer()
        {
            // The translate file is loaded as keys and combined with a freshly built
            // OmitPropertyContainer, with false as the flag.
            IOmitContainer permissionEditorOmitContainer = EllavanListFactory.LoadKeys(GetFileLines(m_sitPropTrans));
            return new CompositeOmitContainer(OmitPropertyContainer(), permissionEditorOmitContainer, false);
        }

        public bool CheckOmitSitPropertyContainerSources()
        {
            // Adds the translate file to the two checked by CheckOmitPropertyContainerSources,
            // matching the three files OmitSitPropertyContainer loads.
            return CheckOmitPropertyContainerSources() && File.Exists(GetFileLines(m_sitPropTrans));
        }        

        public IOmitContainer ExchangeOmitPropertyContainer()
		{
            return EllavanListFactory.LoadKeys(GetFileLines(m_exchangeProperty));
		}

		public IOmitContainer OmitReportPropertyContainer()
		{
            return EllavanListFactory.LoadKeys(GetFileLines(m_omitReportProperty));
		}

		#endregion

		#region store list

		public IOmitContainer OmitStoreList()
		{
            return EllavanListFactory.LoadKeys(GetFileLines(m_omitStores));
		}

		public IOmitContainer ExchangeOmitStoreList()
		{
            // Reads the same store file as OmitStoreList; each call returns a separate container.
            return EllavanListFactory.LoadKeys(GetFileLines(m_omitStores));
		}

		#endregion

		#region AAL
		
		public IOmitContainer AALUnomitAccountContainer()
		{
            return EllavanListFactory.LoadCompositeOmit(GetFileLines(m_aalUnomitComputerAccount));
		}

	    public IOmitContainer AALMultiValuesContainer()
	    {
	        return EllavanListFactory.LoadKeys(GetFileLines(m_aalMultiValues));
	    }
		#endregion

		#region omit object
		
		public IOmitContainer OmitObjectContainer()
        {
            return EllavanListFactory.LoadOmitObjects(GetFileLines(m_omitComputer));
        }

		public IOmitContainer OmitSitPermissionsObjectContainer()
		{
		    IOmitContainer omitObjContainer = OmitObjectContainer();
            // The same audit file is loaded as omit objects here and as plain keys in
            // OmitSitPermissionsPropertyContainer.
            IOmitContainer auditContainer = EllavanListFactory.LoadOmitObjects(GetFileLines(m_auditSitPermissionObject));
            return new CompositeOmitContainer(omitObjContainer, auditContainer, true);
		}

        public IOmitContainer OmitSitPermissionsPropertyContainer()
        {
            IOmitContainer omitPropContainer = OmitPropertyContainer();
            IOmitContainer auditContainer = EllavanListFactory.LoadKeys(GetFileLines(m_auditSitPermissionObject));
            return new CompositeOmitContainer(omitPropContainer, auditContainer, true);
        }

		public IOmitContainer UiOmitPathContainer()
		{
			// Binds the shared manager lazily before asking it for the path list.
			InitializeUiHelper();

			var notExAvailableList = m_manager.GetPathOmitList();

			// With no UI entries, the file-only path container is returned instead.
			if (notExAvailableList == null || notExAvailableList.IsEmpty())
			{
				return OmitPathContainer();
			}

            var uiOmtContainer = new UiOmitPathContainer(m_domainName, notExAvailableList);
            // This branch combines the UI paths only with the report-errors list; the GPO path
            // file that OmitPathContainer adds is not part of it.
            var compositeOmitPathContainer = EllavanListFactory.LoadOmitPaths(GetFileLines(m_omitReportErrors));

			return new CompositeOmitContainer(uiOmtContainer, compositeOmitPathContainer, false);
		}

        public IOmitContainer OmitPathContainer()
		{
            IOmitContainer reportContainer = EllavanListFactory.LoadOmitPaths(GetFileLines(m_omitReportErrors));
            // The report-errors file is loaded twice, as two separate path containers combined
            // with true, and that result is then combined with the GPO path list using false.
            CompositeOmitContainer userContainer = new CompositeOmitContainer(EllavanListFactory.LoadOmitPaths(GetFileLines(m_omitReportErrors)), reportContainer, true);
            OmitPathContainer omitPathContainer = EllavanListFactory.LoadOmitPaths(GetFileLines(m_omitUserGpoPath));

            return new CompositeOmitContainer(userContainer, omitPathContainer, false);
		}

		public IOmitContainer ExchangePropertyContainer()
		{
            return EllavanListFactory.LoadCompositeOmit(GetFileLines(m_exchangeAddedPath));
		}

        // DirSyncExchangeOmitProperties
        public IOmitContainer DirSyncExchangePropertyContainer()
		{
            IOmitContainer omitContainer = EllavanListFactory.LoadCompositeOmit(GetFileLines(m_exchangeAddedPath));
            IOmitContainer dirSyncSpecialContainer = DirSyncSpecialUnomitPropertyContainer();
            return new CompositeOmitContainer(omitContainer, dirSyncSpecialContainer, true);
		}

		public IOmitContainer RollbackPropertyContainer()
        {
            return EllavanListFactory.LoadCompositeOmit(GetFileLines(m_rollbackOmitProperty));
        }

		public IOmitContainer OmitExchangePathContainer()
		{
            return EllavanListFactory.LoadOmitPaths(GetFileLines(m_omitExchangeReportErrors));
		}

		public IOmitContainer OmitGroupPolicyUserContainer()
		{
            return EllavanListFactory.LoadOmitObjects(GetFileLines(m_omitUserGpoPath));
		}

		public IOmitContainer UiOmitActiveDirectoryUserContainer()
		{
			InitializeUiHelper();

			var notExAvailableList = m_manager.GetUserOmitList();

			if ((notExAvailableList == null) || notExAvailableList.IsEmpty())
			{
				return OmitActiveDirectoryUserContainer();
			}

			// Unlike the path variant, both branches include the file-based user list, and here
			// the UI list sits first in the composite.
			var uiOmtContainer = new UiOmitUserContainer(notExAvailableList);
			var compositeOmitUserContainer = OmitActiveDirectoryUserContainer();

			return new CompositeOmitContainer(uiOmtContainer, compositeOmitUserContainer, false);
		}

		public IOmitContainer OmitActiveDirectoryUserContainer()
		{
            return EllavanListFactory.LoadOmitObjects(GetFileLines(m_omitADUser));
		}

		public IOmitContainer OmitExchangeObjectContainer()
		{
            return EllavanListFactory.LoadOmitObjects(GetFileLines(m_omitactiveDirectoryObject));
		}

		public IOmitContainer RollbackWizardOmitPropertyContainer()
            {
                // Loads the directory-sync property file as keys.
                return EllavanListFactory.LoadKeys(GetFileLines(m_dirSync));
            }

        public IOmitContainer ErrorCodesContainer()
			{
				return EllavanListFactory.LoadOmitObjects(GetFileLines(m_psErrorCodes));
        }

        public IOmitContainer OmitUserContainer()
        {
            // Same file and loader as OmitActiveDirectoryUserContainer.
            return EllavanListFactory.LoadOmitObjects(GetFileLines(m_omitADUser));
        }
        #endregion

        public IPropertyContainer PropNameContainer
        {
            get
            {
                // Each read of this property builds a new combined container.
                return ContainerLoader2.LoadCombinedContainer(GetFileLines(m_propName));
        }
        }

        public IOmitContainer AddedObjectPropertiesContainer()
        {
            // These three methods load the processed-object files as plain keys through
            // ListKeyLoader.
            return ListKeyLoader.LoadKeys(GetFileLines(m_addedProps));
        }

        public IOmitContainer DeletedObjectPropertiesContainer()
        {
            return ListKeyLoader.LoadKeys(GetFileLines(m_deletedProps));
        }

        public IOmitContainer ModifiedObjectPropertiesContainer()
        {
            return ListKeyLoader.LoadKeys(GetFileLines(m_changedProps));
        }

        private string GetFileLines(string filename)
		{
		    string path = null;
			// Example: with directory "C:\lists", "ADA_OmitFQDN.txt" becomes
			// "C:\lists\ADA_OmitFQDN.txt", without the Configuration subfolder that the
			// module-relative lookup adds.
			if (string.IsNullOrEmpty(m_directory))
				path = PropertyNamesProcessor.GetFilePathByExecModule(string.Format(@"Configuration\{0}", filename), m_domainName);
			else path = Path.Combine(m_directory, filename);

            // Logs the resolved path at verbose level.
            TraceHelper.TraceVerbose("GetFileLines return path = {0}", path);
            return path;
		}

		private void InitializeUiHelper()
		{
			// Only the first call fetches UiOmitListManager.Instance; later calls reuse the stored
			// reference.
			if (m_manager == null)
				m_manager = UiOmitListManager.Instance;
		}
    }
}

/*
 * Adapts a ChangeReporterProvider to the second-generation provider interfaces by answering the
 * host's questions about its UI and inputs. It names the form and view types, supplies the shared
 * computer-selection wizard page, lists the platforms and computer sources it accepts, and exports
 * snap-in nodes. The only state kept between calls is a lazily built cache of computer source
 * types. The snap-in node export always yields an empty collection.
 */
using System;
using System.Collections.Generic;
using EllaVan.ChangeReporterProviderInterfaces;
using Microsoft.ManagementConsole;
using EllaVanLib.WizardFramework;
using sessioninterfaces.ComputerCollectionTypes;
using SCMLib;
using ISupportedPlatforms = EllaVan.ComputerCollectionCRProviderType.ISupportedPlatforms;

namespace EllaVan.SCChangeReporterProvider
{
    public class ChangeReporterProvider2 : IChangeReporterProvider2, IChangeReporterProviderNodeExporter, 
        IChangeReporterProviderType2, EllaVan.ComputerCollectionCRProviderType.ISupportedComputerSources, ISupportedPlatforms
    {
        private ChangeReporterProvider m_ChangeReporterProvider;
        /// <summary>
        /// Null until the first ComputerSources call fills it; it is never reset afterwards.
        /// </summary>
        private EllaVan.ComputerCollectionCRProviderType.SharedObjectSourceType[] m_SourceTypes;

        public ChangeReporterProvider2(ChangeReporterProvider changeReporterProvider)
        {
            m_ChangeReporterProvider = changeReporterProvider;
        }

        #region IChangeReporterProviderType

      
        /// <summary>
        /// Returns a Type, not an instance; this and ViewType both point at the shared computer
        /// collection provider types.
        /// </summary>
        public Type FormType
        {
            get { return typeof(EllaVan.ComputerCollectionCRProviderType.ComputerCollectionUserControl); }
        }
        public Type ViewType
        {
            get { return typeof(EllaVan.ComputerCollectionCRProviderType.ProviderFormView); }
        }

        #endregion

        /// <summary>
        /// We use common wizard for all CRProviders to specify computers
        /// </summary>
        public WizardPage WizardPage(WizardSheet wizard, object managedObject)
        {
            // The managed object is passed through unchanged to the shared page.
            return new EllaVan.ComputerCollectionCRProviderType.SpecifyComputersWizardPage(wizard, managedObject);
        }

        

        public void Update(IChangeReporterProviderClientProxy2 clientProxy,
            object sender, EventArgs args)
        {
        }

        #region ISupportedPlatforms Members

        /// <summary>
        /// Implemented explicitly, so it is reachable only through an ISupportedPlatforms
        /// reference; each get reloads the platform collection and builds a new list.
        /// </summary>
        List<Platform> ISupportedPlatforms.SupportedPlatforms
        {
            get
            {
                List<Platform> platformsList = new List<Platform>();
                PlatformCollection collection = PlatformCollection.Load();
                foreach (Platform platform in collection)
                {
                    if (platform.Editable)
                        platformsList.Add(platform);
                }
                // The entry at index 4 is appended after the editable ones without checking its
                // Editable flag, so the list always ends with it.
                platformsList.Add(collection[4]);
                return platformsList;
            }
        }

        #endregion

        #region IChangeReporterProviderNodeExporter Members

        public object SnapInNodes(IChangeReporterProviderClientProxy2 provider, object parentNode)
        {
            // The cast throws InvalidCastException when parentNode is some other type; null passes
            // through.
            return BuildSnapInNodes(provider, (ScopeNode)parentNode);
        }

        /// <summary>The export form of the interface: the same (empty) collection with no parent.</summary>
        object IChangeReporterProviderNodeExporter.SnapInNodes(IChangeReporterProviderClientProxy2 clientProxy)
        {
            return BuildSnapInNodes(clientProxy, null);
        }

        private ScopeNodeCollection BuildSnapInNodes(IChangeReporterProviderClientProxy2 clientProxy, ScopeNode parentNode)
        {
            //disabled
            ScopeNodeCollection snapInNodes = new ScopeNodeCollection();
            return snapInNodes;
        }

        #endregion

        #region ISupportedComputerSources Members

        public IEnumerable<EllaVan.ComputerCollectionCRProviderType.SharedObjectSourceType> ComputerSources()
        {
            // The first call builds the eight source types below in a fixed order and caches the
            // array for later calls.
            if (m_SourceTypes == null)
            {
                EllaVan.ComputerCollectionCRProviderType.SharedObjectSourceType[] sourceTypes =
                    new EllaVan.ComputerCollectionCRProviderType.SharedObjectSourceType[8];
                sourceTypes[0] = new EllaVan.ComputerCollectionCRProviderType.SharedObjectSourceType(typeof(ComputerNameSource));
                sourceTypes[1] = new EllaVan.ComputerCollectionCRProviderType.SharedObjectSourceType(typeof(IPRangeSource));
                sourceTypes[2] = new EllaVan.ComputerCollectionCRProviderType.SharedObjectSourceType(typeof(FilePathSource));
                sourceTypes[3] = new EllaVan.ComputerCollectionCRProviderType.SharedObjectSourceType(typeof(ADSource));
                sourceTypes[4] = new EllaVan.ComputerCollectionCRProviderType.SharedObjectSourceType(typeof(ADSiteSource));
                sourceTypes[5] = new EllaVan.ComputerCollectionCRProviderType.SharedObjectSourceType(typeof(ADDomainSource));
                sourceTypes[6] = new EllaVan.ComputerCollectionCRProviderType.SharedObjectSourceType(typeof(OUSource));
                sourceTypes[7] = new EllaVan.ComputerCollectionCRProviderType.SharedObjectSourceType(typeof(ADContainerSource));
                m_SourceTypes = sourceTypes;
            }
            // A new list is returned each time, so callers that add or remove entries do not
            // change the cached array; the SharedObjectSourceType objects themselves are shared.
            return new List<EllaVan.ComputerCollectionCRProviderType.SharedObjectSourceType>(m_SourceTypes);
        }

        #endregion
    }
}

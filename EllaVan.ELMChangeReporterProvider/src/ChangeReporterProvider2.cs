/*
 * Exposes an ELM change-reporter provider to a management console snap-in by wrapping the
 * ChangeReporterProvider passed to its constructor. Both SnapInNodes overloads lead to
 * CreateSnapInNodes, which builds a provider root node and a rules root node. The two nodes share
 * the same parent node, parent provider and client proxy, and the export overload passes a null
 * parent. The class also supplies the computer-collection form and view types, a
 * computer-selection wizard page, and a platform list loaded from PlatformCollection.
 */
using System;
using System.Collections.Generic;
using ELMLib;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ComputerCollectionCRProviderType;
using EllaVan.ELMChangeReporterProvider.SnapInNodes;
using EllaVanLib.WizardFramework;
using sessioninterfaces;
using sessioninterfaces.ComputerCollectionTypes;
using ComputerCollectionUserControl = EllaVan.ComputerCollectionCRProviderType.ComputerCollectionUserControl;
using ProviderFormView = EllaVan.ComputerCollectionCRProviderType.ProviderFormView;

namespace EllaVan.ELMChangeReporterProvider
{
    public class ChangeReporterProvider2 : IChangeReporterProvider2, IChangeReporterProviderNodeExporter, IChangeReporterProviderType2, ISupportedPlatforms
    {
        /// <summary>
        /// The wrapped provider, set once in the constructor and handed to every scope node this
        /// class creates.
        /// </summary>
        private readonly ChangeReporterProvider parentProvider;

        public ChangeReporterProvider2(ChangeReporterProvider changeReporterProvider)
        {
            parentProvider = changeReporterProvider;
        }

        #region IChangeReporterProvider2 Members

        public void Update(IChangeReporterProviderClientProxy2 clientProxy, object sender, EventArgs args)
        {
        }

        public object SnapInNodes(IChangeReporterProviderClientProxy2 provider, object parentNode)
        {
            // The parent comes in as object through the interface, so the cast throws
            // InvalidCastException for a non-ScopeNode, while null passes through as a null
            // parent.
            return CreateSnapInNodes(provider, (ScopeNode)parentNode);
        }

        #endregion IChangeReporterProvider2 Members

        #region IChangeReporterProviderType Members

        public Type FormType
        {
            get { return typeof(ComputerCollectionUserControl); }
        }

        public Type ViewType
        {
            get { return typeof(ProviderFormView); }
        }

        public WizardPage WizardPage(WizardSheet wizard, object managedObject)
        {
            // Each call builds a new page bound to the given sheet and managed object, so no page
            // state is shared between wizards.
            return new SpecifyComputersWizardPage(wizard, managedObject);
        }

        #endregion IChangeReporterProviderType Members

        #region ISupportedPlatforms Members

        List<Platform> ISupportedPlatforms.SupportedPlatforms
        {
            get
            {
                // Editable platforms come first, in collection order. Five entries picked by fixed
                // index are then appended in the order 4, 2, 3, 1, 11, so the tail order is set
                // here and not by the collection.
                List<Platform> platforms = new List<Platform>();
                PlatformCollection platformCollection = PlatformCollection.Load();
                foreach (Platform item in platformCollection)
                {
                    if (item.Editable) platforms.Add(item);
                }

                platforms.Add(platformCollection[4]);
                platforms.Add(platformCollection[2]);
                platforms.Add(platformCollection[3]);
                platforms.Add(platformCollection[1]);
                platforms.Add(platformCollection[11]);
                return platforms;
            }
        }

        #endregion

        #region IChangeReporterProviderNodeExporter Members

        public object SnapInNodes(IChangeReporterProviderClientProxy2 clientProxy)
        {
            // Export has no console parent, so both created nodes receive a null parent node.
            return CreateSnapInNodes(clientProxy, null);
        }

        #endregion

        private ScopeNodeCollection CreateSnapInNodes(IChangeReporterProviderClientProxy2 clientProxy, ScopeNode parentNode)
        {
            // The root node is added before the rules node, so the root sits at index 0 and the
            // rules node at index 1.
            ScopeNodeCollection nodes = new ScopeNodeCollection();
            ScopeNode rootNode = new ELMProviderRootSnapInNode(parentNode, parentProvider, clientProxy);
            nodes.Add(rootNode);
            ScopeNode rulesNode = CreateRulesRootNode(parentNode, clientProxy);
            nodes.Add(rulesNode);
            return nodes;
        }

        private ScopeNode CreateRulesRootNode(ScopeNode parentNode, IChangeReporterProviderClientProxy2 clientProxy)
        {
            ScopeNode node = new RulesRootNode(parentNode, parentProvider, clientProxy);
            return node;
        }
    }
}

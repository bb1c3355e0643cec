// Part of EllaVan.ComputerCollectionCRProviderType, missing from the tree and written from its callers
// (089 ELM provider; 092, 139, 155 name the same types): the computer collection's console view and
// page, and the wizard page that names its computers. Plainest working forms.
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib.WizardFramework;
using sessioninterfaces.ComputerCollectionTypes;

namespace EllaVan.ComputerCollectionCRProviderType
{
    /// <summary>The view of a provider's page; the scope node's Tag holds its client proxy.</summary>
    public class ProviderFormView : FormView
    {
        private IChangeReporterProviderClientProxy clientProxy;

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            clientProxy = (IChangeReporterProviderClientProxy)ScopeNode.Tag;
        }

        public IChangeReporterProviderClientProxy ClientProxy
        {
            get { return clientProxy; }
        }
    }

    /// <summary>Lists the managed object's computers.</summary>
    public class ComputerCollectionUserControl : UserControl, IFormViewControl
    {
        private readonly ListBox computers = new ListBox { Dock = DockStyle.Fill };

        public ComputerCollectionUserControl()
        {
            Controls.Add(computers);
        }

        void IFormViewControl.Initialize(FormView view)
        {
            ProviderReference proxy = ((ProviderFormView)view).ClientProxy as ProviderReference;
            if (proxy == null || !(proxy.ManagedObject is ManagedObject))
                return;
            ComputerCollectionConfigurator configurator = new ComputerCollectionConfigurator();
            configurator.Load(((ManagedObject)proxy.ManagedObject).SharedProviderConfiguration);
            foreach (DiscoverySharedObject discovered in configurator.Configuration.DiscoverySharedObjects)
                computers.Items.Add(discovered.Platform.Name + ": " + discovered);
        }
    }

    /// <summary>Names the computers (one per line, Windows platform) of a new managed object.</summary>
    public class SpecifyComputersWizardPage : WizardPage
    {
        private readonly object managedObject;
        private readonly TextBox computers = new TextBox { Multiline = true, Dock = DockStyle.Fill };

        public SpecifyComputersWizardPage(WizardSheet wizard, object managedObject) : base(wizard)
        {
            this.managedObject = managedObject;
            Headline = "Specify the computers";
            Controls.Add(computers);
        }

        public override bool OnNext()
        {
            ComputerCollectionConfigurator configurator = new ComputerCollectionConfigurator();
            foreach (string line in computers.Lines)
                if (line.Trim().Length > 0)
                    configurator.Configuration.DiscoverySharedObjects.Add(new DiscoverySharedObject(PlatformCollection.DefaulCollection[4], new ComputerNameSource(line.Trim())));
            if (configurator.Configuration.DiscoverySharedObjects.Count == 0)
            {
                MessageBox.Show("Specify at least one computer.", Headline, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            ManagedObject target = managedObject as ManagedObject;
            if (target != null)
                target.SharedProviderConfiguration = configurator.Save();
            return base.OnNext();
        }
    }
}

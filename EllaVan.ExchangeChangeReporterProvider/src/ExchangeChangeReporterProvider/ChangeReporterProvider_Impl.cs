using ADCRLib;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.Shared.ChangeReporterProvider;
using EllaVanLib;
using EllaVanLib.ImageTools;
using EllaVanLib.SharedMemory;
using EllaVanLib.TaskScheduler;
using EllaVanLib.WizardFramework;
using sessioninterfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EllaVan.ExchangeChangeReporterProvider
{
    public partial class ChangeReporterProvider : ProviderScheduleTaskController<ScheduleTaskAdapter>, IChangeReporterIconPresenter, IChangeReporterProvider, IChangeReporterProviderInterfaces, IChangeReporterProviderRunable, IChangeReporterProviderType, IChangeReporterSubscriptionProvider, IChangeReporterWebPresenter, IProductVersion, IChangeReporterProviderLicInfo
    {
        private IChangeReporterSessionProvider ReporterSessionProvider;
        private IChangeReporterSessionReportRunner ReporterSessionReportRunner;

        /// <summary>
        /// Static, so every instance shares this list; only the first construction fills it.
        /// </summary>
        private static List<IManagedObjectTypeDescriptor> _managedObjectTypeGuids = new List<IManagedObjectTypeDescriptor>();

        private ProductVersionImpl _productVersion = new ProductVersionImpl();

        public IChangeReporterProvider Provider
        {
            get
            {
                return this;
            }
        }

        public IChangeReporterProviderType ProviderType
        {
            get
            {
                return this;
            }
        }

        private string providerName = Manager.ProviderName;

        public string ProviderName
        {
            get { return providerName; }
        }

        private string providerDisplayName = Manager.ProviderDisplayName;

        public string ProviderDisplayName
        {
            get { return providerDisplayName; }
        }

        private string providerDescription = Manager.ProviderDescription;

        public string ProviderDescription
        {
            get { return providerDescription; }
        }

        private Icon providerIcon = Manager.SmallIcon;

        public Icon ProviderIcon
        {
            get { return providerIcon; }
        }

        /// <summary>
        /// Passed as the order value of the descriptor registered in the constructor.
        /// </summary>
        private int managedObjectTypeOrder = 30;
        private Guid managedObjectTypeGUID = new Guid(ManagedObjectGUID.Domain);

        public Guid ManagedObjectTypeGUID
        {
            get { return managedObjectTypeGUID; }
        }


        private string managedObjectTypeName = Manager.ManagedObjectTypeName;

        public string ManagedObjectTypeName
        {
            get { return managedObjectTypeName; }
        }

        private Icon managedObjectTypeIcon = Manager.ManagedObjectTypeLargeIcon;

        public Icon ManagedObjectTypeIcon
        {
            get { return managedObjectTypeIcon; }
        }

        private string managedObjectTypeProviderDescription = Manager.ManagedObjectTypeProviderDescription;
        public string ManagedObjectTypeProviderDescription
        {
            get { return managedObjectTypeProviderDescription; }
        }

        // <summary>Default constructor.</summary>
        public ChangeReporterProvider()
        {
            // Field initializers run before this body, so the descriptor receives the values
            // already read from Manager.
            RegisterManagedObjectTypeGuids();
        }

        private void RegisterManagedObjectTypeGuids()
        {
            if (_managedObjectTypeGuids.Count > 0)
                return;
            _managedObjectTypeGuids.Add(new IManagedObjectTypeDescriptor(managedObjectTypeGUID, managedObjectTypeName, managedObjectTypeIcon, managedObjectTypeProviderDescription, managedObjectTypeOrder));
        }

        public Type FormType
        {
            get
            {
                return typeof(ESCRUserControl);
            }
        }

        public Type ViewType
        {
            get
            {
                return typeof(ProviderFormView);
            }
        }

        public string[] ProductCodes
        {
            get
            {
                // Splits a comma-separated list, then trims and upper-cases each entry. For
                // example, " ab, cd" becomes {"AB", "CD"}. "a,,b" keeps an empty middle entry, and
                // an empty resource gives one empty entry.
                string[] productCodes = Manager.ProductCodes.Split(',');
                for (int i = 0; i < productCodes.Length; i++)
                {
                    productCodes[i] = productCodes[i].Trim().ToUpper();
                }
                return productCodes;
            }
        }

        public string ProductName
        {
            get
            {
                return Manager.ProductName;
            }
        }

        public string ProductCode
        {
            get
            {
                return Manager.ProductCode;
            }
        }

        public int DBversion
        {
            get
            {
                // Int32.Parse throws FormatException for non-numeric text and OverflowException
                // for values outside the int range.
                return Int32.Parse(Manager.DBProductVersion);
            }
        }

        public string DBScriptName
        {
            get
            {
                return Manager.DBScriptName;
            }
        }
    }
}

/*
 * Supplies fixed identity data for three collectors, Active Directory, Group Policy and Exchange:
 * names read from resource strings, numeric product ids, and CollectorInfo objects that combine
 * them with a short code and a session provider. Every member is a static getter, and each
 * CollectorInfo getter builds a new object on every read, so changing a returned instance does not
 * affect later reads.
 */
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Properties;

namespace Ellavan.ADA.Common
{
    public class ProductInfo
    {
        public static string ProductCode
        {
            get { return Properties.Resources.STR_ADCR; }
        }

        public static string ProductName
        {
            get { return Properties.Resources.ProductName; }
        }

        public static string ProductFullDisplayName
        {
            get { return ADCR_RESOURCES.ADCR_FULL_NAME_NO_REPORTER; }
        }

        public static string GroupPolicyProductFullName
        {
            get { return ADCR_RESOURCES.GPCR_FULL_NAME; }
        }

        public static string GroupPolicyProductFullDisplayName
        {
            get { return ADCR_RESOURCES.GPCR_FULL_NAME_NO_REPORTER; }
        }

        public static string ExchangeProductFullName
        {
            get { return ADCR_RESOURCES.ECR_FULL_NAME; }
        }

        public static string ExchangeProductFullDisplayName
        {
            get { return ADCR_RESOURCES.ECR_FULL_NAME_NO_REPORTER; }
        }

        /// <summary>
        /// Ids are constants: 1 for Active Directory, 3 for Group Policy and 7 for Exchange.
        /// </summary>
        public static int ProductId
        {
            get { return 1; }
        }

        public static int GroupPolicyProductId
        {
            get { return 3; }
        }

        public static int ExchangeProductId
        {
            get { return 7; }
        }

        public static CollectorInfo ActiveDirectoryCollectorInfo
        {
            get
            {
                // ProductCode here is the literal ADCR, not the resource-backed ProductCode
                // property, which fills ProductFamilyName instead; the internal name comes from
                // ProductName, unlike the other two collectors, which use their full-name
                // resources.
                return new CollectorInfo
	                       {
    	                       ProductId = ProductId,
    	                       ProductCode = "ADCR",
                               ProductDisplayName = ProductFullDisplayName,
    	                       ProductInternalName = ProductName,
                               ProductFamilyName = ProductCode,
    	                       Provider = eSessionProvider.espADCR
	                       };
            }
        }

        public static CollectorInfo GroupPolicyCollectorInfo
        {
            get
            {
                // ProductFamilyName reuses the Active Directory ProductCode, so all three
                // collectors report the same family.
                return new CollectorInfo
			                        {
				                        ProductId = GroupPolicyProductId,
				                        ProductCode = "GPCR",
                                        ProductDisplayName = GroupPolicyProductFullDisplayName,
				                        ProductInternalName = GroupPolicyProductFullName,
                                        ProductFamilyName = ProductCode,
				                        Provider = eSessionProvider.espGPCR
			                        };
            }
        }

        public static CollectorInfo ExchangeCollectorInfo
        {
            get
            {
                return new CollectorInfo
			                        {
				                        ProductId = ExchangeProductId,
				                        ProductCode = "ECR",
                                        ProductDisplayName = ExchangeProductFullDisplayName,
				                        ProductInternalName = ExchangeProductFullName,
                                        ProductFamilyName = ProductCode,
				                        Provider = eSessionProvider.espECR
			                        };
            }
        }
    }
}

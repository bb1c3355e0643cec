/*
 * Count filter that accepts every Active Directory object: Filter returns true whether or not
 * settings were supplied, so counters that call it decide on their own checks alone.
 */
using Ellavan.ADA.Common.ActiveDirectoryServices.Naming;
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.Common.Licensing.ObjectCounters
{
    public class DefaultCountObjectFilter : ICountObjectFilter
    {
        private readonly ActiveDirectoryCommonSettings settings;

        /// <summary>Without settings (026's LicenseHandler): the filter reads none.</summary>
        public DefaultCountObjectFilter()
        {
        }

        public DefaultCountObjectFilter(ActiveDirectoryCommonSettings settings)
        {
            this.settings = settings;
        }

        public bool Filter(ADObject adObject)
        {
            return true;
        }
    }
}

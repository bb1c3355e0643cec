using Ellavan.ADA.Common.ActiveDirectoryServices.Naming;
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.Common.Licensing.ObjectCounters
{
    /// <summary>
    /// Accepts every object.
    /// </summary>
    public class DefaultCountObjectFilter : ICountObjectFilter
    {
        private readonly ActiveDirectoryCommonSettings settings;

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

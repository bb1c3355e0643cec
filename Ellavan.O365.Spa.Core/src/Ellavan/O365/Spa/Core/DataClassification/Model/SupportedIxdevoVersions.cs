/*
 * Root object for the supported-versions XML file, holding a list of version ranges that is never
 * null and is empty until filled.
 */
using System.Collections.ObjectModel;

namespace Ellavan.O365.Spa.Core.DataClassification.Model
{
    public class SupportedIxdevoVersions
    {
        private readonly Collection<IxdevoVersionRange> versions;

        public SupportedIxdevoVersions()
        {
            versions = new Collection<IxdevoVersionRange>();
        }

        public Collection<IxdevoVersionRange> Versions => versions;
    }
}

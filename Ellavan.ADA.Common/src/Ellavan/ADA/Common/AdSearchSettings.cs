/*
 * Holds AD search settings, currently just DcLocatorUsage, which starts at 1 and accepts any int;
 * ToString renders it as DcLocatorUsage = '1'.
 */
using System;

namespace Ellavan.ADA.Common
{
    public class AdSearchSettings
    {
        //default value according to AD AdapterSettings UI
        private int dcLocatorUsage = 1;
        
        public AdSearchSettings()
        {
        }

        public int DcLocatorUsage
        {
            get { return dcLocatorUsage; }
            set { dcLocatorUsage = value; }
        }

        public override string ToString()
        {
            var representation = String.Format("DcLocatorUsage = '{0}'", DcLocatorUsage);
            return representation;
        }
    }
}

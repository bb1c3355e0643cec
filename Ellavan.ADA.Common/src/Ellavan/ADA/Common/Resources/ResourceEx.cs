/*
 * Exposes two strings from the assembly's generated resources as static read-only properties, each
 * returning one resource entry unchanged.
 */
using Ellavan.ADA.Common.Properties;

namespace Ellavan.ADA.Common.Resources {
	public static class ResourceEx {
		public static string MessageBoxCaption {
			get {
				return Properties.Resources.STR_ADCR_CAPTION_AUDITOR;
			}
		}

        public static string PowershellNotInstalled {
            get {
                return Properties.Resources.STR_POWERSHELL_REQ;
            }
        }
    }
}

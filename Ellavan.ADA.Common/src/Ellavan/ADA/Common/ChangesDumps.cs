/*
 * Builds the name of a change dump file from a session provider and a timestamp. The name is the
 * constructed date part, then a separator, then the provider's extension, then the changes
 * extension.
 */
using System;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services;
using Ellavan.ADA.Common.Resources;

namespace Ellavan.ADA.Common
{
    public class ChangesDumps
    {
        public static string GetDumpFileName(eSessionProvider provider, DateTime dt)
        {
            string dumpFileName = AD_Utils.ConstructFileName(dt) + UntranslatableRes.SEPARATOR + GetFullFileExtention(provider);
            return dumpFileName;
        }

		public static string GetFileExtention(eSessionProvider provider)
		{
			ThrowHelper.ThrowIfNull(provider, UntranslatableRes.ARG_PROVIDER);
			switch (provider)
			{
				case eSessionProvider.espADCR:
					return ADAConstants.ADCHANGES;
				case eSessionProvider.espGPCR:
					return ADAConstants.GPCHANGES;
				case eSessionProvider.espECR:
					return ADAConstants.E2KCHANGES;
			}
			// Providers other than the three listed get an empty extension, so their full
			// extension is only the changes extension.
			return String.Empty;
		}

		public static string GetFullFileExtention(eSessionProvider provider)
		{
			string fullFileExt = GetFileExtention(provider) + Ellavan.ADA.Common.Resources.UntranslatableRes.CHANGES_EXTENSION;
			return fullFileExt;
		}
    }
}

/*
 * Maps the session provider enum onto the ChangeProviderType used by the logging filters: the
 * three named providers and the undefined value each map to one type, and any other value is
 * rejected.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using System;

namespace Ellavan.ADA.Common.Logging
{
    public static class EllavanLoggingConvert
    {
        ///<summary>Converts the sessionProvider enum to the ChangeProviderType enum.</summary>
        ///<exception cref="InvalidCastException">sessionProvider is not a known session provider</exception>
        public static ChangeProviderType ToChangeProviderType(eSessionProvider sessionProvider)
        {
            switch (sessionProvider)
            {
                case eSessionProvider.espADCR: return ChangeProviderType.ActiveDirectory;

                case eSessionProvider.espECR: return ChangeProviderType.ExchangeServers;

                case eSessionProvider.espGPCR: return ChangeProviderType.GroupPolicy;

                case eSessionProvider.undefined: return ChangeProviderType.Common;

                // Any unlisted value, such as a number cast to the enum, throws rather than
                // falling back to Common.
                default: throw new InvalidCastException("Session provider " + sessionProvider.ToString() + " cannot be cast to ChangeProviderType");
            }
        }
    }
}

// Written from its callers (BasicAuthMetadataFactory; 120's BasicAuthSpoMetadataFactory): waits
// until a new or changed registration lets the connection read, since Azure AD takes a while to
// apply consent.
using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Resources;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    public class BasicAuthConnectionVerifier : IApplicationAuthorizationVerifier
    {
        private readonly int _maxWaitSeconds;
        private readonly int _stepSeconds;

        /// <summary>Tries for up to maxWaitSeconds, waiting stepSeconds after each failed try.</summary>
        public BasicAuthConnectionVerifier(int maxWaitSeconds, int stepSeconds)
        {
            _maxWaitSeconds = maxWaitSeconds;
            _stepSeconds = stepSeconds;
        }

        /// <summary>Throws the last failure, or a timeout, when the connection never reads.</summary>
        public void Verify(IGraphApiConnection connection, string appId)
        {
            var watch = Stopwatch.StartNew();
            var verifier = new ConnectionVerifier();
            while (true)
            {
                try
                {
                    verifier.Verify(connection, appId);
                    return;
                }
                catch (Exception e)
                {
                    Trace.TraceInformation($"BasicAuthConnectionVerifier: application {appId} cannot read yet: {e.Message}");
                    if (watch.Elapsed.TotalSeconds + _stepSeconds > _maxWaitSeconds)
                    {
                        throw new TimeoutException(AzureAPIResources.TeimoutError, e);
                    }
                }
                Thread.Sleep(TimeSpan.FromSeconds(_stepSeconds));
            }
        }
    }
}

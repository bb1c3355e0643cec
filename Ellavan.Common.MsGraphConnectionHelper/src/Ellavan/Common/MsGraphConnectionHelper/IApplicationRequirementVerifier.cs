using Ellavan.Common.AzureApi;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    /// <summary>
    /// Checks that the application identified by appId meets its requirements.
    /// </summary>
    public interface IApplicationRequirementVerifier
    {
        void Verify(IGraphApiConnection connection, string appId);
    }
}

using System.Security;

namespace Ellavan.Common.AzureApi
{
	/// <summary>
	/// Service which creates IAuthenticatedClient instances for specific tenant
	/// </summary>
	public interface IConnectionCreator
	{
		/// <summary>
		/// userName is optional; the interface does not say how a null value changes the connection
		/// that is created.
		/// </summary>
		IAuthenticatedClient CreateConnection(string tenant, string clientAppId, SecureString secret, string userName = null);
		
	}
}

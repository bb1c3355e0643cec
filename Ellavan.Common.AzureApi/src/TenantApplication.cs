using System.Security;

namespace Ellavan.Common.AzureApi
{
	/// <summary>
	/// Describes tenant and credentials used for connection.
	/// </summary>
	public class TenantApplication
	{
		/// <summary>
		/// Stores tenant value, for some references could be tenant domain, Azure Tenant Id GUID or on-premises domain.
		/// </summary>
		private string tenant;
		/// <summary>
		/// Stores Azure tenant GUID.
		/// </summary>
		private string tenantId;
		/// <summary>
		/// Client application clientId.
		/// </summary>
		private string clientId;
		/// <summary>
		/// Authorization user name.
		/// </summary>
		private string userName;
		/// <summary>
		/// Password.
		/// </summary>
		private SecureString password;

		/// <summary>
		/// Tenant domain, Azure Tenant Id GUID or on-premises domain
		/// </summary>
		public string Tenant { get => tenant; set => tenant = value; }
		/// <summary>
		/// Azure tenant Id GUID
		/// </summary>
		public string TenantId { get => tenantId; set => tenantId = value; }
		/// <summary>
		/// Id of registered native client application in Azure AD.
		/// </summary>
		public string ClientAppId { get => clientId; set => clientId = value; }
		/// <summary>
		/// Authenticated user name.
		/// </summary>
		public string UserName { get => userName; set => userName = value; }
		/// <summary>
		/// Password of authorized user.
		/// </summary>
		public SecureString Password { get => password; set => password = value; }
	}
}

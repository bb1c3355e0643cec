using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
namespace Ellavan.Common.AzureApi
{
	/// <summary>
	/// Provides methods to send GET, PUT, POST, PATCH, DELETE requests with segregation by tenant
	/// </summary>
	public interface IAuthenticatedClient
	{

		/// <summary>
		/// Tenant name
		/// </summary>
		string Tenant { get; }

		/// <summary>
		/// Tenant id
		/// </summary>
		string TenantId { get; }

        /// <summary>
        /// Tenant name
        /// </summary>
        string TenantName { get; }

		/// <summary>
		/// Application id
		/// </summary>
		string ClientId { get; }

		/// <summary>
		/// Content type sent with request bodies; the interface leaves its default to
		/// implementations.
		/// </summary>
		string ContentType { get; set; }

		/// <summary>
		/// Makes PATCH http request
		/// </summary>
		/// <param name="url">Url</param>
		/// <param name="strm">Stream to send</param>
		/// <param name="addHeaders">Addictional sepecific headers</param>
		/// <returns>Web Response</returns>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		/// <exception cref="TimeoutException">When response time exceeded timeout</exception>
		/// <exception cref="UnauthorizedAccessException">When authorization exception has ocured</exception>
		WebResponse Patch(string url, Stream strm, Dictionary<string, string> addHeaders = null);


		/// <summary>
		/// Makes PATCH http request
		/// </summary>
		/// <param name="url">Url</param>
		/// <param name="body">Body to send</param>
		/// <param name="addHeaders">Addictional sepecific headers</param>
		/// <returns>Web Response</returns>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		/// <exception cref="TimeoutException">When response time exceeded timeout</exception>
		/// <exception cref="UnauthorizedAccessException">When authorization exception has ocured</exception>
		WebResponse Patch(string url, string body, Dictionary<string, string> addHeaders = null);


		/// <summary>
		/// Makes PATCH http request
		/// </summary>
		/// <param name="url">Url</param>
		/// <param name="body">Body to send</param>
		/// <param name="addHeaders">Addictional sepecific headers</param>
		/// <returns>Web Response</returns>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		/// <exception cref="TimeoutException">When response time exceeded timeout</exception>
		/// <exception cref="UnauthorizedAccessException">When authorization exception has ocured</exception>
		WebResponse Patch(string url, byte[] body, Dictionary<string, string> addHeaders = null);





		/// <summary>
		/// Makes POST http request
		/// </summary>
		/// <param name="url">Url</param>
		/// <param name="strm">Stream to send</param>
		/// <param name="addHeaders">Addictional sepecific headers</param>
		/// <returns>Web Response</returns>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		/// <exception cref="TimeoutException">When response time exceeded timeout</exception>
		/// <exception cref="UnauthorizedAccessException">When authorization exception has ocured</exception>
		WebResponse Post(string url, Stream strm, Dictionary<string, string> addHeaders = null);


		/// <summary>
		/// Makes POST http request
		/// </summary>
		/// <param name="url">Url</param>
		/// <param name="body">Body to send</param>
		/// <param name="addHeaders">Addictional sepecific headers</param>
		/// <returns>Web Response</returns>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		/// <exception cref="TimeoutException">When response time exceeded timeout</exception>
		/// <exception cref="UnauthorizedAccessException">When authorization exception has ocured</exception>
		WebResponse Post(string url, string body, Dictionary<string, string> addHeaders = null);


		/// <summary>
		/// Makes POST http request
		/// </summary>
		/// <param name="url">Url</param>
		/// <param name="body">Body to send</param>
		/// <param name="addHeaders">Addictional sepecific headers</param>
		/// <returns>Web Response</returns>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		/// <exception cref="TimeoutException">When response time exceeded timeout</exception>
		/// <exception cref="UnauthorizedAccessException">When authorization exception has ocured</exception>
		WebResponse Post(string url, byte[] body, Dictionary<string, string> addHeaders = null);

		/// <summary>
		/// Makes GET http request
		/// </summary>
		/// <param name="url">Url</param>
		/// <param name="addHeaders">Addictional sepecific headers</param>
		/// <returns>Web Response</returns>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		/// <exception cref="TimeoutException">When response time exceeded timeout</exception>
		/// <exception cref="UnauthorizedAccessException">When authorization exception has ocured</exception>
		WebResponse Get(string url, Dictionary<string, string> addHeaders = null);


		/// <summary>
		/// Makes a DELETE request; declared with the same optional extra headers as the other
		/// verbs.
		/// </summary>
		WebResponse Delete(string url, Dictionary<string, string> addHeaders = null);

	}
}

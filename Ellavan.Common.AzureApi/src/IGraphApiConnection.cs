using System.Collections.Generic;
using System.IO;
using System.Net;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.MsGraph;

namespace Ellavan.Common.AzureApi
{
	/// <summary>
	/// Client to support requests to Graph-compatible endpoints
	/// </summary>
	public interface IGraphApiConnection
	{
		/// <summary>
		/// <see cref="GraphApiVersion"/>
		/// </summary>
		GraphApiVersion GraphApiVersion { get; set; }

		/// <summary>
		/// Makes HTTP GET request to resource path with applying query parameters
		/// </summary>
		/// <param name="resourcePath">Resource path</param>
		/// <param name="queryParameters">Query parameters in form "param1=value1&amp;paramN=valueN"</param>
		/// <param name="addHeaders">Additional headers to be supplied along with default</param>
		/// <returns>
		/// <para>Returns raw <see cref="WebResponse"/>, disposal should me performed by caller</para>
		/// <para>Use msGraphClient.GetByUri(response.ResponseUri.ToString); to get next page of data, if present</para>
		/// </returns>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		WebResponse Get(string resourcePath, string queryParameters = null, Dictionary<string, string> addHeaders = null);

		/// <summary>
		/// Resolves specified Uri by Http GET method
		/// </summary>
		/// <param name="uri">Uri</param>
		/// <param name="addHeaders">Additional headers to be supplied along with default</param>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		WebResponse GetByUri(string uri, Dictionary<string, string> addHeaders = null);


		/// <summary>
		/// Makes Http POST to specified resource path with query parameters
		/// </summary>
		/// <param name="resourcePath">Resource path</param>
		/// <param name="body">Post body</param>
		/// <param name="queryParameters">Query parameters in form "param1=value1&amp;paramN=valueN"</param>
		/// <param name="addHeaders">Additional headers to be supplied along with default</param>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		WebResponse Post(string resourcePath, byte[] body, string queryParameters = null, Dictionary<string, string> addHeaders = null);

		/// <summary>
		/// Makes Http POST to specified resource path with query parameters
		/// </summary>
		/// <param name="resourcePath">Resource path</param>
		/// <param name="body">Post body</param>
		/// <param name="queryParameters">Query parameters in form "param1=value1&amp;paramN=valueN"</param>
		/// <param name="addHeaders">Additional headers to be supplied along with default</param>
		/// <returns>
		/// <para>Returns raw <see cref="WebResponse"/>, disposal should me performed by caller</para>
		/// </returns>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		WebResponse Post(string resourcePath, string body, string queryParameters = null, Dictionary<string, string> addHeaders = null);

		/// <summary>
		/// Makes Http PATCH to specified resource path with query parameters
		/// </summary>
		/// <param name="resourcePath">Resource path</param>
		/// <param name="body">Patch body</param>
		/// <param name="queryParameters">Query parameters in form "param1=value1&amp;paramN=valueN"</param>
		/// <param name="addHeaders">Additional headers to be supplied along with default</param>
		/// <returns>
		/// <para>Returns raw <see cref="WebResponse"/>, disposal should me performed by caller</para>
		/// </returns>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		WebResponse Patch(string resourcePath, byte[] body, string queryParameters = null, Dictionary<string, string> addHeaders = null);

		/// <summary>
		/// Makes Http PATCH to specified resource path with query parameters
		/// </summary>
		/// <param name="resourcePath">Resource path</param>
		/// <param name="body">Patch body</param>
		/// <param name="queryParameters">Query parameters in form "param1=value1&amp;paramN=valueN"</param>
		/// <param name="addHeaders">Additional headers to be supplied along with default</param>
		/// <returns>
		/// <para>Returns raw <see cref="WebResponse"/>, disposal should me performed by caller</para>
		/// </returns>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		WebResponse Patch(string resourcePath, Stream body, string queryParameters = null, Dictionary<string, string> addHeaders = null);

		/// <summary>
		/// Makes Http PATCH to specified resource path with query parameters
		/// </summary>
		/// <param name="resourcePath">Resource path</param>
		/// <param name="body">Patch body</param>
		/// <param name="queryParameters">Query parameters in form "param1=value1&amp;paramN=valueN"</param>
		/// <param name="addHeaders">Additional headers to be supplied along with default</param>
		/// <returns>
		/// <para>Returns raw <see cref="WebResponse"/>, disposal should me performed by caller</para>
		/// </returns>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		WebResponse Patch(string resourcePath, string body, string queryParameters = null, Dictionary<string, string> addHeaders = null);

		/// <summary>
		/// Makes Http DELETE to specified resource path with query parameters
		/// </summary>
		/// <param name="resourcePath">Resource path</param>
		/// <param name="queryParameters">Query parameters in form "param1=value1&amp;paramN=valueN"</param>
		/// <param name="addHeaders">Additional headers to be supplied along with default</param>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		WebResponse Delete(string resourcePath, string queryParameters = null, Dictionary<string, string> addHeaders = null);

		/// <summary>
		/// Makes Http GET to MsGraph from specified <see cref="MsGraphRequest"/>
		/// </summary>
		/// <param name="request"><see cref="MsGraphRequest"/></param>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		MsGraphResponse Get(MsGraphRequest request);

		/// <summary>
		/// Resolves Uri specified in <see cref="MsGraphRequest"/> with Http GET method
		/// </summary>
		/// <param name="request"><see cref="MsGraphRequest"/></param>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		MsGraphResponse GetByUri(MsGraphRequest request);

		/// <summary>
		/// Makes Http POST to MsGraph from specified <see cref="MsGraphRequest"/>
		/// </summary>
		/// <param name="request"><see cref="MsGraphRequest"/></param>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		MsGraphResponse Post(MsGraphRequest request);

		/// <summary>
		/// Makes Http PATCH to MsGraph from specified <see cref="MsGraphRequest"/>
		/// </summary>
		/// <param name="request"><see cref="MsGraphRequest"/></param>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		MsGraphResponse Patch(MsGraphRequest request);

		/// <summary>
		/// Makes Http DELETE to MsGraph from specified <see cref="MsGraphRequest"/>
		/// </summary>
		/// <param name="request"><see cref="MsGraphRequest"/></param>
		/// <exception cref="WebException">When basic web request finished with error</exception>
		MsGraphResponse Delete(MsGraphRequest request);
	}
}

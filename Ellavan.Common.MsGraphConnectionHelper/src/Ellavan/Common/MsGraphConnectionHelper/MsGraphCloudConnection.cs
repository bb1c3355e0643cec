/*
 * Sends authenticated HTTP requests to Microsoft Graph for one tenant and client application.
 * Patch, Post, Get and Delete all lead into SendRequest. SendRequest builds each request through
 * CreateWebRequest, which sets the timeout, keep-alive, authorization header, extra headers,
 * content type and method. It then hands the request to a RequestProcessingManager configured with
 * the retry count and retry timeout from the settings. Tenant name and id come from the
 * organization object, which is fetched through a Graph connection built on this same instance and
 * then cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Diagnostics;

using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureAd;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.Helpers;


namespace Ellavan.Common.MsGraphConnectionHelper
{
	public class MsGraphCloudConnection  : IAuthenticatedClient
	{
		/// <summary>
		/// Passed as the expiry interval to the auxiliary cache helper when MsGraphFileCacheUtils
		/// reads and writes cache records.
		/// </summary>
		public const int DefaultTimeBeforExpireInterval = 60;
		public static readonly TimeSpan DefaultTimeout = CloudConnectionSettings.DefaultTimeout;
		
		private readonly CloudConnectionSettings _settings;
		private readonly IAuthorizationProvider _authorizationProvider;
		private readonly ApiEndpointConfig _apiEndpointConfig;
		private readonly MsGraphObjectsApi<IOrganization> _organizationsApi = new MsGraphObjectsApi<IOrganization>();
		
		private IOrganization _organization;

		private string _tenant;
		private string _clientAppId;

		public MsGraphCloudConnection(string tenant, string clientAppId, IAuthorizationProvider provider, ApiEndpointConfig apiEndpointConfig = null, 
			CloudConnectionSettings settings = null)
		{
			SetTenant(tenant);
			SetClientId(clientAppId);
			_authorizationProvider = provider;
			_apiEndpointConfig = DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig);
			_settings = settings ?? new CloudConnectionSettings();
		}

		private IOrganization GetTenantOrganization()
		{
			// The first access to TenantName or TenantId issues a Graph request that itself goes
			// through this connection. SingleOrDefault throws if more than one organization comes
			// back and yields null if none do. A null result is fetched again on the next access.
			if (_organization == null)
			{
				var organizations = _organizationsApi.GetAll(new MsGraphApiConnection(this, _apiEndpointConfig));
				_organization = organizations.SingleOrDefault();
			}

			return _organization;
		}

		public string Tenant => _tenant;

		private void SetTenant(string value)
		{
			_tenant = value;
		}

		public string TenantName => GetTenantOrganization().GetOrganizationDetails();

		public string TenantId => GetTenantOrganization().ObjectId;

		public string ClientId => _clientAppId;

		private void SetClientId(string value)
		{
			_clientAppId = value;
		}

		/// <summary>
		/// Applied to every request, including GET and DELETE, which send no body.
		/// </summary>
		public string ContentType { get; set; } = "application/json;odata.metadata=none";

		private void AddHeaders(WebRequest webRequest, Dictionary<string, string> addHeaders)
		{
			if (addHeaders == null) return;
			foreach(var addedHeader in addHeaders.Keys)
			{
				webRequest.Headers.Add(addedHeader, addHeaders[addedHeader]);
			}
		}

		public WebResponse Patch(string url, Stream strm, Dictionary<string, String> addHeaders = null)
		{
			// Stream.CopyTo reads until the stream ends, starting from its current position.
			var body = new MemoryStream();
			strm.CopyTo(body);
			return Patch(url, body.ToArray(), addHeaders);
		}

		public WebResponse Patch(string url, string body, Dictionary<string, String> addHeaders = null)
		{
			return Patch(url, Encoding.UTF8.GetBytes(body), addHeaders);
		}

		public WebResponse Patch(string url, byte[] body, Dictionary<string, String> addHeaders = null)
		{
			return SendRequest(url, "PATCH", body, addHeaders);
		}


		/// <summary>
		/// As in the Patch overload, the whole remaining stream is buffered into memory before
		/// sending.
		/// </summary>
		public WebResponse Post(string url, Stream strm, Dictionary<string, String> addHeaders = null)
		{
			var body = new MemoryStream();
			strm.CopyTo(body);
			return Post(url, body.ToArray(), addHeaders);
		}

		public WebResponse Post(string url, string body, Dictionary<string, String> addHeaders = null)
		{
			return Post(url, Encoding.UTF8.GetBytes(body), addHeaders);
		}
		public WebResponse Post(string url, byte[] body, Dictionary<string, String> addHeaders = null)
		{
			return SendRequest(url, "POST", body, addHeaders);
		}


		public WebResponse Get(string url, Dictionary<string, String> addHeaders = null)
		{
			return SendRequest(url, "GET", null, addHeaders);
		}

		public WebResponse Delete(string url, Dictionary<string, String> addHeaders = null)
		{
			return SendRequest(url, "DELETE", null, addHeaders);
		}

		private WebRequest CreateWebRequest(string url, string webMethod, byte[] body, Dictionary<string, String> addHeaders)
		{ 
			var webRequest = WebRequest.Create(url);
			HttpWebRequest httpWebRequest = webRequest as HttpWebRequest;
			if(httpWebRequest!=null)
			{
				httpWebRequest.KeepAlive = _settings.RequestKeepAlive;
			}
			webRequest.Timeout = _settings.TimeoutMilliseconds;

			// Headers are set, and the method and content type assigned, before the request stream
			// is opened, because an HttpWebRequest no longer accepts header changes once its
			// stream is obtained.
			AddAuthenticationHeader(webRequest, url);

			if (addHeaders != null) AddHeaders(webRequest, addHeaders);
			webRequest.ContentType = ContentType;

			webRequest.Method = webMethod;
			if (body != null)
			{
				using (var stream = webRequest.GetRequestStream())
				{
					stream.Write(body, 0, body.Length);
				}
			}
			return webRequest;
		}

		private WebResponse SendRequest(string url, string webMethod, byte[] body, Dictionary<string, String> addHeaders)
		{
			WebResponse response;


			try
			{
				Trace.TraceInformation($"Executing web request  {webMethod} {url}");

				var requestProcessingManager = new RequestProcessingManager(_settings.RetryCount,_settings.RetryTimeout);

				// The factory always passes a null body, so CreateWebRequest never writes the
				// payload itself; SendRequest writes it through the manager's request stream
				// instead.
				Func<WebRequest> webRequestFactory = () => CreateWebRequest(url, webMethod, null, addHeaders);

				if (body != null)
				{
					// With RecreateRequestOnRetry the manager gets a factory that builds a new
					// request and writes the body into it, so each attempt can use a fresh
					// request. Otherwise one request is built, its body is written once, and that
					// same instance is passed in to get the response.
					if (_settings.RecreateRequestOnRetry)
					{
						Func<WebRequest> requestWithDataFactory = () =>
						{
							using (var streamResult = requestProcessingManager.GetRequestStream(
								webRequestFactory, _settings.TimeoutMilliseconds))
							{
								var webRequestWithData = streamResult.CreatedRequest;
								// Leaving the using block disposes the stream result, which closes
								// the body stream before the request is returned for sending.
								streamResult.Stream.Write(body, 0, body.Length);
								return webRequestWithData;
							}
						};

						response = requestProcessingManager.GetResponse(requestWithDataFactory, _settings.TimeoutMilliseconds);
					}
					else
					{
						var webRequest = webRequestFactory();
						// webRequest.Timeout here equals the _settings.TimeoutMilliseconds value
						// set in CreateWebRequest.
						using (var stream = requestProcessingManager.GetRequestStream(webRequest,
							webRequest.Timeout))
						{
							stream.Write(body, 0, body.Length);
						}

						response = requestProcessingManager.GetResponse(webRequest, webRequest.Timeout);
					}
				}
				else
				{
					if (_settings.RecreateRequestOnRetry)
					{
						response = requestProcessingManager.GetResponse(webRequestFactory, _settings.TimeoutMilliseconds);
					}
					else
					{
						var webRequest = webRequestFactory();
						response = requestProcessingManager.GetResponse(webRequest, webRequest.Timeout);
					}
				}
			}
			catch (WebException webException)
			{
				// Failures are traced with the method and URL and then rethrown unchanged.
				WebHelper.TraceWebException($"Error has occurred while sending {webMethod} webWebRequest to {url}", webException);
				throw;
			}

			return response;
		}

		private void AddAuthenticationHeader(WebRequest webRequest, string url)
		{
			_authorizationProvider.AddAuthorizationToWebRequest(webRequest, url);
		}


	}
}

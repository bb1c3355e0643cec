/*
 * Recognises 401 responses whose JSON error codes include InvalidSignatureErrorCode and reports a
 * retry delay for them, 16 seconds by default. HandleWebException hands off to
 * TryGetInvalidSignatureDelay, which reads the response body into an AuthResponse and looks for
 * the code. A missing response, a different status, a body that cannot be parsed, or no matching
 * code all give false with a zero delay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using Common.Logging;
using Ellavan.Common.AzureAd.Authentication;
using Ellavan.O365.Spa.AzureApi.Helpers;
namespace Ellavan.O365.Spa.AzureApi;
internal class AzureKeyCredentialsErrorHandler
{
	private const int InvalidSignatureErrorCode = 700027;

	protected readonly ILog trace;

	/// <summary>
	/// Can be changed through OnInvalidSignatureSleepTime, but AzureCloudErrorHandler builds a new
	/// instance for each error and keeps the default.
	/// </summary>
	private TimeSpan invalidSignatureSleepTime = TimeSpan.FromSeconds(16.0);

	public TimeSpan OnInvalidSignatureSleepTime
	{
		get
		{
			return invalidSignatureSleepTime;
		}
		set
		{
			invalidSignatureSleepTime = value;
		}
	}

	public AzureKeyCredentialsErrorHandler(ILog trace)
	{
		this.trace = trace;
	}

	public bool HandleWebException(WebException exception, out TimeSpan delay)
	{
		delay = TimeSpan.Zero;
		WebResponse response = null;
		if (exception != null)
		{
			response = exception.Response;
		}
		string arg = WebHelper.GetResponseText(response);
		if (TryGetInvalidSignatureDelay(exception, out delay))
		{
			return true;
		}
		trace.Info("WebException was ignored as it not related to Key Credentials error");
		return false;
	}

	private bool TryGetInvalidSignatureDelay(WebException exception, out TimeSpan delay)
	{
		delay = TimeSpan.Zero;
		// A null exception or a response that is not HTTP is treated as not a credentials error.
		if (((object)(((exception != null) ? exception.Response : null) as HttpWebResponse)) is not HttpWebResponse httpWebResponse)
		{
			return false;
		}
		if (httpWebResponse.StatusCode != HttpStatusCode.Unauthorized)
		{
			return false;
		}
		AuthResponse authResponse = null;
		try
		{
			using Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(WebHelper.GetResponseText(httpWebResponse)));
			// Reads the response text; a body that cannot be parsed is logged and treated
			// as not handled.
			authResponse = (AuthResponse)new DataContractJsonSerializer(typeof(AuthResponse)).ReadObject(stream);
			// Error codes arrive as strings, so the numeric constant is converted before it is
			// compared.
			if (new System.Collections.Generic.List<string>(authResponse.ErrorCodes).Contains(InvalidSignatureErrorCode.ToString()))
			{
				delay = OnInvalidSignatureSleepTime;
				trace.Info($"Try to retry after {delay}...");
				return true;
			}
		}
		catch (Exception arg)
		{
			trace.Error($"Reading of Http response failed with exception '{arg}'");
		}
		// Reached both when no code matched and when parsing failed, and in either case delay
		// stays zero.
		return false;
	}
}

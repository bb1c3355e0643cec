/*
 * Starts an HTTP request asynchronously in Begin/End/Abort style, and adds a timeout policy only
 * when the options carry a timeout. BeginRequest either builds and starts the request at once
 * through StartRequest, or wraps RequestState.BeginWebRequest in a TimeOutPolicy so the policy
 * starts the request with the captured request and options. EndRequest and Abort must be given the
 * IAsyncResult that BeginRequest returned. They tell the two paths apart by checking whether that
 * result is a WebResponseAsyncResult.
 */
using System;
using System.Net;
using Common.Logging;
using Ellavan.Common.AzureAd.Authentication;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.WebUtil;
using Ellavan.O365.Spa.AzureApi.Helpers;
namespace Ellavan.O365.Spa.AzureApi;
internal static class AsyncWebRequest
{
	/// <summary>
	/// Keeps the request and options so that BeginWebRequest fits the begin-delegate shape that
	/// AsyncFunc expects.
	/// </summary>
	private sealed class RequestState
	{
		public RequestInfo Request;

		public RequestOptions Options;

		internal IAsyncResult BeginWebRequest(AsyncCallback callback, object state)
		{
			return StartRequest(Request, Options, callback, state);
		}
	}

	public static IAsyncResult BeginRequest(RequestInfo requestInfo, RequestOptions options, AsyncCallback callback, object state)
	{
		RequestState requestState = new RequestState();
		requestState.Request = requestInfo;
		requestState.Options = options;
		// With no timeout, the caller gets the WebResponseAsyncResult itself, which EndRequest and
		// Abort later recognise by its type.
		if (!requestState.Options.TimeOut.HasValue)
		{
			return StartRequest(requestState.Request, requestState.Options, callback, state);
		}
		// The end and abort delegates work on the inner WebResponseAsyncResult, and the policy's
		// own result is what the caller gets back.
		TimeOutPolicy<WebResponse> timeOutPolicy = new TimeOutPolicy<WebResponse>(new AsyncFunc<WebResponse>(requestState.BeginWebRequest, EndWebRequest, AbortWebRequest), requestState.Options.TimeOut.Value);
		return timeOutPolicy.BeginInvoke(callback, state);
	}

	public static WebResponse EndRequest(IAsyncResult asyncResult)
	{
		// Any other result type is passed to TimeOutPolicy, so a result that did not come from
		// BeginRequest ends up there as well.
		if (asyncResult is WebResponseAsyncResult webResponseAsyncResult)
		{
			return EndWebRequest(webResponseAsyncResult);
		}
		return TimeOutPolicy<WebResponse>.EndInvoke(asyncResult);
	}

	public static void Abort(IAsyncResult asyncResult)
	{
		if (asyncResult is WebResponseAsyncResult webResponseAsyncResult)
		{
			AbortWebRequest(webResponseAsyncResult);
		}
		else
		{
			TimeOutPolicy<WebResponse>.Abort(asyncResult);
		}
	}

	private static IAsyncResult StartRequest(RequestInfo requestInfo, RequestOptions options, AsyncCallback callback, object state)
	{
		HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestInfo.Url);
		int? connectionLimit = options.ConnectionLimit;
		// The limit is set on the ServicePoint, which HttpWebRequest shares per endpoint, so it
		// also applies to other requests to the same host.
		if (connectionLimit.HasValue)
		{
			ServicePoint servicePoint = httpWebRequest.ServicePoint;
			int? num = options.ConnectionLimit;
			connectionLimit = num;
			servicePoint.ConnectionLimit = connectionLimit.Value;
		}
		foreach (System.Collections.Generic.KeyValuePair<string, string> header in requestInfo.Headers)
		{
			httpWebRequest.Headers.Add(header.Key, header.Value);
		}
		// Content type and method are set through properties, because the header collection
		// rejects restricted headers such as Content-Type.
		httpWebRequest.ContentType = requestInfo.ContentType;
		httpWebRequest.Method = requestInfo.Method;
		WebResponseAsyncResult webResponseAsyncResult = new WebResponseAsyncResult(httpWebRequest, requestInfo.Body, callback, state);
		// Buffer lengths are only changed when the options supply them; otherwise
		// WebResponseAsyncResult keeps its own values.
		connectionLimit = options.WriteBufferLength;
		if (connectionLimit.HasValue)
		{
			WebResponseAsyncResult webResponseAsyncResult2 = webResponseAsyncResult;
			int? num = options.WriteBufferLength;
			connectionLimit = num;
			webResponseAsyncResult2.WriteBufferLength = connectionLimit.Value;
		}
		connectionLimit = options.ReadBufferLength;
		if (connectionLimit.HasValue)
		{
			WebResponseAsyncResult webResponseAsyncResult3 = webResponseAsyncResult;
			int? num = options.ReadBufferLength;
			connectionLimit = num;
			webResponseAsyncResult3.ReadBufferLength = connectionLimit.Value;
		}
		return webResponseAsyncResult;
	}

	private static WebResponse EndWebRequest(IAsyncResult asyncResult)
	{
		return AsyncResultBase<WebResponse>.End<WebResponseAsyncResult>(asyncResult);
	}

	private static void AbortWebRequest(IAsyncResult asyncResult)
	{
		AsyncResultBase.Abort<WebResponseAsyncResult>(asyncResult);
	}
}

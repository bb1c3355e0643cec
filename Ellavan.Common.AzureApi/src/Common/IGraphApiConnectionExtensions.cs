/*
 * Serializes a request object to JSON with DataContractJsonSerializer and sends the bytes through
 * the connection's Post. SendCrudRequest does the serializing and returns the open response. The
 * one-type-parameter Post discards that response. The two-type-parameter Post reads the response
 * body back into TResponse with the same serializer type.
 */
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
namespace Ellavan.Common.AzureApi.Common
{
	public static class IGraphApiConnectionExtensions
	{
		public static void Post<TRequest>(this IGraphApiConnection connection, TRequest requestEntity, string url)
		{
			// The empty using block disposes the response as soon as the request has been sent, so
			// no body is read.
			using (WebResponse response = IGraphApiConnectionExtensions.SendCrudRequest<TRequest>(connection, requestEntity, url))
			{
			}
		}

		// Added from its callers (049 MsGraphApplicationHelper): posts the entity and reads the
		// reply body back as TResponse.
		public static TResponse Post<TRequest, TResponse>(this IGraphApiConnection connection, TRequest requestEntity, string url)
		{
			using (WebResponse response = IGraphApiConnectionExtensions.SendCrudRequest<TRequest>(connection, requestEntity, url))
			using (Stream responseStream = response.GetResponseStream())
			{
				// The response body is read before the usings close, because disposing the stream
				// or the response ends access to it.
				return IGraphApiConnectionExtensions.DeserializeResponse<TResponse>(responseStream);
			}
		}

		/// <summary>
		/// Returns the response undisposed, so each caller owns it and must dispose it.
		/// </summary>
		private static WebResponse SendCrudRequest<TRequest>(IGraphApiConnection conn, TRequest requestValue, string url)
		{
			DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TRequest));
			using (MemoryStream memoryStream = new MemoryStream())
			{
				serializer.WriteObject(memoryStream, requestValue);
				// Rewinds the stream after WriteObject, which leaves the position at the end.
				// Without this, Read would copy no bytes.
				memoryStream.Position = 0L;
				byte[] requestBody = new byte[memoryStream.Length];
				memoryStream.Read(requestBody, 0, requestBody.Length);
				return conn.Post(url, requestBody, null, null);
			}
		}

		private static T DeserializeResponse<T>(Stream responseStream)
		{
			return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(responseStream);
		}
	}
}

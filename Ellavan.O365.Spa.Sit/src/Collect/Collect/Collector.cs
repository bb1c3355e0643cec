/*
 * Base for collectors that send requests to SharePoint and turn the JSON array responses into
 * typed model objects. ExecuteAndParseRequest hands a request delegate to the request executor
 * with a list of exception types to retry. The string-query overload puts ExecuteRequest, which
 * reads the whole response body, and ParseResponse into one delegate. ParseResponse raises any
 * errorInfo entry as a request exception and keeps only objects whose _ObjectType_ is among the
 * requested names. It checks the cancellation token before each element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using Common.Logging;
using Ellavan.O365.Spa.Sit.Collect.Collect;
using Ellavan.O365.Spa.Sit.Collect.Common;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.O365.Spa.Sit.Collect.JsonModel;
using Ellavan.O365.Spa.Sit.Collect.RequestExecution;
using Ellavan.O365.Spa.Sit.Collect.RequestFactory;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Collect.Collect
{
	internal abstract class Collector
	{
		private readonly IRequestExecutor _requestExecutor;

		private readonly IRequestFactory _requestFactory;

		private readonly List<Type> _retrySimpleRequestExceptions;

		private readonly List<Type> _retryLargeRequestExceptions;

		protected readonly CollectConfiguration configuration;

		private readonly JavaScriptSerializer _serializer;

		private readonly string _webUrl;

		protected CancellationToken token;

		private readonly ILog _log;

		protected const string TenantTypeName = "Microsoft.Online.SharePoint.TenantAdministration.Tenant";

		protected const string SitePropertiesTypeName = "Microsoft.Online.SharePoint.TenantAdministration.SPOSitePropertiesEnumerable";

		protected const string SitePropertyTypeName = "Microsoft.Online.SharePoint.TenantAdministration.SiteProperties";

		protected const string SiteTypeName = "SP.Site";

		protected const string WebTypeName = "SP.Web";

		protected const string UserTypeName = "SP.User";

		protected const string ListsCollectionTypeName = "SP.ListCollection";

		protected const string ListTypeName = "SP.List";

		protected const string ListItemsTypeName = "SP.ListItemCollection";

		protected const string ListItemTypeName = "SP.ListItem";

		protected string Url => _webUrl;

		protected SitConfiguration SitConfiguration => configuration.SitConfiguration;

		protected DebugConfiguration DebugConfiguration => configuration.DebugConfiguration;

		protected Collector(string webUrl, IRequestFactory requestFactory, IRequestExecutor requestExecutor, CollectConfiguration configuration, ILog log, CancellationToken token)
		{
			_webUrl = webUrl;
			_requestFactory = requestFactory;
			_requestExecutor = requestExecutor;
			this.configuration = configuration;
			_log = log;
			this.token = token;
			// MaxResponseLength is in megabytes: 0 gives 67108864 bytes (64 MB), and 10 gives
			// 10*1024*1024 = 10485760. Anything above 2047 becomes int.MaxValue, because 2048 MB
			// would overflow an int while 2047 MB is 2146435072.
			int maxJsonLength = configuration.RequestConfiguration.MaxResponseLength;
			if (maxJsonLength > 2047)
			{
				maxJsonLength = int.MaxValue;
			}
			else if (maxJsonLength == 0)
			{
				maxJsonLength = 67108864;
			}
			else
			{
				maxJsonLength = maxJsonLength * 1024 * 1024;
			}
			_serializer = new JavaScriptSerializer
			{
				MaxJsonLength = maxJsonLength
			};
			// The simple list retries only I/O and web errors. The large list also retries
			// RequestUsesTooManyResourcesException and is chosen when retryOnTooManyResources is
			// true.
			_retrySimpleRequestExceptions = new List<Type>
			{
				typeof(IOException),
				typeof(WebException)
			};
			_retryLargeRequestExceptions = new List<Type>
			{
				typeof(IOException),
				typeof(WebException),
				typeof(RequestUsesTooManyResourcesException)
			};
		}

		protected T ExecuteAndParseRequest<T>(Func<T> request, string requestName, bool retryOnTooManyResources = false)
		{
			_log.Debug($"ExecuteAndParseRequest, requestName: {requestName}, retryOnTooManyResources: {retryOnTooManyResources}");
			List<Type> retrySimpleRequestExceptions = (retryOnTooManyResources ? _retryLargeRequestExceptions : _retrySimpleRequestExceptions);
			return _requestExecutor.ExecuteRequest(request, requestName, retrySimpleRequestExceptions);
		}

		protected Dictionary<string, JsonTypedObject> ExecuteAndParseRequest(string query, string requestName, string typeName, bool retryOnTooManyResources = false)
		{
			// Fetching and parsing both run inside the delegate, so exceptions from either are
			// subject to the retry list given to the executor.
			return ExecuteAndParseRequest(delegate
			{
				string json = ExecuteRequest(query, requestName);
				return ParseResponse(json, requestName, typeName);
			}, requestName, retryOnTooManyResources);
		}

		protected string ExecuteRequest(string query, string requestName)
		{
			Stream stream = null;
			_log.Debug(">>>>>RequestName: " + requestName);
			string result = null;
			using (WebResponse response = _requestFactory.CreateRequest(query).GetResponse())
			using (Stream stream2 = response.GetResponseStream())
			{
				stream = stream2;
				using StreamReader streamReader = new StreamReader(stream);
				result = streamReader.ReadToEnd();
			}
			return result;
		}

		protected Dictionary<string, JsonTypedObject> ParseResponse(string json, string requestName, params string[] neededTypeNames)
		{
			token.ThrowIfCancellationRequested();
			_log.Debug("<<<<<RequestName: " + requestName);
			_log.Debug(json);
			Dictionary<string, JsonTypedObject> dictionary = new Dictionary<string, JsonTypedObject>();
			// The response must be a JSON array. Non-object elements such as numbers are skipped,
			// and each object is checked for errorInfo before its type is examined.
			object[] array = _serializer.Deserialize<object[]>(json);
			foreach (object element in array)
			{
				token.ThrowIfCancellationRequested();
				if (!(element is Dictionary<string, object> entry))
				{
					continue;
				}
				ThrowIfResponseContainsException(entry, requestName);
				if (!entry.ContainsKey("_ObjectType_"))
				{
					continue;
				}
				string objectType = (string)entry["_ObjectType_"];
				foreach (string neededTypeName in neededTypeNames)
				{
					if (neededTypeName == objectType)
					{
						// The serializer first yields a generic dictionary, so the entry is
						// serialized back to JSON and deserialized again as its model class.
						string entryJson = _serializer.Serialize(entry);
						JsonTypedObject value = DeserializeTypedObject(entryJson, neededTypeName);
						// Only one object per type name fits; a second element of the same type
						// makes Add throw ArgumentException.
						dictionary.Add(neededTypeName, value);
						break;
					}
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Scans the array for an integer equal to statusCodeBeforeResult and returns the following
		/// element if it is a T. For example, [7, "x"] with code 7 and T string returns "x". If the
		/// next element is not a T, scanning resumes after it, and default(T) is returned when
		/// nothing matches.
		/// </summary>
		protected T ParseSimpleStaticMethodResponse<T>(string json, int statusCodeBeforeResult, string requestName)
		{
			token.ThrowIfCancellationRequested();
			_log.Debug("<<<<<RequestName: " + requestName);
			_log.Debug(json);
			object[] array = _serializer.Deserialize<object[]>(json);
			for (int i = 0; i < array.Length; i++)
			{
				token.ThrowIfCancellationRequested();
				object element = array[i];
				if (element is Dictionary<string, object> jsonErrorDictionary)
				{
					ThrowIfResponseContainsException(jsonErrorDictionary, requestName);
				}
				if (element is int)
				{
					int statusCode = (int)element;
					// The last-index check keeps the read of the next element within bounds.
					if (statusCode == statusCodeBeforeResult && i != array.Length - 1)
					{
						i++;
						element = array[i];
						if (element is T)
						{
							T result = (T)element;
							return result;
						}
					}
				}
			}
			return default(T);
		}

		private JsonTypedObject DeserializeTypedObject(string json, string typeName)
		{
			// Type names outside this list throw RequestException, so ParseResponse can only be
			// asked for these names.
			return typeName switch
			{
				"Microsoft.Online.SharePoint.TenantAdministration.Tenant" => DeserializeTypedObject<JsonTenant>(json), 
				"Microsoft.Online.SharePoint.TenantAdministration.SPOSitePropertiesEnumerable" => DeserializeTypedObject<JsonSiteProperties>(json), 
				"Microsoft.Online.SharePoint.TenantAdministration.SiteProperties" => DeserializeTypedObject<JsonSiteProperty>(json), 
				"SP.Site" => DeserializeTypedObject<JsonSite>(json), 
				"SP.Web" => DeserializeTypedObject<JsonWeb>(json), 
				"SP.User" => DeserializeTypedObject<JsonUser>(json), 
				"SP.ListCollection" => DeserializeTypedObject<JsonRequestLists>(json), 
				"SP.List" => DeserializeTypedObject<JsonList>(json), 
				"SP.ListItemCollection" => DeserializeTypedObject<JsonListItems>(json), 
				"SP.ListItem" => DeserializeTypedObject<JsonListItem>(json), 
				_ => throw new RequestException("Incorrect response: " + json + ". TypeName: " + typeName), 
			};
		}

		private JsonTypedObject DeserializeTypedObject<T>(string json) where T : JsonTypedObject
		{
			return _serializer.Deserialize<T>(json);
		}

		private void ThrowIfResponseContainsException(IReadOnlyDictionary<string, object> jsonErrorDictionary, string requestName)
		{
			// A missing or null errorInfo means the element carries no error.
			if (!jsonErrorDictionary.ContainsKey("errorInfo") || jsonErrorDictionary["errorInfo"] == null)
			{
				return;
			}
			// The errorInfo value is round-tripped through JSON to obtain a typed JsonErrorInfo
			// with message, code and type name.
			string input = _serializer.Serialize(jsonErrorDictionary["errorInfo"]);
			JsonErrorInfo jsonErrorInfo = _serializer.Deserialize<JsonErrorInfo>(input);
			_log.Error($"Error while executing request {requestName}. Json: {input}");
			RequestExceptionHelper.ThrowRequestException("Microsoft SharePoint returned an error while executing request: " + requestName + ". Error message: " + jsonErrorInfo.ErrorMessage, jsonErrorInfo.ErrorCode, jsonErrorInfo.ErrorTypeName);
		}

		/// <summary>
		/// Throws KeyNotFoundException when the type was absent from the response, since
		/// ParseResponse omits missing types, and InvalidCastException when T does not match the
		/// stored object.
		/// </summary>
		protected T GetValue<T>(string key, IDictionary<string, JsonTypedObject> jsonTypedObjectByType) where T : JsonTypedObject
		{
			return (T)jsonTypedObjectByType[key];
		}
	}
}

/*
 * Renders one Graph object as a single snapshot text line: the ObjectId, then name-value pairs for
 * its data-member properties, each value escaped by StringEscaper. Simple values are written with
 * ToString; non-empty string lists and data-contract objects are written as
 * DataContractJsonSerializer JSON. Null values and empty lists are left out. The property list is
 * read from the first object formatted and reused after that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Ellavan.Common.AzureApi;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.Snapshot.SnapshotCollector
{
	public partial class GraphObjectSnapshotFormatter<T> : IGraphObjectFormatter<T> where T : IGraphObject
	{
		/// <summary>
		/// Filled on the first Format call and reused for every later object, so each object passed
		/// to this formatter is read with the first object's property list.
		/// </summary>
		private List<PropertyInfo> _Properties;

		public String Format(T graph)
		{
			if (_Properties == null)
			{
				_Properties = graph.GetDataMemberProperties().ToList(); // optimization to do on first call
			}

			// With property delimiter D and name-value delimiter N, ObjectId x with A=1 and B=true
			// yields x D A N 1 D B N True.
			StringBuilder result = new StringBuilder();
			result.Append(graph.ObjectId);
			result.Append(StringEscaper.SNAPSHOT_PROPERTIES_DELIMITER);

			for (int i = 0; i < _Properties.Count; ++i)
			{
				StringBuilder propertyResult = new StringBuilder(500);

				bool isNull = false;
				Object propertyValue = _Properties[i].GetValue(graph, null);

				if (propertyValue == null)
				{
					isNull = true;
				}
				else if (IsKnownType(propertyValue))
				{
					propertyResult.Append(StringEscaper.EscapeString(propertyValue.ToString()));
				}
				else if ((propertyValue as List<String>) != null)
				{
					List<String> stringList = (List<String>)propertyValue;
					if (stringList.Count > 0)
					{
						string jsonStrings = SerializeObject(typeof(List<String>), stringList);
						propertyResult.Append(StringEscaper.EscapeString(jsonStrings));
					}
					else
					{
						// An empty list counts as null, so the property is omitted rather than
						// written as [].
						isNull = true;
					}
				}
				else
				{
					// Other values become JSON when their runtime type, or the type GetBaseType
					// returns for it, carries DataContractAttribute; anything else falls back to
					// ToString.
					var dataContractType = propertyValue.GetType();
					if (IsDataContractOrIsItBaseType(dataContractType))
					{
						string dataContractJsons = SerializeObject(dataContractType, propertyValue);
						propertyResult.Append(StringEscaper.EscapeString(dataContractJsons));
					}
					else
					{
						propertyResult.Append(StringEscaper.EscapeString(propertyValue.ToString()));
					}
				}

				if (!isNull)
				{
					result.Append(_Properties[i].Name);
					result.Append(StringEscaper.SNAPSHOT_PROPERTIES_NAMEVALUE_DELIMITER);
					result.Append(propertyResult.ToString());

					if (i != _Properties.Count - 1)
					{
						result.Append(StringEscaper.SNAPSHOT_PROPERTIES_DELIMITER);
					}
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// The JSON is written to a memory stream and read back as UTF-8, so a list of "a" and "b"
		/// gives ["a","b"].
		/// </summary>
		private static String SerializeObject(Type dataContractType, object propertyValue)
		{
			String jsonsPropertyValue = null;

			// serialize
			DataContractJsonSerializer serializer = new DataContractJsonSerializer(dataContractType);
			using (MemoryStream stream = new MemoryStream())
			{
				// write json to stream
				serializer.WriteObject(stream, propertyValue);
				// output json
				jsonsPropertyValue = Encoding.UTF8.GetString(stream.ToArray());
			}

			return jsonsPropertyValue;
		}

		private static Boolean IsDataContractOrIsItBaseType(Type t)
		{
			if (IsDataContract(t))
			{
				return true;
			}

			Type baseType = GetBaseType(t);

			if (baseType == null)
			{
				return false;
			}

			return IsDataContract(baseType);
		}

		private static Boolean IsDataContract(Type t)
		{
			var tmp = t;
			return Attribute.GetCustomAttribute(tmp, typeof(DataContractAttribute)) != null;
		}

		private Boolean IsKnownType(object propertyValue)
		{
			return propertyValue is String || propertyValue is Boolean || propertyValue is Int32 || propertyValue is Int16 ||
				   propertyValue is Int64 || propertyValue is Single || propertyValue is Double || propertyValue is Decimal;
		}
	}
}

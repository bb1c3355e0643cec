/*
 * Converts objects to and from JSON with DataContractJsonSerializer through an in-memory byte
 * buffer. Serialize always decodes the output as UTF-8, while Deserialize encodes the input as
 * UTF-8 unless another encoding is passed.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Ellavan.Addons.Common
{
	public class JsonSerializeHelper
	{
		public static T Deserialize<T>(string json) where T : class, new()
		{
			return Deserialize<T>(json, Encoding.UTF8);
		}

		public static T Deserialize<T>(string json, Encoding encoding) where T : class, new()
		{
			var result = new T();
			using (var stream = new MemoryStream(encoding.GetBytes(json)))
			{
				var serializer = new DataContractJsonSerializer(typeof(T));
				// The 'as T' cast yields null instead of throwing if the object read is not a T.
				var resultRead = serializer.ReadObject(stream) as T;
				result = resultRead;
			}
			return result;
		}

		public static string Serialize<T>(T value)
		{
			var serializer = new DataContractJsonSerializer(typeof(T));
			var jsonText = string.Empty;
			using (var memoryStream = new MemoryStream())
			{
				serializer.WriteObject(memoryStream, value);
				var array = memoryStream.ToArray();
				jsonText = Encoding.UTF8.GetString(array, 0, array.Length);
			}
			return jsonText;
		}
	}
}

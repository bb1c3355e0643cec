/*
 * Reads typed values for one object from a string-to-string property dictionary and logs problems
 * under that object's id. Each typed getter calls TyrGetValue, which treats a missing key and an
 * empty value alike. It then parses the text and returns the caller's default when either step
 * fails. Two flags per getter choose whether absent values and unparsable values are traced.
 * Static helpers read the id from a raw dictionary before a converter exists and deserialize
 * JSON-valued properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class PropertyConverter
	{
		private readonly IDictionary<string, string> _propsDict;
		private readonly Guid _id;

		public PropertyConverter(IDictionary<string, string> propsDict, Guid id)
		{
			_propsDict = propsDict;
			_id = id;
		}

		/// <summary>
		/// Reads the id before a converter is built; the line argument appears only in error
		/// messages. A missing key leaves id as Guid.Empty, and on unparsable text Guid.TryParse
		/// also leaves it Guid.Empty.
		/// </summary>
		public static bool TryGetId(IDictionary<string, string> propsDict, string line, string idPropName, out Guid id)
		{
			if (!propsDict.TryGetValue(idPropName, out var idVal))
			{
				Trace.TraceError("PropertyConverter.TryGetId(): Error converting line. Can't get " + idPropName + ". Line: " + line);
				id = Guid.Empty;
				return false;
			}

			if (!Guid.TryParse(idVal, out id))
			{
				Trace.TraceError("PropertyConverter.TryGetId(): Can't get value of" + idPropName + ". Line: " + line);
				return false;
			}

			return true;
		}

		/// <summary>
		/// With the default flags an absent value is silent but malformed text is logged; parsing
		/// is done by DateTimeFunctions.TryParceIso8601String.
		/// </summary>
		public DateTime GetDateTimeValue(string propName, DateTime defaultValue, bool traceEmpty = false,
			bool traceWrong = true)
		{
			if (!TyrGetValue(propName, out var val, traceEmpty))
				return defaultValue;

			if (!DateTimeFunctions.TryParceIso8601String(val, out var dateTime))
			{
				TraceWrongValue(propName, val, traceWrong);
				return defaultValue;
			}

			return dateTime;
		}

		public int GetIntValue(string propName, int defaultValue, bool traceEmpty = false, bool traceWrong = true)
		{
			if (!TyrGetValue(propName, out var val, traceEmpty))
				return defaultValue;

			if (!int.TryParse(val, out int valInt))
			{
				TraceWrongValue(propName, val, traceWrong);
				return defaultValue;
			}

			return valInt;
		}

		public bool GetBoolValue(string propName, bool defaultValue, bool traceEmpty = false, bool traceWrong = true)
		{
			if (!TyrGetValue(propName, out string val, traceEmpty))
				return defaultValue;

			// bool.TryParse takes "true" or "False" in any case but not "1" or "yes", which fall
			// back to the default.
			if (!bool.TryParse(val, out bool valInt))
			{
				TraceWrongValue(propName, val, traceWrong);
				return defaultValue;
			}

			return valInt;
		}

		/// <summary>
		/// Nullable so callers may pass null as the default; an absent or unparsable value then
		/// yields null.
		/// </summary>
		public Guid? GetGuidValue(string propName, Guid? defaultValue, bool traceEmpty = false, bool traceWrong = true)
		{
			if (!TyrGetValue(propName, out string val, traceEmpty))
				return defaultValue;

			if (!Guid.TryParse(val, out var valGuid))
			{
				TraceWrongValue(propName, val, traceWrong);
				return defaultValue;
			}

			return valGuid;
		}

		// The caller's short form (UserConverter): an absent value is an empty string.
		public string GetValue(string propName)
		{
			return GetValue(propName, string.Empty);
		}

		public string GetValue(string propName, string defaultValue, bool traceEmpty = false)
		{
			if (!TyrGetValue(propName, out string val, traceEmpty))
				return defaultValue;

			return val;
		}

		public bool TyrGetValue(string propName, out string value, bool traceEmpty = false)
		{
			if (!_propsDict.TryGetValue(propName, out value))
			{
				TraceNoProperty(propName, traceEmpty);
				return false;
			}
			// An empty string counts as absent, so "" in the dictionary returns false just like a
			// missing key.
			if (string.IsNullOrEmpty(value))
			{
				TraceNoProperty(propName, traceEmpty);
				return false;
			}

			return true;
		}

		private void TraceNoProperty(string propName, bool traceOn)
		{
			if (traceOn)
				TraceNoProperty(propName);
		}

		public void TraceNoProperty(string propName)
		{
			Trace.TraceWarning("TraceNoProperty(): Property " + propName + " not found at object or empty. Id: " + _id);
		}

		private void TraceWrongValue(string propName, string value, bool traceOn)
		{
			if (traceOn)
				TraceWrongValue(propName, value);
		}

		public void TraceWrongValue(string propName, string value)
		{
			Trace.TraceWarning("TraceWrongValue(): Property " + propName + " value has wrong format. Id: " + _id + ". Value: " + value);
		}

		public static T DeserializeJsonProp<T>(string propVal)
		{
			T res;
			DataContractJsonSerializer ser;
			ser = new DataContractJsonSerializer(typeof(T));
			// The string is encoded as UTF-16 bytes, which the JSON reader accepts; malformed JSON
			// throws to the caller.
			using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(propVal)))
				res = (T)ser.ReadObject(stream);
			return res;
		}

		/// <summary>
		/// Runs action only on a present, non-empty value and skips it without tracing otherwise;
		/// any exception from action is logged with the id and value and is not rethrown.
		/// </summary>
		public void SafePropAction(string propName, Action<string> action)
		{
			if (!TyrGetValue(propName, out string val))
				return;
			try
			{
				action(val);
			}
			catch (Exception e)
			{
				Trace.TraceError("PropertyConverter.SafePropAction(): Error setting data for user " + propName +
					". Id: " + _id + ". Value: " + val + ". Error: " + e);
			}
		}
	}
}

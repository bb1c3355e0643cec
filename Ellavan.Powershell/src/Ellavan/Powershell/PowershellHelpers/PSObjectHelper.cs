using System;
using System.Collections;
using System.Linq;
using System.Management.Automation;

namespace Ellavan.Powershell.PowershellHelpers
{
	/// <summary>
	/// Provides helper methods for accessing powershell objects attributes <see cref="PSObject"/>
	/// </summary>
	public static class PSObjectHelper
	{
		/// <summary>
		/// Gets a string attribute value from <see cref="PSObject"/>
		/// </summary>
		/// <param name="psObj">a <see cref="PSObject"/> instance, generally this is a member of <see cref="System.Collections.ObjectModel.Collection&lt;PSObject&gt;"/></param>
		/// <param name="prop">attribute name to get, simmilar to original active directory attribute name, e.g. samAccountname</param>
		/// <returns>ToString <see cref="string"/> representation of attribute</returns>
		/// <remarks>
		/// This should be used as often as possible, because it extends range of possible version, whereas typed version (<see cref="GetAttribute&lt;T&gt;(PSObject, string)"/>) requires strict matching of return types, and could not maintained efficciently
		/// </remarks>
		public static string GetAttribute(this PSObject psObj, string prop)
		{
			// Null object or missing property both yield null, so callers cannot tell the two
			// cases apart.
			if (psObj == null) return null;
			var attr = psObj.Properties[prop];
			if (attr == null) return null;
			// A property that exists but holds a null value also returns
			// null.
			return attr.Value?.ToString();
		}

		/// <summary>
		/// Gets an array attribute from a <see cref="PSObject"/>
		/// </summary>
		/// <param name="psObj">a <see cref="PSObject"/> instance to extract attribute from</param>
		/// <param name="prop">attribute name</param>
		/// <returns>An <see cref="Array"/> of <see cref="string"/> instance of attribute values</returns>
		/// <remarks>
		/// Reason is simmilar to <see cref="GetAttribute(PSObject, string)"/>
		/// </remarks>
		public static string[] GetArrAttribute(PSObject psObj, string prop)
		{
			if (psObj == null) return null;
			var attr = psObj.Properties[prop];
			if (attr == null) return null;
			// Assumes the value is a PSObject wrapping an ArrayList; any other shape throws an
			// invalid cast.
			ArrayList arr = (ArrayList)((PSObject)attr.Value).BaseObject;
			string[] rslt = new string[arr.Count];
			for (int i = 0; i < arr.Count; i++)
			{
				// Each element goes through ToString, so a null element throws.
				rslt[i] = arr[i].ToString();
			}
			return rslt;
		}

		/// <summary>
		/// Interface for typed (exact types) attribute retrieve 
		/// </summary>
		/// <typeparam name="T">Type of attribute to get</typeparam>
		/// <param name="psObj">psObject to get attribute from</param>
		/// <param name="prop">attribute name</param>
		/// <returns>An instance of type <typeparamref name="T"/></returns>
		/// <remarks>
		/// CAN'T be used anywhere, because attribute value types are not stable (dependent on audit verion). Also all parsed values should be <see cref="string"/> in common case
		/// </remarks>
		public static T GetAttribute<T>(PSObject psObj, string prop)
		{
			if (psObj == null) return default(T);
			var attr = psObj.Properties[prop];
			if (attr == null) return default(T);
			// Unboxing cast requires the exact runtime type; for example an int stored value read
			// as long throws.
			return (T)attr.Value;
		}

		/// <summary>
		/// Gets a particular attribute value and fills result, supplied by ref (output parameter). 
		/// <para><b>Redundant method!!!</b></para>
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="psObj"></param>
		/// <param name="prop"></param>
		/// <param name="result"></param>
		public static void GetAttribute<T>(PSObject psObj, string prop, ref T result)
		{
			if (psObj == null)
			{result = default(T); return; }
			var attr = psObj.Properties[prop];
			if (attr == null)
			{result = default(T); return; }
			// Same exact-type cast as the returning overload; on null object or missing property
			// the ref target is reset to default rather than left unchanged.
			result =(T) attr.Value;
		}

		/// <summary>
		/// In latest versions of winaudit (10.8, 10.9 powershell) AgeLimit attr is System.TimeSpan, while in download & enterprise version this value is string.
		/// This means we have to support both.
		/// No other work-around is possible.
		/// </summary>
		public static int GetAuditLogAgeLimitAttribute(PSObject psObj)
		{
			// Stays 0 when the text has no dot or starts with one.
			int rslt = 0;
				// This could be string or System.TimeSpan, depends on currently used powershell module version
				// (System.TimeSpan for latest WinAudit app which uses powershell session 10.9.12259)
				// (string for 10.8).
			string span_str = psObj.Properties["AgeLimit"].Value.ToString(); 
			// Takes the whole-day part of the text form: "30.00:00:00" gives 30. A span under one
			// day prints without a dot ("12:00:00") and yields 0.
			var pos = span_str.IndexOf('.');
			if (pos > 0)
			{
				rslt = Convert.ToInt32(span_str.Substring(0, pos));
			}
			return rslt;
		}
	}
}

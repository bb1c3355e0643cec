/*
 * Reads typed values from one JSON node, returning caller-supplied defaults when a property is
 * missing or cannot be parsed, and writing warning traces unless the caller turns them off. The
 * Guid given to the constructor appears only in those trace messages. Each typed getter first
 * fetches the raw string through the string TyrGetValue overload and then parses it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.O365.AzureAd.Snapshot
{
   public class JsonPropertyParser
   {
      private readonly JsonNode jsonNode;
      private readonly Guid memberId;

      public JsonPropertyParser(JsonNode jsonNode, Guid id)
      {
         this.jsonNode = jsonNode;
         this.memberId = id;
      }

      /// <summary>
      /// A missing or null property yields string.Empty from this overload.
      /// </summary>
      public string GetValue(string propName, bool traceAbsence = true)
      {
         return GetValue(propName, string.Empty, traceAbsence);
      }

      public string GetValue(string propName, string defaultValue, bool traceAbsence = true)
      {
         if (TyrGetValue(propName, out string propValue, traceAbsence))
         {
            return propValue;
         }

         return defaultValue;
      }

      /// <summary>
      /// bool.TryParse accepts only true or false, ignoring case; for example, a value of 1 returns
      /// defaultValue and logs a wrong-value warning when traceWrong is set.
      /// </summary>
      public bool GetBoolValue(string propName, bool defaultValue, bool traceAbsence = true, bool traceWrong = true)
      {
         if (!TyrGetValue(propName, out string valueStr, traceAbsence))
         {
            return defaultValue;
         }

         if (!bool.TryParse(valueStr, out bool value))
         {
            TraceWrongValue(propName, valueStr, traceWrong);
            return defaultValue;
         }

         return value;
      }

      /// <summary>
      /// A value that is not a valid Guid returns defaultValue; absence and bad format are traced
      /// separately, under traceAbsence and traceWrong.
      /// </summary>
      public Guid GetGuidValue(string propName, Guid defaultValue, bool traceAbsence = true, bool traceWrong = true)
      {
         if (!TyrGetValue(propName, out string valueStr, traceAbsence))
         {
            return defaultValue;
         }

         if (!Guid.TryParse(valueStr, out var value))
         {
            TraceWrongValue(propName, valueStr, traceWrong);
            return defaultValue;
         }

         return value;
      }

      public bool TyrGetValue(string propName, out string value, bool traceAbsence = true)
      {
         if (!jsonNode.TryGetValue(propName, out value))
         {
            TraceAbsence(propName, traceAbsence);
            return false;
         }

         // A property that is present but null counts as absent, so the getters return their
         // defaults for it.
         if (value == null)
         {
            TraceAbsence(propName, traceAbsence);
            return false;
         }

         return true;
      }

      /// <summary>
      /// Returns true for any property that TryGetJsonNodes finds, including an empty array, which
      /// gives an empty list; each element's GetValue result is added as it is, nulls included.
      /// </summary>
      public bool TyrGetValue(string propName, out IEnumerable<string> value, bool traceAbsence = true)
      {
         if (!jsonNode.TryGetJsonNodes(propName, out var propValue))
         {
            TraceAbsence(propName, traceAbsence);
            value = null;
            return false;
         }

         var valuesList = new List<string>();
         foreach (var elem in propValue)
         {
            var elementValue = elem.GetValue();
            valuesList.Add(elementValue);
         }

         value = valuesList;
         return true;
      }

      private void TraceAbsence(string propName, bool traceAbsence)
      {
         if (traceAbsence)
         {
            TraceNoProperty(propName);
         }
      }

      /// <summary>
      /// Logs unconditionally, unlike TraceAbsence, which checks the flag first.
      /// </summary>
      public void TraceNoProperty(string propName)
      {
         Trace.TraceWarning("Can't get value of response property '" + propName + "' for member " + memberId + ".");
      }

      private void TraceWrongValue(string propName, string value, bool traceWrong)
      {
         if (traceWrong)
         {
            TraceWrongValue(propName, value);
         }
      }

      public void TraceWrongValue(string propName, string value)
      {
         Trace.TraceWarning("Can't parse response property '" + propName + "' for member " + memberId + ". Value: '" + (value ?? string.Empty) + ".");
      }
   }
}

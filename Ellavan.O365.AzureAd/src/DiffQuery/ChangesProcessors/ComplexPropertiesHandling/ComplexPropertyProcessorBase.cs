/*
 * Base for processors that expand the change of one named property into change details. Subclasses
 * supply PropertyName and HandleProperty, and use the helpers here to parse the JSON in a change's
 * previous and current values. Parse failures return false instead of throwing: each failure is
 * written to the trace and passed to the optional ErrorHandler.
 */
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAdAuditDataModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling
{
    internal abstract class ComplexPropertyProcessorBase: IComplexPropertyProcessor
    {
        /// <summary>
        /// May be null, since the parameterless constructor passes null, so it is checked before
        /// each call.
        /// </summary>
        protected readonly Action<string> ErrorHandler;

        public abstract string PropertyName { get; }

        public abstract IEnumerable<AzureAdChangeDetail> HandleProperty(AzureAdChangeDetail propertyChange);

        internal ComplexPropertyProcessorBase(Action<string> errorHandler)
        {
            ErrorHandler = errorHandler;
        }

        internal ComplexPropertyProcessorBase() : this(null)
        {
        }

        protected T Deserialize<T>(string value)
        {
            return new JsonObjectTextConveter<T>().ConvertFromString(value);
        }

        protected bool TryDeserializePreviousMultiValues<T>(AzureAdChangeDetail propertyChange, out IEnumerable<T> result)
        {
            return TryDeserializeMultiValues(propertyChange.PreviousValues, PropertyName, out result);
        }

        protected bool TryDeserializeCurrentMultiValues<T>(AzureAdChangeDetail propertyChange, out IEnumerable<T> result)
        {
            return TryDeserializeMultiValues(propertyChange.CurrentValues, PropertyName, out result);
        }

        protected bool TryDeserializePreviousValue<T>(AzureAdChangeDetail propertyChange, out T result)
        {
            // Only the first previous value is read. An empty list passes null, which
            // TryDeserializeValue reports as success with default(T).
            return TryDeserializeValue(propertyChange.PreviousValues.Count > 0 ? propertyChange.PreviousValues[0] : null, PropertyName, out result);
        }

        protected bool TryDeserializeCurrentValue<T>(AzureAdChangeDetail propertyChange, out T result)
        {
            return TryDeserializeValue(propertyChange.CurrentValues.Count > 0 ? propertyChange.CurrentValues[0] : null, PropertyName, out result);
        }

        /// <summary>
        /// Each non-empty value is parsed as a JSON array of T, and the arrays are joined in order.
        /// For example, "[1,2]" and "[3]" give 1, 2, 3. Null and empty entries are skipped, and an
        /// empty sequence yields an empty list and true.
        /// </summary>
        protected bool TryDeserializeMultiValues<T>(IEnumerable<AzureAdValue> values, string propertyName, out IEnumerable<T> result)
        {
            var resultList = new List<T>();

            foreach (var value in values)
            {
                if (value == null) continue;
                if (string.IsNullOrEmpty(value.Value)) continue;

                if (!WrapDeserialization(propertyName, value.Value, () =>
                {
                    var subResult = Deserialize<List<T>>(value.Value);
                    resultList.AddRange(subResult);
                }))
                {
                    // One bad entry discards everything gathered so far, so the caller gets null
                    // rather than a partial list.
                    result = null;
                    return false;
                }
            }

            result = resultList;
            return true;
        }

        protected bool TryDeserializeValue<T>(AzureAdValue value, string propertyName, out T result)
        {
            // A missing value is treated as absent, not as an error, so true alone does not mean a
            // value was found.
            if (value == null)
            {
                result = default(T);
                return true;
            }

            if (string.IsNullOrEmpty(value.Value))
            {
                result = default(T);
                return true;
            }

            var deserialized = default(T);

            // The lambda writes to the captured local so the parsed value can leave the Action.
            if (WrapDeserialization(propertyName, value.Value, () => deserialized = Deserialize<T>(value.Value)))
            {
                result = deserialized;
                return true;
            }

            result = default(T);
            return false;
        }

        protected bool WrapDeserialization(string propertyName, string stringValue, Action deserializationAction)
        {
            try
            {
                // Any exception from the action is caught, so callers learn of a failure only
                // through the false result.
                deserializationAction();
                return true;
            }
            catch (Exception exception)
            {
                Trace.TraceError("Error while deserializing property {0}. String value: {1}.\r\n{2}",
                    PropertyName ?? string.Empty, propertyName ?? string.Empty, stringValue ?? string.Empty, exception.ToString());
                if (ErrorHandler != null)
                    ErrorHandler(exception.Message);
                return false;
            }
        }
    }
}

/*
 * Attribute processor that wraps another one: it handles a few attributes itself and passes every
 * other attribute to the inner processor.
 */
using Ellavan.ADA.Common;
using System;

namespace Ellavan.ADA.SitServiceWorkflow
{
    public class SitServiceAttributeProcessor : IAttributeProcessor
    {
        private readonly IAttributeProcessor _processor;

        public SitServiceAttributeProcessor(IAttributeProcessor processor)
        {
            _processor = processor;
        }

        /// <summary>
        /// Exceptions are traced and swallowed, so name and value keep whatever they held when the
        /// failure happened.
        /// </summary>
        public void Process(string objectType, ref string name, ref string value)
        {
            try
            {
                // When objectType is set, these attributes return with name and value untouched
                // and never reach the inner processor.
                if (objectType != null)
                {
                    // skip unneeded attributes
                    if (name.Equals(Attributes.USNChanged, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(name, Attributes.UserCertificate, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }

                // WhenChanged and PwdLastSet are handled here and never delegated: the value Never
                // is kept as is, a ticks value becomes a SQL date string, and anything unparsable
                // becomes the maximum SQL date string.
                if (string.Equals(name, Attributes.WhenChanged, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(name, Attributes.PwdLastSet, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.Equals(value, Common.EllavanLists.WellKnownString.Never, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }

                    if (DateTimeSqlUtils.TryParseTicksToSqlDate(value, out var datetimeParsed))
                    {
                        value = datetimeParsed;
                    }
                    else
                    {
                        value = DateTimeSqlUtils.MaxSqlDateString;
                    }
                    return;
                }

                _processor.Process(objectType, ref name, ref value);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError($"Error on processing in-object attributes:\n{ex}");
            }
        }

        /// <summary>
        /// Delegated directly, without the exception handling that Process adds.
        /// </summary>
        public bool TryGetName(string objectType, string sourceName, out string name)
        {
            return _processor.TryGetName(objectType, sourceName, out name);
        }
    }
}

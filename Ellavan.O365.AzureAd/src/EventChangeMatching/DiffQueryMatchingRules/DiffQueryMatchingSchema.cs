/*
 * Maps diff query data to ellavan terms using two resource tables keyed by object type: one gives
 * the property name for a diff query property, the other gives the matching rule for an operation.
 * Each table is loaded on first access and cached in its field. If loading fails, the error is
 * traced and an empty container is cached instead. The load is then not retried, and later lookups
 * run against the empty table rather than throwing.
 */
using System;
using System.Collections.Generic;

using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.Lists;

namespace Ellavan.O365.AzureAd.EventChangeMatching.DiffQueryMatchingRules
{
    internal class DiffQueryMatchingSchema
    {
        private ObjectPropertyContainer detailOperations;
        private ObjectPropertyContainer detailNames;

        private ObjectPropertyContainer DetailOperations
        {
            get { return this.detailOperations ?? (this.detailOperations = LoadResource(ResourceItems.DiffQueryEllavanTypeMapping)); }
        }

        private ObjectPropertyContainer DetailNames
        {
            get { return this.detailNames ?? (this.detailNames = LoadResource(ResourceItems.DiffQueryEllavanChangeMapping)); }
        }

        /// <summary>
        /// The resource name is resolved to a file path relative to the executing module before the
        /// container is loaded.
        /// </summary>
        private static ObjectPropertyContainer LoadResource(string resName)
        {
            try
            {
                return ObjectPropertyContainerLoader.LoadContainer(ListsUtils.GetFilePathByExecModule(resName));
            }
            catch (Exception ex)
            {
                string errMsg = "Cannot load O365 Automatically Matched List from " + resName + " resource " + ex.ToString();
                System.Diagnostics.Trace.TraceError(errMsg);
                return new ObjectPropertyContainer();
            }
        }

        /// <summary>
        /// Returns true only when a mapping exists and is not blank after trimming. A
        /// whitespace-only entry leaves name empty and returns false.
        /// </summary>
        public bool TryGetMatchingPrperty(string objectType, string propertyName, out string name)
        {

            name = this.DetailNames.ItemName(objectType, propertyName);

            if (name == null)
            {
                name = null;
            }
            else
            {
                name = name.Trim();
            }
            return !String.IsNullOrEmpty(name);
        }

        /// <summary>
        /// The operation mapping gives the rule's text, which is then converted to the enum.
        /// </summary>
        public DiffQueryMatchingRule GetMatchingType(string objectType, string operation)
        {
            return this.ConvertDetailOpeartionType(this.DetailOperations.ItemName(objectType, operation));
        }

        /// <summary>
        /// A missing or empty mapping gives Unknown without attempting a parse.
        /// </summary>
        private DiffQueryMatchingRule ConvertDetailOpeartionType(string operationType)
        {
            if (String.IsNullOrEmpty(operationType))
            {
                return DiffQueryMatchingRule.Unknown;
            }
            try
            {
                // Parsing ignores case and surrounding whitespace. Text that names no
                // DiffQueryMatchingRule member makes Enum.Parse throw, which is traced and
                // reported as Unknown.
                return (DiffQueryMatchingRule)Enum.Parse(typeof(DiffQueryMatchingRule), operationType.Trim(), true);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning("Cannot convert Operation Type '{0}' to ellavan diff operation type {1}", operationType, ex.ToString());
                return DiffQueryMatchingRule.Unknown;
            }
        }
    }
}

/*
 * Builds an extended diff property processor whose complex-property processors are chosen by the
 * caller rather than fixed by the class.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors
{
    internal class CustomExtendedDiffPropertyProcessor : ExtendedDiffPropertyProcessorBase
    {
        private readonly IEnumerable<IComplexPropertyProcessor> complexPropProcessorsField;

        /// <summary>
        /// The base receives a new, empty SKU list, so no SKU data is supplied. changeRecorder
        /// defaults to null.
        /// </summary>
        public CustomExtendedDiffPropertyProcessor(IEnumerable<IComplexPropertyProcessor> customProcessors, Action<string> changeRecorder = null) : base(new List<Sku>(), changeRecorder)
        {
            this.complexPropProcessorsField = customProcessors;
        }

        protected override IEnumerable<IComplexPropertyProcessor> ComplexPropProcessors
        {
            get { return complexPropProcessorsField; }
        }
    }
}

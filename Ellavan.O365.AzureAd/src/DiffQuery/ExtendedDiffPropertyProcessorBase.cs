/*
 * Expands complex property diffs into finer-grained change details. HandleExtendedProperties walks
 * each change's details and finds the first registered IComplexPropertyProcessor whose
 * PropertyName matches the detail's internal name. It replaces that detail with whatever the
 * processor returns and leaves unmatched details alone. The processor list is built lazily from
 * the SKU list and log callback given to the constructor, then cached for the instance's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    internal abstract class ExtendedDiffPropertyProcessorBase : IExtendedDiffPropertyProcessor
    {
        private readonly IEnumerable<Sku> _skus;
        private readonly Action<string> _logMessage;

        protected ExtendedDiffPropertyProcessorBase(IEnumerable<Sku> skus, Action<string> logMessage = null)
        {
            _skus = skus;
            _logMessage = logMessage;
        }

        /// <summary>
        /// Each name here gets its own MultiStringComplexPropertyProcessor when the processor list
        /// is first built.
        /// </summary>
        private static readonly IEnumerable<string> MultiValueSingleItemProperty = new List<string>
        {
            "businessPhones",
            "proxyAddresses"
        };

        private static readonly IEnumerable<string> SingleMultiValueProperty = new List<string>
        {
            "assignedPlans",

        };
        private IEnumerable<IComplexPropertyProcessor> complexPropProcessors;
        /// <summary>
        /// Built on first read and then reused, and derived classes may override it to supply a
        /// different set. Lookup takes the first match, so the fixed processors listed first take
        /// precedence over the generated ones for the same name.
        /// </summary>
        protected virtual IEnumerable<IComplexPropertyProcessor> ComplexPropProcessors
        {
            get
            {
                if (complexPropProcessors == null)
                {
                    var tmpProcessors = new List<IComplexPropertyProcessor>
                    {
                        new AssignedPlansProcessorStub(),
                        new AssignedLicensesProcessor(_skus, _logMessage),
                        new LicenseAssignmentStateProcessor(_skus, _logMessage),
                        new PasswordProfileProcessor(_logMessage)
                    };
                    foreach (var e in MultiValueSingleItemProperty)
                        tmpProcessors.Add(new MultiStringComplexPropertyProcessor(e, _logMessage));
                    foreach (var e in SingleMultiValueProperty)
                        tmpProcessors.Add(new SingleMultiValuePropertyProcessor(e, _logMessage));
                    complexPropProcessors = tmpProcessors;
                }
                return complexPropProcessors;
            }
        }

        public void HandleExtendedProperties(JsonNode batch, IEnumerable<AzureAdChange> changes)
        {
            foreach (var change in changes)
            {
                var extendedChangeList = new List<AzureAdChangeDetail>();
                // Walking backwards keeps the indexes of unvisited details valid when RemoveAt
                // drops the current one.
                for (var i = change.ChangeDetails.Count - 1; i >= 0; i--)
                {
                    var detail = change.ChangeDetails[i];

                    var processor = ComplexPropProcessors.FirstOrDefault(o => o.PropertyName.Equals(detail.PropertyNameInternal));

                    if (processor != null)
                    {
                        try
                        {
                            // ToList forces the processor's output to be enumerated inside the
                            // try, so failures during enumeration are caught as well.
                            var extendedDetails = processor.HandleProperty(detail).ToList();
                            if (extendedDetails != null && extendedDetails.Any())
                                extendedChangeList.AddRange(extendedDetails);
                            // Removal happens only after the expansion succeeded; on an exception
                            // the original detail stays in the list unchanged.
                            change.ChangeDetails.RemoveAt(i);
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError(
                                "[ExtendedDiffPropertyProcessorBase.HandleExtendedProperties] Error handling extended property '{0}'. ObjectId: {1}. Exception: {2}",
                                detail.PropertyNameInternal ?? string.Empty, change.ObjectGuid.ToString(),
                                ex.ToString());
                            // The full exception goes to the trace, while the optional callback
                            // gets only the message.
                            _logMessage?.Invoke(ex.Message);
                        }
                    }
                }

                // Replacements are appended after the loop, so they land at the end of the list
                // and are not matched against processors in this pass.
                if (extendedChangeList.Any())
                    change.ChangeDetails.AddRange(extendedChangeList);
            }
        }
    }
}

/*
 * Turns an audited change of a multi-valued string property into one change detail that lists,
 * compared case-insensitively, which strings were added and which were removed. HandleProperty
 * deserializes the previous and current value lists through the base class and stops with an empty
 * result if either fails. Otherwise CreateDetails diffs the lists with GetAdded and GetRemoved and
 * joins each side into a single delimited value via CreateValue. CreateDetail stamps the name
 * given to the constructor on the detail, and subclasses may override it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling
{
    internal class MultiStringComplexPropertyProcessor : ComplexPropertyProcessorBase
    {
        /// <summary>
        /// Separator used by CreateValue, so added strings "c" and "d" become the single value "c,
        /// d".
        /// </summary>
        public const string Delimiter = ", ";

        private readonly string propertyName;

        /// <summary>
        /// Constructs processor for string enumerations.
        /// </summary>
        /// <param name="propertyName">Property name as it appears in Azure changes.</param>
        /// <param name="logger">Call-back for logging details.</param>
        public MultiStringComplexPropertyProcessor (string propertyName, Action<string> logger)
            : base(logger)
        {
            this.propertyName = propertyName;
        }

        /// <inheritdoc />
        public override string PropertyName => propertyName;

        /// <inheritdoc />
        public override IEnumerable<AzureAdChangeDetail> HandleProperty (AzureAdChangeDetail complexDetail)
        {
            List<AzureAdChangeDetail> details = new List<AzureAdChangeDetail>();

            // A failed deserialization on either side yields an empty list, so no detail is
            // reported at all, whereas a successful diff always produces exactly one.
            if (!TryDeserializePreviousMultiValues<string>(complexDetail, out IEnumerable<string> valuesRaw))
            {
                return details;
            }
            if (!TryDeserializeCurrentMultiValues<string>(complexDetail, out IEnumerable<string> currentRaw))
            {
                return details;
            }

            details.AddRange(CreateDetails(valuesRaw, currentRaw));

            return details;
        }

        /// <summary>
        /// Creates a collection of changes for string enumerations.
        /// </summary>
        /// <param name="originalValue">Original values.</param>
        /// <param name="modifiedValue">Updated values.</param>
        /// <returns></returns>
        public IEnumerable<AzureAdChangeDetail> CreateDetails (IEnumerable<string> originalValue,
            IEnumerable<string> modifiedValue)
        {
            IEnumerable<string> added;
            IEnumerable<string> removed;
            AzureAdChangeDetail detail;

            List<AzureAdChangeDetail> details = new List<AzureAdChangeDetail>();

            // Example: original ["A","b"] and modified ["B","c"] give added ["c"] and removed
            // ["A"], while "b"/"B" counts as unchanged because the comparison ignores case.
            added = GetAdded(originalValue, modifiedValue);
            removed = GetRemoved(originalValue, modifiedValue);
            detail = CreateDetail();

            // The one detail is returned even when both lists are empty, and then it carries no
            // values; an add-only change leaves PreviousValues empty, and a remove-only change
            // leaves CurrentValues empty.
            if (added.Any())
            {
                detail.CurrentValues.Add(CreateValue(added));
            }
            if (removed.Any())
            {
                detail.PreviousValues.Add(CreateValue(removed));
            }

            details.Add(detail);

            return details;
        }

        public virtual AzureAdChangeDetail CreateDetail ()
        {
            AzureAdChangeDetail detail = new AzureAdChangeDetail { PropertyName = PropertyName };

            detail.PropertyNameInternal = PropertyName;
            detail.PropertyType = DetailValueType.MultiValue;

            return detail;
        }

        /// <summary>
        /// Creates value as concatenation of strings.
        /// </summary>
        /// <param name="values">Values to join.</param>
        /// <returns></returns>
        public static AzureAdValue CreateValue (IEnumerable<string> values)
        {
            return new AzureAdValue { Value = string.Join(Delimiter, values) };
        }

        /// <summary>
        /// Returns the items of seqRight that have no case-insensitive match in seqLeft, in
        /// seqRight order; duplicates in seqRight are each kept, and seqLeft is rescanned for every
        /// item, so the cost grows with the product of both lengths.
        /// </summary>
        public static IEnumerable<string> GetAdded (
            IEnumerable<string> seqLeft,
            IEnumerable<string> seqRight
        )
        {
            List<string> itemsLeftOnly = new List<string>();

            foreach (string itemRight in seqRight)
            {
                if (seqLeft.FirstOrDefault(itemLeft => string.Equals(itemLeft, itemRight,
                    StringComparison.OrdinalIgnoreCase)) == null)
                {
                    itemsLeftOnly.Add(itemRight);
                }
            }

            return itemsLeftOnly;
        }

        /// <summary>
        /// Mirror of GetAdded: keeps the items of seqLeft that have no case-insensitive match in
        /// seqRight, in seqLeft order.
        /// </summary>
        public static IEnumerable<string> GetRemoved (
            IEnumerable<string> seqLeft,
            IEnumerable<string> seqRight
        )
        {
            List<string> itemsLeftOnly = new List<string>();

            foreach (string itemLeft in seqLeft)
            {
                if (seqRight.FirstOrDefault(itemRight =>
                    string.Equals(itemLeft, itemRight, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    itemsLeftOnly.Add(itemLeft);
                }
            }

            return itemsLeftOnly;
        }
    }
}

/*
 * Converts an audited change of the PasswordPolicies string list into one single-valued detail for
 * each policy that appears on only one side of the change. HandleProperty deserializes both lists
 * through the base class, trims every entry and passes them to CreateDetails, which compares them
 * case-insensitively with its own private GetAdded and GetRemoved. Policies present only in the
 * new list are yielded first, then those present only in the old list, each marked with the Unset
 * and NoValue placeholders in opposite order. The AzurePasswordProtection entry is dropped on
 * either side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.AzureAd.Lists;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling
{
    internal sealed class PasswordPolicyProcessor : ComplexPropertyProcessorBase
    {
        public override string PropertyName => "PasswordPolicies";

        private AzureAdChangeDetail CreatePasswordChangeDetail (string policyName)
        {
            // The display name wraps the result of AzureAdChangeFinalizer.CapsWordsParse as "Set
            // Password On ... To", while PropertyNameInternal keeps "PasswordPolicies" for every
            // generated detail.
            string propertyName = AzureAdChangeFinalizer.CapsWordsParse(policyName, false);

            return new AzureAdChangeDetail
            {
                PropertyName       = "Set Password On " + propertyName + " To",
                PropertyNameInternal = PropertyName,
                PropertyType       = DetailValueType.SingleValue
            };
        }

        /// <inheritdoc />
        public override IEnumerable<AzureAdChangeDetail> HandleProperty (AzureAdChangeDetail complexDetail)
        {
            // Parsing expected values
            if (!TryDeserializePreviousMultiValues<string>(complexDetail, out IEnumerable<string> valuesRaw))
            {
                // If either side fails to deserialize, processing ends with no details.
                return new List<AzureAdChangeDetail>();
            }
            if (!TryDeserializeCurrentMultiValues<string>(complexDetail, out IEnumerable<string> currentRaw))
            {
                return new List<AzureAdChangeDetail>();
            }

            // Trimming comes before the case-insensitive diff, so " A " and "a" count as the same
            // policy; ToList materializes the lists so the diffs can scan them repeatedly.
            return CreateDetails(valuesRaw.Select(value => value.Trim()).ToList(),
                currentRaw.Select(value => value.Trim()).ToList());
        }

        /// <summary>
        /// Runs as an iterator, so the diffing and detail creation happen only when the caller
        /// enumerates the result, and they run again on each enumeration.
        /// </summary>
        private IEnumerable<AzureAdChangeDetail> CreateDetails (List<string> valuesRaw,
            List<string> currentRaw)
        {
            IEnumerable<string> itemsAdded = GetAdded(valuesRaw, currentRaw);

            foreach (string addedItem in itemsAdded)
            {
                if (!TryCreatePasswordDetail(addedItem, out AzureAdChangeDetail detail))
                {
                    continue;
                }

                // For an added policy, the previous side gets UnsetPlaceholder and the current
                // side gets NoValuePlaceholder; removed policies below get the reverse pairing.
                detail.PreviousValues.Add(new AzureAdValue { Value = AzureAdValueBuilderFactory.UnsetPlaceholder });
                detail.CurrentValues.Add(new AzureAdValue { Value = AzureAdValueBuilderFactory.NoValuePlaceholder });

                yield return detail;
            }

            IEnumerable<string> itemsRemaining = GetRemoved(valuesRaw, currentRaw);

            foreach (string removedItem in itemsRemaining)
            {
                if (!TryCreatePasswordDetail(removedItem, out AzureAdChangeDetail detail))
                {
                    continue;
                }

                detail.PreviousValues.Add(new AzureAdValue { Value = AzureAdValueBuilderFactory.NoValuePlaceholder });
                detail.CurrentValues.Add(new AzureAdValue { Value = AzureAdValueBuilderFactory.UnsetPlaceholder });

                yield return detail;
            }
        }

        /// <summary>
        /// Returns false with a null detail for AzurePasswordProtection, matched
        /// case-insensitively, so both loops skip it; any other name yields a new detail.
        /// </summary>
        private bool TryCreatePasswordDetail (string passwordRaw, out AzureAdChangeDetail detail)
        {
            if (string.Equals(passwordRaw, "AzurePasswordProtection", StringComparison.OrdinalIgnoreCase))
            {
                // Skip unsupported options
                detail = null;
                return false;
            }

            detail = CreatePasswordChangeDetail(passwordRaw);
            return true;
        }

        /// <summary>
        /// Gets items that exist in right sequence only.
        /// </summary>
        /// <param name="seqLeft">Left sequence.</param>
        /// <param name="seqRight">Right sequence.</param>
        /// <returns></returns>
        private static IEnumerable<string> GetAdded (List<string> seqLeft, IEnumerable<string> seqRight)
        {
            // Example: seqLeft ["A"] and seqRight ["a","B"] give ["B"]; duplicates in seqRight are
            // each kept.
            List<string> itemsLeftOnly = new List<string>();

            foreach (string itemRight in seqRight)
            {
                if (seqLeft.Any(itemLeft => itemLeft.Equals(itemRight, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                itemsLeftOnly.Add(itemRight);
            }

            return itemsLeftOnly;
        }

        /// <summary>
        /// Gets items that exist in left sequence only.
        /// </summary>
        /// <param name="seqLeft">Left sequence.</param>
        /// <param name="seqRight">Right sequence.</param>
        /// <returns></returns>
        private static IEnumerable<string> GetRemoved (IEnumerable<string> seqLeft ,
            List<string> seqRight)
        {
            // Example: seqLeft ["A","C"] and seqRight ["a"] give ["C"], in seqLeft order.
            List<string> itemsLeftOnly = new List<string>();

            foreach (string itemLeft in seqLeft)
            {
                if (seqRight.Any(itemRight => itemLeft.Equals(itemRight, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                itemsLeftOnly.Add(itemLeft);
            }

            return itemsLeftOnly;
        }
    }
}

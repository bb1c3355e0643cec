/*
 * Rewrites boolean values into display titles. For every change detail whose property schema type
 * is Boolean, current and previous values equal to "True" or "False" are replaced with the MFA
 * enabled or disabled titles.
 */
using System.Collections.Generic;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    internal class MsGraphPostProcessing
    {
        private readonly DefaultPropertySchemaProvider _propertySchemaProvider = new DefaultPropertySchemaProvider();

        private void ProcessMfaPropertyValues(IEnumerable<AzureAdChange> changes)
        {
            foreach (var change in changes)
            {
                foreach (var changeDetail in change.ChangeDetails)
                {
                    // Properties with no known schema for the object type are skipped.
                    if (_propertySchemaProvider.TryGetPropertySchema(change.ObjectType, changeDetail.PropertyNameInternal,
                            out SchemaProperty propertySchemaProperty)
                        && AzureAdValueType.Boolean.Equals(propertySchemaProperty.Type))
                    {
                        changeDetail.CurrentValues.ForEach(PrepareMfaValue);
                        changeDetail.PreviousValues.ForEach(PrepareMfaValue);
                    }
                }
            }
        }

        private static void PrepareMfaValue(AzureAdValue azureAdValue)
        {
            // The comparison is exact and case-sensitive, so "true" or any other value passes
            // through unchanged.
            if (azureAdValue.Value == bool.TrueString)
                azureAdValue.Value = LowLevelStrings.MfaEnabledTitle;
            else if (azureAdValue.Value == bool.FalseString)
                azureAdValue.Value = LowLevelStrings.MfaDisabledTitle;
        }


        /// <summary>
        /// Entry point; the changes in the list are modified in place.
        /// </summary>
        public void Process(IList<AzureAdChange> changes)
        {
            ProcessMfaPropertyValues(changes);
        }
    }
}

// Added: missing from the tree; written from its callers (MaapiBasedChangeCreator, which tries each
// builder on each property of an event, and AssignedLicenseDetailsBuilder).
using System;
using System.Collections.Generic;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    /// <summary>
    /// Turns one management API property into change details, when the property is the one the
    /// builder is for.
    /// </summary>
    internal abstract class MaapiChangeDetailBuilder
    {
        /// <summary>The name of the management API property this builder reads.</summary>
        protected abstract string MaapiPropertyName { get; }

        /// <summary>The property name the built details carry.</summary>
        protected abstract string ChangePropertyName { get; }

        /// <summary>
        /// False (and no details) when the property is not this builder's or can't be read.
        /// </summary>
        public abstract bool TryBuild(MaapiProperty property, out IEnumerable<AzureAdChangeDetail> changeDetails);

        /// <summary>
        /// True when the property is this builder's (name compared without case) and has both a
        /// current and a previous value to read.
        /// </summary>
        protected bool CheckMaapiProperty(MaapiProperty property)
        {
            return property != null
                   && string.Equals(property.Name, MaapiPropertyName, StringComparison.OrdinalIgnoreCase)
                   && property.CurrentValue.Count > 0
                   && property.PreviousValue.Count > 0;
        }
    }
}

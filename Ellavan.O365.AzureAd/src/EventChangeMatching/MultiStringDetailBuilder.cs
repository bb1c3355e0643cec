// Lost from the tree; written from its caller (MaapiBasedChangeCreator) and its base
// MaapiChangeDetailBuilder: one multi-string detail, under the change's name, from the values of
// one Management API property.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    internal class MultiStringDetailBuilder : MaapiChangeDetailBuilder
    {
        private readonly string maapiPropertyName;

        private readonly string changePropertyName;

        public MultiStringDetailBuilder(string maapiPropertyName, string changePropertyName)
        {
            this.maapiPropertyName = maapiPropertyName;
            this.changePropertyName = changePropertyName;
        }

        protected override string MaapiPropertyName => this.maapiPropertyName;

        protected override string ChangePropertyName => this.changePropertyName;

        /// <summary>The property's own, with at least one value on either side.</summary>
        public override bool TryBuild(MaapiProperty property, out IEnumerable<AzureAdChangeDetail> changeDetails)
        {
            changeDetails = null;
            if (property == null
                || !string.Equals(property.Name, MaapiPropertyName, StringComparison.OrdinalIgnoreCase)
                || (property.CurrentValue.Count == 0 && property.PreviousValue.Count == 0))
            {
                return false;
            }

            var detail = new AzureAdChangeDetail
            {
                PropertyName = ChangePropertyName,
                PropertyNameInternal = MaapiPropertyName,
                PropertyType = DetailValueType.MultiString
            };
            detail.CurrentValues.AddRange(property.CurrentValue.Select(v => new AzureAdValue { Value = v }));
            detail.PreviousValues.AddRange(property.PreviousValue.Select(v => new AzureAdValue { Value = v }));
            changeDetails = new[] { detail };
            return true;
        }
    }

    /// <summary>The new manager of a user, as a detail under the change-manager name.</summary>
    internal class NewManagerDetailBuilder : MultiStringDetailBuilder
    {
        public NewManagerDetailBuilder()
            : base(MaapiBasedChangeCreator.ManagerAdded, MaapiBasedChangeCreator.ChangeManager)
        {
        }
    }
}

/*
 * Stores an assigned license as a state-in-time entity: ids, SKU identifier and license-to-plan
 * links, whose collection starts empty and is never null.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class UserAssignedLicenseEntity:StateInTimeEntity
    {
        public long Id { get; set; }

        public long LicenseSetId { get; set; }

        public ICollection<LicenseToPlanEntity> LicenseToPlans { get; } = new List<LicenseToPlanEntity>();

        public System.Guid SkuId { get; set; }
    }
}

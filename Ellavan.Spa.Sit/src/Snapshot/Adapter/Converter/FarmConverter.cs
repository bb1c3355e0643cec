/*
 * Copies the farm Id, the farm account's Id and the two guest sharing flags; FarmAccount is
 * dereferenced, so it must be present.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using Ellavan.Spa.Common.Converter;
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
    using Ellavan.Spa.Sit.Snapshot.Entity.Common;

    internal class FarmConverter : IConverter<STFarm, Farm>
    {
        public Farm Convert(STFarm farm)
        {
            return new(farm.Id, farm.FarmAccount.Id, farm.GuestSharingEnabled, farm.GuestSharingUIEnabled);
        }
    }
}

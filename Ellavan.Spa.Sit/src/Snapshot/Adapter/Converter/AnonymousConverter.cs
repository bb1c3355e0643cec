/*
 * Turns a collected anonymous policy into a snapshot Anonymous record tagged with the
 * construction-time spaId. The policy, zone and allowed state are each mapped by numeric cast in
 * EnumConverter, so the source and target enums must keep matching values.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using Ellavan.Spa.Common.Converter;
    using Ellavan.Spa.Sit.Snapshot.Adapter.Entity;
    using Ellavan.Spa.Sit.Snapshot.Entity.Common;

    internal class AnonymousConverter : IConverter<CollectAnonymousPolicy, Anonymous>
    {
        private readonly int spaId;

        public AnonymousConverter(int spaId)
        {
            this.spaId = spaId;
        }

        public Anonymous Convert(CollectAnonymousPolicy input)
        {
            return new Anonymous(
                EnumConverter.Convert(input.Policy),
                EnumConverter.Convert(input.Zone),
                EnumConverter.Convert(input.IsAnonymousAllowed),
                this.spaId
                );
        }
    }
}

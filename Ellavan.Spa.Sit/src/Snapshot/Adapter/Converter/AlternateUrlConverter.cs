/*
 * Builds a snapshot AlternateUrl from a collected URL and its type, tagging it with the spaId
 * given at construction and an id taken from the injected generator.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using Ellavan.Spa.Common.Converter;
    using Ellavan.Spa.Sit.Snapshot.Adapter.Entity;
    using Ellavan.Spa.Sit.Snapshot.Entity.Common;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.IdGenerator;

    internal class AlternateUrlConverter : IConverter<AlternateUrlWithType, AlternateUrl>
    {
        private readonly int spaId;
        private readonly IIdGenerator idGenerator;

        public AlternateUrlConverter(int spaId, IIdGenerator idGenerator)
        {
            this.spaId = spaId;
            this.idGenerator = Throw.IfNullElseReturn(idGenerator, nameof(idGenerator));
        }

        public AlternateUrl Convert(AlternateUrlWithType input)
        {
            // The generator is called once per conversion; the URL's zone is mapped by a numeric
            // cast in EnumConverter.
            var id = this.idGenerator.GenerateId();
            return new AlternateUrl(id, input.AlternateUrl.Url, EnumConverter.Convert(input.AlternateUrl.Zone), this.spaId, input.Type);
        }
    }
}

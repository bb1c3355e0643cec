/*
 * Builds a TransitPrincipal from a processed principal, pairing its transit id with its global id
 * and copying nothing else.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using Common.Converter;
    using Snapshot.Entity.Common;

    using Collect.PrincipalProcessor;

    internal class TransitPrincipalConverter : IConverter<MPrincipal, TransitPrincipal   >
    {
        public TransitPrincipal Convert(MPrincipal source)
        {
            return new TransitPrincipal(id: source.TransitId, globalId: source.GlobalId);
        }
    }
}

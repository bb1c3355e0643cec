/*
 * Copies a processed principal's global id, name and SID into a Principal, translating its type
 * through EnumConverter.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using Common.Converter;
    using Snapshot.Entity.Common;

    using Collect.PrincipalProcessor;

    internal class PrincipalConverter : IConverter<MPrincipal, Principal>
    {
        public Principal Convert(MPrincipal source)
        {
            return new Principal(source.GlobalId, source.Name, sid: source.Sid, type: EnumConverter.Convert(source.Type));
        }
    }
}

/*
 * Copies a collected principal into a snapshot Principal. Its identity is replaced with an id from
 * a generator keyed by the whole MPrincipal object. Its type and well-known type are converted
 * through EnumsConverter casts.
 */
using Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    class PrincipalConverter : IConverter<MPrincipal, Principal>
    {
        readonly IContextIdGenerator<MPrincipal> idGenerator;

        public PrincipalConverter(IContextIdGenerator<MPrincipal> idGenerator)
        {
            this.idGenerator = idGenerator.IfNullElseReturn(nameof(idGenerator));
        }

        public Principal Convert(MPrincipal input)
        {
            // Name, display name, AAD id, email, role template id and the two group flags are
            // copied as they are. No field is checked for null here.
            return new Principal(
                this.idGenerator.GenerateId(input),
                input.Name,
                input.DisplayName,
                input.AadId,
                input.Email,
                input.RoleTemplateId,
                input.IsDynamicGroup,
                input.IsOffice365Group,
                EnumsConverter.Convert(input.Type),
                EnumsConverter.Convert(input.WellKnownType));
        }
    }
}

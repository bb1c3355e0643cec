/*
 * Builds an on-premises directory principal source from a collected principal. Its id comes from a
 * generator keyed by the principal's Id, and Upn, Sid and DomainName are copied from its
 * OnPremiseInfo.
 */
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;
using Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    internal class WindowsActiveDirectoryPrincipalSourceConverter
        : IConverter<MPrincipal, WindowsActiveDirectoryPrincipalSource>
    {
        private readonly IContextIdGenerator<long> _idGenerator;

        public WindowsActiveDirectoryPrincipalSourceConverter(IContextIdGenerator<long> idGenerator)
        {
            _idGenerator = idGenerator;
        }

        public WindowsActiveDirectoryPrincipalSource Convert(MPrincipal principal)
        {
            var id = _idGenerator.GenerateId(principal.Id);
            // OnPremiseInfo must be non-null: it is dereferenced three times here, and a null
            // throws NullReferenceException.
            return new WindowsActiveDirectoryPrincipalSource(id, principal.OnPremiseInfo.Upn, principal.OnPremiseInfo.Sid, principal.OnPremiseInfo.DomainName);
        }
    }
}

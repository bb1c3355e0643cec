/*
 * Turns a collected site principal into the int snapshot id of that administrator. It does this by
 * passing the principal's Id through a long-keyed context id generator given at construction.
 */
using System;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    class AdministratorConverter : IConverter<Principal, int>
    {
        readonly IContextIdGenerator<long> idGenerator;
        
        public AdministratorConverter(IContextIdGenerator<long> idGenerator)
        {
            this.idGenerator = idGenerator.IfNullElseReturn(nameof(idGenerator));
        }
        
        public int Convert(Principal input)
        {
            // Only input.Id is read; all other principal fields are dropped here.
            return this.idGenerator.GenerateId(input.Id);
        }
    }
}

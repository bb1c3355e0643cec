/*
 * Builds a WebApplication row from a collected web application, giving it a newly generated id and
 * translating its user policy permissions through EnumConverter.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using System;

    using Common.Converter;
    using Common.IdGenerator;
    using Snapshot.Entity.Common;
    using SharePoint.Audit.Services.Interfaces;
    using SharePoint.Audit.Services.Interfaces.StateInTime.Objects;

    using Throw = Ellavan.Common.Sit.Throw;

    internal class WebApplicationConverter : IConverter<STWebApplication, WebApplication>
    {
        private readonly IIdGenerator generator;

        public WebApplicationConverter(IIdGenerator generator)
        {
            this.generator = Throw.IfNullElseReturn(generator, nameof(generator));
        }

        public WebApplication Convert(STWebApplication source)
        {
            var id = generator.GenerateId();
            // A web application with no managed account gets -1 as its app pool account id, the
            // same marker ObjectConverter uses for a missing parent.
            return new WebApplication(
                id: id,
                name: source.Name,
                url: source.Url,
                isAdminWebApp: source.IsCentralAdministration,
                userPolicyPermissions: EnumConverter.Convert(source.Permissions),
                appPoolAccountId: source.ManagedAccount?.Id ?? -1);
        }
    }
}

/*
 * Produces local session settings from the short-term data path. Convert ignores its node argument
 * and fetches a resolver from the provider on each call. It resolves the well-known short-term
 * path, using an empty string when that path is null, and then expands environment variables in
 * the resolved result.
 */
using System;

using Ellavan.Common.DataPathResolver;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions.Configuration;
using Ellavan.AuditCore;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class LocalSessionConverter : IConverter<IACNode, LocalSessionsConfiguration>
    {
        private readonly IProvider<IDataPathResolver> _dataPathResolverProvider;

        public LocalSessionConverter(IProvider<IDataPathResolver> dataPathResolverProvider)
        {
            _dataPathResolverProvider = dataPathResolverProvider;

        }



        public LocalSessionsConfiguration Convert(IACNode commonSettings)
        {
            var dataPathResolver = _dataPathResolverProvider.Get();
            string dataPath = WellKnownDataPath.ShortTerm ?? string.Empty;


            return new LocalSessionsConfiguration(Environment.ExpandEnvironmentVariables(dataPathResolver.ResolveDataPath(dataPath)));
        }

        

    }
}

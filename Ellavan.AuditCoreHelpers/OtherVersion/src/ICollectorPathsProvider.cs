/*
 * Extends the data path resolver with lookups of the log and short-term storage paths for each
 * data source.
 */
using System;
using Ellavan.Common.DataPathResolver;

namespace Ellavan.AuditCoreHelpers
{
    public interface ICollectorPathsProvider : IDataPathResolver
    {
        string GetLogsPath( Guid dataSourceGuid );
        string GetShortTermPath( Guid dataSourceGuid );
    }
}

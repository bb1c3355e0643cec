/*
 * Extends the data path resolver with log and short-term storage folders for each data source
 * Guid.
 */
using Ellavan.Common.DataPathResolver;
using System;

namespace Ellavan.AuditCoreHelpers
{
    public interface ICollectorPathsProvider : IDataPathResolver
    {
        string GetLogsPath(Guid dataSourceGuid);
        string GetShortTermPath(Guid dataSourceGuid);
    }
}

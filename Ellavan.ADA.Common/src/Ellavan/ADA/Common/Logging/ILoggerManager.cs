/*
 * Provides the current ILogger, makes and lists backups, and applies retention by a number of
 * days.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Repository;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
    public interface ILoggerManager : IRetentionPolicyByDays
    {
        ILogger GetLogger();
        void Backup();
        IEnumerable<ILogger> GetBackups();
    }
}

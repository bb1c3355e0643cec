/*
 * Creates a SingleInstance handle whose name is fixed by the server, database and audited system
 * it guards.
 */
using Ellavan.Common.Services.Security;
using Ellavan.Common.Services.Threading;
using System;

namespace Ellavan.ADA.Common.DBReporting
{
  public class CommonSitHelper
  {
    public static SingleInstance CreateSitSyncHandle(string serverName, string database, Guid auditedSystemId)
    {
      // Hashing with SHA-1 keeps the hashed part of the name the same length, however long the
      // inputs are.
      return new SingleInstance(SynchronizationHelper.CreateGlobalWaitHandleName(Hash.CreateSHA1Hash(string.Format("{0}{1}{2}{3}", (object) nameof (CommonSitHelper), (object) serverName, (object) database, (object) auditedSystemId))));
    }
  }
}

/*
 * Disposable contract that applies session retention for a given product code.
 */
using System;

namespace Ellavan.ADA.Common.DBReporting
{
    public interface ISitRetentionManager : IDisposable
    {
        void RetainSessions(int productCode);
    }
}

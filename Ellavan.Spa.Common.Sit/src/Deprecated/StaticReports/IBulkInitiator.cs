/*
 * Declares a disposable initiator with a single InitBulkOperation call, unlike the action-based
 * Database.Bulk variant.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.StaticReports
{
    using System;
    
    public interface IBulkInitiator : IDisposable
    {
        void InitBulkOperation();
    }
}

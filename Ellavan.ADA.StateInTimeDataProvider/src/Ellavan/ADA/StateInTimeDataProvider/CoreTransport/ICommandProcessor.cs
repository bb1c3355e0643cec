using System;
using Ellavan.AuditCore;

namespace Ellavan.ADA.StateInTimeDataProvider.CoreTransport
{
    /// <summary>
    /// Command processor interface.
    /// </summary>
    public interface ICommandProcessor : IDisposable
    {
        /// <summary>
        /// Provides command parameters query and execution.
        /// </summary>
        IACNode Invoke();

        /// <summary>
        /// Define if command have more data to return.
        /// </summary>
        bool HasMoreData();
    }
}

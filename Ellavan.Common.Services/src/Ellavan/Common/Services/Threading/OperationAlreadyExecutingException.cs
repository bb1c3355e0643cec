using System;

namespace Ellavan.Common.Services.Threading
{
    /// <summary>
    /// Thrown when a section that only one process may run is already running.
    /// </summary>
    [Serializable]
    public class OperationAlreadyExecutingException : InvalidOperationException
    {
        public OperationAlreadyExecutingException(string message)
            : base(message)
        {
        }
    }
}

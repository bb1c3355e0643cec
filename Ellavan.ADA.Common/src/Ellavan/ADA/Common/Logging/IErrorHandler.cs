using System.Collections.Generic;

namespace Ellavan.ADA.Common.Logging
{
    //Represent default async error hander interface
    public interface IErrorHandler<T> 
    {
        void LogError(T error);
        /// <summary>
        /// Batch form of LogError that takes several errors in one call.
        /// </summary>
        void LogErrors(IEnumerable<T> errors);
    }
}

/*
 * Runs a named request function, taking a set of exception types that the implementation passes
 * through to the caller.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Collect.RequestExecution {
    internal interface IRequestExecutor {
        T ExecuteRequest<T>(Func<T> request, string requestName, IReadOnlyCollection<Type> errorsToPassThrough);
    }
}

/*
 * Runs actions or functions so their exceptions go to a handler instead of the caller, using
 * ExceptionHelper.ExecuteWithHandleException with Exception as the catch type. The overloads that
 * take a list of types rethrow any exception matching one of them.
 */
using System;
using System.Linq;

using Common.Logging;

namespace Ellavan.Spa.Common.Core
{
    public static class ActionHelper
    {
        /// <summary>
        /// Any exception is logged with errorMessage through ExceptionHelper.LogException and not
        /// rethrown.
        /// </summary>
        public static void ExecuteNoThrowAction(Action action, string errorMessage, ILog logger)
        {
            ExceptionHelper.ExecuteWithHandleException<Exception>(action, e => ExceptionHelper.LogException(logger, e, errorMessage));
        }
        public static bool ExecuteNoThrowAction(Action action,
            Action<Exception> handler,
            params Type[] excludedExceptionsType)
        {
            // Becomes true only after action finishes, so a handled exception makes the method
            // return false.
            bool result = false;
            ExceptionHelper.ExecuteWithHandleException<Exception>(
                () =>
                {
                    action();
                    result = true;
                },
                e =>
                {
                    // IsInstanceOfType also matches subclasses, so listing ArgumentException
                    // rethrows an ArgumentNullException as well.
                    if (excludedExceptionsType.Any(excludedExceptionType => excludedExceptionType.IsInstanceOfType(e)))
                        throw e;

                    handler(e);
                });
            return result;
        }
        public static T ExecuteNoThrowFunction<T>(Func<T> func, 
            Action<Exception> handler,
            T defaultResult = default(T),
            params Type[] exceptionTypesNotToCatch)
        {
            // On a handled exception the caller gets defaultResult, which is default(T) unless
            // given; passing excluded types needs defaultResult to be passed explicitly, since
            // params follows the optional parameter.
            T result = defaultResult;
            ExceptionHelper.ExecuteWithHandleException<Exception>(
                () => { result = func(); },
                e =>
                {
                    if (exceptionTypesNotToCatch.Any(excludedExceptionType => excludedExceptionType.IsInstanceOfType(e)))
                        throw e;

                    handler(e);
                });
            return result;
        }
    }
}

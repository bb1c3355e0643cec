using System;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Runs a call and rethrows whatever it throws as the exception the given factory builds from it.
    /// </summary>
    internal class DoReThrowHelper
    {
        private readonly Func<Exception, Exception> _createException;

        public DoReThrowHelper(Func<Exception, Exception> createException)
        {
            _createException = createException;
        }

        public void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                throw _createException(e);
            }
        }

        public TResult Invoke<TResult>(Func<TResult> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                throw _createException(e);
            }
        }
    }
}

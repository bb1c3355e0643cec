/*
 * Carries a failed task's context and the exception behind the failure to event handlers; both
 * values are stored as given, without checks.
 */
using System;

namespace Ellavan.Spa.Common.Sit
{
    internal class TaskFailedEventArgs<TContext> : EventArgs
    {
        readonly TContext  _context  ;
        readonly Exception _exception;

        public TaskFailedEventArgs( TContext x, Exception y ) 
        {
            _context   = x;
            _exception = y;
        }

        public TContext  Context   => _context  ;
        public Exception Exception => _exception;
    }
}

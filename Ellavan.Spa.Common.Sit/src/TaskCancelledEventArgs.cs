/*
 * Carries a cancelled task's context to event handlers; the constructor stores the value as given.
 */
using System;

namespace Ellavan.Spa.Common.Sit
{
    internal class TaskCancelledEventArgs<TContext> : EventArgs
    {
        readonly TContext _context;

        public TaskCancelledEventArgs( TContext x ) 
        {
            _context = x;
        }

        public TContext Context => _context;
    }
}

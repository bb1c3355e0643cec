/*
 * Event data for a cancelled task. It holds the caller's context of type T unchanged, with no null
 * check, so Context may be null.
 */
namespace Ellavan.Spa.Common.Core.Tasks
{
    using System;

    public class TaskCanceledEventArgs<T> : EventArgs
    {
        #region Private Fields
        private readonly T context;
        #endregion

        #region Constructor
        public TaskCanceledEventArgs(T context)
        {
            this.context = context;
        }
        #endregion

        #region Properties
        public T Context
        {
            get
            {
                return context;
            }
        }
        #endregion
    }
}

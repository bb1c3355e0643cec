/*
 * Event data for a failed task. The exception goes to the ErrorEventArgs base constructor, and the
 * task's context of type T is kept beside it without validation.
 */
namespace Ellavan.Spa.Common.Core.Tasks
{
    using System;

    public class TaskErrorEventArgs<T> : ErrorEventArgs
    {
        #region Private Fields
        private readonly T context;
        #endregion

        #region Constructor
        public TaskErrorEventArgs(Exception ex, T context) : base(ex)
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

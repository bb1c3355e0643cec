using System;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// Interface for async change collector/provider wrappers
    /// </summary>
    /// <typeparam name="T">Type of getting changes</typeparam>
    public interface IChangeCollectorAsync<out T>
    {
        /// <summary>
        /// Begins the value collection
        /// </summary>
        /// <param name="callback">Callback that will be called when operation is completed</param>
        IAsyncResult BeginGetChanges(AsyncCallback callback);

        /// <summary>
        /// Ends receive async result and returns value
        /// </summary>
        /// <param name="asyncResult">Async result that return from begin receive value method</param>
        T EndGetChanges(IAsyncResult asyncResult);

        /// <summary>
        /// Notify that provider has some data
        /// </summary>
        bool DataLeft();
    }
}

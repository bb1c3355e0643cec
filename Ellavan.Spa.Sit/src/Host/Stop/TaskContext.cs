/*
 * Holds the single context label Stopper registers with each container's result.
 */
namespace Ellavan.Spa.Sit.Host.Stop
{
    public static class TaskContext
    {
        #region Public properties
        private static readonly string _stop = "stop";
        public static string Stop { get { return _stop; } }
        #endregion
    }
}

/*
 * Fixed state strings for collectors; Idle is empty and each other state is its own name.
 */
namespace Ellavan.Spa.Common.Core.Configurations
{
    public static class DefaultCollectorState
    {
        /// <summary>
        /// A stored empty state equals Idle, but a null one does not.
        /// </summary>
        public static string Idle
        {
            get { return string.Empty; }
        }

        public static string Running
        {
            get { return "Running"; }
        }

        public static string Completed
        {
            get { return "Completed"; }
        }

        public static string Error
        {
            get { return "Error"; }
        }

        public static string Warning
        {
            get { return "Warning"; }
        }
    }
}

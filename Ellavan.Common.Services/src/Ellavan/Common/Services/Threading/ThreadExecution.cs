/*
 * Wraps an action in a new thread, applying the apartment state and priority from properties when
 * they are given. RunInThread starts that thread and blocks until it ends, so the action can run
 * in an apartment other than the caller's.
 */
using System.Threading;

namespace Ellavan.Common.Services.Threading {
    public class ThreadExecution {
        public static Thread WrapWithThread(System.Action action, ThreadProperties properties = null) {
            var thread = new Thread(() => action());
            SetupThread(thread, properties);

            return thread;
        }

        public static void RunInThread(System.Action action, ThreadProperties properties = null) {
            var thread = WrapWithThread(action, properties);

            thread.Start();
            thread.Join();
        }

        private static void SetupThread(Thread thread, ThreadProperties properties) {
            // With null properties the thread keeps the default apartment and priority.
            if (properties == null) {
                return;
            }

            thread.SetApartmentState(properties.ApartmentState);
            thread.Priority = properties.ThreadPriority;
        }
    }
}

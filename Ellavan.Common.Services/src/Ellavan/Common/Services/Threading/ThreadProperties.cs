/*
 * Holds an apartment state and a thread priority as plain settable values; priority starts at
 * Normal and apartment state at the enum's zero value, ApartmentState.STA.
 */
using System.Threading;

namespace Ellavan.Common.Services.Threading
{
    public class ThreadProperties
    {
        private ApartmentState _apartmentState;

        private ThreadPriority _threadPriority = ThreadPriority.Normal;

        public ThreadProperties()
        {
        }

        public ApartmentState ApartmentState
        {
            get { return _apartmentState; }
            set { _apartmentState = value; }
        }

        public ThreadPriority ThreadPriority
        {
            get { return _threadPriority; }
            set { _threadPriority = value; }
        }
    }
}

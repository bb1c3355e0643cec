/*
 * Reads an InstanceSignal from the process command line and, on Signal, sets its event; nothing
 * happens when none was read or it has no event handle.
 */
namespace Ellavan.Common.Services.Threading
{
    public class WatchDogSignal
    {
        private InstanceSignal mappedData;

        public WatchDogSignal()
        {
            mappedData = InstanceSignal.FromCommandLine();
        }

        public void Signal()
        {
            if (mappedData != null && mappedData.GetEventHandle() != null)
            {
                mappedData.GetEventHandle().Set();
            }
        }
    }
}

// Part of ADCRLib, missing from the tree and written from its callers (090): the shared memory channel
// through which the console tells a change reporter's engine to start a run for a managed object.
namespace ADCR.Shared.ADCRLib
{
    public static class Constants
    {
        /// <summary>Prefix of the channel name; the managed object's name follows it.</summary>
        public const string SM_TOKEN = "ADCR_SM_";
        /// <summary>The command that asks the engine to create a new session.</summary>
        public const string SM_CREATE = "CREATE";
    }
}

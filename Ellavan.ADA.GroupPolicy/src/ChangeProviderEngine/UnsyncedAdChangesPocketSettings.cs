/*
 * Holds the pocket lifetime as a whole number of seconds in a serializable field and exposes it as
 * a TimeSpan. Left at its default of zero, the lifetime is zero.
 */
namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    using System;

    [Serializable]
    public class UnsyncedAdChangesPocketSettings
    {
        private int pocketLifeTimeSeconds;

        public int PocketLifeTimeSeconds
        {
            get
            {
                return this.pocketLifeTimeSeconds;
            }

            set
            {
                this.pocketLifeTimeSeconds = value;
            }
        }

        /// <summary>
        /// Example: 86400 gives one day.
        /// </summary>
        public TimeSpan PocketLifeTime
        {
            get
            {
                return TimeSpan.FromSeconds(this.PocketLifeTimeSeconds);
            }
        }
    }
}

/*
 * Holds shared service settings: a switch that starts on and a session lifetime that starts at
 * three hours. The provider overwrites both from a file, and the service base reads the lifetime.
 */
using System;

namespace Ellavan.CoreTransport.Services
{
    public class CommonServiceConfiguration
    {
        private bool _enabled = true;
        private TimeSpan _expirationTime = TimeSpan.FromHours(3);

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        public TimeSpan SessionExpirationTime
        {
            get
            {
                return _expirationTime;
            }
            set
            {
                _expirationTime = value;
            }
        }
    }
}

/*
 * Holds a validation period and the time of the last validation, and reports through IsValid
 * whether that validation is still within the period. Reads and writes of the period go through a
 * private monitor lock, while the last-validation time does not. The class is marked Obsolete, so
 * the compiler warns wherever it is used.
 */
using System;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Sit.Database
{
    [Obsolete]
    internal class DbValidationSettings
    {
        /// <summary>
        /// Each instance creates its own lock over a new object, so separate instances never
        /// contend with each other.
        /// </summary>
        private readonly ILockPolicy _lockPolicy;

        private TimeSpan _validationPeriod;

        private DateTime _validationTime;

        public DbValidationSettings(TimeSpan validationPeriod)
        {
            _lockPolicy = new MonitorResourceLock(new object());
            // With MinValue, IsValid stays false until a time is set, because UtcNow minus
            // MinValue is about two thousand years, far longer than any usual period and still
            // within TimeSpan range.
            LastValidationTime = DateTime.MinValue;
            ValidationPeriod = validationPeriod;
        }

        public DateTime LastValidationTime
        {
            get
            {
                DbValidationSettings dbValidationSettings = this;
                DateTime dateTime = dbValidationSettings._validationTime;
                return dateTime;
            }
            set => _validationTime = value;
        }

        public TimeSpan ValidationPeriod
        {
            get
            {
                TimeSpan retval = default;
                using (new AutoLock(_lockPolicy))
                {
                    TimeSpan validationPeriod = _validationPeriod;
                    retval = validationPeriod;
                }

                return retval;
            }
            set
            {
                using AutoLock autoLock = new AutoLock(_lockPolicy);
                DbValidationSettings dbValidationSettings = this;
                TimeSpan validationPeriod = value;
                dbValidationSettings._validationPeriod = validationPeriod;
            }
        }

        public bool IsValid
        {
            get
            {
                // Compared against UtcNow, so LastValidationTime has to be set in UTC. The test is
                // strict: with a one-minute period, 30 seconds since validation gives true, while
                // exactly 60 seconds gives false.
                DateTime now = DateTime.UtcNow;
                TimeSpan currentValidationDelta = now - LastValidationTime;
                bool result = currentValidationDelta < ValidationPeriod;
                return result;
            }
        }

        public override string ToString()
        {
            DateTime dbValidationSettingsValidationTime = LastValidationTime;
            string formatedValidationTime = dbValidationSettingsValidationTime.ToString("dd-MM-yy hh:mm:ss");
            TimeSpan validationPeriod = ValidationPeriod;
            string retval = "(LastValidationTime: " + formatedValidationTime + ", ValidationPeriod: " + validationPeriod + ")";
            return retval;
        }
    }
}

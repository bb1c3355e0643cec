/*
 * Plain mutable holder for license state: status flags, the license type name and an optional
 * remaining time. Each property reads and writes its own backing field with no validation.
 */
using System;

namespace Ellavan.O365.Teams.Common.Licenses
{
    public class License
    {
        private bool _expired;
        private bool _freeware;
        private bool _unavailable;
        private bool _evaluation;
        private bool _outOfCompliance;
        private string _licenseType;
        /// <summary>
        /// Null until a remaining time is set. LicenseExtensions.IsValid does not read this value,
        /// nor the freeware, evaluation or compliance flags.
        /// </summary>
        private TimeSpan? _daysLeft;

        public bool IsExpired
        {
            get => _expired;
            set => _expired = value;
        }

        public bool IsFreeware
        {
            get => _freeware;
            set => _freeware = value;
        }

        public bool IsUnavailable
        {
            get => _unavailable;
            set => _unavailable = value;
        }

        public bool IsEvaluation
        {
            get => _evaluation;
            set => _evaluation = value;
        }

        public bool IsOutOfCompliance
        {
            get => _outOfCompliance;
            set => _outOfCompliance = value;
        }

        public string LicenseType
        {
            get => _licenseType;
            set => _licenseType = value;
        }

        public TimeSpan? DaysLeft
        {
            get => _daysLeft;
            set => _daysLeft = value;
        }
    }
}

/*
 * Holds license status as plain settable values: expiry, unavailability, days left, compliance,
 * license type and whether risk assessment is enabled. Nothing checks the values or keeps them
 * consistent with each other.
 */
namespace Ellavan.Spa.Common.Core.License
{
    public class LicenseData
    {
        private bool _isExpired;
        public bool IsExpired
        {
            get
            {
                return _isExpired;
            }
            set
            {
                _isExpired = value;
            }
        }

        /// <summary>
        /// With no modifier, this field is private by default, like the others.
        /// </summary>
        bool _isUnavailable;
        public bool IsUnavailable
        {
            get
            {
                return _isUnavailable;
            }
            set
            {
                _isUnavailable = value;
            }
        }

        private long _daysLeft;
        /// <summary>
        /// Stored as given, so a negative count is accepted and IsExpired is not derived from it.
        /// </summary>
        public long DaysLeft
        {
            get
            {
                return _daysLeft;
            }
            set
            {
                _daysLeft = value;
            }
        }

        private bool _isOutOfComplience;
        public bool IsOutOfComplience
        {
            get
            {
                return _isOutOfComplience;
            }
            set
            {
                _isOutOfComplience = value;
            }
        }

        private string _licenseType;
        /// <summary>
        /// Free-form text with no fixed set of values, and it may be null.
        /// </summary>
        public string LicenseType
        {
            get
            {
                return _licenseType;
            }
            set
            {
                _licenseType = value;
            }
        }

        private bool _isRiskAssessmentEnabled;
        public bool IsRiskAssessmentEnabled
        {
            get
            {
                return _isRiskAssessmentEnabled;
            }
            set
            {
                _isRiskAssessmentEnabled = value;
            }
        }
    }
}

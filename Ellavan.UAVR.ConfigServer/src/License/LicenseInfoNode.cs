using System;
using UAVR.Common.Logger;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel;
using System.Globalization;
 namespace Ellavan.UAVR.ConfigServer.License
{
    public class LicenseInfoNode : IACNodeCompatible
    {

        #region Constructors and destructor

        #region Constructors

        public LicenseInfoNode(IACNode node)
        {
            _node = node;
        }

        #endregion

        #endregion

        #region Class attributes

        public const string LicenseInfoName = "LicenseInfo";
        #endregion

        #region Helpers

        #region Static

        private static class LicenseDateParser
        {
            static readonly string[] Formats = new[] { "yyyyMMdd" };

            public static DateTime ParseLicenseDate(string value)
            {
                DateTime result;
                // Only the exact eight-digit form yyyyMMdd is accepted, with the current culture
                // because the provider is null; "20250131" parses to midnight of 31 January, and
                // anything else throws ArgumentException carrying the raw value.
                if (!DateTime.TryParseExact(value, Formats, null, DateTimeStyles.None, out result))
                {
                    throw new ArgumentException(value);
                }

                return result;
            }

            public static string FormatLicenseDate(DateTime value)
            {
                // Drops the time of day, so formatting then parsing a date keeps only the calendar
                // day.
                return value.ToString(Formats[0]);
            }
        }

        #endregion

        #endregion


        public string CompanyName
        {
            get
            {
                return _node.GetAttributeString(ACAttributes.LicenseCompanyName);
            }
        }

        public DateTime ExpirationDate
        {
            get
            {
                // Throws ArgumentException when the stored attribute is not an eight-digit date.
                return LicenseDateParser.ParseLicenseDate(_node.GetAttributeString(ACAttributes.LicenseExpirationDate));
            }
        }

        /// <summary>
        /// Kept as the raw attribute string and never converted to a number here.
        /// </summary>
        public string LicenseCount
        {
            get
            {
                return _node.GetAttributeString(ACAttributes.LicenseMaxUserCount);
            }
        }

        public DateTime MaintenanceExpirationDate
        {
            get
            {
                return LicenseDateParser.ParseLicenseDate(_node.GetAttributeString(ACAttributes.LicenseMaintenaceEndDate));
            }
        }

        public string Type
        {
            get
            {
                return _node.GetAttributeString(ACAttributes.LicenseType);
            }
        }
        
        public string Version
        {
            get { return _node.GetAttributeString(ACAttributes.Version); } 
        }


        /// <summary>
        /// Returns a deep copy, so changes to the result never reach the wrapped node.
        /// </summary>
        public IACNode GetNode()
        {
            return _node.CloneNode(true);
        }

        /// <summary>
        /// Disposing this wrapper also disposes the node it was given.
        /// </summary>
        public void Dispose()
        {
            if (_node != null)
            {
                _node.Dispose();
            }
        }
        
        #region Data members

        readonly IACNode _node;
        #endregion
    }
}

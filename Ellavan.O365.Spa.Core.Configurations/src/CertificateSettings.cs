/*
 * Holds certificate settings: an app id and name, two integer durations, and a map of named
 * CertLocation entries. The default constructor seeds the scalar values from the public static Def
 * fields and creates an empty map. The copy constructor copies the scalars and reuses the other
 * instance's map instead of creating a new one.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ellavan.O365.Spa.Core.Configurations.Interfaces
{
    public class CertificateSettings
    {
        /// <summary>
        /// The Def fields are mutable statics read only at construction, so changing them affects
        /// instances created afterwards, not existing ones.
        /// </summary>
        public static string DefAppId = string.Empty;
        public static string DefAppName = string.Empty;
        /// <summary>
        /// Evaluates to 129600 (60 * 24 * 90); the gap default below is 60 * 24 * 31 = 44640.
        /// </summary>
        public static int DefExpired = 60 * 24 * 90;
        public static int DefExpiredGap = 60 * 24 * 31;

        private string certAppId;
        private string certAppName;
        private int certExpired;
        private int certExpiredGap;
        private Dictionary<string, CertLocation> customCertificates;


        public CertificateSettings()
        {
            CertAppId = DefAppId;
            CertAppName = DefAppName;
            CertExpired = DefExpired;
            CertExpiredGap = DefExpiredGap;

            CustomCertificates = new Dictionary<string, CertLocation>();
        }

        public CertificateSettings(CertificateSettings other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(ResourceStringDecoder.GetString(-1207239186));
            }

            CertAppId = other.CertAppId;
            CertAppName = other.CertAppName;
            CertExpired = other.CertExpired;
            CertExpiredGap = other.CertExpiredGap;
            // The map is shared by reference, so adding or removing entries through either
            // instance shows in both. The private setter lets outside code change the entries but
            // not replace the map.
            CustomCertificates = other.CustomCertificates;
        }

        public string CertAppId
        {
            get
            {
                return certAppId;
            }

            set
            {
                certAppId = value;
            }
        }

        public string CertAppName
        {
            get
            {
                return certAppName;
            }

            set
            {
                certAppName = value;
            }
        }

        public int CertExpired
        {
            get
            {
                return certExpired;
            }

            set
            {
                certExpired = value;
            }
        }

        public int CertExpiredGap
        {
            get
            {
                return certExpiredGap;
            }

            set
            {
                certExpiredGap = value;
            }
        }

        public Dictionary<string, CertLocation> CustomCertificates
        {
            get
            {
                return customCertificates;
            }

            private set
            {
                customCertificates = value;
            }
        }
    }
}

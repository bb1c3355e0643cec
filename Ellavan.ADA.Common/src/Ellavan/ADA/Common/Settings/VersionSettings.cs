/*
 * Holds a major and minor version number and compares them by value; a derived class using the
 * protected constructor starts both at -1.
 */
using System;

namespace Ellavan.ADA.Common.Settings
{
    [Serializable]
    public class VersionSettings
    {
        private int major = -1;
        private int minor = -1;

        public VersionSettings(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        protected VersionSettings()
        {
        }

        public int Major
        {
            get { return major; }
            set { major = value; }
        }

        public int Minor
        {
            get { return minor; }
            set { minor = value; }
        }

        /// <summary>
        /// Accepts any VersionSettings, derived types included, and compares only the two numbers,
        /// so 8.3 equals 8.3 but not 8.2.
        /// </summary>
        public override bool Equals(object obj)
        {
            VersionSettings versionSettings = obj as VersionSettings;
            if (versionSettings == null)
                return false;

            return
                Major.Equals(versionSettings.Major) && Minor.Equals(versionSettings.Minor);
        }
    }
}

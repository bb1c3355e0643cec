/*
 * Settings holder with a backup flag and two integers, exposed as read/write properties with no
 * validation.
 */
namespace Ellavan.ADA.Common.Audit
{
    /// <exclude/>
    public class RegistryData
    {
        /// <summary>
        /// Retention and MaxSize read as -5 until assigned, marking them as not set;
        /// AutoBackupLogFiles starts false.
        /// </summary>
        private const int notSetValue = -5;

        private bool autobackUpLogfiles;
        private int maxSize = notSetValue;
        private int retention = notSetValue;

        public RegistryData()
        {
        }

        /// <exclude/>
        public int Retention
        {
            get
            {
                return retention;
            }
            set
            {
                retention = value;
            }
        }

        /// <exclude/>
        public int MaxSize
        {
            get
            {
                return maxSize;
            }
            set
            {
                maxSize = value;
            }
        }

        /// <exclude/>
        public bool AutoBackupLogFiles
        {
            get
            {
                return autobackUpLogfiles;
            }
            set
            {
                autobackUpLogfiles = value;
            }
        }
    }
}

/*
 * Plain settings holder with an empty-policy flag, three integer settings and a
 * PolicyDCTemplateFile, exposed as read/write properties with no validation.
 */
namespace Ellavan.ADA.Common.Audit
{
    /// <exclude/>
    public class PolicyData
    {
        /// <summary>
        /// Marker for unassigned integers: MaxSize, Retention and RetentionDays read as -5 until
        /// set, so callers compare against it rather than treat it as a real setting.
        /// </summary>
        private const int notSetValue = -5;

        /// <summary>
        /// False until set.
        /// </summary>
        private bool ifPolicyEmpty;
        private int maxSize = notSetValue;
        private int retention = notSetValue;
        private int retentionDays = notSetValue;
        private PolicyDCTemplateFile dataFile;

        public PolicyData()
        {
        }

        /// <exclude/>
        public bool IfPolicyEmpty
        {
            get
            {
                return ifPolicyEmpty;
            }
            set
            {
                ifPolicyEmpty = value;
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
        public int RetentionDays
        {
            get
            {
                return retentionDays;
            }
            set
            {
                retentionDays = value;
            }
        }

        /// <exclude/>
        public PolicyDCTemplateFile DataFile
        {
            get
            {
                return dataFile;
            }
            set
            {
                dataFile = value;
            }
        }
    }

}

/*
 * Carries the settings for the import module, which at present are only a set of bulk insert
 * limits. The limits are created with default values when the options are constructed, and
 * BulkLimits can replace them. BulkImportLimits is serializable and cloneable, so a caller can
 * copy a limits set and change the copy without touching the original.
 */
using System;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    /// <summary>
    /// Configuration for SIT.Import module
    /// </summary>
    public class SitImportOptions
    {
        /// <summary>
        /// Configuration of bulk inserts limits
        /// </summary>
        private BulkImportLimits mBulkLimits = new BulkImportLimits();

        public SitImportOptions()
        {
        }

        /// <summary>
        /// Configuration of bulk inserts limits
        /// </summary>
        public BulkImportLimits BulkLimits { get => mBulkLimits; set => mBulkLimits=value; }

        /// <summary>
        /// All of the class's state is in plain int fields, so serialization and cloning cover
        /// every limit.
        /// </summary>
        [Serializable]
        public class BulkImportLimits : ICloneable
        {
            private int mConfSecurityAclMaxBulkSize;
            private int mConfSecurityAclBulkCount;
            private int mConfObjectsMaxBulkSize;
            private int mConfObjectsBulkCount;
            private int mConfSecurityObjectsCount;
            private int mSubjectOnOjbectBulkCount;
            private int mConfSubjectMembershipBulkCount;
            private int mConfObjectsRisksBulkCount;
            private int mSqlPermissionsBulkCount;
            private int mConfObjectNestedSetBulkCount;

            /// <summary>
            /// Both MaxBulkSize defaults are 104857600, which is 100 × 1024 × 1024. Every count
            /// default is either 5000 or 50000.
            /// </summary>
            public BulkImportLimits()
            {
                ConfSecurityAclMaxBulkSize = 104857600;
                ConfSecurityAclBulkCount = 5000;
                ConfObjectsMaxBulkSize = 104857600;
                ConfObjectsBulkCount = 5000;
                ConfSecurityObjectsBulkCount = 50000;
                SubjectOnOjbectBulkCount = 50000;
                ConfSubjectMembershipBulkCount = 5000;
                ConfObjectsRisksBulkCount = 50000;
                SqlPermissionsBulkCount = 50000;
                ConfObjectNestedSetBulkCount = 5000;
            }

            public int ConfSecurityAclMaxBulkSize { get => mConfSecurityAclMaxBulkSize; set => mConfSecurityAclMaxBulkSize=value; }
            public int ConfSecurityAclBulkCount { get => mConfSecurityAclBulkCount; set => mConfSecurityAclBulkCount=value; }
            public int ConfObjectsMaxBulkSize { get => mConfObjectsMaxBulkSize; set => mConfObjectsMaxBulkSize=value; }
            public int ConfObjectsBulkCount { get => mConfObjectsBulkCount; set => mConfObjectsBulkCount=value; }
            /// <summary>
            /// This property is backed by mConfSecurityObjectsCount, whose name lacks "Bulk", but
            /// both names refer to the same value.
            /// </summary>
            public int ConfSecurityObjectsBulkCount { get => mConfSecurityObjectsCount; set => mConfSecurityObjectsCount=value; }
            public int SubjectOnOjbectBulkCount { get => mSubjectOnOjbectBulkCount; set => mSubjectOnOjbectBulkCount=value; }
            public int ConfSubjectMembershipBulkCount { get => mConfSubjectMembershipBulkCount; set => mConfSubjectMembershipBulkCount=value; }
            public int ConfObjectNestedSetBulkCount { get => mConfObjectNestedSetBulkCount; set => mConfObjectNestedSetBulkCount=value; }
            public int ConfObjectsRisksBulkCount { get => mConfObjectsRisksBulkCount; set => mConfObjectsRisksBulkCount=value; }
            public int SqlPermissionsBulkCount { get => mSqlPermissionsBulkCount; set => mSqlPermissionsBulkCount=value; }

            /// <summary>
            /// MemberwiseClone makes a shallow copy, but every field is an int, so the copy shares
            /// no state with the original.
            /// </summary>
            public object Clone()
            {
                return this.MemberwiseClone();
            }
        }
    }
}

/*
 * Bundles six settings objects for one database into a single value that is compared, hashed and
 * printed as a whole. The constructor rejects null for every component, so Equals, GetHashCode and
 * ToString can read each one directly. Equals and GetHashCode walk the same six components in the
 * same order. Both treat the item keys as an ordered sequence, so instances that compare equal
 * also hash alike. ToString renders each component's settings on its own tab-indented line for
 * diagnostics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.Database.Configuration
{
    public class DatabaseConfiguration
    {
        private readonly BulkImportSettings bulkImportSettings;
        private readonly UploadConfiguration uploadConfiguration;
        /// <summary>
        /// Held by reference, not copied. Changes the caller makes to this collection after
        /// construction show through ActualItems and change what Equals and GetHashCode return.
        /// </summary>
        private readonly ICollection<ItemKey> actualItems;
        private readonly ConnectionConfiguration connectionConfiguration;
        /// <summary>
        /// The two retry settings are compared, hashed and printed separately, so swapping them
        /// gives an unequal configuration.
        /// </summary>
        private readonly DeadlockRetryConfiguration zeroSessionDeadlockRetryConfiguration;
        private readonly DeadlockRetryConfiguration historicalSessionDeadlockRetryConfiguration;

        public DatabaseConfiguration(
            BulkImportSettings bulkImportSettings,
            UploadConfiguration uploadConfiguration,
            ICollection<ItemKey> actualItems,
            ConnectionConfiguration connectionConfiguration,
            DeadlockRetryConfiguration zeroSessionDeadlockRetryConfiguration,
            DeadlockRetryConfiguration historicalSessionDeadlockRetryConfiguration)
        {
            // Arguments are checked in parameter order, so when several are null the exception
            // names the first of them. Past these lines no component field is null.
            this.bulkImportSettings = bulkImportSettings ?? throw new ArgumentNullException("bulkImportSettings");
            this.uploadConfiguration = uploadConfiguration ?? throw new ArgumentNullException("uploadConfiguration");
            this.actualItems = actualItems ?? throw new ArgumentNullException("actualItems");
            this.connectionConfiguration = connectionConfiguration ?? throw new ArgumentNullException("connectionConfiguration");
            this.zeroSessionDeadlockRetryConfiguration = zeroSessionDeadlockRetryConfiguration ?? throw new ArgumentNullException("zeroSessionDeadlockRetryConfiguration");
            this.historicalSessionDeadlockRetryConfiguration = historicalSessionDeadlockRetryConfiguration ?? throw new ArgumentNullException("historicalSessionDeadlockRetryConfiguration");
        }

        public BulkImportSettings BulkImportSettings => this.bulkImportSettings;

        public UploadConfiguration UploadConfiguration => this.uploadConfiguration;

        public ICollection<ItemKey> ActualItems => this.actualItems;

        public ConnectionConfiguration ConnectionConfiguration => this.connectionConfiguration;

        public DeadlockRetryConfiguration ZeroSessionDeadlockRetryConfiguration => this.zeroSessionDeadlockRetryConfiguration;

        public DeadlockRetryConfiguration HistoricalSessionDeadlockRetryConfiguration => this.historicalSessionDeadlockRetryConfiguration;

        public override bool Equals(object obj)
        {
            // The as cast yields null for a null argument or for any object that is not a
            // DatabaseConfiguration, so Equals returns false instead of throwing. A subclass
            // instance passes the cast.
            DatabaseConfiguration other = obj as DatabaseConfiguration;

            // The static object.Equals defers to each component's own Equals override. The item
            // keys use SequenceEqual, so both count and order matter: keys {a, b} and {b, a} are
            // unequal.
            return other != null &&
                   Equals(this.BulkImportSettings, other.BulkImportSettings) &&
                   Equals(this.UploadConfiguration, other.UploadConfiguration) &&
                   ActualItems.SequenceEqual(other.ActualItems) &&
                   Equals(this.ConnectionConfiguration, other.ConnectionConfiguration) &&
                   Equals(this.ZeroSessionDeadlockRetryConfiguration, other.ZeroSessionDeadlockRetryConfiguration) &&
                   Equals(this.HistoricalSessionDeadlockRetryConfiguration, other.HistoricalSessionDeadlockRetryConfiguration);
        }

        /// <summary>
        /// Folds the six component hashes in the order Equals compares them: multiply the running
        /// value by 397, then XOR in the next hash. The item keys are folded the same way, so keys
        /// a and b give (hash(a) * 397) ^ hash(b), which is order-sensitive like SequenceEqual.
        /// Because the constructor rejects nulls, each null test takes the component branch. The
        /// unparenthesised '* 397 ^' before the last term still multiplies first, because * binds
        /// tighter than ^.
        /// </summary>
        public override int GetHashCode()
        {
            return (((((((((this.BulkImportSettings != null ? this.BulkImportSettings.GetHashCode() : 0) * 397) ^
                         (this.UploadConfiguration != null ? this.UploadConfiguration.GetHashCode() : 0)) * 397) ^
                       (this.ActualItems != null ? this.ActualItems.Aggregate(0, (hash, item) => unchecked((hash * 397) ^ (item != null ? item.GetHashCode() : 0))) : 0)) * 397) ^
                     (this.ConnectionConfiguration != null ? this.ConnectionConfiguration.GetHashCode() : 0)) * 397) ^
                   (this.ZeroSessionDeadlockRetryConfiguration != null ? this.ZeroSessionDeadlockRetryConfiguration.GetHashCode() : 0)) * 397 ^
                   (this.HistoricalSessionDeadlockRetryConfiguration != null ? this.HistoricalSessionDeadlockRetryConfiguration.GetHashCode() : 0);
        }

        public override string ToString()
        {
            // Each key is written in its own string form followed by ', ', so keys a and b give
            // 'a, b, ' and no keys give an empty string.
            var actualItemsStr = new StringBuilder();
            foreach (var actualItem in ActualItems)
            {
                actualItemsStr.Append(actualItem).Append(", ");
            }

            // The builder starts with this text, so the output opens with '{
            // UploadingConfiguration:' followed directly by '{ ' and a line break before the first
            // section.
            var builder = new StringBuilder("{ UploadingConfiguration:");
            // Sections follow constructor order, each on its own tab-indented line closed by ' }',
            // and ActualItems wraps the text built above in '{ ' and ' }'. The bulk-import labels
            // drop the Conf prefix of the properties they read. The IntegratedSecurity entry
            // writes a fixed mask instead of reading any property.
            return builder.AppendLine("{ ")
                .Append("\t")
                .Append("BulkImportingSettings: ")
                .Append("{ ObjectsBulkCount: ").Append(this.BulkImportSettings.ConfObjectsBulkCount).Append(", ")
                .Append("ObjectsMaxBulkSize: ").Append(this.BulkImportSettings.ConfObjectsMaxBulkSize).Append(", ")
                .Append("SecurityAclBulkCount: ").Append(this.BulkImportSettings.ConfSecurityAclBulkCount).Append(", ")
                .Append("SecurityAclMaxBulkSize: ").Append(this.BulkImportSettings.ConfSecurityAclMaxBulkSize).Append(", ")
                .Append("SecurityObjectsBulkCount: ").Append(this.BulkImportSettings.ConfSecurityObjectsBulkCount).Append(", ")
                .Append("SubjectMembershipBulkCount: ").Append(this.BulkImportSettings.ConfSubjectMembershipBulkCount).Append(", ")
                .Append("SubjectOnObjectBulkCount: ").Append(this.BulkImportSettings.SubjectOnObjectBulkCount).Append(", ")
                .AppendLine(" }")
                .Append("\t")
                .Append("UploadingConfiguration: ")
                .Append("{ BulkInsertConstraintCheckMode: ").Append(this.UploadConfiguration.BulkInsertConstraintCheckMode).Append(", ")
                .Append("ConnectionTimeout: ").Append(this.UploadConfiguration.ConnectionTimeout).Append(", ")
                .Append("ContainerName: ").Append(this.UploadConfiguration.ContainerName).Append(", ")
                .Append("DbLockStatus: ").Append(this.UploadConfiguration.DbLockStatus).Append(", ")
                .Append("HiddenObjectsMaxCount: ").Append(this.UploadConfiguration.HiddenObjectsMaxCount).Append(", ")
                .Append("HiddenSegmentsCountDivisor: ").Append(this.UploadConfiguration.HiddenSegmentsCountDivisor).Append(", ")
                .Append("MaxDatabaseIdValue: ").Append(this.UploadConfiguration.MaxDatabaseIdValue).Append(", ")
                .Append("OperationTimeout: ").Append(this.UploadConfiguration.OperationTimeout).Append(", ")
                .Append("ValidateDatabasePeriod: ").Append(this.UploadConfiguration.ValidateDatabasePeriod).Append(", ")
                .Append("ProductCode: ").Append(this.UploadConfiguration.ProductCode).Append(", ")
                .AppendLine(" }")
                .Append("\t")
                .Append("ActualItems: ").Append("{ ")
                .Append(actualItemsStr)
                .AppendLine(" }")
                .Append("\t")
                .Append("ConnectionConfiguration: ")
                .Append("{ SqlServerInstance: ").Append(this.ConnectionConfiguration.SqlServerInstance).Append(", ")
                .Append("Database: ").Append(this.ConnectionConfiguration.Database).Append(", ")
                .Append("DatabaseVersion: ").Append(this.ConnectionConfiguration.DatabaseVersion).Append(", ") 
                .Append("Enabled: ").Append(this.ConnectionConfiguration.Enabled).Append(", ")
                .Append("UserName: ").Append(this.ConnectionConfiguration.UserName).Append(", ")
                .Append("IntegratedSecurity: ").Append("********").Append(", ")
                .Append("WindowsAuthentication: ").Append(this.ConnectionConfiguration.WindowsAuthentication).Append(", ")
                .AppendLine(" }")
                .Append("\t").Append("ZeroSessionDeadlockRetryConfiguration: ")
                .Append("{ Count: ").Append(this.ZeroSessionDeadlockRetryConfiguration.Count)
                .Append(", Delay: ").Append(this.ZeroSessionDeadlockRetryConfiguration.Delay).Append(", ")
                .AppendLine(" }")
                .Append("\t").Append("HistoricalSessionDeadlockRetryConfiguration: ")
                .Append("{ Count: ").Append(this.HistoricalSessionDeadlockRetryConfiguration.Count)
                .Append(", Delay: ").Append(this.HistoricalSessionDeadlockRetryConfiguration.Delay).Append(", ")
                .AppendLine(" }")
                .Append("}").ToString();
        }
    }
}

/*
 * Classifies pluggable database audit rows into added, modified or removed Database records. Each
 * has a failed variant for a non-zero ReturnCode, and the row's name is the object path.
 */
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class PluggableDatabase : ActivityRecordsBuilder
    {
        private readonly string instance;

        internal const int CreatePluggableDatabaseValueNum = 226;
        internal const int AlterPluggableDatabaseValueNum = 227;
        internal const int DropPluggableDatabaseValueNum = 228;

        /// <summary>
        /// The base constructor receives the first three arguments in the order given; databaseName
        /// is stored in the private instance field.
        /// </summary>
        public PluggableDatabase(string databaseInstanceName, string server, bool isAudited, string databaseName)
            : base(databaseInstanceName, server, isAudited)
        {
            instance = databaseName;
        }

        /// <summary>
        /// For example, 228 with ReturnCode 0 gives Removed, and with a non-zero code gives
        /// FailedRemove. Codes outside 226 to 228 give Undefined.
        /// </summary>
        internal override ActionType GetActionType()
        {
            switch (Row.Action)
            {
                case CreatePluggableDatabaseValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedAdd;
                    }
                    return ActionType.Added;
                case AlterPluggableDatabaseValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedModify;
                    }
                    return ActionType.Modified;
                case DropPluggableDatabaseValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedRemove;
                    }
                    return ActionType.Removed;
            }
            return ActionType.Undefined;
        }

        /// <summary>
        /// Passes Row.Name through NotAvailableIfEmpty instead of using the base path.
        /// </summary>
        internal override string GetObjectPath()
        {
            return NotAvailableIfEmpty(Row.Name);
        }

        internal override ObjectType GetObjectType()
        {
            return ObjectType.Database;
        }
    }
}

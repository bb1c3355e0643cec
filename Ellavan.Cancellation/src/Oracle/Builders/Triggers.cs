/*
 * Classifies trigger audit rows by numeric action code, with the return code choosing success or
 * failure, and always reports Trigger as the object type. Its detail properties differ from the
 * base: one base key is dropped and the row's new name is added under another key.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;
using q = global::ペルソナキトリマ.ムラコーヤキトリイチ;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class Triggers : ActivityRecordsBuilder
    {
        internal Triggers(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal const int CreateTriggerValueNum = 59;
        internal const int AlterTriggerValueNum = 60;
        internal const int DropTriggerValueNum = 61;
        internal const int EnableTriggerValueNum = 118;
        internal const int DisableTriggerValueNum = 119;
        internal const int EnableAllTriggerValueNum = 120;
        internal const int DisableAllTriggerValueNum = 121;

        internal override ActionType GetActionType()
        {
            // Enable, disable and their all-trigger forms count as modifications alongside alter.
            // For example, code 120 with return code 0 gives Modified, and any unlisted code gives
            // Undefined.
            switch (Row.Action)
            {
                case CreateTriggerValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Added : ActionType.FailedAdd);
                case AlterTriggerValueNum:
                case EnableTriggerValueNum:
                case DisableTriggerValueNum:
                case EnableAllTriggerValueNum:
                case DisableAllTriggerValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Modified : ActionType.FailedModify);
                case DropTriggerValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Removed : ActionType.FailedRemove);
            }
            return ActionType.Undefined;
        }

        internal override ObjectType GetObjectType()
        {
            return ObjectType.Trigger;
        }

        internal override IDictionary<string, string> GetPropertiesAsDetails()
        {
            // The base key is removed for every trigger row, not only renames. The ContainsKey
            // guard means a row whose base properties lack the key passes through unchanged.
            IDictionary<string, string> properties = base.GetPropertiesAsDetails();

            if (properties.ContainsKey(q.dd(1696339757)))
            {
                properties.Remove(q.dd(1696339757));
            }

            AddPropertieIfNotEmpty(Row.NewName, q.dd(1696341005), properties);

            return properties;
        }
    }
}

// Lost from the tree; written from its callers (AdEventMatcher, MaapiBasedChangeCreator): the
// mapping between a change's action and a Management API event's operation.
using System.Linq;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    internal static class OperationTypeConverter
    {
        public static MaapiAzureAdOperation ConvertToEvent(ActionType action)
        {
            switch (action)
            {
                case ActionType.Added:
                    return MaapiAzureAdOperation.Add;
                case ActionType.Removed:
                    return MaapiAzureAdOperation.Remove;
                default:
                    return MaapiAzureAdOperation.Modify;
            }
        }

        public static ActionType ConvertToChange(MaapiAzureAdOperation operation)
        {
            switch (operation)
            {
                case MaapiAzureAdOperation.Add:
                    return ActionType.Added;
                case MaapiAzureAdOperation.Remove:
                    return ActionType.Removed;
                default:
                    return ActionType.Modified;
            }
        }

        /// <summary>A detail with only new values adds, one with only old values removes.</summary>
        public static MaapiAzureAdOperation GetOperationByValue(AzureAdChangeDetail detail)
        {
            bool hasCurrent = detail.CurrentValues.Any();
            bool hasPrevious = detail.PreviousValues.Any();
            if (hasCurrent && !hasPrevious)
                return MaapiAzureAdOperation.Add;
            if (hasPrevious && !hasCurrent)
                return MaapiAzureAdOperation.Remove;
            return MaapiAzureAdOperation.Modify;
        }

        /// <summary>The operation of an event by its name ("Add member to group", "Remove member from group").</summary>
        public static MaapiAzureAdOperation GetOperationTypeByName(string operation)
        {
            if (string.IsNullOrEmpty(operation))
                return MaapiAzureAdOperation.Modify;
            if (operation.StartsWith("Add", System.StringComparison.OrdinalIgnoreCase))
                return MaapiAzureAdOperation.Add;
            if (operation.StartsWith("Remove", System.StringComparison.OrdinalIgnoreCase)
                || operation.StartsWith("Delete", System.StringComparison.OrdinalIgnoreCase))
                return MaapiAzureAdOperation.Remove;
            return MaapiAzureAdOperation.Modify;
        }
    }
}

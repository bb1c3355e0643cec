/*
 * Decides whether an Azure AD audit event is dropped, and trims properties from events that are
 * kept. Three omit lists, for operations, accounts and property names, are loaded in the
 * constructor from list files found through the executing module. A list that fails to load is
 * traced as a warning and left null, and any check against a null list counts as no match. Filter
 * returns true to drop the event and may remove properties from it in place. FilterProperties does
 * only the property trimming.
 */
using System.Diagnostics;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.Lists;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.EventChangeMatching;
using System.Linq;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class AdAuditLogEventFilter
    {

        private IOmitContainer _omitOperationsContainer;
        private IOmitContainer _omitPropertiesContainer;
        private IOmitContainer _omitAccountContainer;

        public AdAuditLogEventFilter()
        {
            InitializeContainers();
        }

        /// <summary>
        /// The order of checks matters. An event that IsSimpleChangeWithNoProps reports is kept
        /// before any omit list is read, so it can never be dropped by operation or actor. Next, a
        /// match on Operation or on Actor.AccountIdentity drops the event. Otherwise, for Modify
        /// events with properties, omitted or unchanged properties are removed. The event is kept
        /// even if no properties remain.
        /// </summary>
        public bool Filter(MaapiAzureAdEvent evt)
        {
            var isSimpleChangeWithNoProps = MaapiBasedChangeCreator.IsSimpleChangeWithNoProps(evt);
            if (isSimpleChangeWithNoProps)
                return false;

            if ((_omitOperationsContainer?.Contains(evt.Operation) ?? false) || (_omitAccountContainer?.Contains(evt.Actor.AccountIdentity) ?? false))
                return true;

            if (evt.OperationType == MaapiAzureAdOperation.Modify && evt.Properties != null && evt.Properties.Count > 0)
            {
                // The loop runs backwards so that RemoveAt shifts only entries already visited.
                // For example, removing index 3 of 5 leaves indexes 0 to 2 unchanged for the rest
                // of the loop.
                for (var i = evt.Properties.Count - 1; i >= 0; i--)
                {
                    if ((_omitPropertiesContainer?.Contains(evt.Properties[i].Name) ?? false) || SamePropertyValues(evt, evt.Properties[i]))
                        evt.Properties.RemoveAt(i);
                }
            }
            return false;
        }

        /// <summary>
        /// This method requires a non-null Properties list. Unlike Filter, it applies no
        /// operation-type or empty-list check before trimming.
        /// </summary>
        public void FilterProperties(MaapiAzureAdEvent evt)
        {
            for (var i = evt.Properties.Count - 1; i >= 0; i--)
            {
                if ((_omitPropertiesContainer?.Contains(evt.Properties[i].Name) ?? false) || SamePropertyValues(evt, evt.Properties[i]))
                    evt.Properties.RemoveAt(i);
            }
        }

        /// <summary>
        /// Matching event property values are occasionally equal. In the general case we need to avoid processing of such properties.
        /// This method checks if the property values are equal.
        /// </summary>
        private bool SamePropertyValues(MaapiAzureAdEvent evt, MaapiProperty currProp)
        {
            // A passwordpolicies property, with its name compared by EqualsOrdinalIgnoreCase, that
            // goes from no values to exactly one value counts as unchanged when that single value
            // is null.
            if (currProp.Name.EqualsOrdinalIgnoreCase("passwordpolicies") && currProp.PreviousValue.Count == 0 &&
                currProp.CurrentValue.Count == 1)
                return currProp.CurrentValue.First() == null;

            // Any property that is not a MaapiAliasProperty is treated as changed and kept, unless
            // its name is on the omit list.
            if (!(currProp is MaapiAliasProperty aliasProp))
                return false;

            // For Modify, a property is unchanged when the previous values ContentEquals the
            // current ones. For Add, it is unchanged when the current value is null, empty, or
            // holds only null or empty strings, such as ["", null]. Any other operation type gives
            // false.
            return evt.OperationType == MaapiAzureAdOperation.Modify ? aliasProp.PreviousValue.ContentEquals(currProp.CurrentValue) : 
                evt.OperationType == MaapiAzureAdOperation.Add && (aliasProp.CurrentValue == null || aliasProp.CurrentValue.Count == 0 ||
                aliasProp.CurrentValue.All(string.IsNullOrEmpty));
        }

        /// <summary>
        /// Each list is loaded only while its field is null, and each load has its own try block,
        /// so one failing file does not stop the other two from loading.
        /// </summary>
        private void InitializeContainers()
        {
            if (_omitOperationsContainer == null)
            {
                try
                {
                    var lists = ListsUtils.GetFilePathByExecModule(Constants.DefaultAzureOmitPropertiesListName);
                    _omitOperationsContainer = OmitContainersLoader.LoadOmitContainer(lists);
                }
                catch (System.Exception ex)
                {
                    Trace.TraceWarning(Constants.ExceptionInitOmitPropertiesContainer + ex);
                }
            }
            if (_omitAccountContainer == null)
            {
                try
                {
                    var lists = ListsUtils.GetFilePathByExecModule(Constants.DefaultAzureOmitUsersListName);
                    _omitAccountContainer = OmitContainersLoader.LoadOmitContainer(lists);
                }
                catch (System.Exception ex)
                {
                    Trace.TraceWarning(Constants.ExceptionInitOmitUsersContainer + ex);
                }
            }

            if (_omitPropertiesContainer == null)
            {
                try
                {
                    var omitPropertiesList = ListsUtils.GetFilePathByExecModule(Constants.DefaultAzureOmitUsersPropertiesListName);
                    _omitPropertiesContainer = OmitContainersLoader.LoadOmitContainer(omitPropertiesList);
                }
                catch (System.Exception ex)
                {
                    Trace.TraceWarning(Constants.ExceptionInitOmitUsersPropertiesContainer + ex);
                }
            }
        }
    }
}

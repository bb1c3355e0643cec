/*
 * Removes change details whose "ObjectType.PropertyName" key appears in an omit list loaded from a
 * file located through the executing module. It then drops Modify changes that are left with no
 * details.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Auditing.Services.Lists;
using Ellavan.O365.AzureAdAuditDataModel;


namespace Ellavan.O365.AzureAd.DiffQuery
{
    internal class InitialFilter : IDiffQueryChangesFilter
    {
        private IOmitContainer _container;

        /// <summary>
        /// Loaded on first use and cached, including the fallback container when loading fails, so
        /// a failed load is not retried.
        /// </summary>
        private IOmitContainer Container => 
            _container ?? (_container = LoadContainer(ListsConst.InitialHandlerFilterContainer));

        private static IOmitContainer LoadContainer(string key)
        {
            IOmitContainer container;
            try
            {
                container = OmitContainersLoader.LoadCompositeContainer(ListsUtils.GetFilePathByExecModule(key));
            }
            catch (Exception ex)
            {
                var errorText = $"{key} : {ex}";
                Trace.TraceError(errorText);
                container = new OmitPropertyContainer();
            }
            return container;
        }

        public void Filter(IList<AzureAdChange> changes)
        {
            for (int i = changes.Count - 1; i >= 0; i--)
            {
                var change = changes[i];
                for (var j = change.ChangeDetails.Count - 1; j >= 0; j--)
                {
                    var changeDetailInfo = change.ChangeDetails[j];
                    // For example, an ObjectType of "group" and a property "mail" give the key
                    // "group.mail".
                    var omitPropertyInfo = change.ObjectType + "." + changeDetailInfo.PropertyNameInternal;
                    if (Container.Contains(omitPropertyInfo))
                        change.ChangeDetails.RemoveAt(j);
                }

                // Only Modify changes are dropped when emptied; Add and Delete changes stay even
                // with no details left.
                if (change.Action == ActionType.Modify && change.ChangeDetails.Count == 0)
                    changes.RemoveAt(i);
            }
        }
    }
}

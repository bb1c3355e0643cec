/*
 * Separates Exchange-related entries from a list of Active Directory change records, using lists
 * that ListContainersLoader loads for one domain: an Exchange property list, a rollback list, and
 * object-type and path omit lists. SplitActiveDirectoryChanges does the work, and the other
 * instance methods call it; the FilterExchangeChanges overloads pass a null target, so matching
 * entries are simply removed. A whole change moves when its path looks like a SysVol folder or its
 * type is in the Exchange list. Otherwise, matching property details are peeled off into a new
 * Modified change, and the keep-for-rollback flag holds back anything named in the rollback list.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common
{
    public class ActiveDirectoryToExchange
    {
        /// <summary>
        /// Object types whose split-off property-level Exchange changes are dropped instead of
        /// returned.
        /// </summary>
        readonly IOmitContainer listExchangeObjectToOmit;
        readonly IOmitContainer listExchangePathToOmit;
        /// <summary>
        /// Holds bare object types, 'type.property' entries, and a type followed by
        /// '.bv,ms-exch-v2' or '.bv,10', which keeps every property of that type when rollback
        /// keeping is on.
        /// </summary>
        readonly IOmitContainer listExchangeObjectPropertiesRollback;
        /// <summary>
        /// Bare object types here move whole changes; 'type.fullPropertyName' entries move single
        /// details.
        /// </summary>
        readonly IOmitContainer _listExchangeObjProps;
        readonly ObjPropsFilter _exchangeObjPropsFilter;

        public ActiveDirectoryToExchange(string domainName, IOmitContainer exchangePropertyContainer = null)
        {
            var loader = new ListContainersLoader(domainName);
            listExchangeObjectToOmit = loader.OmitExchangeObjectContainer();
            listExchangePathToOmit = loader.OmitExchangePathContainer();
            listExchangeObjectPropertiesRollback = loader.RollbackPropertyContainer();
            // A caller-supplied container replaces the loaded Exchange list, and the filter built
            // below works over whichever one was chosen.
            if (exchangePropertyContainer != null)
                _listExchangeObjProps = exchangePropertyContainer;
            else
                _listExchangeObjProps = loader.ExchangePropertyContainer();
            _exchangeObjPropsFilter = new ObjPropsFilter(_listExchangeObjProps);
        }

        /// <summary>
        /// function filters (and removes) exchange changes from AD changes strictly based on 
        /// filter criteria (omit.txt, from/RMS/omit.txt, OmitExchangePaths.txt, Roll-Back_properties_for_Microsoft_Exchange.txt)
        /// </summary>
        public void FilterExchangeChanges(IList<ADChangeElem> changes)
        {
            // With a null target, matching changes and details are removed from the list and
            // discarded.
            SplitActiveDirectoryChanges(changes, null, false);
        }

        public void FilterExchangeChanges(IList<ADChangeElem> changes, bool keepExchangePropsForRollback)
        {
            SplitActiveDirectoryChanges(changes, null, keepExchangePropsForRollback);
        }

        /// <summary>
        /// Moves exchange-specific changes from Active Directory changes to Exchange changes list.
        /// </summary>
        /// <param name="adChanges">Active Directory changes.</param>
        /// <param name="exchangeChanges">Exchange changes list (will be filled up).</param>
        public void SplitActiveDirectoryChanges(IList<ADChangeElem> adChanges, IList<ADChangeElem> exchangeChanges)
        {
            SplitActiveDirectoryChanges(adChanges, exchangeChanges, false);
        }

        /// <summary>
        /// Filters event-based Exchange changes by path
        /// Changes from event log should not be included into report if they are out omit path list
        /// </summary>
        /// <param name="exchangeChanges">List of changes</param>
        public static void FilterActiveDirectoryEventBasedChanges(IList<ADChangeElem> exchangeChanges)
        {
            // Walks backwards so that RemoveAt on the current index never shifts entries not yet
            // visited.
            for (var i = exchangeChanges.Count - 1; i >= 0; i--)
            {
                var sChange = exchangeChanges[i];

                // Only Modified changes are touched; Added and Deleted entries stay whole even if
                // their details came from the event log.
                if (sChange.ctChangeType != ChangeType.Modified)
                    continue;

                // includes "file" folders
                if (IsSysVolFolder(sChange.strObjectPath))
                    continue;

                // Drops every detail flagged bFromEvent and removes the change if none remain,
                // e.g. three details with two from events leaves the change with one.
                for (var j = sChange.arrDetails.Count - 1; j >= 0; j--)
                    if ((sChange.arrDetails[j] as ADChangeDetails).bFromEvent)
                        sChange.arrDetails.RemoveAt(j);

                if (sChange.arrDetails.Count == 0)
                    exchangeChanges.RemoveAt(i);
            }
        }

        /// <summary>
        /// Case-insensitive substring test for three SysVol-related path fragments; a match
        /// anywhere in the path counts.
        /// </summary>
        private static bool IsSysVolFolder(string strObjectPath)
        {
            return (
                strObjectPath.IndexOf("\\System\\file", StringComparison.OrdinalIgnoreCase) >= 0 ||
                strObjectPath.IndexOf(@"\System\DfsrPrivate\file", StringComparison.OrdinalIgnoreCase) >= 0 ||
                strObjectPath.IndexOf("\\Sysvol\\file", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Moves exchange-specific changes from Active Directory changes to Exchange changes list.
        /// </summary>
        /// <param name="adChanges">Active Directory changes.</param>
        /// <param name="exchangeChanges">Exchange changes list (will be filled up).</param>
        /// <param name="keepExchangePropsForRollback">the flag means that the object properties 
        /// have to be left in adChanges list to be persisted.
        /// </param>
        public void SplitActiveDirectoryChanges(IList<ADChangeElem> adChanges, IList<ADChangeElem> exchangeChanges, bool keepExchangePropsForRollback)
        {
            System.Diagnostics.Trace.TraceInformation("Splitting AD changes with keepExchangePropsForRollback = " + keepExchangePropsForRollback.ToString());
            // Backward loop: the current entry can be removed at two points, but at most once per
            // pass, because the first removal is followed by continue.
            for (int i = adChanges.Count - 1; i >= 0; i--)
            {
                ADChangeElem adChange = adChanges[i];
                var objTypeIsSupportedForRollback = listExchangeObjectPropertiesRollback.Contains(adChange.strObjectType);
                
                // For a type T, an entry T.bv,ms-exch-v2 or T.bv,10 makes every detail of T stay
                // in the AD list when keeping is on.
                var propRollbackObjTypeHasArguments = objTypeIsSupportedForRollback &&
                                                      (listExchangeObjectPropertiesRollback.Contains(adChange.strObjectType + ".bv,ms-exch-v2") ||
                                                       listExchangeObjectPropertiesRollback.Contains(adChange.strObjectType + ".bv,10"));


                // Path rule: a SysVol-looking path, or a change with no details whose object
                // string contains ftdfs-prop-conflict in any case, moves whole, unless keeping is
                // on and the type is in the rollback list.
                var toExchangeByObjectPath = 
                    (IsSysVolFolder(adChange.strObjectPath) ||
                     (adChange.arrDetails == null && adChange.objectstring.ToLower().IndexOf("ftdfs-prop-conflict") >= 0))
                    && !(keepExchangePropsForRollback && objTypeIsSupportedForRollback);
                // Type rule, checked only when the path rule failed: the type must be in the
                // Exchange list and, when keeping, absent from the rollback list.
                var toExchangeByObjectType = !toExchangeByObjectPath 
                    && !(keepExchangePropsForRollback && listExchangeObjectPropertiesRollback.Contains(adChange.strObjectType)) 
                    && _listExchangeObjProps.Contains(adChange.strObjectType);
                if (toExchangeByObjectPath || toExchangeByObjectType)
                {
                    // A whole move is filtered by FilterActiveDirectoryObjProps and added without
                    // the omit-list checks applied to property-level changes below.
                    adChanges.RemoveAt(i);
                    if (exchangeChanges != null)
                    {
                        _exchangeObjPropsFilter.FilterActiveDirectoryObjProps(adChange);
                        exchangeChanges.Add(adChange);
                    }

                    continue;
                }

                ADChangeElem exchangeChange = null;
                // Details are scanned backwards, so moved ones land in reverse order: with details
                // a, b, c where a and c match, the new change holds c then a.
                for (int j = adChange.arrDetails.Count - 1; j >= 0; j--)
                {
                    var changeDetails = (ADChangeDetails)adChange.arrDetails[j];
                    // The rollback check uses the short property name, while the Exchange check
                    // below uses the full name.
                    if (keepExchangePropsForRollback && 
                        (propRollbackObjTypeHasArguments || listExchangeObjectPropertiesRollback.Contains(adChange.strObjectType + '.' + changeDetails.strPropName)))
                        continue;
                    if (!_listExchangeObjProps.Contains(string.Format("{0}.{1}", adChange.strObjectType, changeDetails.strPropName_Full)))
                        continue;

                    if (exchangeChanges != null)
                    {
                        if (exchangeChange == null)
                        {
                            // Created only on the first matching detail, forced to Modified and
                            // emptied of details whatever the source change type was.
                            exchangeChange = new ADChangeElem(adChange);
                            exchangeChange.ctChangeType = ChangeType.Modified;
                            exchangeChange.arrDetails.Clear();
                        }
                        exchangeChange.arrDetails.Add(changeDetails);
                    }

                    // The detail leaves adChange even with no target list, which is how the
                    // filter-only overloads discard it.
                    adChange.arrDetails.RemoveAt(j);
                }

                _exchangeObjPropsFilter.FilterExchangeServerObjProps(adChange);

                if (exchangeChanges != null && exchangeChange != null)
                {
                    //If a certain exchange change group has been defined as omitted, 
                    //do not add it in the current exchange changes list.
                    if (((exchangeChange.ctChangeType == ChangeType.Added) || (exchangeChange.ctChangeType == ChangeType.Deleted))
                        && exchangeChange.strObjectType == "server" || exchangeChange.strObjectType == "storage-group")
                    {
                        exchangeChange.ctChangeType = ChangeType.Modified;
                    }

                    // A split-off change whose type or unescaped path is omitted is dropped,
                    // although its details have already left adChange.
                    if (!listExchangeObjectToOmit.Contains(exchangeChange.strObjectType) && !listExchangePathToOmit.Contains(Utils.CharacterEscaper.UnescapeString(exchangeChange.strObjectPath)))
                    {
                        _exchangeObjPropsFilter.FilterActiveDirectoryObjProps(exchangeChange);
                        exchangeChanges.Add(exchangeChange);
                    }
                }

                //Remove element from AD changes list - it already moved in Exchange changes list.
                if ((adChange.ctChangeType == ChangeType.Modified) && (adChange.arrDetails.Count == 0))
                    adChanges.RemoveAt(i);

            }
        }
    }
}

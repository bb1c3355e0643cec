/*
 * Removes changes made by the computer accounts of Exchange servers selected by
 * Exchange2010Filter. ExchangeAccountProcessor passes its domain to
 * RemoveExchange2010ComputerAccounts, which loads an unomit list from a text file and hands it to
 * QueryAndRemoveExchange2010ComputerAccounts. That method first strips server entries from the who
 * and where tables of update details, marks details left empty as deleted, and applies the
 * deletions. Then, for each server, it drops element-level who or where entries when no detail
 * names that server, and removes elements whose table empties. Object types, or type and property
 * pairs, on the unomit list are kept.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class ExchangeAccountProcessor : IChangesProcessor
    {
        private string _domainName;

        public ExchangeAccountProcessor(string domainName)
        {
            _domainName = domainName;
        }

        public void ProcessChanges(IList<IChange> changes)
        {
            var _changes = changes as ADChanges;
            ExchangeAccountRemover.RemoveExchange2010ComputerAccounts(_changes, _domainName);
        }
    }

    public class ExchangeAccountRemover
    {
        public static void RemoveExchange2010ComputerAccounts(ADChanges changes, string domainName)
        {
            // Keys in this list have the form object type, or object type plus a space and a
            // property name. IsOmit returning true below means the entry is on the list and is
            // left untouched.
            OmitContainer unOmitPropList = new OmitContainer(
                            new TxtFileReader(
                                Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule
                                (EllaVanListNames.ListName[UserListNames.AalUnomitComputerAccount],
                                domainName)),
                                false
                            );

            QueryAndRemoveExchange2010ComputerAccounts(changes, domainName, unOmitPropList);
        }

        static List<string> GetExchangeServers(string domainName)
        {
            var exchangeServers = new List<string>();
            try
            {
                foreach (var exchangeServerName in Singleton<ExchangeConfiguration>.Instance.GetForestExchangeServersNames(domainName, new Exchange2010Filter()))
                {
                    // Computer account names end in $, so each server name gets one to match
                    // initiators such as CORP\EX01$.
                    exchangeServers.Add(exchangeServerName + "$");
                }
            }
            catch (System.Exception e)
            {
                Trace.TraceError("Failed to query Exchange servers: {0}", e.ToString());
            }

            return exchangeServers;
        }

        public static void QueryAndRemoveExchange2010ComputerAccounts(ADChanges changes, string domainName, OmitContainer unOmitList)
        {
            ADChangeDetails det = null;
            try
            {
                List<string> exchangeServers = GetExchangeServers(domainName);
                if (exchangeServers == null || exchangeServers.Count == 0)
                {
                    return;
                }

                for (var i = changes.changes.Count - 1; i >= 0; i--)
                {
                    var elem = (ADChangeElem)changes.changes[i];
                    // Only Update elements are filtered at detail level.
                    if (elem.ctChangeType == ChangeType.Update)
                    {
                        foreach (ADChangeDetails detail in elem.arrDetails)
                        {
                            det = detail;
                            // Both the full and the short property name are checked, each prefixed
                            // by the object type, for example "user mail".
                            if (unOmitList.IsOmit(elem.strObjectType + " " + det.strPropName_Full))
                                continue;

                            if (unOmitList.IsOmit(elem.strObjectType + " " + det.strPropName))
                                continue;

                            // Server entries are removed from who-changed, and a detail whose
                            // table becomes empty is marked deleted. For example, {CORP\EX01$,
                            // CORP\admin} minus EX01$ leaves CORP\admin, so the detail stays.
                            if (det.hWhoChanged.Count > 0)
                            {
                                det.hWhoChanged = FilterExchangeServerChanges(det.hWhoChanged, exchangeServers);
                                det.bDeleted = det.hWhoChanged.Count == 0;
                            }

                            // The where table is filtered only if the detail survived, and an
                            // empty result deletes it too. A detail whose tables were empty from
                            // the start keeps its existing bDeleted.
                            if (!det.bDeleted && det.hWhereChanged.Count > 0)
                            {
                                det.hWhereChanged = FilterExchangeServerChanges(det.hWhereChanged, exchangeServers);
                                det.bDeleted = det.hWhereChanged.Count == 0;
                            }
                        }
                    }
                }

                // Deletion flags are applied before the element-level passes read arrDetails.
                ActiveDirectoryChangesServices.ActiveDirectoryChangesService.Applay_bDeleted(changes);

                foreach (var server in exchangeServers)
                {
                    // objects that created/deleted
                    for (var i = changes.changes.Count - 1; i >= 0; i--)
                    {
                        var elem = (ADChangeElem)changes.changes[i];
                        if (elem.hWhoChanged.Count > 0)
                        {
                            if (!unOmitList.IsOmit(elem.strObjectType) && IsThereChanges(elem.hWhoChanged, server))
                            {
                                // The element's entry for the server is dropped only when no
                                // detail's who-changed table names that server. If the table
                                // empties, the element is removed.
                                if (!IsOtherChanges(elem, server))
                                {
                                    elem.hWhoChanged = DeleteExchangeServerChanges(elem.hWhoChanged, server);
                                    if (elem.hWhoChanged.Count == 0)
                                        changes.changes.RemoveAt(i);
                                }
                            }
                        }
                    }

                    // objects that moved
                    for (int i = changes.changes.Count - 1; i >= 0; i--)
                    {
                        var elem = (ADChangeElem)changes.changes[i];
                        if (elem.hWhereChanged.Count > 0)
                        {
                            if (!unOmitList.IsOmit(elem.strObjectType) && IsThereChanges(elem.hWhereChanged, server))
                            {
                                // This overload checks the details' where-changed tables, while
                                // IsOtherChanges checks who-changed.
                                if (!IsThereChanges(elem, server))
                                {
                                    elem.hWhereChanged = DeleteExchangeServerChanges(elem.hWhereChanged, server);
                                    if (elem.hWhereChanged.Count == 0)
                                        changes.changes.RemoveAt(i);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // A failure is traced, and the edits already made to the set remain.
                Trace.TraceInformation("Failed to query Exchange servers: {0}", e.ToString());
            }
        }

        static bool HashtableEndsWith(string target, string compared)
        {
            // A match is a case-insensitive suffix test of the initiator against the server name.
            // For example, CORP\EX01$ ends with EX01$.
            return target.EndsWith(compared, System.StringComparison.OrdinalIgnoreCase);
        }

        static bool IsOtherChanges(ADChangeElem elem, string server)
        {
            foreach (ADChangeDetails detail in elem.arrDetails)
                if (IsThereChanges(detail.hWhoChanged, server))
                    return true;

            return false;
        }

        static bool IsThereChanges(ADChangeElem elem, string server)
        {
            foreach (ADChangeDetails detail in elem.arrDetails)
                if (IsThereChanges(detail.hWhereChanged, server))
                    return true;

            return false;
        }

        static bool IsThereChanges(System.Collections.Hashtable ht, string server)
        {
            foreach (var initiator in ht.Keys)
                if (HashtableEndsWith((string)initiator, server))
                    return true;

            return false;
        }

        static Hashtable DeleteExchangeServerChanges(System.Collections.Hashtable ht, string server)
        {
            // A new table is built instead of removing entries from ht while its keys are being
            // enumerated.
            Hashtable newHashtable = new Hashtable();
            foreach (string initiator in ht.Keys)
            {
                if (!HashtableEndsWith(initiator, server))
                    newHashtable.Add(initiator, ht[initiator]);
            }

            return newHashtable;
        }

        static Hashtable FilterExchangeServerChanges(Hashtable changes, List<string> servers)
        {
            // Keeps the entries whose key ends with none of the server names.
            Hashtable newHashtable = new Hashtable();
            foreach (System.Collections.DictionaryEntry item in changes)
            {
                if (!IsThereChanges(servers, (string)item.Key))
                {
                    newHashtable.Add(item.Key, item.Value);
                }
            }

            return newHashtable;
        }

        static bool IsThereChanges(List<string> servers, string initiator)
        {
            foreach (var server in servers)
            {
                if (HashtableEndsWith(initiator, server))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

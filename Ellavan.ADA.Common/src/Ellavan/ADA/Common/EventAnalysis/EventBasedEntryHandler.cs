/*
 * Turns security event log entries into audit change records held in a shared changes container.
 * ProcessEvent first builds a key for the acting account, then passes the entry to any wired
 * sub-handlers, then picks one branch by event id. Each branch builds who, where and when data for
 * the event. It either merges that data into a matching record already returned by the container
 * for the entry's object SID, or, when the creation flags allow, builds a new record through
 * DeletedObjectsSearcher or AdObjectResolver and adds it with AddChange. Most ids come in pairs of
 * a three-digit id and a four-digit id that share one branch.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Utils;
using Ellavan.Common.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.ADA.Common.EventAnalysis
{
    /// <summary>
    /// Existing ADChangeElem objects returned by GetChangesByObjectSid are edited in place; new
    /// records enter the container only through AddChange.
    /// </summary>
    public class EventBasedEntryHandler : IEventEntryHandler
    {
        /// <summary>
        /// Store searched by object SID for existing records and extended through AddChange; it is
        /// also handed to the membership sub-handler and to the resolver calls.
        /// </summary>
        private EventBasedChangesContainer _changesContainer;
        /// <summary>
        /// Gates creation of new records in every branch when no matching record exists; it is also
        /// passed to AdObjectResolver.
        /// </summary>
        private bool _createChangesFromEvents;
        private DeletedObjectsSearcher _deletedObjectsSearcher;
        private AdObjectResolver _adObjectResolver;
        /// <summary>
        /// Sub-handlers that see each accepted entry before this handler's own branches run; filled
        /// once by WireUpEntryHandlers.
        /// </summary>
        private List<IEventEntryHandler> _entryHandlers = new List<IEventEntryHandler>();
        /// <summary>
        /// When false, no membership sub-handler is wired, so _createChangesFromMembershipEvents
        /// then has no effect.
        /// </summary>
        private bool _processAccountManagementMembership;
        private readonly bool _createChangesFromMembershipEvents;
        /// <summary>
        /// Second creation gate, read only in UpdateExistingOrCreateNewWhenObject, where either
        /// this flag or _createChangesFromEvents allows a new record.
        /// </summary>
        private readonly bool _createChangesFromAccountManagementEvents;

        /// <summary>
        /// With the defaults the handler only enriches existing records: creation from events is
        /// off, membership processing is on with creation, and account-management creation is off.
        /// </summary>
        public EventBasedEntryHandler(
            EventBasedChangesContainer changesContainer,
            DeletedObjectsSearcher deletedObjectsSearcher,
            bool createChangesFromEvents = false,
            bool processAccountManagementMembership = true,
            bool createChangesFromMembershipEvents = true,
            bool createChangesFromAccountManagementEvents = false)
        {
            _changesContainer = changesContainer;
            _deletedObjectsSearcher = deletedObjectsSearcher;
            _processAccountManagementMembership = processAccountManagementMembership;
            _createChangesFromMembershipEvents = createChangesFromMembershipEvents;
            _createChangesFromAccountManagementEvents = createChangesFromAccountManagementEvents;
            _createChangesFromEvents = createChangesFromEvents;
            // The resolver receives the creation flag at construction and is used by the 685/4781
            // and 668/4764 branches.
            _adObjectResolver = new AdObjectResolver(deletedObjectsSearcher, createChangesFromEvents);

            // Must run after the fields above are assigned, because it reads the membership flags.
            WireUpEntryHandlers();
        }

        /// <summary>
        /// Adds at most one handler, the membership handler, which shares this handler's container
        /// and searcher.
        /// </summary>
        private void WireUpEntryHandlers()
        {
            if (_processAccountManagementMembership)
            {
                _entryHandlers.Add(
                    new MembershipEventBasedEntryHandler(_changesContainer, _deletedObjectsSearcher, _createChangesFromMembershipEvents));
            }
        }

        /// <summary>
        /// Each branch ends by returning, so an entry is handled by at most one branch; ids that
        /// match no branch still reach the sub-handlers and then leave with no change here.
        /// </summary>
        public void ProcessEvent(ELEntry ele)
        {
            // Negative ids are dropped before any sub-handler sees them.
            if (ele.m_eventid < 0)
                return;

            // Key for the acting account in every who and where table below: domain, a resource
            // string and user are joined, then unescaped and passed through AD_Utils
            // capitalization.
            string from_event = ele.m_domain + ResourceStrings.GetString(-1403017144) + ele.m_user;
            from_event = CharacterEscaper.UnescapeString(from_event);
            from_event = AD_Utils.GetEllaVanCapitalizedUserName(from_event);

            // Entries with UNKNOWN change type stop here, before the sub-handlers, so neither this
            // handler nor the membership handler records them.
            if (ele.m_ct == ChangeType.UNKNOWN)
                return;

            // Sub-handlers run before the branches below, whichever branch, if any, then matches.
            foreach (var handler in _entryHandlers)
            {
                handler.ProcessEvent(ele);
            }

            // Ids 627/4723 and 628/4724 add a name-only detail to the object's first MODIFIED
            // record, or to a new record when creation is enabled.
            if (ele.m_eventid == 627 ||
                ele.m_eventid == 628 ||
                ele.m_eventid == 4723 ||
                ele.m_eventid == 4724)
            {
                var ad_cd = new ADChangeDetails();
                ad_cd.hWhoChanged[from_event] = ele.m_dt;
                ad_cd.ww_timespamp = ele.m_timestamp;
                ad_cd.when = ele.m_dt;
                // The id pair picks the property name; strPropName_Full then mirrors whichever
                // name was chosen.
                if (ele.m_eventid == 627 || ele.m_eventid == 4723)
                    ad_cd.strPropName = ResourceStrings.GetString(-1403080246);
                else if (ele.m_eventid == 628 || ele.m_eventid == 4724)
                    ad_cd.strPropName = ResourceStrings.GetString(-1403080236);
                ad_cd.strPropName_Full = ad_cd.strPropName;
                ad_cd.bShowOnlyPropName = true;
                ad_cd.bFromEvent = true;
                // strOmitDetail uses the same resource string that the loop below compares
                // existing detail names against.
                ad_cd.strOmitDetail = ResourceStrings.GetString(-1403025240);
                ad_cd.Subjects.Add(WorkstationHelper.CreateSubject(ele));

                var makeChange = false;
                // makeChange is tested at the top of each pass, so only the first MODIFIED record
                // found is updated and all later records are skipped.
                foreach (ADChangeElem ad_ce in _changesContainer.GetChangesByObjectSid(ele))
                {
                    if (makeChange)
                        break;
                    if (ad_ce.ctChangeType == ChangeType.MODIFIED)
                    {
                        makeChange = true;

                        // Existing details whose property name equals that resource string take on
                        // this event's subjects, actor, timestamp, time and domain controller.
                        foreach (ADChangeDetails adcd in ad_ce.arrDetails)
                        {
                            if (adcd.strPropName == ResourceStrings.GetString(-1403025240))
                            {
                                adcd.Subjects.AddRange(ad_cd.Subjects);
                                adcd.hWhoChanged[from_event] = ele.m_dt;
                                adcd.ww_timespamp = ele.m_timestamp;
                                adcd.when = ele.m_dt;

                                // Where-table pattern used throughout: the actor key maps to a
                                // list of domain controller names, extended only with names not
                                // already present, e.g. events from DC1, then DC2, then DC1 give
                                // [DC1, DC2].
                                if (adcd.hWhereChanged.ContainsKey(from_event))
                                {
                                    var arrWhere = (List<string>)adcd.hWhereChanged[from_event];
                                    if (!arrWhere.Contains(ele.DomainControllerName))
                                        arrWhere.Add(ele.DomainControllerName);
                                }
                                else
                                {
                                    var l_where = new List<string>();
                                    l_where.Add(ele.DomainControllerName);
                                    adcd.hWhereChanged.Add(from_event, l_where);
                                }
                            }
                        }

                        if (ad_cd.hWhereChanged.ContainsKey(from_event))
                        {
                            var arrWhere1 = (List<string>)ad_cd.hWhereChanged[from_event];
                            if (!arrWhere1.Contains(ele.DomainControllerName))
                                arrWhere1.Add(ele.DomainControllerName);
                        }
                        else
                        {
                            var l_where2 = new List<string>();
                            l_where2.Add(ele.DomainControllerName);
                            ad_cd.hWhereChanged.Add(from_event, l_where2);
                        }

                        // The new detail is appended even when matching details were updated
                        // above, so the record gains one more detail per event.
                        ad_ce.arrDetails.Add(ad_cd);
                        // The record-level actor is set only when the record has none yet and is
                        // older than the event; an existing actor is not overwritten here.
                        if (ad_ce.ww_timespamp < ele.m_timestamp && ad_ce.hWhoChanged.Count == 0)
                        {
                            ad_ce.hWhoChanged[from_event] = ele.m_dt;
                            ad_ce.ww_timespamp = ele.m_timestamp;
                            ad_ce.when = ele.m_dt;
                        }
                    }
                }

                // No MODIFIED record was found: with creation on, a record is resolved for the
                // entry; if resolution yields null the event is dropped.
                if (!makeChange && _createChangesFromEvents)
                {
                    ADChangeElem elem_adce = AdObjectResolver.TryCreateChangeElement(ele, _deletedObjectsSearcher);

                    if (elem_adce == null)
                    {
                        return;
                    }

                    // The new record takes its actor table from the detail built above.
                    elem_adce.hWhoChanged = ad_cd.hWhoChanged;

                    if (ad_cd.hWhereChanged.ContainsKey(from_event))
                    {
                        var arrWhere2 = (List<string>)ad_cd.hWhereChanged[from_event];
                        if (!arrWhere2.Contains(ele.DomainControllerName))
                            arrWhere2.Add(ele.DomainControllerName);
                    }
                    else
                    {
                        var l_where3 = new List<string>();
                        l_where3.Add(ele.DomainControllerName);
                        ad_cd.hWhereChanged.Add(from_event, l_where3);
                    }


                    elem_adce.arrDetails.Add(ad_cd);

                    _changesContainer.AddChange(elem_adce);
                }

                return;
            }

            // Ids for which the record's change type is ADDED or REMOVED; every listed id maps to
            // one of the pairs below, so adct never stays UNKNOWN in this branch.
            if (ele.m_eventid == 631 ||
                ele.m_eventid == 634 ||
                ele.m_eventid == 635 ||
                ele.m_eventid == 638 ||
                ele.m_eventid == 648 ||
                ele.m_eventid == 652 ||
                ele.m_eventid == 653 ||
                ele.m_eventid == 657 ||
                ele.m_eventid == 663 ||
                ele.m_eventid == 667 ||

                ele.m_eventid == 658 ||
                ele.m_eventid == 662 ||

                ele.m_eventid == 4727 ||
                ele.m_eventid == 4730 ||
                ele.m_eventid == 4731 ||
                ele.m_eventid == 4734 ||
                ele.m_eventid == 4744 ||
                ele.m_eventid == 4748 ||
                ele.m_eventid == 4749 ||
                ele.m_eventid == 4753 ||
                ele.m_eventid == 4759 ||
                ele.m_eventid == 4763 ||

                ele.m_eventid == 4754 ||
                ele.m_eventid == 4758
                )
            {
                TraceHelper.TraceVerbose(ResourceStrings.GetString(-1403080224));
                TraceHelper.TraceVerbose(ResourceStrings.GetString(-1403080299), ele.m_eventid.ToString());

                var adct = ChangeType.UNKNOWN;
                var strPropName = String.Empty;
                // Each three-digit id shares its property name and direction with one four-digit
                // id, e.g. 631 and 4727 both give ADDED with the same name.
                if (ele.m_eventid == 631 || ele.m_eventid == 4727)
                {
                    strPropName = ResourceStrings.GetString(-1403080265);
                    adct = ChangeType.ADDED;
                }
                else if (ele.m_eventid == 634 || ele.m_eventid == 4730)
                {
                    strPropName = ResourceStrings.GetString(-1403080265);
                    adct = ChangeType.REMOVED;
                }
                else if (ele.m_eventid == 635 || ele.m_eventid == 4731)
                {
                    strPropName = ResourceStrings.GetString(-1403080379);
                    adct = ChangeType.ADDED;
                }
                else if (ele.m_eventid == 638 || ele.m_eventid == 4734)
                {
                    strPropName = ResourceStrings.GetString(-1403080379);
                    adct = ChangeType.REMOVED;
                }
                else if (ele.m_eventid == 648 || ele.m_eventid == 4744)
                {
                    strPropName = ResourceStrings.GetString(-1403020243);
                    adct = ChangeType.ADDED;
                }
                else if (ele.m_eventid == 652 || ele.m_eventid == 4748)
                {
                    strPropName = ResourceStrings.GetString(-1403020243);
                    adct = ChangeType.REMOVED;
                }

                else if (ele.m_eventid == 653 || ele.m_eventid == 4749)
                {
                    strPropName = ResourceStrings.GetString(-1403026813);
                    adct = ChangeType.ADDED;
                }
                else if (ele.m_eventid == 657 || ele.m_eventid == 4753)
                {
                    strPropName = ResourceStrings.GetString(-1403026813);
                    adct = ChangeType.REMOVED;
                }



                else if (ele.m_eventid == 658 || ele.m_eventid == 4754)
                {
                    strPropName = ResourceStrings.GetString(-1403080365);
                    adct = ChangeType.ADDED;
                }
                else if (ele.m_eventid == 662 || ele.m_eventid == 4758)
                {
                    strPropName = ResourceStrings.GetString(-1403080365);
                    adct = ChangeType.REMOVED;
                }


                else if (ele.m_eventid == 663 || ele.m_eventid == 4759)
                {
                    strPropName = ResourceStrings.GetString(-1403020329);
                    adct = ChangeType.ADDED;
                }
                else if (ele.m_eventid == 667 || ele.m_eventid == 4763)
                {
                    strPropName = ResourceStrings.GetString(-1403020329);
                    adct = ChangeType.REMOVED;
                }

                var adct_created = false;
                // This loop does not stop at the first match: every record of the same change type
                // returned for this entry gets the domain controller and the schema type.
                foreach (ADChangeElem ad_ce in _changesContainer.GetChangesByObjectSid(ele))
                {
                    if (ad_ce.ctChangeType == adct)
                    {
                        if (ad_ce.hWhereChanged.ContainsKey(from_event))
                        {
                            var arrWhere1 = (List<string>)ad_ce.hWhereChanged[from_event];
                            if (!arrWhere1.Contains(ele.DomainControllerName))
                                arrWhere1.Add(ele.DomainControllerName);
                        }
                        else
                        {
                            var l_where = new List<string>();
                            l_where.Add(ele.DomainControllerName);
                            ad_ce.hWhereChanged.Add(from_event, l_where);
                        }

                        // The schema type is derived from the property name chosen above.
                        ad_ce.strObjectTypeInSchema = ActiveDirectoryServices.LDAPOperations.nwGroupType.ProcessGroupType(strPropName);
                        // The actor is written only when the record has none, so the first actor
                        // recorded is kept.
                        if (ad_ce.hWhoChanged.Count == 0)
                            ad_ce.hWhoChanged[from_event] = ele.m_dt;
                        adct_created = true;
                        // continue processing cause there can be several simillar groups with the different SIDs
                    }
                }

                if (!adct_created && _createChangesFromEvents)
                {
                    // Searches by the event's SID, then requires the found SID to equal the
                    // event's SID before a record is created.
                    var elem_adce = _deletedObjectsSearcher.FindBySid(ele.ObjectSid);
                    if (elem_adce != null && elem_adce.ObjectSid == ele.ObjectSid)
                    {
                        // The record added is built with the copy constructor from the found one,
                        // then given this event's change type and schema type.
                        var adce = new ADChangeElem(elem_adce);

                        adce.strObjectTypeInSchema = ActiveDirectoryServices.LDAPOperations.nwGroupType.ProcessGroupType(strPropName);

                        adce.ctChangeType = adct;

                        // Actor, time and domain controller are applied only when the found record
                        // is older than the event, e.g. a record stamped 500 and an event stamped
                        // 700 take the event's data, while a record stamped 900 keeps its own.
                        if (adce.ww_timespamp < ele.m_timestamp)
                        {
                            adce.hWhoChanged[from_event] = ele.m_dt;
                            adce.ww_timespamp = ele.m_timestamp;
                            adce.when = ele.m_dt;

                            if (adce.hWhereChanged.ContainsKey(from_event))
                            {
                                var arrWhere1 = (List<string>)adce.hWhereChanged[from_event];
                                if (!arrWhere1.Contains(ele.DomainControllerName))
                                    arrWhere1.Add(ele.DomainControllerName);
                            }
                            else
                            {
                                var l_where = new List<string>();
                                l_where.Add(ele.DomainControllerName);
                                adce.hWhereChanged.Add(from_event, l_where);
                            }
                        }

                        // Two read/write properties are added under resource-string keys: the
                        // property name chosen above and the event's m_time.
                        var adProp = new ADProp(ResourceStrings.GetString(-1403023991), strPropName);
                        adce.htRWObjProps.Add(ResourceStrings.GetString(-1403023991), adProp);

                        adProp = new ADProp(ResourceStrings.GetString(-1403025312), ele.m_time);
                        adce.htRWObjProps.Add(ResourceStrings.GetString(-1403025312), adProp);

                        adce.Subjects.Add(WorkstationHelper.CreateSubject(ele));
                        _changesContainer.AddChange(adce);
                    }
                }

                return;
            }

            // Ids for which the record itself is ADDED or REMOVED for the object.
            if (ele.m_eventid == 624 ||
                ele.m_eventid == 630 ||
                ele.m_eventid == 645 ||
                ele.m_eventid == 647 ||

                ele.m_eventid == 4720 ||
                ele.m_eventid == 4726 ||
                ele.m_eventid == 4741 ||
                ele.m_eventid == 4743
                )
            {
                TraceHelper.TraceVerbose(ResourceStrings.GetString(-1403080351));
                TraceHelper.TraceVerbose(ResourceStrings.GetString(-1403080299), ele.m_eventid.ToString());

                var adct = ChangeType.UNKNOWN;

                // 624/4720 and 645/4741 map to ADDED; 630/4726 and 647/4743 map to REMOVED.
                if (ele.m_eventid == 624 || ele.m_eventid == 4720)
                    adct = ChangeType.ADDED;
                else if (ele.m_eventid == 630 || ele.m_eventid == 4726)
                    adct = ChangeType.REMOVED;
                else if (ele.m_eventid == 645 || ele.m_eventid == 4741)
                    adct = ChangeType.ADDED;
                else if (ele.m_eventid == 647 || ele.m_eventid == 4743)
                    adct = ChangeType.REMOVED;


                var adct_created = false;
                var secondchange_created = false;
                ADChangeElem secondform = null;

                // The first record with the same change type is refreshed and ends the loop;
                // before that, a removal event dated earlier than an ADDED record's when makes a
                // copy of that ADDED record, and the last such copy made is the one kept.
                foreach (ADChangeElem ad_ce in _changesContainer.GetChangesByObjectSid(ele))
                {
                    if (ad_ce.ctChangeType == adct)
                    {
                        // Actor, timestamp and time are overwritten without comparing timestamps,
                        // unlike the other branches.
                        ad_ce.hWhoChanged[from_event] = ele.m_dt;
                        ad_ce.ww_timespamp = ele.m_timestamp;
                        ad_ce.when = ele.m_dt;
                        // Subjects are replaced, not appended, so the record shows only this
                        // event's subject.
                        ad_ce.Subjects.Clear();
                        ad_ce.Subjects.Add(WorkstationHelper.CreateSubject(ele));

                        if (ad_ce.hWhereChanged.ContainsKey(from_event))
                        {
                            var arrWhere = (List<string>)ad_ce.hWhereChanged[from_event];
                            if (!arrWhere.Contains(ele.DomainControllerName))
                                arrWhere.Add(ele.DomainControllerName);
                        }
                        else
                        {
                            var l_where = new List<string>();
                            l_where.Add(ele.DomainControllerName);
                            ad_ce.hWhereChanged.Add(from_event, l_where);
                        }

                        adct_created = true;
                        break;
                    }
                    if (adct == ChangeType.REMOVED && ad_ce.ctChangeType == ChangeType.ADDED)
                    {
                        // E.g. an ADDED record with when 10:05 and a removal event dated 10:00
                        // produce a REMOVED copy below, so both records end up in the container.
                        if (ele.m_dt < ad_ce.when)
                        {
                            secondchange_created = true;
                            secondform = new ADChangeElem(ad_ce);
                        }
                    }
                }

                if (!adct_created && _createChangesFromEvents)
                {
                    // The searcher is queried by the event's SID; a null result means no record is
                    // created.
                    var foundElem = _deletedObjectsSearcher.FindBySid(ele.ObjectSid);
                    if (foundElem != null)
                    {
                        var adce = new ADChangeElem(foundElem);
                        adce.ctChangeType = adct;

                        if (adce.ww_timespamp < ele.m_timestamp)
                        {
                            adce.hWhoChanged[from_event] = ele.m_dt;
                            adce.ww_timespamp = ele.m_timestamp;
                            adce.when = ele.m_dt;

                            if (adce.hWhereChanged.ContainsKey(from_event))
                            {
                                var arrWhere1 = (List<string>)adce.hWhereChanged[from_event];
                                if (!arrWhere1.Contains(ele.DomainControllerName))
                                    arrWhere1.Add(ele.DomainControllerName);
                            }
                            else
                            {
                                var l_where = new List<string>();
                                l_where.Add(ele.DomainControllerName);
                                adce.hWhereChanged.Add(from_event, l_where);
                            }
                        }

                        adce.Subjects.Add(WorkstationHelper.CreateSubject(ele));
                        _changesContainer.AddChange(adce);
                    }
                }

                // The copy of the ADDED record becomes a REMOVED record whose actor and where
                // tables hold only this event's actor and domain controller; it is added even when
                // a matching REMOVED record was refreshed above.
                if (secondchange_created)
                {
                    secondform.ctChangeType = ChangeType.REMOVED;

                    secondform.hWhoChanged.Clear();
                    secondform.hWhoChanged[from_event] = ele.m_dt;

                    secondform.hWhereChanged.Clear();

                    var arrWhere2 = new List<string>();
                    arrWhere2.Add(ele.DomainControllerName);
                    secondform.hWhereChanged.Add(from_event, arrWhere2);

                    secondform.when = ele.m_dt;

                    secondform.Subjects.Add(WorkstationHelper.CreateSubject(ele));
                    _changesContainer.AddChange(secondform);
                }

                return;
            }

            // Ids 626/4722 and 629/4725 go to UpdateExistingOrCreateNewWhenObject, the only path
            // that also honours _createChangesFromAccountManagementEvents.
            if (ele.m_eventid == 626 ||
                ele.m_eventid == 629 ||

                ele.m_eventid == 4722 ||
                ele.m_eventid == 4725
                )
            {
                UpdateExistingOrCreateNewWhenObject(ele, from_event);
                return;
            }

            // Ids 644/4740 and 671/4767 add a name-only detail to the object's first MODIFIED
            // record, or to a new record when creation is enabled.
            if (ele.m_eventid == 644 ||
                ele.m_eventid == 671 ||

                ele.m_eventid == 4740 ||
                ele.m_eventid == 4767
                )
            {
                var aced = new ADChangeDetails();
                aced.hWhoChanged[from_event] = ele.m_dt;
                aced.ww_timespamp = ele.m_timestamp;
                aced.when = ele.m_dt;
                aced.Subjects.Add(WorkstationHelper.CreateSubject(ele));

                if (aced.hWhereChanged.ContainsKey(from_event))
                {
                    var arrWhere = (List<string>)aced.hWhereChanged[from_event];
                    if (!arrWhere.Contains(ele.DomainControllerName))
                        arrWhere.Add(ele.DomainControllerName);
                }
                else
                {
                    var l_where = new List<string>();
                    l_where.Add(ele.DomainControllerName);
                    aced.hWhereChanged.Add(from_event, l_where);
                }

                if (ele.m_eventid == 644 || ele.m_eventid == 4740)
                {
                    aced.strPropName = ResourceStrings.GetString(-1403080427);
                    // For 644/4740 with a server name, the name is appended to the property name
                    // through the format string and written as the workstation of the first
                    // subject, into its first NetworkInfo entry or into a new one.
                    if (!String.IsNullOrEmpty(ele.ServerName))
                    {
                        aced.strPropName += String.Format(ResourceStrings.GetString(-1403080393), ele.ServerName);

                        if (aced.Subjects.Any())
                        {
                            if (aced.Subjects[0].NetworkInfo.Any())
                            {
                                aced.Subjects[0].NetworkInfo[0].Workstation = ele.ServerName;
                            }
                            else
                            {
                                var item = new NetworkInfo(); item.Workstation = ele.ServerName;
                                aced.Subjects[0].NetworkInfo.Add(item);
                            }
                        }
                    }
                }
                else if (ele.m_eventid == 671 || ele.m_eventid == 4767)
                {
                    aced.strPropName = ResourceStrings.GetString(-1403079978);
                }

                // Full name and omit detail share one resource string here, while strPropName
                // depends on the id.
                aced.strPropName_Full = ResourceStrings.GetString(-1403019425);
                aced.bShowOnlyPropName = true;
                aced.bFromEvent = true;
                aced.strOmitDetail = ResourceStrings.GetString(-1403019425);

                bool model_found = false;

                foreach (ADChangeElem ad_ce in _changesContainer.GetChangesByObjectSid(ele))
                {
                    if (model_found) // ensure that the detail is added only once
                        break;

                    if (ad_ce.ctChangeType == ChangeType.MODIFIED)
                    {
                        model_found = true;

                        // The attached detail is the same object as aced, so the substitution
                        // below still changes what the record holds.
                        ad_ce.arrDetails.Add(aced);

                        if (ad_ce.strObjectType == ResourceStrings.GetString(-1403019842))
                            aced.strPropName = aced.strPropName.Replace(ResourceStrings.GetString(-1403011885), ResourceStrings.GetString(-1403079942));

                        // The record's actor, time and server-name property move to this event
                        // only when the record is older than it.
                        if (ad_ce.ww_timespamp < ele.m_timestamp)
                        {
                            ad_ce.hWhoChanged[from_event] = ele.m_dt;
                            ad_ce.ww_timespamp = ele.m_timestamp;
                            ad_ce.when = ele.m_dt;
                            if (!String.IsNullOrEmpty(ele.ServerName))
                                ad_ce.htObjProps[ResourceStrings.GetString(-1403080051)] = ele.ServerName;
                        }
                    }
                }

                // With no MODIFIED record and creation on, a resolved record is marked MODIFIED
                // and gets a clone of the detail's actor table, so keys added later to one table
                // do not appear in the other.
                if (!model_found && _createChangesFromEvents)
                {
                    ADChangeElem elem_adce = AdObjectResolver.TryCreateChangeElement(ele, _deletedObjectsSearcher);

                    if (elem_adce == null)
                    {
                        return;
                    }

                    elem_adce.ctChangeType = ChangeType.MODIFIED;

                    elem_adce.hWhoChanged = (Hashtable)aced.hWhoChanged.Clone();

                    elem_adce.arrDetails.Add(aced);

                    _changesContainer.AddChange(elem_adce);
                }
                return;
            }

            // Ids 685/4781 record the old name from m_user_target and the new name from the event
            // data; AdObjectResolver applies the detail to records.
            if (ele.m_eventid == 685 ||
                ele.m_eventid == 4781)
            {
                if (ele.m_user_target.EqualsCaseInsensitive(ele.EventData[ELEntry.EventDataKeys.NewAccountName]))
                {
                    //  ignore event 685 for same old/new name in EventData
                    return;
                }

                var aced = new ADChangeDetails();
                aced.hWhoChanged[from_event] = ele.m_dt;
                aced.ww_timespamp = ele.m_timestamp;
                aced.when = ele.m_dt;
                aced.Subjects.Add(WorkstationHelper.CreateSubject(ele));

                if (aced.hWhereChanged.ContainsKey(from_event))
                {
                    var arrWhere = (List<string>)aced.hWhereChanged[from_event];
                    if (!arrWhere.Contains(ele.DomainControllerName))
                        arrWhere.Add(ele.DomainControllerName);
                }
                else
                {
                    var l_where = new List<string>();
                    l_where.Add(ele.DomainControllerName);
                    aced.hWhereChanged.Add(from_event, l_where);
                }

                aced.strOldVal = ele.m_user_target;
                aced.strNewVal = ele.EventData[ELEntry.EventDataKeys.NewAccountName];
                aced.strPropName = ResourceStrings.GetString(-1403080040);
                aced.bFromEvent = true;
                aced.strOmitDetail = ResourceStrings.GetString(-1403014348);
                aced.strPropName_Full = aced.strOmitDetail;
                _adObjectResolver.ProcessComputerAccountChanges(_changesContainer, ele, aced, from_event);
                return;
            }

            // Ids 668/4764 use the target user string itself as the property name and hand the
            // detail to AdObjectResolver, as the rename branch does.
            if (ele.m_eventid == 668 ||
                ele.m_eventid == 4764)
            {
                var aced = new ADChangeDetails();
                aced.hWhoChanged[from_event] = ele.m_dt;
                aced.ww_timespamp = ele.m_timestamp;
                aced.when = ele.m_dt;
                aced.Subjects.Add(WorkstationHelper.CreateSubject(ele));

                if (aced.hWhereChanged.ContainsKey(from_event))
                {
                    var arrWhere = (List<string>)aced.hWhereChanged[from_event];
                    if (!arrWhere.Contains(ele.DomainControllerName))
                        arrWhere.Add(ele.DomainControllerName);
                }
                else
                {
                    var l_where = new List<string>();
                    l_where.Add(ele.DomainControllerName);
                    aced.hWhereChanged.Add(from_event, l_where);
                }

                aced.strPropName = ele.m_user_target;
                aced.strPropName_Full = ResourceStrings.GetString(-1403023991);
                aced.bShowOnlyPropName = true;
                aced.bFromEvent = true;
                aced.strOmitDetail = aced.strPropName_Full;
                _adObjectResolver.ProcessComputerAccountChanges(_changesContainer, ele, aced, from_event);
            }
        }

        /// <summary>
        /// Builds one detail for the event and attaches it to the first MODIFIED record for the
        /// SID, or to a newly resolved record when either creation flag is set; in both cases the
        /// object-type substitution and the timestamp-guarded update follow.
        /// </summary>
        private void UpdateExistingOrCreateNewWhenObject(ELEntry entry, string from_event)
        {
            var aced = new ADChangeDetails();

            aced.hWhoChanged[from_event] = entry.m_dt;
            aced.ww_timespamp = entry.m_timestamp;
            aced.when = entry.m_dt;
            aced.Subjects.Add(WorkstationHelper.CreateSubject(entry));

            if (aced.hWhereChanged.ContainsKey(from_event))
            {
                var arrWhere = (List<string>)aced.hWhereChanged[from_event];
                if (!arrWhere.Contains(entry.DomainControllerName))
                    arrWhere.Add(entry.DomainControllerName);
            }
            else
            {
                var l_where = new List<string>();
                l_where.Add(entry.DomainControllerName);
                aced.hWhereChanged.Add(from_event, l_where);
            }

            // 626/4722 and 629/4725 select different property names, while the full name and omit
            // detail below are shared.
            if (entry.m_eventid == 626 ||
                entry.m_eventid == 4722)
            {
                aced.strPropName = ResourceStrings.GetString(-1403020976);
            }
            else if (entry.m_eventid == 629 ||
                entry.m_eventid == 4725)
            {
                aced.strPropName = ResourceStrings.GetString(-1403020937);
            }

            aced.strPropName_Full = ResourceStrings.GetString(-1403015926);
            aced.bShowOnlyPropName = true;
            aced.bFromEvent = true;
            aced.strOmitDetail = ResourceStrings.GetString(-1403015926);

            // try to find existing objects to update them - not DeletedObjects, because of creations objects occur also
            var isChangeFound = false;
            foreach (ADChangeElem ad_ce in _changesContainer.GetChangesByObjectSid(entry))
            {
                if (isChangeFound)
                    break;

                if (ad_ce.ctChangeType == ChangeType.MODIFIED)
                {
                    isChangeFound = true;

                    ad_ce.arrDetails.Add(aced);

                    UpdateObjectType(aced, ad_ce);

                    UpdateChangedObject(entry, from_event, ad_ce);
                }
            }

            // Either flag enables creation here; a null resolution logs a trace line and leaves
            // the container unchanged.
            if (!isChangeFound && (_createChangesFromAccountManagementEvents || _createChangesFromEvents))
            {
                // using DeletedObjectsSearcher, because of entries in DeletedObjectCache
                ADChangeElem elem_adce = AdObjectResolver.TryCreateChangeElement(entry, _deletedObjectsSearcher);
                if (elem_adce == null)
                {
                    System.Diagnostics.Trace.TraceInformation(ResourceStrings.GetString(-1403080025));
                    return; // object not found in AD
                }

                elem_adce.ctChangeType = ChangeType.MODIFIED;

                elem_adce.hWhoChanged = (Hashtable)aced.hWhoChanged.Clone();

                elem_adce.arrDetails.Add(aced);

                // The record is added before the type substitution and the timestamp update, which
                // then edit the same objects.
                _changesContainer.AddChange(elem_adce);
                System.Diagnostics.Trace.TraceInformation(ResourceStrings.GetString(-1403080096));

                UpdateObjectType(aced, elem_adce);

                UpdateChangedObject(entry, from_event, elem_adce);
            }
        }

        /// <summary>
        /// Moves the record's actor, timestamp, time and, if present, server name to the event only
        /// when the record's timestamp is strictly older, e.g. a record at 200 and an event at 150
        /// leave it unchanged, and equal stamps also leave it unchanged.
        /// </summary>
        private static void UpdateChangedObject(ELEntry entry, string from_event, ADChangeElem ad_ce)
        {
            if (ad_ce.ww_timespamp < entry.m_timestamp)
            {
                ad_ce.hWhoChanged[from_event] = entry.m_dt;
                ad_ce.ww_timespamp = entry.m_timestamp;
                ad_ce.when = entry.m_dt;
                if (!String.IsNullOrEmpty(entry.ServerName))
                    ad_ce.htObjProps[ResourceStrings.GetString(-1403080051)] = entry.ServerName;
            }
        }

        /// <summary>
        /// When the record's object type equals a resource string, each occurrence of one resource
        /// substring in the detail's property name is replaced with another; other object types
        /// leave the name as it is.
        /// </summary>
        private static void UpdateObjectType(ADChangeDetails detailChange, ADChangeElem ad_ce)
        {
            if (ad_ce.strObjectType == ResourceStrings.GetString(-1403019842))
                detailChange.strPropName = detailChange.strPropName.Replace(ResourceStrings.GetString(-1403011885), ResourceStrings.GetString(-1403079942));
        }
        
        /// <summary>
        /// Returns the records whose ObjectSid equals sid ignoring case, in input order; an empty
        /// input gives an empty list.
        /// </summary>
        private static IList<ADChangeElem> FilterAdcesBySid(IEnumerable<ADChangeElem> adces, string sid)
        {
            ADChangeElem adce;
            var acc = new List<ADChangeElem>();

            foreach (ADChangeElem adce1 in adces)
            {
                adce = adce1;
                if (!adce.ObjectSid.Equals(sid, System.StringComparison.OrdinalIgnoreCase))
                    continue;

                acc.Add(adce);
            }

            return acc;
        }

        /// <summary>
        /// Maps each id pair, e.g. 639 and 4735, to a property name; any other id gives an empty
        /// string.
        /// </summary>
        private string ProcessMembershipChangeEvents(long eventId)
        {
            var propName = string.Empty;
            if (eventId == 639 || eventId == 4735)
                propName = ResourceStrings.GetString(-1403080379);
            else if (eventId == 641 || eventId == 4737)
                propName = ResourceStrings.GetString(-1403080265);
            else if (eventId == 649 || eventId == 4745)
                propName = ResourceStrings.GetString(-1403020243);
            else if (eventId == 654 || eventId == 4750)
                propName = ResourceStrings.GetString(-1403026813);
            else if (eventId == 659 || eventId == 4755)
                propName = ResourceStrings.GetString(-1403080365);
            else if (eventId == 664 || eventId == 4760)
                propName = ResourceStrings.GetString(-1403020329);
            return propName;
        }

        /// <summary>
        /// Checks if event tracing is enabled
        /// </summary>
        /// <returns>true if TraceEvents is set to 1</returns>
        public bool TraceEvents()
        {
            // The setting is read through the registry keys manager singleton on each call; any
            // value other than 1, including 0, gives false.
            return Singleton<RegistryKeysManager>.Instance.ManagementObjectKeys.TraceEvents == 1
                ? true
                : false;
        }
    }
}

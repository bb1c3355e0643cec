using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;
using Ellavan.ADA.Common.ADConnectors;
using Ellavan.ADA.Common.Data;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Repository;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EventAnalysis
{
    /// <summary>
    /// Matches security-log entries to snapshot changes to fill in who changed what, when and on
    /// which domain controller.
    /// </summary>
    public class DirectoryServiceAccessEntryHandler : BaseEventEntryHandler
    {
        #region Private fields

        readonly string _domainName;
        readonly Repository.Repository _repository;
        readonly BinarySearcher<ADChangeElem> _adChangeElemBinSearcher;
        readonly IList<ADChangeElem> _adChangeElemsList;

        #endregion

        #region Constructor

        public DirectoryServiceAccessEntryHandler(string domainName, Repository.Repository repository, IEnumerable<ADChangeElem> changes)
        {
            _domainName = domainName;
            _repository = repository;

            // The changes are copied to a list and searched by object GUID through the comparer,
            // so lookups depend on the order the comparer expects.
            _adChangeElemsList = changes.ToList ();
            _adChangeElemBinSearcher = new BinarySearcher<ADChangeElem> (_adChangeElemsList, new ActiveDirectoryObjectGuidComparer ());
        }

        #endregion
       
        #region Private methods

        /// <summary>
        /// Applies one event to each candidate change. Modified changes update per-property
        /// details; other change types set who and when on the whole change, guided by the minimum
        /// time difference found for event 565.
        /// </summary>
        void MatchChangeToEventInfo(IList<ADChangeElem> adChangeElems, ELEntry eventEntry, string name, int indxOfMinimum, int getMinimum, int minimumCountEq, bool domain_mode, string domainName)
        {
            foreach (ADChangeElem ade in adChangeElems) // for each ADChangeElem that were found in a snapshot by different criteria
            {
                ADChangeElem ac = ade;

                            // correct object path from change if it has numbers at the end
                string oPath = ac.strObjectPath;
                // Deleted objects carry a "\DEL..." suffix, which is stripped so the path can be
                // compared with the GUID lookup.
                int nDivPos = oPath.LastIndexOf ("\\DEL");
                if (nDivPos != -1)
                {
                    oPath = oPath.Remove (nDivPos);
                }

                // skip concrete changes by some criteria
                if (ac.ctChangeType != eventEntry.m_ct || !eventEntry.CompareToObj (ac))
                {
                    // it's not a group membershit change (GetSchemaTask doesn't have deletion events)
                    if (eventEntry.m_eventid != 565)
                    {
                        continue;
                    }

                    // For 565 events a mismatch is still accepted when the object matches and the
                    // change is Added. Otherwise the change type, the object type and the GUID
                    // path must all agree.
                    if (!eventEntry.CompareToObj (ac) || ac.ctChangeType != ChangeType.Added)
                    { 
                    if (eventEntry.m_ct != ac.ctChangeType)
                    {
                        continue;
                    }

                    // added condition eventEntry.m_object_type != Guid.Empty because of bugfix #4750
                    if (eventEntry.m_object_type == Guid.Empty.ToString ())
                        continue;
                    if (!(ac.strObjectType == eventEntry.m_object_type && eventEntry.ObjectGuid != Guid.Empty && GetObjectByGUID (eventEntry.ObjectGuid, domain_mode) == oPath))
                        continue;
                }
                }

                if (ac.ctChangeType == ChangeType.Modified)
                {
                    foreach (ADChangeDetails adcd in ac.arrDetails)
                    {
                        // Details already marked as coming from an event are skipped.
                        if(adcd.bFromEvent) // skip modified properties that were read directly not from the event log
                            continue;

                        if (eventEntry.CompareProps (adcd.strPropName, IsObjectComputer)) // match modified property info with the information about modified property from event
                        {
                            if(IsObjectComputer) Trace.TraceInformation("PropName = " + adcd.strPropName_Full);
                            ADUpdateWhoWhen(adcd, eventEntry, name);
                            if(IsObjectComputer) Trace.TraceInformation("end of " + adcd.strPropName_Full);
                        }
                    }
                }
                else
                {
                string testName = string.Empty;

                // if snapshot startup time is less than event time
                // if startup time is the same as event time, and if there more that two possible events in the event log, and event type is either ADServiceAccess or Logon
                if (ac.ww_timespamp < eventEntry.m_timestamp || ac.ww_timespamp == eventEntry.m_timestamp && minimumCountEq > 1 && eventEntry.m_eventid == 565)
                {   
                    bool isObjectTypeMismatch = false;

                    // skip changed computer objects
                    if (eventEntry.m_eventid == 565)
                    {
                        string f_ot = ac.strObjectType;
                        string s_ot = eventEntry.m_object_type;
                        testName = s_ot;
                        // A "User" event may match a "Computer" snapshot object; any other type
                        // difference is rejected.
                        isObjectTypeMismatch = (f_ot != s_ot) && ("User" != testName || ac.strObjectType != "Computer");
                    }

                    // For 565 events: with no minimum, the object must match; with one minimum,
                    // only the element at the minimum index qualifies; with several, any element
                    // with the minimal difference qualifies.
                    if (!isObjectTypeMismatch && (eventEntry.m_eventid != 565 || ((minimumCountEq == 0 && eventEntry.CompareToObj (ac)) || (minimumCountEq == 1 && ac.EventDifferent == getMinimum && _adChangeElemsList[indxOfMinimum] == ac) || (minimumCountEq > 1 && ac.EventDifferent == getMinimum))))
                    {
                    TraceHelper.TraceVerbose ("SetProperty for: path = {0}, dt = {1} ", ac.strObjectPath, eventEntry.m_dt); // if not found
                    ac.hWhoChanged[name] = eventEntry.m_dt; // set correct time for modified property and for the actor
                    // set ww_timespamp and correct time for the change startup
                    ac.ww_timespamp = eventEntry.m_timestamp;
                    ac.when = eventEntry.m_dt;

                    ac.Subjects.Add(WorkstationHelper.CreateSubject(eventEntry));
                                        
                    TraceHelper.TraceVerbose ("SetProperty who= {0}", eventEntry.m_user);

                    // store domain controller that were involved in the modification
                    if (ac.hWhereChanged.ContainsKey (name))
                    {
                        var where = (List<string>)ac.hWhereChanged[name];
                        if (!where.Contains (eventEntry.DomainControllerName))
                        {
                            where.Add (eventEntry.DomainControllerName);
                        }
                    }
                    else
                    {
                        var where = new List<string>();
                        where.Add (eventEntry.DomainControllerName);
                        ac.hWhereChanged.Add (name, where);
                    }
                    }
                }
                }

                if (IsObjectComputer)
                {
                    Trace.TraceInformation(" end of obj path: " + ac.strObjectPath);
                }
            }
        }

        // Object as AuditableObject
        public override void ProcessEvent(ELEntry ele)
        {
            if (IsObjectComputer)
            {
                Trace.TraceInformation("ELE. ri_timestamp = " + ele.m_timestamp);
            }

            // The tombstone correction must run first, because it can change the event before the
            // checks below.
            tombstoneEventCorrector.ProcessEvent(ele);

            // Events without an id or a change type are dropped.
            if (ele.m_eventid < 0 || ele.m_ct == ChangeType.None)
                return;
           
            string name = GetNameFromEvent (ele);

            // minimum is a integer value that used in loops to store current iteration number, this variable used to process diffeent things:
            // - determine minimum time difference between snapshot time and event time
            // -store index of the element that were located during iterations with minimum time difference between snapshot and event into indxOfMin
            // eventIndxOfMin represent event integer index of the
            int eventIndxOfMin = 0;
            int eventMin = 0;
            int eventMinEq = 0;

            // object_type as string - active directory object description
            // ct - type of the event, i.e. Added, Modified, Deleted
            // m_object_guid - unique identifier of the active directory object

            bool isADtoADAMOrViceVersaMode = false;
            // Deletions switch GetObjectByGUID to the first snapshot source.
            if (ele.m_ct == ChangeType.Deleted)
            {
                isADtoADAMOrViceVersaMode = true;
            }

            // calculate desired minimums
            if (ele.m_eventid == 565)
            {
                if (_adChangeElemsList.Count > 0) // if there is actually any change detected at the snapshot
                {
                    // Determine minimum
                    eventIndxOfMin = 0; // reset it to situation when first change onject will be difference with the snapshot time
                    DateTime snapshotTime = ADSnapshot.ParseDateTime (_adChangeElemsList [0].WhenChanged);

                    // The first element seeds the minimum even when its object does not match the
                    // event.
                    _adChangeElemsList[0].EventDifferent = (int)Math.Min (Math.Abs (ele.m_dt.Ticks - snapshotTime.Ticks), int.MaxValue);

                    eventMin = _adChangeElemsList[0].EventDifferent; // store difference in time for future comparison
                }

                if (ele.ObjectGuid != Guid.Empty) // and object is not empty
                {
                    for (int i = 0; i < _adChangeElemsList.Count; i++) // look for each changed item in the snapshot
                    {
                        ADChangeElem adChangedObject = _adChangeElemsList[i];

                        string oPath = adChangedObject.strObjectPath; // as string - string object unique identifier is a guid

                        // correct object path from change if it has numbers at the end
                        int nDivPos = oPath.LastIndexOf ("\\DEL");  // deleted objects has DEL... at the and of the string that reflect object deletion
                        if (nDivPos != -1)
                        {
                            oPath = oPath.Remove (nDivPos);
                        } // oPath does not contains DEL info....

                        // check if GUIDs and change types are the same
                        if (ele.m_ct != adChangedObject.ctChangeType ||
                            adChangedObject.strObjectType != ele.m_object_type ||                            
                            GetObjectByGUID (ele.ObjectGuid, isADtoADAMOrViceVersaMode) != oPath) continue; // Find match for objects in snapshot with the information about current events
        
                        // Determine minimum
                        // if event change type is the same as change type in the snapshot and if objects are the same (at least by name)
                        // determine the time when modification were done
                        DateTime changeRegistrationTime = ADSnapshot.ParseDateTime (adChangedObject.WhenChanged);
                        // The tick difference is stored as int, so differences above int.MaxValue
                        // ticks (about 214 seconds) are capped at int.MaxValue.
                        adChangedObject.EventDifferent = (int)Math.Min (Math.Abs (ele.m_dt.Ticks - changeRegistrationTime.Ticks), int.MaxValue); // compare event and snapshot time
                        
                        // Store the object with the minimal time difference
                        if (eventMin >= adChangedObject.EventDifferent) // if minimum of difference between snapshot event is less that with the other snapshot
                        {
                            
                            eventMinEq++; // count objects that has the same event and snapshot difference
                            eventIndxOfMin = i; // store for with minimum time that was calculated for the event to the snapshot docs
                            eventMin = adChangedObject.EventDifferent;
                        }
                    }
                }
            }

            // get group membership changes
            if (ele.m_eventid == 4662 && ele.m_ct == ChangeType.Added && ele.ObjectGuid == Guid.Empty)
            {
                MatchChangeToEventInfo (_adChangeElemsList, ele, name, eventIndxOfMin, eventMin, eventMinEq, isADtoADAMOrViceVersaMode, _domainName);
                return; // end of processing group membership changes
            }

            // Ignore non-configuration containers change reading from Event Log in GetLogTask by access right
            if (!string.IsNullOrEmpty(ele.m_object_type) && ele.configurationInformation != null && ele.configurationInformation.OsVersion > 0)
            {
                MatchChangeToEventInfo(_adChangeElemsList, ele, name, eventIndxOfMin, eventMin, eventMinEq, isADtoADAMOrViceVersaMode, _domainName);
                return;
            }

            // All other events are matched only against changes that have the same GUID, formatted
            // as 32 hex digits without dashes.
            ADChangeElem searchedAdChangeElem = new ADChangeElem ();
            searchedAdChangeElem.strObjectGuid = ele.ObjectGuid.ToString("N");

            IList<ADChangeElem> found = _adChangeElemBinSearcher.Search (searchedAdChangeElem);

            MatchChangeToEventInfo (found, ele, name, eventIndxOfMin, eventMin, eventMinEq, isADtoADAMOrViceVersaMode, _domainName);            
       }

        /// <summary>
        /// Returns object string path by object guid
        /// </summary>
        /// <param name="guid">object guid</param>
        /// <param name="NeedReadFirstSnap">mode: true - ADtoADAM, false - ADAMtoAD</param>
        /// <returns></returns>
        public string GetObjectByGUID(Guid guid, bool NeedReadFirstSnap) // get path and time of a change
        {
            try
            {
                if (ADChangeBuilder.m_ParentsGUIDs == null || _IsParentsGUIDsFilledForwardADAM != _IsParentsGUIDsFilledReverseADAM && (_IsParentsGUIDsFilledForwardADAM || _IsParentsGUIDsFilledReverseADAM))
                {
                    if (NeedReadFirstSnap && !_IsParentsGUIDsFilledForwardADAM)
                    {
                        _IsParentsGUIDsFilledForwardADAM = true;
                        FillParentsGUIDs (true);
                    }

                    if (!NeedReadFirstSnap && !_IsParentsGUIDsFilledReverseADAM)
                    {
                        _IsParentsGUIDsFilledReverseADAM = true;
                        FillParentsGUIDs (false);
                    }
                }
            }
            catch
            { }

            if (ADChangeBuilder.m_ParentsGUIDs != null && ADChangeBuilder.m_ParentsGUIDs.ContainsKey(guid))
                return ADChangeBuilder.m_ParentsGUIDs[guid].ToString();

            return null;
        }

        /// <summary>
        /// Needs at least two snapshots: true reads the second-to-last, false reads the latest.
        /// </summary>
        void FillParentsGUIDs(bool needReadFirstSnap)
        {
            ADChangeBuilder builder = new ADChangeBuilder (_domainName);

            var avSn = ADSnapshot.GetAvailableSnapshots (_repository.BaseDirectory, _domainName);
            if (avSn.Count < 2)
                return;

            int nSnapshotIndex = 1;
            if (needReadFirstSnap)
            {
                nSnapshotIndex = 2;
            }

            var snapshotPath = System.IO.Path.Combine (_repository.BaseDirectory, _domainName);
            snapshotPath = System.IO.Path.Combine (snapshotPath, ADSnapshot.ConstructFileName (avSn[avSn.Count - nSnapshotIndex]));

            builder.FillParentGUIDs (snapshotPath);
        }

        /// <summary>
        /// Re-reads the trace setting on the first call and then every 1000 calls, so the registry
        /// is not read on every check.
        /// </summary>
        private bool IsObjectComputer
        {
            get
            {
                if (Iter % 1000 == 0)
                {
                    IsTraceEnabled = Singleton<RegistryKeysManager>.Instance.ManagementObjectKeys.TraceEvents == 1;
                }

                Iter++;

                return IsTraceEnabled;
            }
        }

        #endregion

        #region Fields

        int Iter = 0;
        bool IsTraceEnabled = false;

        public TombstoneEventCorrector tombstoneEventCorrector = new TombstoneEventCorrector();

        bool _IsParentsGUIDsFilledForwardADAM = false;
        bool _IsParentsGUIDsFilledReverseADAM = false;

        #endregion
    }
}

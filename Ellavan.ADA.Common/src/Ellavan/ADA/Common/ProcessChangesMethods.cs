/*
 * Groups, merges and adjusts Active Directory change lists, mostly by changing the objects passed
 * in. SplitChangesByObjectType and UniteChanges move ADChangeElem entries between ADChanges lists.
 * RemoveUnnecessaryEcrChanges and ProcessModifiedAndRevertedBack set flags on ADChangeDetails
 * entries. UpdateADChangesWhoFromDetails and UpdateInitiatorInfo fill in time and initiator data
 * on each element.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;
using Ellavan.ADA.Common.Registry;
using Ellavan.Common.StateInTimeUpload;
using System.DirectoryServices;
using Ellavan.ADA.Common.EllavanLists;
using System.Collections.Generic;


namespace Ellavan.ADA.Common
{
    public static class ProcessChangesMethods
    {
        /// <summary>
        /// Moves every element whose strObjectType equals objectType, ignoring case, out of changes
        /// into a new ADChanges, which holds them in reverse of their original order.
        /// </summary>
        public static ADChanges SplitChangesByObjectType(string objectType, ADChanges changes)
        {
            ADChanges retVal = new ADChanges();

            // Walking backwards lets RemoveAt drop the current item without shifting indices still
            // to be visited.
            for (int i =((ArrayList)changes.changes).Count-1; i >=0; i--)
            {
                ADChangeElem r = (ADChangeElem)((ArrayList)changes.changes)[i];
                if (String.Compare(r.strObjectType, objectType, true) == 0)
                {
                    ((ArrayList)changes.changes).RemoveAt(i);
                    ((ArrayList)retVal.changes).Add(r);
                }
            }

            
            return retVal;
        }

        /// <summary>
        /// Builds B's elements in reverse order followed by A's in reverse order: A=[a1,a2] and
        /// B=[b1,b2] give [b2,b1,a2,a1]. With cleanInputChanges true both inputs end up empty;
        /// otherwise they share their elements with the result.
        /// </summary>
        public static ADChanges UniteChanges(ADChanges A, ADChanges B,bool cleanInputChanges)
        {
            ADChanges retValue = new ADChanges();
            for(int i=((ArrayList)B.changes).Count-1; i>=0; i--)
            {
                ADChangeElem r = (ADChangeElem)((ArrayList)B.changes)[i];
                ((ArrayList)retValue.changes).Add( r );
                if (cleanInputChanges)
                    ((ArrayList)B.changes).RemoveAt(i);
            }
            for(int i=((ArrayList)A.changes).Count-1; i>=0; i--)
            {
                ADChangeElem r = (ADChangeElem)((ArrayList)A.changes)[i];
                ((ArrayList)retValue.changes).Add( r );
                if(cleanInputChanges) 
                    ((ArrayList)A.changes).RemoveAt(i);
            }
            return retValue;
        }


        /// <summary>
        /// Flags every detail whose strOmitDetail is exchange_attribute, ignoring case, as
        /// bDeleted, passes the list to Applay_bDeleted and returns the same object it received.
        /// </summary>
        public static ADChanges RemoveUnnecessaryEcrChanges(ADChanges changes)
        {
            foreach (ADChangeElem chElem in changes.changes)
                foreach (ADChangeDetails chDetails in chElem.arrDetails)
                    if (String.Compare(chDetails.strOmitDetail, "exchange_attribute", true) == 0)
                        chDetails.bDeleted = true;

            ActiveDirectoryChangesService.Applay_bDeleted(changes);
            return changes;
        }

        public static void FilterExchangeChanges(IList<ADChangeElem> changes, string domainName, bool keepRollbackProps)
        {
            new ActiveDirectoryToExchange(domainName, null).FilterExchangeChanges(changes, keepRollbackProps);
        }

        public static void UpdateADChangesWhoFromDetails(ADChanges changes)
        {
            foreach (ADChangeElem elem in changes.changes)
            {
                elem.FillWhen();
                elem.FillWhereHashtables();
                elem.FillWhoHashtables();
                elem.RepairWhoHastables();
                elem.RefreshSubjects();
            }
        }

        public static void ProcessModifiedAndRevertedBack(IEnumerable changes)
        {
            Trace.TraceInformation("Started ProcessModifiedAndRevertedBack");
            try
            {
                // The setting is read once per call: for details where CompareValues returns true
                // on the old and new values, 1 sets bValuesUnknown and any other value sets
                // bDeleted.
                int monitorSetting = Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.MonitorModifiedAndRevertedBack;

                foreach (ADChangeElem elem in changes)
                {
                    foreach (ADChangeDetails detail in elem.arrDetails)
                    {
                        if (ValuesCommonMethods.CompareValues(detail.strOldVal, detail.strNewVal, detail.bMulti, "multi_value_mod_And_reverted"))
                        {
                            if (monitorSetting == 1)
                                detail.bValuesUnknown = true;
                            else
                                detail.bDeleted = true;
                        }
                    }
                }
                Trace.TraceInformation("Finished ProcessModifiedAndRevertedBack");
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so details flagged before the failure stay
                // flagged and the caller never sees the exception.
                Trace.TraceError("ProcessModifiedAndRevertedBack: " + e.ToString());
            }
        }

        public static void UpdateInitiatorInfo(ADChanges adchanges)
        {
            foreach (ADChangeElem elem in adchanges.changes)
            {
                DateTime when = ADSnapshot.ParseDateTime(elem.WhenChanged);
                // An empty WhenChanged leaves when alone; otherwise an unset when (MinValue) is
                // filled, and a set one is replaced only by an earlier time and never for
                // ctOMODIFIED, so 10:00 with WhenChanged 09:00 becomes 09:00.
                if (!string.IsNullOrEmpty(elem.WhenChanged) && (elem.when == DateTime.MinValue || (elem.when > when && elem.ctChangeType != ChangeType.ctOMODIFIED)))
                    elem.when = when;
                foreach (ADChangeDetails chDetails in elem.arrDetails)
                {
                    when = ADSnapshot.ParseDateTime(chDetails.WhenChanged);
                    // Details follow the same earliest-time rule without the change-type
                    // exception.
                    if(!string.IsNullOrEmpty(chDetails.WhenChanged))
                        if (chDetails.when == DateTime.MinValue || chDetails.when > when)
                            chDetails.when = when;
                    // A versionNumber detail with no recorded initiator gets the single key _name
                    // with value 0.
                    if (chDetails.hWhoChanged.Count == 0 && IsUnattributedProperty(chDetails.strPropName))
                        chDetails.hWhoChanged["_name"] = 0;
                }
                ADChangeDetailsComparer s = new ADChangeDetailsComparer(); 
                elem.arrDetails.Sort(s);
            }
        }


        /// <summary>
        /// True only for an exact, case-sensitive match with versionNumber, the one name in the
        /// list.
        /// </summary>
        private static bool IsUnattributedProperty(string propertyName)
        {
            bool result = false;
            var lst = new List<string>();
            lst.Add("versionNumber");
            foreach (string item in lst)
            {
                if(string.Compare(item, propertyName)==0)
                   return true;
            }
            return result;
        }
    }
}

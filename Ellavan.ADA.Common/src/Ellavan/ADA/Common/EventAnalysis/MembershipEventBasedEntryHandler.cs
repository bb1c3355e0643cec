/*
 * Turns a group-membership event log entry into a single membership change record and passes it
 * on. ProcessEvent ignores entries whose event id is outside a fixed set. It builds an
 * ADChangeDetails with the initiator, the event time and the domain controller, then resolves the
 * changed member to a display name and, when it can, a distinguished name. The event id decides
 * which property name the change belongs to and whether the member goes into the new or the old
 * value. The finished record goes to a ChangeEventAnalyzer, which shares the deleted-objects
 * searcher used here and writes into the changes container given at construction.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Auditing.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TraceHelper = Ellavan.Common.Services.TraceHelper;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public class MembershipEventBasedEntryHandler : BaseEventEntryHandler
    {
        /// <summary>
        /// Fallback lookup for members the NetBIOS path builder cannot resolve; the same instance
        /// is also handed to the analyzer.
        /// </summary>
        private readonly IAdChangeSearcher m_deletedObjectsSearcher;

        /// <summary>
        /// Destination for every change this handler produces; it is passed unchanged to the
        /// analyzer on each call.
        /// </summary>
        private readonly EventBasedChangesContainer m_changesContainer;

        /// <summary>
        /// Built once per handler; the constructor flag reaches only this analyzer and is never
        /// read here.
        /// </summary>
        private readonly ChangeEventAnalyzer m_membershipsCreator;

        /// <summary>
        /// createChangesFromEvents defaults to false and is only forwarded to the analyzer.
        /// </summary>
        public MembershipEventBasedEntryHandler(EventBasedChangesContainer changesContainer, IAdChangeSearcher deletedObjectsSearcher, bool createChangesFromEvents = false)
        {
            m_changesContainer = changesContainer;
            m_deletedObjectsSearcher = deletedObjectsSearcher;
            m_membershipsCreator = new ChangeEventAnalyzer(deletedObjectsSearcher, createChangesFromEvents);
        }

        /// <summary>
        /// Static, so all handler instances share one translator for converting distinguished
        /// names.
        /// </summary>
        private static readonly INameTranslator m_nameTranslator = new DnToCnNameTranslator();

        /// <summary>
        /// Changes the entry it is given: when the member resolves to a distinguished name,
        /// m_user_target is overwritten with it, so the analyzer and any later reader see the
        /// distinguished name instead of the raw target.
        /// </summary>
        public override void ProcessEvent(ELEntry ele)
        {
            string name = GetNameFromEvent(ele);


            var evId = ele.m_eventid;
            // Only these 24 ids continue. Each three-digit id is paired below with a four-digit
            // id, and both take the same branch. Any other entry returns here with no trace.
            if (evId != 632
                && evId != 633
                && evId != 636
                && evId != 637
                && evId != 650
                && evId != 651
                && evId != 655
                && evId != 656
                && evId != 665
                && evId != 666
                && evId != 660
                && evId != 661
                && evId != 4728
                && evId != 4729
                && evId != 4732
                && evId != 4733
                && evId != 4746
                && evId != 4747
                && evId != 4751
                && evId != 4752
                && evId != 4761
                && evId != 4762
                && evId != 4756
                && evId != 4757)
            {
                return;
            }

            TraceHelper.TraceVerbose("ProcessEvent with event-id:{0}", ele.m_eventid.ToString());
            TraceHelper.TraceVerbose("Event.ObjectGuid = {0}", ele.ObjectGuid);

            // hWhoChanged maps the initiator name to the event time; the record's own time and
            // timestamp also come from the entry.
            ADChangeDetails adde = new ADChangeDetails
            {
                hWhoChanged = {
                    [name] = ele.m_dt
                },
                ww_timespamp = ele.m_timestamp,
                when = ele.m_dt
            };
            adde.Subjects.Add(WorkstationHelper.CreateSubject(ele));
            // Keeps one list of domain controllers per initiator name and adds the entry's
            // controller only if it is not already listed.
            if (adde.hWhereChanged.ContainsKey(name))
            {
                List<string> wsList = (List<string>)adde.hWhereChanged[name];
                if (!wsList.Contains(ele.DomainControllerName))
                    wsList.Add(ele.DomainControllerName);
            }
            else
            {
                List<string> wsList = new List<string>();
                wsList.Add(ele.DomainControllerName);
                adde.hWhereChanged.Add(name, wsList);
            }




            // The member starts as the raw target and the origin starts empty. If the target cannot
            // be resolved to a distinguished name, the origin stays empty while the display value may still be set.
            string changedMember = ele.m_user_target;
            string changedMemberDn = string.Empty;

            // A target already given as a SID object path is converted directly and no
            // distinguished name is kept, so the origin stays empty. If conversion throws, the
            // member stays equal to the raw target and the equality check below ends processing.
            if (ele.m_user_target.StartsWith(AUDIT_CONST.strOBJ_PATH_SID, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    changedMember = ConvertDn2Cn(ele.m_user_target);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("ConvertDn2Cn error for:{0} error:{1}. Rename GUID.", ele.m_user_target, ex);
                    changedMember = ele.m_user_target;
                }
            }
            else
            {
                ADChangeElem elObj = new ADChangeElem();
                // The path is built in the target's domain when it differs from the initiator's
                // domain (compared case-insensitively), otherwise in the initiator's domain.
                if (!ele.m_domain.Equals(ele.m_domain_target, StringComparison.OrdinalIgnoreCase))
                {
                    AdObjectResolver.ConstructFullyQualifiedADsPathForNetbiosName(ele.m_user_target, ele.m_domain_target, elObj);
                }
                else
                {
                    AdObjectResolver.ConstructFullyQualifiedADsPathForNetbiosName(ele.m_user_target, ele.m_domain, elObj);
                }

                // A resolved distinguished name becomes the origin even if turning it into a
                // display name then fails.
                if (!string.IsNullOrEmpty(elObj.DistinguishedName))
                {
                    changedMemberDn = elObj.DistinguishedName;
                    Trace.TraceInformation("ConstructFullyQualifiedADsPathForNetbiosName done result:{0}->{1}", ele.m_user_target, changedMemberDn);
                    try
                    {
                        changedMember = ConvertDn2Cn(changedMemberDn);
                        // The entry's target is replaced only after a successful conversion. A
                        // failed conversion leaves the target and the member equal, so the event
                        // is dropped below.
                        ele.m_user_target = changedMemberDn;
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning("ConvertDn2Cn error for:{0} error:{1}. Rename GUID.", ele.m_user_target, ex);
                    }
                    Trace.TraceInformation("Member Path:{0}", changedMember);
                }
                else
                {
                    Trace.TraceInformation("ConstructFullyQualifiedADsPathForNetbiosName didn't translate name:{0}", ele.m_user_target);
                    // The raw target is looked up through the deleted-objects searcher. A null
                    // result leaves the member equal to the target, which ends processing below.
                    elObj = m_deletedObjectsSearcher.FindBySid(ele.m_user_target);
                    if (elObj != null)
                    {
                        // The object path is kept as the member even when the found object has no
                        // distinguished name or its conversion fails, so such events still go on
                        // with the path as display value.
                        changedMember = elObj.strObjectPath;
                        Trace.TraceInformation("Found in AD:{0}", changedMember);
                        if (!string.IsNullOrEmpty(elObj.DistinguishedName))
                        {
                            changedMemberDn = elObj.DistinguishedName;
                            try
                            {
                                changedMember = ConvertDn2Cn(changedMemberDn);
                                ele.m_user_target = changedMemberDn;
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceWarning("ConvertDn2Cn error for:{0} error:{1}. Rename GUID.", ele.m_user_target, ex);
                            }
                        }
                    }
                }
            }

            // Equality means no resolution step produced a different name, and the record never
            // reaches the analyzer. Example: a SID path whose conversion throws leaves both
            // strings identical, so nothing is recorded.
            if (changedMember.Equals(ele.m_user_target, StringComparison.OrdinalIgnoreCase))
            {
                Trace.TraceInformation("Object guid:{0} was renamed and can not be found in AD", changedMember);
                return;
            }

            if (ele.m_user_target.StartsWith(AUDIT_CONST.strOBJ_PATH_SID, StringComparison.OrdinalIgnoreCase))
            {
                TraceHelper.TraceVerbose("Original member sid is:{0}", ele.m_user_target);
                TraceHelper.TraceVerbose("Converted vaule is:{0}", changedMember);
            }
            // The first id of each pair, such as 632 or 4728, puts the member in the new value
            // with an empty old value. The second, such as 633 or 4729, puts it in the old value
            // with an empty new value. The origin goes on the same side as the member. Every id
            // that passes the filter has a branch, so strPropName is always set.
            if (evId == 632 || evId == 4728)
            {
                adde.strNewVal = changedMember; adde.strNewValOrigin = changedMemberDn;
                adde.strOldVal = string.Empty;
                adde.strPropName = AUDIT_CONST.DCAUDIT_MEMBERSHIP_LOCAL;

            }
            else if (evId == 633 || evId == 4729)
            {
                adde.strNewVal = string.Empty;
                adde.strOldVal = changedMember; adde.strOldValOrigin = changedMemberDn;
                adde.strPropName = AUDIT_CONST.DCAUDIT_MEMBERSHIP_LOCAL;
            }
            else if (evId == 636 || evId == 4732)
            {
                adde.strNewVal = changedMember; adde.strNewValOrigin = changedMemberDn;
                adde.strOldVal = string.Empty;
                adde.strPropName = AUDIT_CONST.DCAUDIT_MEMBERSHIP_UNIVERSAL;

            }
            else if (evId == 637 || evId == 4733)
            {
                adde.strNewVal = string.Empty;
                adde.strOldVal = changedMember; adde.strOldValOrigin = changedMemberDn;
                adde.strPropName = AUDIT_CONST.DCAUDIT_MEMBERSHIP_UNIVERSAL;
            }
            else if (evId == 650 || evId == 4746)
            {
                adde.strNewVal = changedMember; adde.strNewValOrigin = changedMemberDn;
                adde.strOldVal = string.Empty;
                adde.strPropName = AUDIT_CONST.DCAUDIT_MEMBERSHIP_GLOBAL_SECURITY_DISABLE;
            }
            else if (evId == 651 || evId == 4747)
            {
                adde.strNewVal = string.Empty;
                adde.strOldVal = changedMember; adde.strOldValOrigin = changedMemberDn;
                adde.strPropName = AUDIT_CONST.DCAUDIT_MEMBERSHIP_GLOBAL_SECURITY_DISABLE;
            }
            else if (evId == 655 || evId == 4751)
            {
                adde.strNewVal = changedMember; adde.strNewValOrigin = changedMemberDn;
                adde.strOldVal = string.Empty;
                adde.strPropName = AUDIT_CONST.DCAUDIT_MEMBERSHIP_LOCAL_SECURITY_DISABLE;
            }
            else if (evId == 656 || evId == 4752)
            {
                adde.strNewVal = string.Empty;
                adde.strOldVal = changedMember; adde.strOldValOrigin = changedMemberDn;
                adde.strPropName = AUDIT_CONST.DCAUDIT_MEMBERSHIP_LOCAL_SECURITY_DISABLE;
            }
            else if (evId == 660 || evId == 4756)
            {
                adde.strNewVal = changedMember; adde.strNewValOrigin = changedMemberDn;
                adde.strOldVal = string.Empty;
                adde.strPropName = AUDIT_CONST.DCAUDIT_MEMBERSHIP_UNIVERSAL_SECURITY_DISABLE;
            }
            else if (evId == 661 || evId == 4757)
            {
                adde.strNewVal = string.Empty;
                adde.strOldVal = changedMember; adde.strOldValOrigin = changedMemberDn;
                adde.strPropName = AUDIT_CONST.DCAUDIT_MEMBERSHIP_UNIVERSAL_SECURITY_DISABLE;
            }
            else if (evId == 665 || evId == 4761)
            {
                adde.strNewVal = changedMember; adde.strNewValOrigin = changedMemberDn;
                adde.strOldVal = string.Empty;
                adde.strPropName = AUDIT_CONST.DCAUDIT_MEMBERSHIP_GLOBAL;
            }
            else if (evId == 666 || evId == 4762)
            {
                adde.strNewVal = string.Empty;
                adde.strOldVal = changedMember; adde.strOldValOrigin = changedMemberDn;
                adde.strPropName = AUDIT_CONST.DCAUDIT_MEMBERSHIP_GLOBAL;
            }


            // All membership changes share this full property name and omit detail; only
            // strPropName tells the group kinds apart.
            adde.strPropName_Full = AUDIT_CONST.DCAUDIT_MEMBERSHIP;


            // Marks the record as one value of a multi-valued property taken from the event log;
            // the analyzer gets the possibly rewritten entry and the initiator name.
            adde.bMulti = true;
            adde.bFromEvent = true;
            adde.strOmitDetail = AUDIT_CONST.DCAUDIT_MEMBERSHIP;
            m_membershipsCreator.ApplyEventChange(m_changesContainer, ele, adde, name);
        }
        /// <summary>
        /// Translates with the shared translator, and turns the result into an object path when it
        /// is not already a canonical name. Exceptions are not caught here; every caller catches
        /// them and keeps its previous member value.
        /// </summary>
        private static string ConvertDn2Cn(string source)
        {
            var newName = m_nameTranslator.ConvertName(source);
            if (!ADsPathDetector.IsCanonicalName(newName))
                newName = AD_Utils.DNToObjectPathLikeCrackNames(newName);
            return newName;
        }
    }
}

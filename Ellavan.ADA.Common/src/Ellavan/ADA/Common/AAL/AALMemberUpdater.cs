using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Services;
using System.Diagnostics;
using System.ServiceProcess;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.ADA.Common.AAL
{
    /// <summary>
    /// updates AAL members to correspond with changes in neighboring AD changes
    /// </summary>
    public static partial class AALMemberUpdater
    {
        /// <returns>true if changes can be related to the event</returns>
        public static bool UpdateMembers(Exchange2010.AALResult._Event aalEvent, List<ADChangeElem> lstAuditAssuranceChanges, List<ADChangeElem> allChanges)
        {
            // Both inputs are required here, while allChanges is used later without a null check.
            ThrowHelper.ThrowIfNull(aalEvent, "aalEvent");
            ThrowHelper.ThrowIfNull(lstAuditAssuranceChanges, "lstAuditAssuranceChanges");
            
            // Stays false unless a member detail is rewritten from the event or a created object
            // with the event's path is found.
            bool bResult = false;

            // Both lists are filled by GetMemberDifferences with NameMapping entries that carry
            // the raw name plus any NT4 and DN values the event holds for it.
            List<NameMapping> lstWhoToAddToEvent = new List<NameMapping>();
            List<NameMapping> lstWhoToRemoveFromEvent = new List<NameMapping>();

            // compare members to see who was added and who was removed
            GetMemberDifferences(aalEvent, lstWhoToAddToEvent, lstWhoToRemoveFromEvent);

            // With no member difference there is nothing to relate, so the method returns false
            // and leaves allChanges untouched.
            if ((lstWhoToAddToEvent.Count == 0) && (lstWhoToRemoveFromEvent.Count == 0))
            {
                return bResult;
            }

            // The path is lower-cased, and a canonical name is turned into an object path so it
            // can be compared with strObjectPath of the AD changes.
            string strEventObjectPath = aalEvent.ObjectModified.ToLower();

            // convert if it's an acccount name
            if (ADsPathDetector.IsCanonicalName(strEventObjectPath))
            {
                strEventObjectPath = ADPathConverter.ConvertCNToObjectPath(strEventObjectPath).ToLower();
            }
            Trace.TraceInformation("AALMemberUpdater.UpdateMembers = {0}, member dn = {1}", aalEvent.Cmdlet, strEventObjectPath);

            // FIND MATCHING AD MODIFY EVENT: FIRST, SEE IF WE CAN FIND THE ELEMENT RIGHT AWAY
            foreach (ADChangeElem adChangeToAnalyze in lstAuditAssuranceChanges)
            {
                // Only Modified changes whose path matches case-insensitively are examined.
                if (adChangeToAnalyze.ctChangeType == ChangeType.Modified && string.Compare(adChangeToAnalyze.strObjectPath, strEventObjectPath, true) == 0)
                {
                    // for each of those elements
                    foreach (ADChangeDetails adDetail in adChangeToAnalyze.arrDetails)
                    {
                        // update who with AAL event.
                        bResult |= UpdateMemberADDetail(aalEvent, adDetail, lstWhoToAddToEvent, lstWhoToRemoveFromEvent);
                    }
                }

                // the change was found, exit loop
                if (bResult)
                {
                    // The search stops at the first change element that yields a match, so later
                    // elements with the same path are not rewritten.
                    break;
                }
            }

            // TRY TO FIND AD CHANGES THAT BELONG TO SAME EVENT IN AAL EVENT WAS NOT PART OF AD NEIGHBOR LIST VIA EVENTID
            if (!bResult)
            {
                // As a fallback, a Created change for the same object counts as related even
                // though no member detail was rewritten.
                string strEventObjectPathLower = ADPathConverter.ConvertCNToObjectPath(aalEvent.ObjectModified).ToLower();

                foreach (ADChangeElem changeObject in allChanges)
                {
                    // The path of each change is lower-cased on every pass, so a change with a
                    // null path would throw here.
                    if (changeObject.ctChangeType == ChangeType.Created && changeObject.strObjectPath.ToLower() == strEventObjectPathLower)
                    {
                        bResult = true;
                        break;
                    }
                }
            }

            // replace none-milutilized WHO with AD values
            UpdateAllMembers(allChanges, lstWhoToAddToEvent, lstWhoToRemoveFromEvent);
            
            // Members are updated in allChanges before returning, whether or not the event was
            // related.
            return bResult;
        }

        /// <summary>
        /// update AAL members that were replaced with display names to identity, rather than remove them
        /// </summary>
        /// <param name="listAllADChanges">list of all AD changes</param>
        /// <param name="listRemovers">list of display names of users that were REMOVED from groud by AAL</param>
        /// <param name="listAdders">list of display names of users that were ADDED to group by AAL</param>
        private static void UpdateAllMembers(List<ADChangeElem> listAllADChanges, List<NameMapping> listRemovers, List<NameMapping> listAdders)
        {
            foreach (ADChangeElem adElem in listAllADChanges)
            {
                foreach (ADChangeDetails adDetail in adElem.arrDetails)
                {
                    // Details already tied to an event are skipped, as are attributes other than
                    // member. The name is lower-cased before the compare, so the constant must be
                    // lower case to match.
                    if (adDetail.bFromEvent || adDetail.strPropName_Full.ToLower() != AALWhoUpdaterServices.ATTRIBUTE_MEMBER)
                        continue;

                    // A detail is only ever marked deleted here, never restored.
                    bool bDeleteElement = false;

                    foreach (NameMapping member in listAdders)
                    {
                        // The detail is flagged when a DN from the first list is present in the
                        // old value but absent from the new one. Entries without a DN contribute
                        // nothing, and the check is a substring match, so a DN contained inside a
                        // longer value also counts.
                        bDeleteElement |= !string.IsNullOrEmpty(member.GetDnValue()) && adDetail.strOldVal.ToLower().Contains(member.GetDnValue().ToLower()) && !adDetail.strNewVal.ToLower().Contains(member.GetDnValue().ToLower());
                    }

                    foreach (NameMapping member in listRemovers)
                    {
                        // This is the mirror rule: the DN is absent from the old value and present
                        // in the new one.
                        bDeleteElement |= !string.IsNullOrEmpty(member.GetDnValue()) && !adDetail.strOldVal.ToLower().Contains(member.GetDnValue().ToLower()) && adDetail.strNewVal.ToLower().Contains(member.GetDnValue().ToLower());
                    }

                    if (bDeleteElement)
                    {
                        adDetail.bDeleted = true;
                    }
                }
            }
        }


        /// <summary>
        /// tries to find matching text in individial AD property elements that have been replaced by AAL event
        /// </summary>
        /// <param name="aalEvent">AAL Event</param>
        /// <param name="adDetail">AD Property element</param>
        /// <param name="listAdd">users that were changed from NAME/SID to ADPATH in AAL eveny</param>
        /// <param name="listRemove">users which were changed from NAME/SID to ADPATH in AAL event</param>
        /// <returns>if AD Property element that belonged to AAL event was found and altered.</returns>
        private static bool UpdateMemberADDetail(Exchange2010.AALResult._Event aalEvent, ADChangeDetails adDetail, List<NameMapping> listAdd, List<NameMapping> listRemove)
        {
            bool bDetailChanged = false;

            
            // Only undeleted member details that came from the event and that
            // ADDetailContainsBadWho flags are candidates.
            if (adDetail.bDeleted || !adDetail.bFromEvent || string.Compare(adDetail.strPropName_Full, AALWhoUpdaterServices.ATTRIBUTE_MEMBER, true) != 0
                || !AALWhoUpdaterServices.ADDetailContainsBadWho(adDetail))
            {
                return bDetailChanged;
            }
            
            // try finding element that was added
            if (listAdd.Count > 0 && adDetail.strNewVal.Length > 0)
            {
                foreach (NameMapping adder in listAdd)
                {
                    // try finding value that was added to group
                    if ((ADsPathDetector.IsCanonicalName(adDetail.strNewVal) && (string.Compare(adDetail.strNewVal, adder.GetName(), true) == 0))
                        || (string.Compare(adDetail.strNewVal, adder.GetNt4Value(), true) == 0))
                    {
                        // The loop does not break, so the detail may be updated once for each
                        // matching entry.
                        AALWhoUpdaterServices.UpdateWhoADDetail(adDetail, aalEvent);
                        bDetailChanged = true;
                    }
                }
            }

            // try finding element that was removed
            if (listRemove.Count > 0 && adDetail.strOldVal.Length > 0)
            {
                foreach (NameMapping remover in listRemove)
                {
                    // try finding value that was removed from group
                    if ((ADsPathDetector.IsCanonicalName(adDetail.strOldVal) && (string.Compare(adDetail.strOldVal, remover.GetName(), true) == 0)) || (string.Compare(adDetail.strOldVal, remover.GetNt4Value(), true) == 0))
                    {
                        AALWhoUpdaterServices.UpdateWhoADDetail(adDetail, aalEvent);
                        bDetailChanged = true;
                    }
                }
            }

            return bDetailChanged;
        }

        /// <summary>
        /// get the list of `users that AAL was checking in this event in lists of _userFormat
        /// </summary>
        /// <param name="aalEvent">the event to analyze</param>
        /// <param name="listToAdd">(output) the members missing from the new value</param>
        /// <param name="listToRemove">(output) the members missing from the old value</param>
        private static void GetMemberDifferences(Exchange2010.AALResult._Event aalEvent, List<NameMapping> listToAdd, List<NameMapping> listToRemove)
        {
            string strNewMembers = string.Empty;
            string strOldMembers = string.Empty;

            // If the event has no member property, both lists stay empty.
            if (AALEventAnalyzer.FindAALPropertyValues(aalEvent, Exchange2010.AALResult._Event.PropNames.Member, ref strNewMembers, ref strOldMembers))
            {
                // Empty entries are kept by this split, so an empty property yields a single ""
                // name; GetUser then returns a mapping without lookups for it.
                List<string> listNewMembersNames = new List<string>(strNewMembers.Split(new Char[] { ';' }));
                List<string> listOldMembersNames = new List<string>(strOldMembers.Split(new Char[] { ';' }));

                // Names present in the old value but missing from the new one go to listToAdd.
                // Contains is exact and case-sensitive here, unlike the lookups in GetUser.
                foreach (string strNewMemberName in listOldMembersNames)
                {
                    if (!listNewMembersNames.Contains(strNewMemberName))
                    {
                        listToAdd.Add(GetUser(aalEvent, strNewMemberName));
                    }
                }

                foreach (string strOldMemberName in listNewMembersNames)
                {
                    if (!listOldMembersNames.Contains(strOldMemberName))
                    {
                        listToRemove.Add(GetUser(aalEvent, strOldMemberName));
                    }
                }
            }
        }

        /// <summary>
        /// convert user name to list of various representation of names
        /// </summary>
        /// <param name="aalEvent">the event to search</param>
        /// <param name="userName">user name to search</param>
        /// <returns>NameMapping instance with DN, NT4 and Name vales filled</returns>
        private static NameMapping GetUser(Exchange2010.AALResult._Event aalEvent, string userName)
        {
            NameMapping boUser = new NameMapping(userName);

            // An empty name skips both lookups and keeps only the raw name.
            if (userName.Length > 0)
            {
                if (aalEvent.UserNT4 != null)
                {
                    foreach (Exchange2010.AALResult._Event._UserFormat uf in aalEvent.UserNT4.Users)
                    {
                        // The first case-insensitive match wins; later duplicates are ignored.
                        if (string.Compare(uf.Name, userName, true) == 0)
                        {
                            boUser.SetNt4Value(uf.Value);
                            break;
                        }
                    }
                }

                if (aalEvent.UserDN != null)
                {
                    foreach (Exchange2010.AALResult._Event._UserFormat uf in aalEvent.UserDN.Users)
                    {
                        if (string.Compare(uf.Name, userName, true) == 0)
                        {
                            boUser.SetDnValue(uf.Value);
                            break;
                        }
                    }
                }
            }

            return boUser;
        }

        /// <summary>
        /// isolates member row into parts: NT Name, DN and whatever else was in there
        /// </summary>
        private sealed partial class NameMapping
        {
            /// <summary>
            /// Each field holds one of three forms of the same member; a field stays null when the
            /// event has no value for it.
            /// </summary>
            private string m_strName;
            private string m_strDn;
            private string m_strNt4;

            public NameMapping(string strName, string strDn, string strNt4)
            {
                this.SetName(strName);
                this.SetDnValue(strDn);
                this.SetNt4Value(strNt4);
            }

            /// <summary>Only the name is known; the DN and NT4 forms stay null until found.</summary>
            public NameMapping(string strName)
                : this(strName, null, null)
            {
            }

            public string GetName()
            {
                return this.m_strName;
            }

            public void SetName(string value)
            {
                this.m_strName = value;
            }

            public string GetDnValue()
            {
                return this.m_strDn;
            }

            public void SetDnValue(string value)
            {
                this.m_strDn = value;
            }

            public string GetNt4Value()
            {
                return this.m_strNt4;
            }

            public void SetNt4Value(string value)
            {
                this.m_strNt4 = value;
            }
        }
    }
}

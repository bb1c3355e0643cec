/*
 * Turns Active Directory security descriptors held as SDDL text into readable per-account
 * summaries of rights, either for one descriptor or as the difference between a previous and a
 * current one. Input has '=' and '*' mapped back to ':' and ';', is parsed by
 * ActiveDirectorySecurity, and its access and audit rules are grouped by SID, then expanded into
 * right labels keyed by allow/deny type or by audit flags. DecodeAccountRightSD compares two such
 * per-account tables and writes what each side has beyond the other, and BuildStrSD joins the
 * access and audit parts with protection labels before the owner name is added. A plain text
 * comparison through SplitSDDL, RemoveSameACE and RemoveSameItem lets the difference path return
 * early when both descriptors hold the same entries. SIDs and schema GUIDs become names through
 * the SidResolver and DirectoryNameResolver singletons, falling back to the SID string or to an
 * empty name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryServices;


internal static class AdSddlConverter
{
    /// <summary>
    /// Maps each single-bit ActiveDirectoryRights value to the label written for it. Every key
    /// except ExtendedRight maps to a string; ExtendedRight maps to an ArrayList, but the decode
    /// methods never print that value directly, because their switch skips ExtendedRight and builds
    /// its labels from the rule's object type instead. The table is filled once by the static
    /// constructor and only read afterwards.
    /// </summary>
    private static Hashtable AceRights;

    /// <summary>
    /// Each key added here is a single bit of ActiveDirectoryRights, so masking a rule's rights
    /// with a key yields either zero or the key itself; the decode methods rely on that to split a
    /// combined mask into separate labels.
    /// </summary>
    static AdSddlConverter()
    {
        AceRights = new Hashtable();
        AceRights.Add(ActiveDirectoryRights.Delete, ResourceStrings.GetString(-1403023143));
        AceRights.Add(ActiveDirectoryRights.ReadControl, ResourceStrings.GetString(-1403023193));
        AceRights.Add(ActiveDirectoryRights.WriteDacl, ResourceStrings.GetString(-1403023282));
        AceRights.Add(ActiveDirectoryRights.WriteOwner, ResourceStrings.GetString(-1403023273));
        AceRights.Add(ActiveDirectoryRights.CreateChild, ResourceStrings.GetString(-1403023262));
        AceRights.Add(ActiveDirectoryRights.DeleteChild, ResourceStrings.GetString(-1403023355));
        AceRights.Add(ActiveDirectoryRights.ListChildren, ResourceStrings.GetString(-1403023324));
        AceRights.Add(ActiveDirectoryRights.Self, ResourceStrings.GetString(-1403023312));
        AceRights.Add(ActiveDirectoryRights.ReadProperty, ResourceStrings.GetString(-1403022889));
        AceRights.Add(ActiveDirectoryRights.WriteProperty, ResourceStrings.GetString(-1403022869));
        AceRights.Add(ActiveDirectoryRights.DeleteTree, ResourceStrings.GetString(-1403022852));
        AceRights.Add(ActiveDirectoryRights.ListObject, ResourceStrings.GetString(-1403022967));
        // Three of these six entries are the same labels the decode methods add when an extended
        // right's object type matches one of their fixed values.
        ArrayList arrayList = new ArrayList();
        arrayList.Add(ResourceStrings.GetString(-1403022953));
        arrayList.Add(ResourceStrings.GetString(-1403022915));
        arrayList.Add(ResourceStrings.GetString(-1403023009));
        arrayList.Add(ResourceStrings.GetString(-1402999630));
        arrayList.Add(ResourceStrings.GetString(-1403022986));
        arrayList.Add(ResourceStrings.GetString(-1403023101));
        AceRights.Add(ActiveDirectoryRights.ExtendedRight, arrayList);
    }

    /// <summary>
    /// Cuts a descriptor at the first occurrence of a marker string: everything before the marker
    /// becomes the DACL part, and the marker with everything after it becomes the SACL part.
    /// Example: a marker found at index 10 of a 30-character string gives dacl characters 0 to 9
    /// and sacl the remaining 20. Null or empty input returns false with both outputs empty.
    /// </summary>
    private static bool SplitSDDL(string fullSDDL, ref string dacl, ref string sacl)
    {
        bool result;
        try
        {
            if (string.IsNullOrEmpty(fullSDDL))
            {
                dacl = string.Empty;
                sacl = string.Empty;
                result = false;
                return result;
            }
            if (fullSDDL.Contains(ResourceStrings.GetString(-1402999741)))
            {
                int markerIndex = fullSDDL.IndexOf(ResourceStrings.GetString(-1402999741));
                int saclStart = markerIndex;

                if (saclStart > 0)
                {
                    dacl = fullSDDL.Substring(0, saclStart);
                    sacl = fullSDDL.Substring(saclStart, fullSDDL.Length - saclStart);
                    result = true;
                    return result;
                }
                // Marker at the very start: the descriptor has no DACL text, so the whole string
                // is taken as the SACL part and the split still succeeds.
                if (saclStart == 0)
                {
                    dacl = string.Empty;
                    sacl = fullSDDL;
                    result = true;
                    return result;
                }
                // Reached only when IndexOf reports no match although Contains found the marker;
                // the split is then reported as failed with both parts empty.
                dacl = string.Empty;
                sacl = string.Empty;
                result = false;
                return result;
            }
            else
            {
                // No marker at all: the text counts as DACL only, and this is still a successful
                // split.
                dacl = fullSDDL;
                sacl = string.Empty;
                result = true;
                return result;
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and turned into a failed split with both parts empty, so the
            // exception does not propagate to RemoveSameItem.
            Trace.TraceError(ResourceStrings.GetString(-1402999720) + ex.Message + ResourceStrings.GetString(-1402999708) + ex.StackTrace);
            dacl = string.Empty;
            sacl = string.Empty;
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Deletes every parenthesised entry of newdacl that also occurs in newsacl from both strings,
    /// then checks whether what is left is identical. Entries are compared as exact text, and each
    /// match removes the first occurrence in newsacl, so duplicates are paired one to one. Returns
    /// true, clearing both strings, only when the scan ended cleanly and the leftovers are equal;
    /// otherwise both strings keep just their unmatched parts, which RemoveSameItem writes back to
    /// its callers.
    /// </summary>
    private static bool RemoveSameACE(ref string newdacl, ref string newsacl)
    {
        // startIndex is the scan position in newdacl; after a removal it is left where it was,
        // because the next entry has shifted into the removed one's place.
        int startIndex = 0;
        string empty = string.Empty;
        int closeIndex = 0;
        while (true)
        {
            int searchStart = startIndex;
            // The '(' is searched from the current position but the ')' from the position this
            // pass started at; the loop stops once either is missing or the ')' sits at index 0.
            startIndex = newdacl.IndexOf('(', startIndex);
            closeIndex = newdacl.IndexOf(')', searchStart);
            if (startIndex < 0 || closeIndex <= 0)
            {
                break;
            }

            // The segment includes both brackets, e.g. '(' at 2 and ')' at 9 give 9 - 2 + 1 = 8
            // characters.
            empty = newdacl.Substring(startIndex, closeIndex - startIndex + 1);
            // Example: newdacl 'X(a)(b)', newsacl 'X(b)'. '(a)' at 1..3 is not in newsacl, so the
            // scan moves to 4; '(b)' at 4..6 is, so it is cut from both, leaving 'X(a)' and 'X'.
            // The next search from 4 finds neither bracket, both indices are -1, and because
            // 'X(a)' differs from 'X' the method returns false.
            if (newsacl.Contains(empty))
            {
                string text = string.Empty;
                string trimmedNewsacl = string.Empty;
                text = newdacl.Remove(startIndex, empty.Length);
                int startIndex2 = newsacl.IndexOf(empty);
                trimmedNewsacl = newsacl.Remove(startIndex2, empty.Length);
                newdacl = text;
                newsacl = trimmedNewsacl;
                empty = string.Empty;
            }
            else
            {
                // No match: move past this entry's closing bracket and keep the entry in both
                // strings.
                startIndex = closeIndex + 1;
            }
        }

        // Both searches returning -1 means the scan ran out of entries normally; any other exit,
        // such as a '(' with no ')' after it, is logged as a warning and counted as a mismatch.
        if (startIndex == -1 && closeIndex == -1)
        {
            // Equal leftovers, such as the same header text with every entry removed, count as a
            // full match and both strings are cleared.
            if (newdacl != newsacl)
            {
                return false;
            }

            newdacl = string.Empty;
            newsacl = string.Empty;
            return true;
        }

        Trace.TraceWarning(ResourceStrings.GetString(-1402999696));
        return false;
    }

    /// <summary>
    /// Checks whether two SDDL strings carry the same entries regardless of order, by splitting
    /// each into DACL and SACL parts and pairing the parts with RemoveSameACE. Two empty inputs
    /// match; exactly one empty input does not and leaves both strings untouched. On a full match
    /// both strings are cleared and true is returned; otherwise, when both splits succeeded, each
    /// string is rebuilt from its leftover parts with the shared entries removed.
    /// </summary>
    private static bool RemoveSameItem(ref string oldSDDL, ref string newSDDL)
    {
        if (string.IsNullOrEmpty(oldSDDL) && string.IsNullOrEmpty(newSDDL))
        {
            return true;
        }

        if (string.IsNullOrEmpty(oldSDDL) || string.IsNullOrEmpty(newSDDL))
        {
            return false;
        }

        bool result = false;
        bool daclMatched = false;
        string text = string.Empty;
        string newSaclPart = string.Empty;
        string oldDaclPart = string.Empty;
        string oldSaclPart = string.Empty;
        result = SplitSDDL(oldSDDL, ref oldDaclPart, ref oldSaclPart);
        // Both splits have run by this point; the parts are compared only when both succeeded, and
        // otherwise both inputs are left as they were and false is returned.
        if (SplitSDDL(newSDDL, ref text, ref newSaclPart) & result)
        {
            // DACL parts are compared only with DACL parts and SACL parts only with SACL parts, so
            // an entry that moved from one section to the other still counts as a difference.
            daclMatched = RemoveSameACE(ref oldDaclPart, ref text);
            bool saclMatched = RemoveSameACE(ref oldSaclPart, ref newSaclPart);
            if (daclMatched && saclMatched)
            {
                oldSDDL = string.Empty;
                newSDDL = string.Empty;
                return true;
            }

            // The rebuilt strings hold only the unmatched entries, DACL leftovers first and SACL
            // leftovers after.
            oldSDDL = oldDaclPart + oldSaclPart;
            newSDDL = text + newSaclPart;
        }

        return false;
    }

    /// <summary>
    /// Writes a readable summary of one descriptor into strSD: per-account access rights,
    /// per-account audit rights, protection labels and the owner name. Empty input gives a fixed
    /// placeholder, and input containing any of three marker strings is passed through as is. bRaw
    /// is passed as the includeInherited argument of GetAccessRules and GetAuditRules, so inherited
    /// entries are listed only when it is true. Any parse or decode failure leaves an error prefix
    /// plus the exception message in strSD.
    /// </summary>
    public static void BuildAccessDescription(string objClass, string domain, string sSDDL, ref string strSD, bool bRaw)
    {
        if (string.IsNullOrEmpty(sSDDL))
        {
            strSD = ResourceStrings.GetString(-1402999761);
            return;
        }

        // Text holding any of these markers is returned without being parsed as SDDL.
        if (sSDDL.Contains(ResourceStrings.GetString(-1403021818)) || sSDDL.Contains(ResourceStrings.GetString(-1403021797)) || sSDDL.Contains(ResourceStrings.GetString(-1403021780)))
        {
            strSD = sSDDL;
            return;
        }

        string strDACL = string.Empty;
        string strSACL = string.Empty;
        strSD = string.Empty;
        string text = string.Empty;
        text = sSDDL;
        string tmp = string.Empty;
        // Stored descriptors use '=' and '*' where SDDL has ':' and ';', so both are mapped back
        // before parsing; every occurrence is replaced, including any inside entry text.
        tmp = text.Replace('=', ':');
        tmp = tmp.Replace('*', ';');
        Hashtable accessRights = new Hashtable();
        Hashtable auditRights = new Hashtable();
        try
        {
            ActiveDirectorySecurity activeDirectorySecurity = new ActiveDirectorySecurity();
            // Malformed SDDL makes this call throw, which the catch below turns into the error
            // text.
            activeDirectorySecurity.SetSecurityDescriptorSddlForm(tmp, AccessControlSections.All);
            string newSDDL = tmp;
            string oldSDDL = activeDirectorySecurity.GetSecurityDescriptorSddlForm(AccessControlSections.All);
            RemoveSameItem(ref newSDDL, ref oldSDDL);
            AuthorizationRuleCollection authorizationRuleCollection = null;
            // Rules come back with SecurityIdentifier identities, so grouping below is by SID, and
            // names are resolved only when the text is written.
            authorizationRuleCollection = activeDirectorySecurity.GetAccessRules(true, bRaw, typeof(SecurityIdentifier));
            Hashtable Inherit = new Hashtable();
            string protectAce = string.Empty;
            string protectAuditAce = string.Empty;
            // Only this descriptor's own protection state is reported; nothing is compared in this
            // method.
            if (activeDirectorySecurity.AreAccessRulesProtected)
            {
                protectAce = ResourceStrings.GetString(-1402999773);
            }

            if (activeDirectorySecurity.AreAuditRulesProtected)
            {
                protectAuditAce = ResourceStrings.GetString(-1402999325);
            }

            // Each rule is filed under its SID in Inherit and gets an empty right table in
            // accessRights; DecodeAccessObjectSD then replaces each empty table with Allow and
            // Deny groups of labels.
            foreach (ActiveDirectoryAccessRule item in authorizationRuleCollection)
            {
                AddSetToAccountRight(accessRights, Inherit, item, item.IdentityReference);
            }

            DecodeAccessObjectSD(Inherit, accessRights, domain);
            authorizationRuleCollection = null;
            authorizationRuleCollection = activeDirectorySecurity.GetAuditRules(true, bRaw, typeof(SecurityIdentifier));
            // Inherit is reused for the audit rules, so it is cleared first; left filled, its
            // access-rule lists would reach DecodeAuditObjectSD, whose cast to
            // ActiveDirectoryAuditRule would throw, and SIDs already in it would get no entry in
            // auditRights.
            Inherit.Clear();
            foreach (ActiveDirectoryAuditRule auditRule in authorizationRuleCollection)
            {
                AddSetToAccountRight(auditRights, Inherit, auditRule, auditRule.IdentityReference);
            }

            DecodeAuditObjectSD(Inherit, auditRights, domain);
            // An empty second table means every account counts as present only on the first side,
            // so its full rights are written out. A separate string takes the second output, which
            // stays empty because the table is empty.
            string strUnused = string.Empty;
            DecodeAccountRightSD(accessRights, new Hashtable(), domain, ref strDACL, ref strUnused);
            DecodeAccountRightSD(auditRights, new Hashtable(), domain, ref strSACL, ref strUnused);
            // BuildStrSD returns an empty string when the descriptor has no rules that produced
            // text and no protection label.
            text = BuildStrSD(strDACL, strSACL, protectAce, protectAuditAce);
            IdentityReference owner = activeDirectorySecurity.GetOwner(typeof(SecurityIdentifier));
            // The owner SID is resolved to an account name, falling back to the SID string when it
            // cannot be resolved; a descriptor without an owner gives an empty name.
            string ownerName = (!(owner != null)) ? string.Empty : ConvertResolvedName(owner.Value, domain);
            // With no rule text the result is just the owner name, without the separator that
            // otherwise comes before it.
            if (string.IsNullOrEmpty(text))
            {
                strSD += ownerName;
                return;
            }

            strSD = strSD + text + ResourceStrings.GetString(-1402999364) + ownerName;
        }
        catch (Exception ex)
        {
            // The error text replaces any partial output; the input SDDL goes only to the trace.
            strSD = string.Empty;
            strSD = ResourceStrings.GetString(-1402999476) + ex.Message;
            Trace.TraceError(ResourceStrings.GetString(-1402999428));
            Trace.TraceError(ResourceStrings.GetString(-1402999501) + ex.Message);
            Trace.TraceError(ResourceStrings.GetString(-1402999084) + strSD);
            Trace.TraceError(ResourceStrings.GetString(-1402999072) + sSDDL);
            Trace.TraceError(ResourceStrings.GetString(-1402999428));
        }
    }

    /// <summary>
    /// Compares a previous descriptor with the current one, writing into strPrevSD what only the
    /// previous one has and into strSD what only the current one has, per account and per group,
    /// plus protection and owner changes. Both outputs stay empty when the two descriptors hold the
    /// same entries. If either text fails to parse, the two converted SDDL strings are returned as
    /// they are instead of a summary. Any later failure clears strPrevSD and puts the error text in
    /// strSD.
    /// </summary>
    public static void BuildAccessDifference(string sPrevDomain, string sDomain, string sPrevSSDDL, string sSSDDL, ref string strPrevSD, ref string strSD, bool bRaw)
    {
        strPrevSD = string.Empty;
        strSD = string.Empty;
        string prevDACL = string.Empty;
        string prevSACL = string.Empty;
        string newDACL = string.Empty;
        string newSACL = string.Empty;
        string text = string.Empty;
        string currentSDDL = string.Empty;
        // An input equal to the placeholder that BuildAccessDescription writes for an empty
        // descriptor, or null, is treated as no descriptor.
        text = ((!(sPrevSSDDL != ResourceStrings.GetString(-1402999761))) ? string.Empty : (sPrevSSDDL ?? string.Empty));
        currentSDDL = ((!(sSSDDL != ResourceStrings.GetString(-1402999761))) ? string.Empty : (sSSDDL ?? string.Empty));
        // Both sides empty: nothing to compare, so both outputs stay empty.
        if (string.IsNullOrEmpty(currentSDDL) && string.IsNullOrEmpty(text))
        {
            return;
        }

        Hashtable accessRights = new Hashtable();
        Hashtable auditRights = new Hashtable();
        Hashtable accessRights2 = new Hashtable();
        Hashtable auditRights2 = new Hashtable();
        string newSDDL = string.Empty;
        string oldSDDL = string.Empty;
        currentSDDL = currentSDDL.Replace('=', ':');
        currentSDDL = currentSDDL.Replace('*', ';');
        text = text.Replace('=', ':');
        text = text.Replace('*', ';');
        // Copies are compared so that text and currentSDDL keep their full content for parsing
        // when the comparison finds a difference.
        newSDDL = text;
        oldSDDL = currentSDDL;
        // Example: 'H(a)(b)' against 'H(b)(a)' loses both entries on each side, leaves 'H' on both
        // and returns true, so reordered but identical descriptors produce no output. When one
        // side is empty this returns false and the full comparison below runs.
        if (RemoveSameItem(ref newSDDL, ref oldSDDL))
        {
            strPrevSD = string.Empty;
            strSD = string.Empty;
            return;
        }

        try
        {
            ActiveDirectorySecurity activeDirectorySecurity = new ActiveDirectorySecurity();
            ActiveDirectorySecurity activeDirectorySecurity2 = new ActiveDirectorySecurity();
            try
            {
                // activeDirectorySecurity holds the previous descriptor and
                // activeDirectorySecurity2 the current one; every table and output below keeps
                // that pairing.
                activeDirectorySecurity.SetSecurityDescriptorSddlForm(text, AccessControlSections.All);
                activeDirectorySecurity2.SetSecurityDescriptorSddlForm(currentSDDL, AccessControlSections.All);
            }
            catch (Exception ex)
            {
                // A parse failure is not treated as an error: the converted texts are handed back
                // unchanged, current in strSD and previous in strPrevSD.
                Trace.TraceWarning(ResourceStrings.GetString(-1402999159) + ex);
                strSD = currentSDDL;
                strPrevSD = text;
                return;
            }

            string newSDDL2 = currentSDDL;
            string oldSDDL2 = activeDirectorySecurity2.GetSecurityDescriptorSddlForm(AccessControlSections.All);
            RemoveSameItem(ref newSDDL2, ref oldSDDL2);
            newSDDL2 = text;
            oldSDDL2 = activeDirectorySecurity.GetSecurityDescriptorSddlForm(AccessControlSections.All);
            RemoveSameItem(ref newSDDL2, ref oldSDDL2);
            AuthorizationRuleCollection authorizationRuleCollection = activeDirectorySecurity.GetAccessRules(true, bRaw, typeof(SecurityIdentifier));
            AuthorizationRuleCollection authorizationRuleCollection2 = activeDirectorySecurity2.GetAccessRules(true, bRaw, typeof(SecurityIdentifier));
            Hashtable Inherit = new Hashtable();
            Hashtable Inherit2 = new Hashtable();
            string newAccessProtect = string.Empty;
            string newAuditProtect = string.Empty;
            string prevAccessProtect = string.Empty;
            string prevAuditProtect = string.Empty;
            // Protection is reported only when the two states differ, and only on the side where
            // it is switched on; equal states give no protection label on either side.
            if (activeDirectorySecurity.AreAccessRulesProtected != activeDirectorySecurity2.AreAccessRulesProtected)
            {
                if (activeDirectorySecurity.AreAccessRulesProtected)
                {
                    prevAccessProtect = ResourceStrings.GetString(-1402999773);
                }
                else
                {
                    newAccessProtect = ResourceStrings.GetString(-1402999773);
                }
            }

            if (activeDirectorySecurity.AreAuditRulesProtected != activeDirectorySecurity2.AreAuditRulesProtected)
            {
                if (activeDirectorySecurity.AreAuditRulesProtected)
                {
                    prevAuditProtect = ResourceStrings.GetString(-1402999325);
                }
                else
                {
                    newAuditProtect = ResourceStrings.GetString(-1402999325);
                }
            }

            // Previous rules go into accessRights and Inherit, current rules into accessRights2
            // and Inherit2; the sets must not be mixed, because DecodeAccountRightSD treats its
            // first table as the side whose extra rights go into its first output.
            foreach (ActiveDirectoryAccessRule item in authorizationRuleCollection)
            {
                AddSetToAccountRight(accessRights, Inherit, item, item.IdentityReference);
            }

            foreach (ActiveDirectoryAccessRule newAccessRule in authorizationRuleCollection2)
            {
                AddSetToAccountRight(accessRights2, Inherit2, newAccessRule, newAccessRule.IdentityReference);
            }

            DecodeAccessObjectSD(Inherit, accessRights, sDomain);
            DecodeAccessObjectSD(Inherit2, accessRights2, sDomain);
            AuthorizationRuleCollection authorizationRuleCollection3 = activeDirectorySecurity.GetAuditRules(true, bRaw, typeof(SecurityIdentifier));
            AuthorizationRuleCollection authorizationRuleCollection4 = activeDirectorySecurity2.GetAuditRules(true, bRaw, typeof(SecurityIdentifier));
            // Both tables are cleared so the audit pass does not start with access-rule lists,
            // which DecodeAuditObjectSD could not cast.
            Inherit.Clear();
            Inherit2.Clear();
            foreach (ActiveDirectoryAuditRule prevAuditRule in authorizationRuleCollection3)
            {
                AddSetToAccountRight(auditRights, Inherit, prevAuditRule, prevAuditRule.IdentityReference);
            }

            foreach (ActiveDirectoryAuditRule newAuditRule in authorizationRuleCollection4)
            {
                AddSetToAccountRight(auditRights2, Inherit2, newAuditRule, newAuditRule.IdentityReference);
            }

            DecodeAuditObjectSD(Inherit, auditRights, sDomain);
            DecodeAuditObjectSD(Inherit2, auditRights2, sDomain);
            // For each call the first output gets what only the previous descriptor has and the
            // second what only the current one has; for an account on both sides, only the labels
            // missing from the other side are listed.
            DecodeAccountRightSD(accessRights, accessRights2, sDomain, ref prevDACL, ref newDACL);
            DecodeAccountRightSD(auditRights, auditRights2, sDomain, ref prevSACL, ref newSACL);
            strPrevSD = BuildStrSD(prevDACL, prevSACL, prevAccessProtect, prevAuditProtect);
            strSD = BuildStrSD(newDACL, newSACL, newAccessProtect, newAuditProtect);
            // Owners are compared by resolved name; when they differ each side shows its own
            // owner, and when they match neither output mentions the owner.
            IdentityReference owner = activeDirectorySecurity.GetOwner(typeof(SecurityIdentifier));
            IdentityReference owner2 = activeDirectorySecurity2.GetOwner(typeof(SecurityIdentifier));
            string prevOwner = (!(owner != null)) ? string.Empty : ConvertResolvedName(owner.Value, sDomain);
            string newOwner = (!(owner2 != null)) ? string.Empty : ConvertResolvedName(owner2.Value, sDomain);
            if (newOwner != prevOwner)
            {
                if (!string.IsNullOrEmpty(prevOwner))
                {
                    // A side with rule text gets the usual separator before the owner; a side with
                    // none gets a different prefix instead, so the owner still reads as a labelled
                    // entry.
                    strPrevSD = ((!string.IsNullOrEmpty(strPrevSD)) ? (strPrevSD + ResourceStrings.GetString(-1402999364) + prevOwner) : (ResourceStrings.GetString(-1402999220) + prevOwner));
                }

                if (!string.IsNullOrEmpty(newOwner))
                {
                    strSD = ((!string.IsNullOrEmpty(strSD)) ? (strSD + ResourceStrings.GetString(-1402999364) + newOwner) : (ResourceStrings.GetString(-1402999220) + newOwner));
                }
            }
        }
        catch (Exception ex2)
        {
            strPrevSD = string.Empty;
            strSD = ResourceStrings.GetString(-1402999476) + ex2.Message;
            Trace.TraceError(ResourceStrings.GetString(-1402999428));
            Trace.TraceError(ResourceStrings.GetString(-1402999501) + ex2.Message);
            Trace.TraceError(ResourceStrings.GetString(-1402999202) + sSSDDL);
            Trace.TraceError(ResourceStrings.GetString(-1402999194) + sPrevSSDDL);
            Trace.TraceError(ResourceStrings.GetString(-1402999428));
        }
    }

    /// <summary>
    /// Files a rule under its SID: the first rule for a SID adds an empty list to Inherit and an
    /// empty right table to Allow, and every rule is appended to that SID's list.
    /// SecurityIdentifier compares by value, so all rules for one account share a key. The two
    /// tables must be kept in step, since Hashtable.Add throws if Allow already holds a SID that
    /// Inherit lacks.
    /// </summary>
    private static void AddSetToAccountRight(Hashtable Allow, Hashtable Inherit, object ace, IdentityReference sid)
    {
        if (!Inherit.Contains(sid))
        {
            Inherit.Add(sid, new ArrayList());
            Allow.Add(sid, new Hashtable());
        }

        ((ArrayList)Inherit[sid]).Add(ace);
    }

    /// <summary>
    /// Adds a label to the list stored under flags, skipping exact duplicates so a right granted by
    /// several rules is listed once. The key must already exist; the decode methods add it before
    /// any label, and a missing key would give a null list and a NullReferenceException.
    /// </summary>
    private static void AddSetToAceFlag(Hashtable AceFlags, object flags, string s)
    {
        ArrayList arrayList = (ArrayList)AceFlags[flags];
        if (!arrayList.Contains(s))
        {
            arrayList.Add(s);
        }
    }

    /// <summary>
    /// Replaces each SID's empty table in AccountRightSD with a table keyed by the rules'
    /// AuditFlags, each key holding the labels of the rights those rules audit. ObjectSD is the
    /// SID-to-rule-list table built by AddSetToAccountRight. Simple rights take their label from
    /// AceRights; property and extended rights are labelled from the rule's object type, resolved
    /// through ResolveSchemaObjectName with sDomain. Label order follows the Hashtable enumeration
    /// of AceRights, which is not sorted.
    /// </summary>
    private static void DecodeAuditObjectSD(Hashtable ObjectSD, Hashtable AccountRightSD, string sDomain)
    {
        foreach (DictionaryEntry item in ObjectSD)
        {
            ArrayList arrayList = (ArrayList)item.Value;
            Hashtable hashtable = new Hashtable();
            foreach (ActiveDirectoryAuditRule activeDirectoryAuditRule in arrayList)
            {
                // Every SID in ObjectSD was also added to AccountRightSD by AddSetToAccountRight,
                // so this skip applies only when the tables were filled some other way.
                if (!AccountRightSD.Contains(activeDirectoryAuditRule.IdentityReference))
                {
                    continue;
                }

                // The flags key is created for every rule, even one whose rights yield no label,
                // so a group can exist with an empty list.
                if (!hashtable.Contains(activeDirectoryAuditRule.AuditFlags))
                {
                    hashtable.Add(activeDirectoryAuditRule.AuditFlags, new ArrayList());
                }

                foreach (DictionaryEntry dictionaryEntry in AceRights)
                {
                    // AceRights keys are single bits, so the masked value is either zero or
                    // exactly that key. Example: a rule with ReadProperty, WriteProperty and
                    // Delete gives three non-zero masks across this loop and zero for every other
                    // key.
                    ActiveDirectoryRights activeDirectoryRights = activeDirectoryAuditRule.ActiveDirectoryRights & (ActiveDirectoryRights)dictionaryEntry.Key;
                    if (activeDirectoryRights == 0)
                    {
                        continue;
                    }

                    // Simple rights add their AceRights label directly; the three object-specific
                    // rights are skipped here and labelled by the blocks below.
                    switch (activeDirectoryRights)
                    {
                        case ActiveDirectoryRights.ReadProperty:
                        case ActiveDirectoryRights.WriteProperty:
                        case ActiveDirectoryRights.ExtendedRight:
                            break;
                        default:
                            AddSetToAceFlag(hashtable, activeDirectoryAuditRule.AuditFlags, dictionaryEntry.Value.ToString());
                            break;
                    }

                    if (activeDirectoryRights == ActiveDirectoryRights.WriteProperty || activeDirectoryRights == ActiveDirectoryRights.ReadProperty)
                    {
                        // A read or write property right on one fixed object type gets its own
                        // label, in addition to any per-property label added below.
                        if (activeDirectoryRights == ActiveDirectoryRights.WriteProperty && ResourceStrings.GetString(-1402999282).Equals(activeDirectoryAuditRule.ObjectType.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            AddSetToAceFlag(hashtable, activeDirectoryAuditRule.AuditFlags, ResourceStrings.GetString(-1402999259));
                        }

                        if (activeDirectoryRights == ActiveDirectoryRights.ReadProperty && ResourceStrings.GetString(-1402999282).Equals(activeDirectoryAuditRule.ObjectType.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            AddSetToAceFlag(hashtable, activeDirectoryAuditRule.AuditFlags, ResourceStrings.GetString(-1402998840));
                        }

                        // Tested as a bit, so the property name is added whenever an object type
                        // is present, including when an inherited object type is set as well. If
                        // the GUID does not resolve, the label is the right's label followed by an
                        // empty name.
                        if ((activeDirectoryAuditRule.ObjectFlags & ObjectAceFlags.ObjectAceTypePresent) == ObjectAceFlags.ObjectAceTypePresent)
                        {
                            string propertyName = ResolveSchemaObjectName(activeDirectoryAuditRule.ObjectType.ToString(), sDomain);
                            if (activeDirectoryRights == ActiveDirectoryRights.WriteProperty)
                            {
                                AddSetToAceFlag(hashtable, activeDirectoryAuditRule.AuditFlags, ResourceStrings.GetString(-1403022869) + propertyName);
                            }
                            else if (activeDirectoryRights == ActiveDirectoryRights.ReadProperty)
                            {
                                AddSetToAceFlag(hashtable, activeDirectoryAuditRule.AuditFlags, ResourceStrings.GetString(-1403022889) + propertyName);
                            }
                        }
                    }

                    if (activeDirectoryRights == ActiveDirectoryRights.ExtendedRight)
                    {
                        // Three fixed object types map to three of the ExtendedRight labels held
                        // in AceRights; any other extended right is named only through the check
                        // below.
                        if (ResourceStrings.GetString(-1402999282).Equals(activeDirectoryAuditRule.ObjectType.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            AddSetToAceFlag(hashtable, activeDirectoryAuditRule.AuditFlags, ResourceStrings.GetString(-1403022953));
                        }
                        else if (ResourceStrings.GetString(-1402998802).Equals(activeDirectoryAuditRule.ObjectType.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            AddSetToAceFlag(hashtable, activeDirectoryAuditRule.AuditFlags, ResourceStrings.GetString(-1403022986));
                        }
                        else if (ResourceStrings.GetString(-1402998907).Equals(activeDirectoryAuditRule.ObjectType.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            AddSetToAceFlag(hashtable, activeDirectoryAuditRule.AuditFlags, ResourceStrings.GetString(-1403023009));
                        }

                        // Compared with ==, unlike the property check above, so a rule that also
                        // carries InheritedObjectAceTypePresent gets no resolved name here; an
                        // unresolved GUID adds an empty label.
                        if (activeDirectoryAuditRule.ObjectFlags == ObjectAceFlags.ObjectAceTypePresent)
                        {
                            AddSetToAceFlag(hashtable, activeDirectoryAuditRule.AuditFlags, ResolveSchemaObjectName(activeDirectoryAuditRule.ObjectType.ToString(), sDomain));
                        }
                    }
                }
            }

            // Overwrites the empty placeholder from AddSetToAccountRight; indexer assignment,
            // unlike Add, does not throw for an existing key.
            AccountRightSD[item.Key] = hashtable;
        }
    }

    /// <summary>
    /// Same decoding as DecodeAuditObjectSD, but rules are grouped by AccessControlType, so each
    /// SID ends up with Allow and/or Deny lists of labels. Allow and deny labels for the same right
    /// stay in separate groups and are compared separately by DecodeAccountRightSD.
    /// </summary>
    private static void DecodeAccessObjectSD(Hashtable ObjectSD, Hashtable AccountRightSD, string sDomain)
    {
        foreach (DictionaryEntry item in ObjectSD)
        {
            ArrayList arrayList = (ArrayList)item.Value;
            Hashtable hashtable = new Hashtable();
            foreach (ActiveDirectoryAccessRule activeDirectoryAccessRule in arrayList)
            {
                if (!AccountRightSD.Contains(activeDirectoryAccessRule.IdentityReference))
                {
                    continue;
                }

                // One group per control type, created on first sight before any right is tested,
                // so a group can be empty.
                if (!hashtable.Contains(activeDirectoryAccessRule.AccessControlType))
                {
                    hashtable.Add(activeDirectoryAccessRule.AccessControlType, new ArrayList());
                }

                foreach (DictionaryEntry dictionaryEntry in AceRights)
                {
                    ActiveDirectoryRights activeDirectoryRights = activeDirectoryAccessRule.ActiveDirectoryRights & (ActiveDirectoryRights)dictionaryEntry.Key;
                    if (activeDirectoryRights == 0)
                    {
                        continue;
                    }

                    switch (activeDirectoryRights)
                    {
                        case ActiveDirectoryRights.ReadProperty:
                        case ActiveDirectoryRights.WriteProperty:
                        case ActiveDirectoryRights.ExtendedRight:
                            break;
                        default:
                            AddSetToAceFlag(hashtable, activeDirectoryAccessRule.AccessControlType, dictionaryEntry.Value.ToString());
                            break;
                    }

                    if (activeDirectoryRights == ActiveDirectoryRights.WriteProperty || activeDirectoryRights == ActiveDirectoryRights.ReadProperty)
                    {
                        if (activeDirectoryRights == ActiveDirectoryRights.WriteProperty && ResourceStrings.GetString(-1402999282).Equals(activeDirectoryAccessRule.ObjectType.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            AddSetToAceFlag(hashtable, activeDirectoryAccessRule.AccessControlType, ResourceStrings.GetString(-1402999259));
                        }

                        if (activeDirectoryRights == ActiveDirectoryRights.ReadProperty && ResourceStrings.GetString(-1402999282).Equals(activeDirectoryAccessRule.ObjectType.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            AddSetToAceFlag(hashtable, activeDirectoryAccessRule.AccessControlType, ResourceStrings.GetString(-1402998840));
                        }

                        // Bit test again: the property name is added even when the rule also
                        // carries an inherited object type.
                        if ((activeDirectoryAccessRule.ObjectFlags & ObjectAceFlags.ObjectAceTypePresent) == ObjectAceFlags.ObjectAceTypePresent)
                        {
                            string propertyName = ResolveSchemaObjectName(activeDirectoryAccessRule.ObjectType.ToString(), sDomain);
                            if (activeDirectoryRights == ActiveDirectoryRights.WriteProperty)
                            {
                                AddSetToAceFlag(hashtable, activeDirectoryAccessRule.AccessControlType, ResourceStrings.GetString(-1403022869) + propertyName);
                            }
                            else if (activeDirectoryRights == ActiveDirectoryRights.ReadProperty)
                            {
                                AddSetToAceFlag(hashtable, activeDirectoryAccessRule.AccessControlType, ResourceStrings.GetString(-1403022889) + propertyName);
                            }
                        }
                    }

                    if (activeDirectoryRights == ActiveDirectoryRights.ExtendedRight)
                    {
                        if (ResourceStrings.GetString(-1402999282).Equals(activeDirectoryAccessRule.ObjectType.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            AddSetToAceFlag(hashtable, activeDirectoryAccessRule.AccessControlType, ResourceStrings.GetString(-1403022953));
                        }
                        else if (ResourceStrings.GetString(-1402998802).Equals(activeDirectoryAccessRule.ObjectType.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            AddSetToAceFlag(hashtable, activeDirectoryAccessRule.AccessControlType, ResourceStrings.GetString(-1403022986));
                        }
                        else if (ResourceStrings.GetString(-1402998907).Equals(activeDirectoryAccessRule.ObjectType.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            AddSetToAceFlag(hashtable, activeDirectoryAccessRule.AccessControlType, ResourceStrings.GetString(-1403023009));
                        }

                        // Exact flag equality, as in the audit version; a rule that also has an
                        // inherited object type is not named here.
                        if (activeDirectoryAccessRule.ObjectFlags == ObjectAceFlags.ObjectAceTypePresent)
                        {
                            string propertyName2 = ResolveSchemaObjectName(activeDirectoryAccessRule.ObjectType.ToString(), sDomain);
                            AddSetToAceFlag(hashtable, activeDirectoryAccessRule.AccessControlType, propertyName2);
                        }
                    }
                }
            }

            // Each SID's placeholder table is replaced by its grouped labels, keeping
            // AccountRightSD keyed by SID.
            AccountRightSD[item.Key] = hashtable;
        }
    }

    /// <summary>
    /// Compares two SID-keyed tables of grouped labels and writes two texts: strSD for what ObjSD
    /// has beyond ObjSD2 and strRSD for what ObjSD2 has beyond ObjSD. An account on one side only
    /// is listed in full: a header with its resolved name, then each group as its key followed by
    /// its labels. An account on both sides is written only if it has a group missing on the other
    /// side, listed in full, or labels missing from the same group there. Both texts are built by
    /// appending and trimmed at the ends, so callers pass them empty.
    /// </summary>
    private static void DecodeAccountRightSD(Hashtable ObjSD, Hashtable ObjSD2, string sDomain, ref string strSD, ref string strRSD)
    {
        IDisposable disposable = null;
        IEnumerator enumerator = null;
        IDictionaryEnumerator dictionaryEnumerator = null;
        string text = default;
        DictionaryEntry current = default;
        DictionaryEntry dictionaryEntry = default;
        // Shared flag telling whether the current group's key has been written; set on the group's
        // first label and reset whenever that group's trailing separator is trimmed.
        bool labelWritten = false;
        IDictionaryEnumerator accountEnumerator = ObjSD.GetEnumerator();
        try
        {
            while (accountEnumerator.MoveNext())
            {
                dictionaryEntry = (DictionaryEntry)accountEnumerator.Current;
                // Account on both sides: the header is held back in text and written only if some
                // difference is found.
                if (ObjSD2.Contains(dictionaryEntry.Key))
                {
                    text = string.Empty;
                    text = ResourceStrings.GetString(-1403017152) + ConvertResolvedName(dictionaryEntry.Key.ToString(), sDomain) + ResourceStrings.GetString(-1402998954);
                    string changedGroups = string.Empty;
                    Hashtable hashtable = (Hashtable)ObjSD2[dictionaryEntry.Key];
                    dictionaryEnumerator = ((Hashtable)dictionaryEntry.Value).GetEnumerator();
                    try
                    {
                        while (dictionaryEnumerator.MoveNext())
                        {
                            current = (DictionaryEntry)dictionaryEnumerator.Current;
                            // Group type absent on the other side: every label in it counts as a
                            // difference.
                            if (!hashtable.Contains(current.Key))
                            {
                                enumerator = ((ArrayList)current.Value).GetEnumerator();
                                try
                                {
                                    while (enumerator.MoveNext())
                                    {
                                        string unmatchedLabel = (string)enumerator.Current;
                                        if (!labelWritten)
                                        {
                                            labelWritten = true;
                                            changedGroups = changedGroups + current.Key.ToString() + ResourceStrings.GetString(-1403011736);
                                        }

                                        changedGroups = changedGroups + unmatchedLabel + ResourceStrings.GetString(-1403022632);
                                    }
                                }
                                finally
                                {
                                    disposable = (enumerator as IDisposable);
                                    if (disposable != null)
                                    {
                                        disposable.Dispose();
                                    }
                                }

                                if (labelWritten)
                                {
                                    // Cuts two characters, the width the code takes for the
                                    // separator appended after each label, from the end of this
                                    // group.
                                    changedGroups = changedGroups.Remove(changedGroups.Length - 2, 2);
                                    labelWritten = false;
                                }
                            }
                            else
                            {
                                // Same group on both sides: only labels missing from the other
                                // side's list are kept, compared as exact strings.
                                string changedLabels = string.Empty;
                                ArrayList arrayList2 = (ArrayList)current.Value;
                                ArrayList arrayList3 = (ArrayList)hashtable[current.Key];
                                enumerator = arrayList2.GetEnumerator();
                                try
                                {
                                    while (enumerator.MoveNext())
                                    {
                                        string label = (string)enumerator.Current;
                                        if (!arrayList3.Contains(label))
                                        {
                                            if (!labelWritten)
                                            {
                                                labelWritten = true;
                                                changedLabels = changedLabels + current.Key.ToString() + ResourceStrings.GetString(-1403011736);
                                            }

                                            changedLabels = changedLabels + label + ResourceStrings.GetString(-1403022632);
                                        }
                                    }
                                }
                                finally
                                {
                                    disposable = (enumerator as IDisposable);
                                    if (disposable != null)
                                    {
                                        disposable.Dispose();
                                    }
                                }

                                if (labelWritten)
                                {
                                    changedLabels = changedLabels.Remove(changedLabels.Length - 2, 2);
                                    labelWritten = false;
                                }

                                // Differences in a shared group are joined to earlier ones with
                                // the group separator.
                                if (!string.IsNullOrEmpty(changedLabels))
                                {
                                    if (!string.IsNullOrEmpty(changedGroups))
                                    {
                                        changedGroups = changedGroups + ResourceStrings.GetString(-1403026281) + changedLabels;
                                    }
                                    else
                                    {
                                        changedGroups += changedLabels;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        disposable = (dictionaryEnumerator as IDisposable);
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }

                    // No differences for this account means nothing is written for it, not even
                    // the header.
                    if (!string.IsNullOrEmpty(changedGroups))
                    {
                        strSD = strSD + text + changedGroups + ResourceStrings.GetString(-1402998929);
                    }

                    continue;
                }

                // Account missing from ObjSD2: the header and every group of labels are written
                // without comparison.
                strSD = strSD + ResourceStrings.GetString(-1403017152) + ConvertResolvedName(dictionaryEntry.Key.ToString(), sDomain) + ResourceStrings.GetString(-1402998954);
                dictionaryEnumerator = ((Hashtable)dictionaryEntry.Value).GetEnumerator();
                try
                {
                    while (dictionaryEnumerator.MoveNext())
                    {
                        current = (DictionaryEntry)dictionaryEnumerator.Current;
                        // The group key is an enum value, so its name, for example Allow or
                        // Success, becomes the group title.
                        strSD = strSD + current.Key.ToString() + ResourceStrings.GetString(-1403011736);
                        enumerator = ((ArrayList)current.Value).GetEnumerator();
                        try
                        {
                            while (enumerator.MoveNext())
                            {
                                string accountLabel = (string)enumerator.Current;
                                strSD = strSD + accountLabel + ResourceStrings.GetString(-1403022632);
                            }
                        }
                        finally
                        {
                            disposable = (enumerator as IDisposable);
                            if (disposable != null)
                            {
                                disposable.Dispose();
                            }
                        }

                        // Drops the trailing label separator, then adds the group separator ready
                        // for the next group.
                        strSD = strSD.Remove(strSD.Length - 2, 2);
                        strSD = strSD + ResourceStrings.GetString(-1403026281);
                    }
                }
                finally
                {
                    disposable = (dictionaryEnumerator as IDisposable);
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }

                if (strSD[strSD.Length - 2] == ';')
                {
                    strSD = strSD.Remove(strSD.Length - 2, 2);
                }

                // Each account entry is closed with the closing string, both here and after a
                // non-empty difference above.
                strSD = strSD + ResourceStrings.GetString(-1402998929);
            }
        }
        finally
        {
            disposable = (accountEnumerator as IDisposable);
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        // Strips the first character of the first entry and the last character of the last one;
        // both come from the fixed header and closing strings only because strSD starts empty.
        if (!string.IsNullOrEmpty(strSD))
        {
            strSD = strSD.Remove(0, 1);
            strSD = strSD.Remove(strSD.Length - 1, 1);
        }

        // The second pass mirrors the first with the tables swapped, writing into strRSD.
        labelWritten = false;
        accountEnumerator = ObjSD2.GetEnumerator();
        try
        {
            while (accountEnumerator.MoveNext())
            {
                DictionaryEntry current3 = (DictionaryEntry)accountEnumerator.Current;
                // Account only in ObjSD2: listed in full in strRSD, in the same layout as the
                // first pass.
                if (!ObjSD.Contains(current3.Key))
                {
                    strRSD = strRSD + ResourceStrings.GetString(-1403017152) + ConvertResolvedName(current3.Key.ToString(), sDomain) + ResourceStrings.GetString(-1402998954);
                    dictionaryEnumerator = ((Hashtable)current3.Value).GetEnumerator();
                    try
                    {
                        while (dictionaryEnumerator.MoveNext())
                        {
                            current = (DictionaryEntry)dictionaryEnumerator.Current;
                            strRSD = strRSD + current.Key.ToString() + ResourceStrings.GetString(-1403011736);
                            enumerator = ((ArrayList)current.Value).GetEnumerator();
                            try
                            {
                                while (enumerator.MoveNext())
                                {
                                    string otherAccountLabel = (string)enumerator.Current;
                                    strRSD = strRSD + otherAccountLabel + ResourceStrings.GetString(-1403022632);
                                }
                            }
                            finally
                            {
                                disposable = (enumerator as IDisposable);
                                if (disposable != null)
                                {
                                    disposable.Dispose();
                                }
                            }

                            strRSD = strRSD.Remove(strRSD.Length - 2, 2);
                            strRSD = strRSD + ResourceStrings.GetString(-1403026281);
                        }
                    }
                    finally
                    {
                        disposable = (dictionaryEnumerator as IDisposable);
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }

                    if (strRSD[strRSD.Length - 2] == ';')
                    {
                        strRSD = strRSD.Remove(strRSD.Length - 2, 2);
                    }

                    strRSD = strRSD + ResourceStrings.GetString(-1402998929);
                }
                else
                {
                    // Account on both sides: only what ObjSD2 adds beyond ObjSD goes into strRSD,
                    // and the header is written only if something differs.
                    string otherHeader = string.Empty;
                    otherHeader = ResourceStrings.GetString(-1403017152) + ConvertResolvedName(current3.Key.ToString(), sDomain) + ResourceStrings.GetString(-1402998954);
                    string otherChangedGroups = string.Empty;
                    Hashtable hashtable2 = (Hashtable)current3.Value;
                    Hashtable hashtable3 = (Hashtable)ObjSD[current3.Key];
                    dictionaryEnumerator = hashtable2.GetEnumerator();
                    try
                    {
                        while (dictionaryEnumerator.MoveNext())
                        {
                            current = (DictionaryEntry)dictionaryEnumerator.Current;
                            if (!hashtable3.Contains(current.Key))
                            {
                                enumerator = ((ArrayList)current.Value).GetEnumerator();
                                try
                                {
                                    while (enumerator.MoveNext())
                                    {
                                        string otherUnmatchedLabel = (string)enumerator.Current;
                                        if (!labelWritten)
                                        {
                                            labelWritten = true;
                                            otherChangedGroups = otherChangedGroups + current.Key.ToString() + ResourceStrings.GetString(-1403011736);
                                        }

                                        otherChangedGroups = otherChangedGroups + otherUnmatchedLabel + ResourceStrings.GetString(-1403022632);
                                    }
                                }
                                finally
                                {
                                    disposable = (enumerator as IDisposable);
                                    if (disposable != null)
                                    {
                                        disposable.Dispose();
                                    }
                                }

                                if (labelWritten)
                                {
                                    otherChangedGroups = otherChangedGroups.Remove(otherChangedGroups.Length - 2, 2);
                                    labelWritten = false;
                                }
                            }
                            else
                            {
                                string otherChangedLabels = string.Empty;
                                ArrayList arrayList4 = (ArrayList)current.Value;
                                ArrayList arrayList5 = (ArrayList)hashtable3[current.Key];
                                enumerator = arrayList4.GetEnumerator();
                                try
                                {
                                    while (enumerator.MoveNext())
                                    {
                                        string otherLabel = (string)enumerator.Current;
                                        if (!arrayList5.Contains(otherLabel))
                                        {
                                            if (!labelWritten)
                                            {
                                                labelWritten = true;
                                                otherChangedLabels = otherChangedLabels + current.Key.ToString() + ResourceStrings.GetString(-1403011736);
                                            }

                                            otherChangedLabels = otherChangedLabels + otherLabel + ResourceStrings.GetString(-1403022632);
                                        }
                                    }
                                }
                                finally
                                {
                                    disposable = (enumerator as IDisposable);
                                    if (disposable != null)
                                    {
                                        disposable.Dispose();
                                    }
                                }

                                // Unlike the matching block above, this trim also requires otherChangedLabels
                                // to be non-empty, so a flag left set by an earlier group is not
                                // used to cut characters from an empty string.
                                if (labelWritten && !string.IsNullOrEmpty(otherChangedLabels))
                                {
                                    otherChangedLabels = otherChangedLabels.Remove(otherChangedLabels.Length - 2, 2);
                                    labelWritten = false;
                                }

                                if (!string.IsNullOrEmpty(otherChangedLabels))
                                {
                                    if (!string.IsNullOrEmpty(otherChangedGroups))
                                    {
                                        otherChangedGroups = otherChangedGroups + ResourceStrings.GetString(-1403026281) + otherChangedLabels;
                                    }
                                    else
                                    {
                                        otherChangedGroups += otherChangedLabels;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        disposable = (dictionaryEnumerator as IDisposable);
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }

                    if (!string.IsNullOrEmpty(otherChangedGroups))
                    {
                        strRSD = strRSD + otherHeader + otherChangedGroups + ResourceStrings.GetString(-1402998929);
                    }
                }
            }
        }
        finally
        {
            disposable = (accountEnumerator as IDisposable);
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        // Unlike strSD, strRSD is trimmed of surrounding whitespace and loses only its last
        // character; its first character is kept.
        if (!string.IsNullOrEmpty(strRSD))
        {
            strRSD = strRSD.Trim();
            strRSD = strRSD.Remove(strRSD.Length - 1, 1);
        }
    }

    /// <summary>
    /// Turns an object-type GUID string into a display name through DirectoryNameResolver, trying
    /// the account-name lookup first and the GUID lookup second, both scoped to strSidDomain.
    /// Returns an empty string when neither lookup finds a name, so callers build labels with an
    /// empty name rather than with the GUID.
    /// </summary>
    public static string ResolveSchemaObjectName(string strGuid, string strSidDomain)
    {
        string infoValue;
        if (Singleton<DirectoryNameResolver>.Instance.TryGetNameByAccountName(strGuid, strSidDomain, out infoValue))
        {
            return infoValue;
        }

        if (Singleton<DirectoryNameResolver>.Instance.TryGetNameByGuid(strGuid, strSidDomain, out infoValue))
        {
            return infoValue;
        }

        return string.Empty;
    }

    /// <summary>
    /// Joins the access text and audit text into one string, each part under its own section
    /// header. A part is written when it has rule text or a protection label; with both, the
    /// protection label comes first, followed by the group separator and the rule text. Example:
    /// strDACL 'X', no access protection, empty strSACL and audit label 'P' give access header +
    /// 'X', the group separator, then audit header + 'P'. All inputs empty give an empty string.
    /// </summary>
    private static string BuildStrSD(string strDACL, string strSACL, string protectAce, string protectAce2)
    {
        string text = string.Empty;
        string auditSection = string.Empty;
        string empty = string.Empty;
        if (!string.IsNullOrEmpty(strDACL) || !string.IsNullOrEmpty(protectAce))
        {
            text = ResourceStrings.GetString(-1402998856);
            if (!string.IsNullOrEmpty(strDACL))
            {
                text = ((!string.IsNullOrEmpty(protectAce)) ? (text + protectAce + ResourceStrings.GetString(-1403026281) + strDACL) : (text + strDACL));
            }
            else
            {
                text += protectAce;
            }
        }

        if (!string.IsNullOrEmpty(strSACL) || !string.IsNullOrEmpty(protectAce2))
        {
            auditSection = ResourceStrings.GetString(-1402998972);
            if (!string.IsNullOrEmpty(strSACL))
            {
                auditSection = ((!string.IsNullOrEmpty(protectAce2)) ? (auditSection + protectAce2 + ResourceStrings.GetString(-1403026281) + strSACL) : (auditSection + strSACL));
            }
            else
            {
                auditSection += protectAce2;
            }
        }

        if (!string.IsNullOrEmpty(text) || !string.IsNullOrEmpty(auditSection))
        {
            // Access part first; the separator is added only when both parts are present.
            empty = ((string.IsNullOrEmpty(text)) ? auditSection : ((!string.IsNullOrEmpty(auditSection)) ? (text + ResourceStrings.GetString(-1403026281) + auditSection) : text));
        }

        return empty;
    }

    /// <summary>
    /// Resolves a SID string through SidResolver.TryResolveSIDToNT4 for strDomain; when resolution
    /// fails the SID string itself is returned, so an entry is shown unresolved rather than
    /// dropped.
    /// </summary>
    private static string ConvertResolvedName(string strSIDSrc, string strDomain)
    {
        string ntname;
        if (!Singleton<SidResolver>.Instance.TryResolveSIDToNT4(strSIDSrc, strDomain, out ntname))
        {
            ntname = strSIDSrc;
        }

        return ntname;
    }
}

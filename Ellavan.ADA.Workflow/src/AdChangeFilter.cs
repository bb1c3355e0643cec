/*
 * Strips audit change details that only echo moves or renames of other objects from a list of
 * Active Directory changes, and drops Modify entries left with no details. RemoveIgnoredChanges
 * walks the list and tests each detail two ways. The first is IsMovedObject, which checks whether
 * other entries show the parent containers were renamed or moved. The second is
 * AreValsFromOmittedOnRenameObjects, which cuts other objects' distinguished names out of the
 * detail's old and new values. The second way rewrites the detail's values in place even when the
 * detail is kept.
 */
#region using...

using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Common.Services.Threading;

#endregion

internal sealed class AdChangeFilter
{
    /// <summary>
    /// Set of "objectType/propertyName" keys, loaded once per site; only details whose key is in
    /// this set go through the value-stripping check.
    /// </summary>
    private IOmitContainer listContainer;
    /// <summary>
    /// Optional; when null the filter always runs to the end.
    /// </summary>
    private readonly ICancellationToken cancellationToken;

    public AdChangeFilter(string siteguid, ICancellationToken cancellationToken = null)
    {
        listContainer = new ListContainersLoader(siteguid).OmitOnRenamePropertyContainer();
        this.cancellationToken = cancellationToken;
    }

    /// <summary>
    /// Walks both the list and each entry's details from the end, so RemoveAt never shifts an index
    /// that is still to be visited. On cancellation it returns at once and leaves the list partly
    /// filtered.
    /// </summary>
    public void RemoveIgnoredChanges(IList<ADChangeElem> aryList)
    {
        for (var i = aryList.Count - 1; i >= 0; i--)
        {
            if (cancellationToken != null && cancellationToken.IsCancellationRequested)
                return;

            var changeElem = aryList[i];
            if (changeElem.ctChangeType != ChangeType.Modify)
                continue;

            for (var j = changeElem.arrDetails.Count - 1; j >= 0; j--)
            {
                var detail = (ADChangeDetails)changeElem.arrDetails[j];

                // A Container change counts as a side effect of a move only when its values are
                // known and intObjectPath is not 1.
                if (detail.strPropName_Full.EqualsCaseInsensitive("Container") &&
                    !detail.bValuesUnknown && detail.intObjectPath != 1 &&
                    IsMovedObject(detail, changeElem.strObjectGuid, changeElem.strObjectPath,
                        changeElem.strObjectPath_New, aryList))
                {
                    changeElem.arrDetails.RemoveAt(j);
                }
                else if (listContainer.Contains(changeElem.strObjectType + "/" + detail.strPropName_Full) &&
                         AreValsFromOmittedOnRenameObjects(detail, aryList))
                {
                    changeElem.arrDetails.RemoveAt(j);
                }
            }

            // Only Modify entries are removed when emptied; other change types are kept even with
            // no details.
            if (changeElem.ctChangeType == ChangeType.Modify && changeElem.arrDetails.Count == 0)
                aryList.RemoveAt(i);
        }
    }

    /// <summary>
    /// Cuts each path at its last comma when the comma is past index 0, e.g.
    /// "CN=Joe,OU=Sales,DC=corp" becomes "CN=Joe,OU=Sales". The cut paths feed the rename check and
    /// the full paths feed the move check.
    /// </summary>
    private bool IsMovedObject(ADChangeDetails detail, string strObjectGuid, string strObjectPath,
        string strObjectPath_New, IList<ADChangeElem> aryList)
    {
        var strCheckObjectPath = strObjectPath;
        var strCheckObjectPath_New = strObjectPath_New;
        if (strObjectPath.LastIndexOf(',') > 0)
            strCheckObjectPath = strObjectPath.Substring(0, strObjectPath.LastIndexOf(','));
        if (strObjectPath_New.LastIndexOf(',') > 0)
            strCheckObjectPath_New = strObjectPath_New.Substring(0, strObjectPath_New.LastIndexOf(','));
        return (AreContainersRenamed(strObjectGuid, strCheckObjectPath, strCheckObjectPath_New, aryList) ||
                AreContainersMoved(strObjectPath, strObjectPath_New, detail, aryList));
    }

    /// <summary>
    /// The scan also matches the entry the detail belongs to, so a Name change on the same object
    /// with the same WhenChanged is enough.
    /// </summary>
    private bool AreContainersMoved(string strObjectPath, string strObjectPath_New, ADChangeDetails detail,
        IList<ADChangeElem> aryList)
    {
        for (var i = aryList.Count - 1; i >= 0; i--)
        {
            var changeElem = aryList[i];

            if (string.Compare(strObjectPath, changeElem.strObjectPath) != 0)
                continue;

            if (string.Compare(strObjectPath_New, changeElem.strObjectPath_New) != 0)
                continue;

            foreach (ADChangeDetails _detail in changeElem.arrDetails)
            {
                if (_detail.strPropName_Full.EqualsCaseInsensitive("Name") &&
                    string.Equals(_detail.WhenChanged, detail.WhenChanged, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Looks for a different object (by GUID) with the same old and new paths that carries a
    /// "Container" detail; the path and name comparisons here are case-sensitive.
    /// </summary>
    private bool AreContainersRenamed(string strObjectGuid, string strObjectPath, string strObjectPath_New,
        IList<ADChangeElem> aryList)
    {
        for (var i = aryList.Count - 1; i >= 0; i--)
        {
            var changeElem = aryList[i];

            if (changeElem.strObjectGuid == strObjectGuid)
                continue;

            if (string.Compare(strObjectPath, changeElem.strObjectPath) != 0)
                continue;

            if (string.Compare(strObjectPath_New, changeElem.strObjectPath_New) != 0)
                continue;

            foreach (ADChangeDetails _detail in changeElem.arrDetails)
            {
                if (string.Compare(_detail.strPropName_Full, "Container") != 0)
                    continue;

                return true;
            }
        }

        return false;
    }

    private bool AreValsFromOmittedOnRenameObjects(ADChangeDetails detail, IList<ADChangeElem> aryList)
    {
        var omitOnRename = false;
        try
        {
            // Any failure reading the setting, a missing value, or a value other than 1 leaves
            // omitOnRename false.
            object _omitOnRename = DB_Utils.GetRegistryDBSetting(string.Empty, ProductInfo.ProductName,
                "Reports.OmitOnRename");
            omitOnRename = _omitOnRename != null && Convert.ToInt32(_omitOnRename) == 1;
        }
        catch
        {
            omitOnRename = false;
        }

        for (var i = aryList.Count - 1; i >= 0; i--)
        {
            var changeElem = aryList[i];
            // When the setting is off, every non-Add entry with a Name or Container detail gets
            // its DN stripped from this detail's values; emptying either value means the detail
            // only listed renamed objects.
            if (!omitOnRename && changeElem.ctChangeType != ChangeType.Add)
            {
                foreach (
                    ADChangeDetails _details in
                    changeElem.arrDetails)
                {
                    if (string.Compare(_details.strPropName_Full, "Name") == 0 ||
                        string.Compare(_details.strPropName_Full, "Container") == 0)
                    {
                        if (!string.IsNullOrEmpty(detail.strNewVal))
                        {
                            RemoveObjectFromContainer(ref detail.strNewVal, changeElem.DistinguishedName);
                            if (string.IsNullOrEmpty(detail.strNewVal))
                                return true;
                        }

                        if (string.IsNullOrEmpty(detail.strOldVal))
                            continue;

                        RemoveObjectFromContainer(ref detail.strOldVal, changeElem.DistinguishedName);

                        if (string.IsNullOrEmpty(detail.strOldVal))
                            return true;
                    }
                }
            }

            if (changeElem.ctChangeType != ChangeType.Delete)
                continue;

            // Only the first Delete entry whose DN appears in the old value decides the result,
            // whether or not the value ends up empty.
            if (detail.bDeleted)
                continue;

            if (string.IsNullOrEmpty(detail.strOldVal))
                continue;

            if (detail.strOldVal.IndexOf(changeElem.DistinguishedName, StringComparison.OrdinalIgnoreCase) < 0)
                continue;

            detail.strOldVal = RemoveObjectFromGroups(detail.strOldVal, changeElem.DistinguishedName);
            return string.IsNullOrEmpty(detail.strOldVal);
        }

        return false;
    }

    /// <summary>
    /// Splits on ';' and drops every part that starts with the member DN, ignoring case. For
    /// example, "CN=A,OU=X; CN=B,OU=X" without "CN=A" becomes "CN=B,OU=X". It leaves an empty
    /// string when every part matches.
    /// </summary>
    private static void RemoveObjectFromContainer(ref string strContainers, string strMemberDN)
    {
        if (string.IsNullOrEmpty(strContainers))
            return;

        if (strContainers.IndexOf(strMemberDN, StringComparison.OrdinalIgnoreCase) < 0)
            return;

        var alNewContainer = new List<string>();
        // Sometimes this string looks like next: "CN=SomeObject,OU=Monitored,DC=EXAMPLE,DC=local; CN=SomeObject,OU=Monitored,DC=EXAMPLE,DC=local"
        // So before analysis we have to split that string to singe container
        foreach (
            var _container in
            strContainers.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (_container.Trim().StartsWith(strMemberDN, StringComparison.OrdinalIgnoreCase))
                continue;

            alNewContainer.Add(_container.Trim());
        }

        strContainers = string.Join("; ", alNewContainer.ToArray());
    }

    private static string RemoveObjectFromGroups(string strGroup, string strMemberDN)
    {
        strGroup = strGroup.Trim();
        strMemberDN = strMemberDN.Trim();
        // The added "; " lets the last entry match the same "DN; " pattern as the others: "CN=A;
        // CN=B" without "CN=B" becomes "CN=A; " and then "CN=A".
        strGroup = strGroup + (strGroup.EndsWith("; ") ? string.Empty : "; ");
        var s =
            strGroup.Replace(strMemberDN + "; ", string.Empty)
                .TrimEnd(new[] { ' ' })
                .TrimEnd(new[] { ';' });
        return s;
    }
}

/*
 * Builds one change detail for a single attribute value. Timing, location, actor and subject data
 * are copied from the change event, and the old or new value is filled according to the change
 * type.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;

/// <summary>
/// Creates a single attribute change detail from a change event and an attribute value.
/// </summary>
internal static class ChangeDetailsFactory
{
    public static ADChangeDetails CreateChangeDetails(ADChangeElem adChElem, ADProp adProp, ChangeType ctChangeType)
    {
        ADChangeDetails details = new ADChangeDetails();
        details.when = adChElem.when;
        details.WhenChanged = adChElem.WhenChanged;
        // Hashtable.Clone makes a shallow copy, so adding or removing keys in the detail's tables
        // leaves the event's tables unchanged.
        details.hWhereChanged = (System.Collections.Hashtable)adChElem.hWhereChanged.Clone();
        details.hWhoChanged = (System.Collections.Hashtable)adChElem.hWhoChanged.Clone();

        details.strPropName_Full = adProp.m_name;
        details.strPropName = adProp.m_name;
        ListExtensions.AddRange(details.Subjects, adChElem.Subjects);
        // Add puts the value on the new side and Remove on the old side. Any other change type
        // leaves both values unset.
        if (ctChangeType == Ellavan.ADA.AuditDataModel.ChangeType.Add)
        {
            details.strOldVal = string.Empty;
            details.strNewVal = adProp.m_value;
        }
        else if (ctChangeType == Ellavan.ADA.AuditDataModel.ChangeType.Remove)
        {
            details.strOldVal = adProp.m_value;
            details.strNewVal = string.Empty;
        }
        details.bMulti = !adProp.IsSingleValued;
        return details;
    }
}

/*
 * Picks out user and contact change records that touch a small set of monitored properties and
 * turns them into synthetic attribute changes for auditing. IsRelevantChange is the shared test,
 * and the marking, filtering and cloning methods all call it. SelectRelevantElems also requires a
 * created- or deleted-attribute change type, and it passes each clone through the property filter
 * built from the constructor string. GetChangeType reads a synthetic record's details to report
 * its kind. FilterOmittedProperties prunes details listed in an omit container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ADEvents;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Exchange;

internal sealed class AuditChangeCollector
{
  /// <summary>
  /// A change counts as relevant when one of these names appears in its detail names, compared
  /// case-insensitively, or among its property-table keys, matched exactly or lower-cased.
  /// </summary>
  public static readonly string[] MonitoredPropNames = new string[]
    {
      "strObjectType",
      Schema.That.FilterAttibutes.MsExchExtraRecipientAddressesAttributeName
    };

  /// <summary>
  /// The extra-recipient attribute and the two omit marker attributes, the same three names that
  /// ApplyOmituntations always keeps.
  /// </summary>
  public static readonly string[] ExtraPropNames = new string[]
    {
      Schema.That.FilterAttibutes.MsExchExtraRecipientAddressesAttributeName,
      Schema.That.FilterAttibutes.FilterAttibuteOmitDetails,
      Schema.That.FilterAttibutes.FilterAttibuteOmit
    };

  private ObjPropsFilter m_ObjPropsFilter;

  /// <summary>
  /// The parsed filter is reused by every CloneAndReduceChange call on this instance.
  /// </summary>
  public AuditChangeCollector(string objPropActions)
  {
    m_ObjPropsFilter = new ObjPropsFilter(objPropActions);
  }

  public static bool IsRelevantChange(ADChangeElem change)
  {
    if (change.strObjectType.EqualsCaseInsensitive(StringNames.ObjType_User) ||
        change.strObjectType.EqualsCaseInsensitive(StringNames.ObjType_Contact))
    {
      // A Modify is judged by the names of its changed details; any other change type is judged by
      // which properties the object's table holds.
      if (change.ctChangeType == ChangeType.Modify)
      {
        foreach (ADChangeDetails cd in change.arrDetails)
        {
          if (AuditChangeCollector.HasMonitoredProperty(cd) == true)
            return true;
        }
      }
      else
      {
        foreach (string s in MonitoredPropNames)
        {
          if (change.htRWObjProps.ContainsKey(s) || // ContainsKey is case sentitive
            change.htRWObjProps.ContainsKey(s.ToLower())) // try to work correctly with providers that returns "samaccountname"
            return true;
        }
      }
    }
    return false;
  }

  public static bool HasMonitoredProperty(ADChangeDetails change)
  {
    foreach (string s in MonitoredPropNames)
    {
      if (change.strPropName_Full.EqualsCaseInsensitive(s))
        return true;
    }
    return false;
  }

  /// <summary>
  /// Returns true when at least one change was marked, and false for an empty list or one with no
  /// relevant changes.
  /// </summary>
  public static bool MarkSyntheticChanges(IList<ADChangeElem> changes)
  {
    bool marked = false;
    foreach (ADChangeElem change in changes)
    {
      if (!IsRelevantChange(change))
        continue;
      ADChangeElem change1 = change;
      change1.Synthetic = true;
      marked = true;
    }
    return marked;
  }

  public static ChangeType GetChangeType(ADChangeElem change)
  {
    if (!change.Synthetic)
      return change.ctChangeType;

    // The last monitored detail decides the result. An empty old value with a new value "a" gives
    // CreatedAttribute, and a later detail going from "a" to empty turns it into DeletedAttribute.
    // If both values are empty, the empty old value wins. With no monitored detail, or only ones
    // with both values set, the result stays Unknown.
    ChangeType retVal = ChangeType.Unknown;
    foreach (ADChangeDetails detail in change.arrDetails)
    {
      if (!(MonitoredPropNames.Contains(detail.strPropName_Full, StringComparer.OrdinalIgnoreCase)))
        continue;

      if (string.IsNullOrEmpty(detail.strOldVal))
        retVal = ChangeType.CreatedAttribute;
      else if (string.IsNullOrEmpty(detail.strNewVal))
        retVal = ChangeType.DeletedAttribute;
    }
    return retVal;
  }

  public static IEnumerable<IChange> FilterRelevantChanges(IEnumerable<IChange> changes)
  {
    List<IChange> retChanges = new List<IChange>();
    // Each IChange is cast to ADChangeElem, so any other implementation throws
    // InvalidCastException here.
    foreach (ADChangeElem change in changes)
    {
      if (!IsRelevantChange(change))
        continue;
      retChanges.Add(change);
    }
    return retChanges;
  }

  public IEnumerable<ADChangeElem> SelectRelevantElems(IList<ADChangeElem> changes)
  {
    List<ADChangeElem> retChanges = new List<ADChangeElem>();
    foreach (ADChangeElem sourceChange in changes)
    {
      // Only created- and deleted-attribute records go on to the object type and relevance checks.
      if (sourceChange.ctChangeType != ChangeType.DeletedAttribute &&
        sourceChange.ctChangeType != ChangeType.CreatedAttribute)
        continue;

      if (sourceChange.strObjectType.EqualsCaseInsensitive(StringNames.ObjType_User) ||
          sourceChange.strObjectType.EqualsCaseInsensitive(StringNames.ObjType_Contact))
      {
        ADChangeElem splitted = this.CloneAndReduceChange(sourceChange);
        if (splitted != null)
          retChanges.Add(splitted);
      }
    }
    return retChanges;
  }

  /// <summary>
  /// Returns null when the source is not relevant. Otherwise it returns a new element built from
  /// the source, marked synthetic and reduced by the constructor's filter.
  /// </summary>
  private ADChangeElem CloneAndReduceChange(ADChangeElem sourceChange)
  {
    ADChangeElem retVal = null;
    if (AuditChangeCollector.IsRelevantChange(sourceChange))
    {
      retVal = new ADChangeElem(sourceChange);
      retVal.Synthetic = true;
      this.m_ObjPropsFilter.FilterActiveDirectoryObjProps(retVal);
    }
    return retVal;
  }

  public static void FilterOmittedProperties(IList<ADChangeElem> changes, string omitsMeta)
  {
    // apply omits from PropertyOmitContainer
    IOmitContainer omitContainer = new ListContainersLoader(omitsMeta).ExchangePropertyContainer();
    // A record is pruned only if one of its details is an omit or omit-details marker. The break
    // runs the pruning once per record and also stops this loop, which ApplyOmituntations changes.
    foreach (ADChangeElem change in changes)
    {
      foreach (ADChangeDetails detail in change.arrDetails)
      {
        string attrName = detail.strPropName_Full;
        if (attrName.EqualsCaseInsensitive(Schema.That.FilterAttibutes.FilterAttibuteOmitDetails) ||
            attrName.EqualsCaseInsensitive(Schema.That.FilterAttibutes.FilterAttibuteOmit))
        {
          ApplyOmituntations(change, omitContainer);
          break;
        }
      }
    }
  }

  private static void ApplyOmituntations(ADChangeElem expanded, IOmitContainer omitContainer)
  {
    // Walking backward keeps the indexes not yet visited valid after each RemoveAt.
    for (int i = expanded.arrDetails.Count - 1; i >= 0; --i)
    {
      ADChangeDetails detail = (ADChangeDetails)expanded.arrDetails[i];
      // The extra-recipient and marker details are always kept, including a short name that equals
      // the extra-recipient name once the extension prefix is removed. Any other detail is dropped
      // only when the container holds the path formatted from the object type and the full
      // property name.
      if (!(detail.strPropName_Full.EqualsCaseInsensitive(Schema.That.FilterAttibutes.MsExchExtraRecipientAddressesAttributeName)) &&
          !(detail.strPropName_Full.EqualsCaseInsensitive(Schema.That.FilterAttibutes.FilterAttibuteOmitDetails)) &&
          !(detail.strPropName_Full.EqualsCaseInsensitive(Schema.That.FilterAttibutes.FilterAttibuteOmit)) &&
          !(detail.strPropName.Replace(Schema.That.FilterAttibutes.ExtensionAttribPropertyPrefx, string.Empty).
            EqualsCaseInsensitive(Schema.That.FilterAttibutes.MsExchExtraRecipientAddressesAttributeName)) &&
            omitContainer.Contains(String.Format(Schema.That.FilterAttibutes.FilterAttibutePathFormat,
              expanded.strObjectType, detail.strPropName_Full)))
      {
        expanded.arrDetails.RemoveAt(i);
      }
    }
  }
}

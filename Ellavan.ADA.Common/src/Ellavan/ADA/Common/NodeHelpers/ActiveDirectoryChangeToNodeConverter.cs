/*
 * Turns an audited Active Directory change into a tree of audit nodes. Convert wraps one root node
 * of type ADChange, which carries the object type, path, change type, source product id, duplicate
 * id, timestamps, audit metadata and subject attributes. Under it, an ADChangePropDetailed child
 * lists the object's properties. An ADChangeDetailsCollection child lists per-property changes,
 * each turned by CreateADChangeDetails into one of several detail node types. For Del or DRAdd
 * changes on groups, a groupType detail built from the object's properties is added to that
 * collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore;

using Ellavan.ADA.AuditDataModel;
using Ellavan.Common.ActiveDirectory;
using Ellavan.ADA.Common.Packages;
using Ellavan.ADA.Common.Utils;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;

namespace Ellavan.ADA.Common.NodeHelpers
{
    public class ActiveDirectoryChangeToNodeConverter : IChangeToNodeConverter, IDisposable
    {
        /// <summary>
        /// Stamped as the source product id on every root node.
        /// </summary>
        private int _productId;

        public ActiveDirectoryChangeToNodeConverter(int productId)
        {
            _productId = productId;
        }
        
        /// <summary>
        /// Nothing is held that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns a list holding exactly one root node.
        /// </summary>
        public IEnumerable<IACNode> Convert(IChange change, ChangeMetadata metadata)
        {
            var ret = new List<IACNode>();

            ret.Add(CreateADChangeElem(change as ADChangeElem, metadata, _productId));

            return ret;
        }

        private static IACNode CreateADChangeElem(ADChangeElem adChange, ChangeMetadata metadata, int productId)
        {
            var node = ACNodeFactory.CreateNode();
            node.NodeType = "ADChange";
            node.SetAttribute(Packages.Constants.ObjectTypeKey, adChange.strObjectType);
            node.SetAttribute(Packages.Constants.ObjectPathKey, adChange.strObjectPath);
            node.SetAttribute(Packages.Constants.ADChangeTypeKey, (int)adChange.ctChangeType);
            node.SetAttribute(Packages.Constants.SourceProductIdKey, productId);
            node.SetAttribute(Packages.Constants.DuplicateIdKey, adChange.DuplicateId);

            // Change time and state snapshot time share one value.
            var changeTime = GetChangeTimestamp(adChange, metadata);
            node.SetAttribute(Constants.ChangeTimeKey, changeTime);
            node.SetAttribute(Constants.StateSnapshotTimeKey, changeTime);

            if (metadata.ObjectMembershipId != Guid.Empty)
                node.SetAttribute(Constants.ObjectMembershipIdKey, metadata.ObjectMembershipId);

            node.SetAttribute(Constants.AuditSystemGuidKey, metadata.AuditSystemGuid);
            node.SetAttribute(Constants.ManagedObjectGuidKey, metadata.ManagedObjectGuid);
            node.SetAttribute(Constants.ManagedObjectDisplayNameKey, metadata.ManagedObjectDisplayName);
            node.SetAttribute(Constants.AuditItemTypeKey, metadata.AuditItemType);
            node.SetAttribute(Constants.AuditItemValueKey, metadata.AuditItemValue);

            InitializeSubjectAttributes(node, adChange, metadata);
            
            // Children are added only when they have content. The property list is added when the
            // object carries properties, and the details collection when
            // CreateADChangeDetailsCollection reports that something was added.
            if (adChange.htObjProps.Count > 0)
                node.AddChild(CreateADChangePropDetailed(adChange));

            IACNode child;
            if (CreateADChangeDetailsCollection(adChange, out child))
                node.AddChild(child);

            return node;
        }

        /// <summary>
        /// Falls back from the change's modification time to the metadata timestamp, then to
        /// DateTime.Now, and converts the result with ToFileTimeUtc. If the conversion throws, e.g.
        /// for a time before the year 1601, a warning is traced and 0 is returned.
        /// </summary>
        private static long GetChangeTimestamp(ADChangeElem adChange, ChangeMetadata metadata)
        {
            try
            {
                DateTime t = DateTime.MinValue;
                t = adChange.ModificationTime;
                if (t.Equals(DateTime.MinValue)) t = metadata.Timestamp;
                if (t.Equals(DateTime.MinValue)) t = DateTime.Now;
                return t.ToFileTimeUtc();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning("Unable to convert change time: {0}", ex);
            }

            return 0;
        }

        /// <summary>
        /// Fills a collection node from the change's detail list. For Del or DRAdd changes on
        /// objects of type 'group' in any letter case, it then appends a groupType detail. It
        /// returns false with a null out node when neither step added anything.
        /// </summary>
        private static bool CreateADChangeDetailsCollection(ADChangeElem change, out IACNode collection)
        {
            bool retVal = false;
            var col = new NodeCollection<ADChangeDetails>("ADChangeDetailsCollection", CreateADChangeDetails);

            if (change.arrDetails.Count > 0)
            {
                foreach (ADChangeDetails det in change.arrDetails)
                    col.Add(det);
                retVal = true;
            }

            if (change.ctChangeType == Ellavan.ADA.AuditDataModel.ChangeType.Del || change.ctChangeType == Ellavan.ADA.AuditDataModel.ChangeType.DRAdd)
            {
                if ("group".Equals(change.strObjectType, StringComparison.OrdinalIgnoreCase))
                {
                    var DetailChange = CreateGroupTypeDetail(change);
                    if (DetailChange != null)
                    {
                        // The group type node is already built, so it goes onto the collection's
                        // node directly instead of through col.Add and its converter.
                        col.Node.AddChild(DetailChange);
                        retVal = true;
                    }
                }
            }
            
            collection = retVal ? col.Node : null;
            return retVal;
        }

        private static void InitializeSubjectAttributes(IACNode node, ADChangeElem change, ChangeMetadata metadata)
        {
            var subjectToNodeConverter = new SubjectToNodeConverter();
            subjectToNodeConverter.InitializeSubjectAttributes(node, change, metadata);
        }

        /// <summary>
        /// Picks the node type by flag in a fixed order. Property-name-only wins over unknown
        /// values, which wins over multi-valued, and anything else becomes ADChangeDetailsToVal.
        /// The node type for unknown values comes from a resource string.
        /// </summary>
        private static IACNode CreateADChangeDetails(ADChangeDetails det)
        {
            if (det.bShowOnlyPropName)
                return CreateADChangeDetails(det, "ADChangeDetailsPropNameOnly");

            if (det.bValuesUnknown)
                return CreateADChangeDetails(det, ResourceStrings.GetString(-1403097671));

            if (det.bMulti) 
                return CreateADChangeDetailsMulti(det);   
                     
            return CreateADChangeDetailsToVal(det);
        }
        
        // Creates node of type ADChangeDetailsMulti
        private static IACNode CreateADChangeDetailsMulti(ADChangeDetails det)
        {
            var node = CreateADChangeDetails(det, "ADChangeDetailsMulti");

            // Presence is tested on the raw strings, but the unescaped values are what is stored.
            if (!string.IsNullOrEmpty(det.strOldVal))
                node.SetAttribute("OldVal", det.UnescapedPreviousValue);

            if (!string.IsNullOrEmpty(det.strNewVal))
                node.SetAttribute("NewVal", det.UnescapedCurrentValue);

            return node;
        }

        // Creates node of type ADChangeDetailsToVal
        private static IACNode CreateADChangeDetailsToVal(ADChangeDetails det)
        {
            var node = CreateADChangeDetails(det, "ADChangeDetailsToVal");

            // The old value is kept only when it is non-empty and not flagged empty. The new value
            // is written whenever it is not flagged empty, even if it is an empty string.
            if (!string.IsNullOrEmpty(det.strOldVal))
            {
                if (!det.bOldEmpty)
                    node.SetAttribute("OldValCond", det.UnescapedPreviousValue);
            }

            if (!det.bNewEmpty)
                node.SetAttribute("NewValCond", det.UnescapedCurrentValue);

            return node;
        }

        private static IACNode CreateADChangeDetails(ADChangeDetails det, string name)
        {
            IACNode node = ACNodeFactory.CreateNode();
            node.NodeType = name;
            node.SetAttribute("PropNameFull", det.strPropName_Full);
            // Any property name containing '|' is reduced to just '|'. For example, the '|
            // groupType' name used for group type details is stored as '|', while PropNameFull
            // keeps the full name.
            node.SetAttribute("PropName", det.strPropName.Contains("|") ? "|" : det.strPropName);
            return node;
        }

        // Creates node of type ADChangePropDetailed
        private static IACNode CreateADChangePropDetailed(ADChangeElem adChange)
        {
            // The collection node and each entry node share the type name ADChangePropDetailed;
            // entries carry the key and value as strings.
            var collection = new NodeCollection<DictionaryEntry>("ADChangePropDetailed", CreateADChangePropDetail);
            foreach (DictionaryEntry pair in adChange.htObjProps)
                collection.Add(pair);
            return collection.Node;
        }

        private static IACNode CreateADChangePropDetail(DictionaryEntry pair)
        {
            var node = ACNodeFactory.CreateNode();
            node.NodeType = "ADChangePropDetailed";
            node.SetAttribute("PropName", pair.Key.ToString());
            node.SetAttribute("ADChangePropDetailedPropValue", pair.Value.ToString());
            return node;
        }

        // Creates a group type detail node
        private static IACNode CreateGroupTypeDetail(ADChangeElem elem)
        {
            // Without a groupType property no detail is produced and null is returned, which the
            // caller skips.
            if (elem.htRWObjProps.Contains("groupType"))
            {
                var prop = (ADProp)elem.htRWObjProps["groupType"];
                // create just a transponser class which stores the prop and value in AD Change Details and use the CreateADChangeDetails(ADChangeDetails det) function
                ADChangeDetails change = new ADChangeDetails();

                // For DRAdd the full property name gets the prefix 'GROUP : ', e.g. 'GROUP :
                // groupType' when m_name is groupType.
                if (elem.ctChangeType == Ellavan.ADA.AuditDataModel.ChangeType.DRAdd)
                    change.strPropName_Full = "GROUP : "+ prop.m_name;
                else
                    change.strPropName_Full = prop.m_name;

                change.strPropName = "| groupType";

                // The raw value is unescaped before nwGroupType.ProcessGroupType formats it.
                string val = nwGroupType.ProcessGroupType(CharacterEscaper.UnescapeString(prop.m_value));

                // A deletion reports the group type as the old value with an empty new value;
                // DRAdd reports it as the new value with an empty old value.
                if (elem.ctChangeType == Ellavan.ADA.AuditDataModel.ChangeType.Del)
                {
                    change.strOldVal_Full = val;
                    change.strOldVal = val;
                    change.bOldEmpty = false;
                    change.bNewEmpty = true;
                    change.strNewVal = string.Empty;
	                change.strNewValOrigin = string.Empty;
                }
                else
                {
                    change.strOldVal_Full = string.Empty;
                    change.strOldVal = string.Empty;
                    change.bOldEmpty = true;
                    change.strNewVal = val;
                }
                // Not multi-valued, so CreateADChangeDetails cannot pick the multi-value node type
                // for it.
                change.bMulti = false;
                
                // WhenChanged prefers the object's own whenChanged property value and falls back
                // to the element's.
                if (elem.htRWObjProps.Contains("whenChanged")) change.WhenChanged = ((ADProp)elem.htRWObjProps["whenChanged"]).m_value;
                else change.WhenChanged = elem.WhenChanged;

                IACNode node = CreateADChangeDetails(change);
                // Marks the node so it can be told apart from details taken from the change's own
                // detail list.
                node.SetAttribute("IsGroupTypeDetail", true);
                return node;
            }

            return null;
        }

    }
}

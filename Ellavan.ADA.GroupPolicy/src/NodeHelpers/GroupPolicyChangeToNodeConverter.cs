/*
 * Turns a Group Policy change record into a three-level tree of audit nodes: one modification node
 * for the policy object, one child per non-null change container, and one grandchild per non-null
 * property detail. The public Convert casts the incoming change and hands it to the static
 * overloads. These fill attributes from the change, from the caller's metadata and from the
 * constructor's product id. Containers keep at most ten header attributes and details at most nine
 * value attributes, so longer lists are cut off.
 */
namespace Ellavan.ADA.GroupPolicy.NodeHelpers
{
    using System;
    using System.Collections.Generic;
    using AuditCore;
    using Common.NodeHelpers;
    using AuditDataModel;
    using GroupPolicyReportingLibrary;

    public class GroupPolicyChangeToNodeConverter : IChangeToNodeConverter, IDisposable
    {
        private static readonly SubjectToNodeConverter subjectConverter = new SubjectToNodeConverter();
        #region Private Fields

        /// <summary>
        /// Set once by the constructor and written on every top-level node as its source
        /// application.
        /// </summary>
        private int productId;
        #endregion Private Fields

        #region Public Constructors

        public GroupPolicyChangeToNodeConverter(int productId)
        {
            this.productId = productId;
        }

        #endregion Public Constructors

        #region Public Methods

        public void Dispose()
        {
            // Implementation of IDisposable
        }

        /// <summary>
        /// Always returns a one-element list; the change is cast with as, so the caller must pass a
        /// GPChangeElem.
        /// </summary>
        public IEnumerable<IACNode> Convert(IChange change, ChangeMetadata metadata)
        {
            var gpChange = change as GPChangeElem;
            var result = new List<IACNode>();

            result.Add(Convert(gpChange, metadata, productId));
            return result;
        }
        #endregion Public Methods

        #region Private Methods

        private static IACNode Convert(GPChangeElem change, ChangeMetadata metadata, int productId)
        {
            var result = ACNodeFactory.CreateNode();
            result.NodeType = GPNodeTypes.ModificationGroupPolicy;

            result.SetAttribute(GPOAttributeKeys.GPOName, change.strGPODisplayName);
            result.SetAttribute(GPOAttributeKeys.SourceApplication, productId);
            result.SetAttribute(GPOAttributeKeys.AuditCategory, GPOAttributeValues.AuditCategoryGroupPolicy);
            result.SetAttribute(GPOAttributeKeys.ChangeType, (int)change.ctChangeType);
            result.SetAttribute(GPOAttributeKeys.DuplicateId, change.DuplicateId);

            // An unset modification time (DateTime.MinValue) is stored as 0 in both time
            // attributes, because ToFileTimeUtc throws for times before the file-time epoch, and
            // MinValue is one of them.
            DateTime time = change.ModificationTime;
            if (time.Equals(DateTime.MinValue))
            {
                result.SetAttribute(GPOAttributeKeys.ObjectModificationTime, 0);
                result.SetAttribute(GPOAttributeKeys.ObjectModificationTimeUDT, 0);
            }
            else
            {
                // Both attributes get the same UTC file time, counted in 100-nanosecond ticks from
                // the file-time epoch.
                result.SetAttribute(GPOAttributeKeys.ObjectModificationTime, time.ToFileTimeUtc());
                result.SetAttribute(GPOAttributeKeys.ObjectModificationTimeUDT, time.ToFileTimeUtc());
            }
            // These five attributes are copied unchanged from the caller's metadata rather than
            // from the change.
            result.SetAttribute(GPOAttributeKeys.AuditSystemGuid, metadata.AuditSystemGuid);
            result.SetAttribute(GPOAttributeKeys.AuditManagedObjectGuid, metadata.ManagedObjectGuid);
            result.SetAttribute(GPOAttributeKeys.AuditManagedObjectName, metadata.ManagedObjectDisplayName);
            result.SetAttribute(GPOAttributeKeys.AuditItemType, metadata.AuditItemType);
            result.SetAttribute(GPOAttributeKeys.AuditItemValue, metadata.AuditItemValue);

            //Subject
            InitializeSubjectAttributes(result, change, metadata);

            // Null containers are skipped rather than turned into empty children; child order
            // follows the array order.
            foreach (var pObject in change.arrGPChangeContainer)
            {
                if (pObject == null)
                {
                    continue;
                }
                result.AddChild(Convert(pObject));
            }

            return result;
        }

        /// <summary>
        /// Creates a fresh subject converter on each call and lets it add subject attributes to the
        /// node from both the change and the metadata.
        /// </summary>
        private static void InitializeSubjectAttributes(IACNode node, GPChangeElem change, ChangeMetadata metadata)
        {
            var converter = new SubjectToNodeConverter();
            converter.InitializeSubjectAttributes(node, change, metadata);
        }

        private static IACNode Convert(GPChangeContainer xmlGPOElement)
        {
            var result = ACNodeFactory.CreateNode();
            result.NodeType = GPNodeTypes.ModificationGroupPolicyContainer;
            result.SetAttribute(GPOAttributeKeys.ChangeType, (int)xmlGPOElement.ctChangeType);
            result.SetAttribute(GPOAttributeKeys.Path, xmlGPOElement.Path);
            if (xmlGPOElement.Headers != null)
            {
                if(xmlGPOElement.Headers.Count > 0)
                {
                    // Header attributes get a zero-based suffix: headers ["Setting", "State"] give
                    // AttrHeaderPattern+"0" and AttrHeaderPattern+"1", and any header after the
                    // tenth is dropped.
                    for (int i = 0; i < xmlGPOElement.Headers.Count && i < 10; i++)
                    {
                        string attrName = GPOAttributeKeys.AttrHeaderPattern + i.ToString();
                        result.SetAttribute(attrName, xmlGPOElement.Headers[i]);
                    }
                }
            }

            foreach (var pObject in xmlGPOElement.arrGPChangeDetails)
            {
                if (pObject == null)
                {
                    continue;
                }
                result.AddChild(Convert(pObject));
            }

            return result;
        }
        /// <summary>
        /// Builds the leaf node for one property; the name and every value pass through the HTML
        /// converter before being stored.
        /// </summary>
        private static IACNode Convert(GPChangeDetails modifiedObject)
        {
            var result = ACNodeFactory.CreateNode();
            result.NodeType = GPNodeTypes.ModificationGroupPolicyProperty;
            result.SetAttribute(GPOAttributeKeys.ChangeType, (int)modifiedObject.ctChangeType);
            result.SetAttribute(GPOAttributeKeys.PropertyName, HtmlConverter.ConvertHtmlCharsAndTags(modifiedObject.strName));

#pragma warning disable 618
            if (modifiedObject.Value != null)
            {
                // A missing old-value list is replaced by an empty one on the input object itself,
                // so once this runs OldValue is not null whenever Value is not null.
                if (modifiedObject.OldValue == null)
                {
                    modifiedObject.OldValue = new List<string>();
                }
                // Value attributes get a one-based suffix from 1 to 9, so at most nine values are
                // stored and later ones are dropped.
                for (int cnt = 0; cnt < modifiedObject.Value.Count && cnt < 9; ++cnt)
                {
                    string valueIndex = GPOAttributeKeys.AttrValuePattern + (cnt + 1).ToString();
                    string value;
                    // For a modification each value becomes "old => new": old "Enabled" and new
                    // "Disabled" give "Enabled => Disabled", a missing old value gives "[no value]
                    // => Disabled", and values equal apart from case give just the old value.
                    if (modifiedObject.ctChangeType == AuditDataModel.ChangeType.Modified)
                    {
                        string oldValue = string.Empty;
                        if (modifiedObject.OldValue != null && modifiedObject.OldValue.Count > cnt
                            && !string.IsNullOrEmpty(modifiedObject.OldValue[cnt]))
                        {
                            oldValue = modifiedObject.OldValue[cnt];
                        }
                        value = !string.IsNullOrEmpty(oldValue) ? oldValue : "[no value]";

                        if (!string.Equals(oldValue, modifiedObject.Value[cnt], StringComparison.OrdinalIgnoreCase))
                        {
                            value += " => " + (string.IsNullOrEmpty(modifiedObject.Value[cnt]) ? "[no value]" : modifiedObject.Value[cnt]);
                        }
                    }
                    else
                    {
                        // Other change types store the current value alone, with no old-value
                        // comparison.
                        value = modifiedObject.Value[cnt];
                    }

                    value = HtmlConverter.ConvertHtmlCharsAndTags(value);

                    result.SetAttribute(valueIndex, value);
                }
            }
#pragma warning restore 618
            return result;
        }

        #endregion Private Methods
    }
}

/*
 * Turns one change detail into a child node of an AuditCore details node, picking the node name
 * and attributes from the detail's runtime type. The type checks run in a fixed order, and the
 * first match adds exactly one child and returns, so later checks are skipped. A detail that
 * matches none of the five types, or a null detail, throws NotImplementedException.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Changes.Model;

namespace Ellavan.O365.Teams.Changes.Delivery.AuditCore
{
    /// <summary>
    /// Includes helper methods related to the <c>IACNode</c> which is part of the <c>AuditCore</c> SDK.
    /// </summary>
    /// <seealso cref="IACNode"/>
    public class ActivityRecordNodeHelper
    {
        /// <summary>
        /// Adds the specified <paramref name="detail"/> as a child node to the specified <paramref name="detailsNode"/>.
        /// </summary>
        /// <param name="detailsNode">The node name where the <paramref name="detail"/> is to be added.</param>
        /// <param name="detail">The detail to be added to the activity record node.</param>
        public static void AddDetail(IACNode detailsNode, IDetail detail)
        {
            var dynamicChanges = detail as DynamicPropertyChange;
            if (dynamicChanges != null)
            {
                // The node is created without a parent and filled with its attributes before
                // AddChild attaches it. The using block then disposes this local handle once it
                // has been added.
                using (var dynamicNode = ACNodeFactory.CreateNode(null, "DynamicParameter"))
                {
                    dynamicNode.SetAttribute("InternalName", dynamicChanges.InternalName);
                    dynamicNode.SetAttribute("Name", dynamicChanges.Name);
                    // A null OldValue or NewValue leaves that attribute off the node entirely. A
                    // consumer therefore cannot assume both attributes exist on a DynamicParameter
                    // node.
                    if (dynamicChanges.OldValue != null)
                        dynamicNode.SetAttribute("OldValue", dynamicChanges.OldValue);
                    if (dynamicChanges.NewValue != null)
                        dynamicNode.SetAttribute("NewValue", dynamicChanges.NewValue);
                    detailsNode.AddChild(dynamicNode);
                }
                return;
            }

            var propertyMultipleChange = detail as PropertyMultipleChange;
            if (propertyMultipleChange != null)
            {
                using (var propertyMultipleChangeNode = ACNodeFactory.CreateNode(null, "PropertyMultipleChange"))
                {
                    propertyMultipleChangeNode.SetAttribute("InternalName", propertyMultipleChange.InternalName);
                    propertyMultipleChangeNode.SetAttribute("Name", propertyMultipleChange.Name);
                    // The attribute names are singular (AddedValue, RemovedValue) even though the
                    // source properties are plural. A null collection leaves its attribute off the
                    // node.
                    if (propertyMultipleChange.AddedValues != null)
                        propertyMultipleChangeNode.SetAttribute("AddedValue", propertyMultipleChange.AddedValues);
                    if (propertyMultipleChange.RemovedValues != null)
                        propertyMultipleChangeNode.SetAttribute("RemovedValue", propertyMultipleChange.RemovedValues);
                    detailsNode.AddChild(propertyMultipleChangeNode);
                }
                return;
            }

            var propertyChange = detail as PropertyChange;
            if (propertyChange != null)
            {
                using (var propertyNode = ACNodeFactory.CreateNode(null, "PropertyChange"))
                {
                    propertyNode.SetAttribute("InternalName", propertyChange.InternalName);
                    propertyNode.SetAttribute("Name", propertyChange.Name);
                    // Unlike the dynamic case, null values are written as empty strings here, so a
                    // PropertyChange node always carries both OldValue and NewValue.
                    propertyNode.SetAttribute("OldValue", propertyChange.OldValue ?? string.Empty);
                    propertyNode.SetAttribute("NewValue", propertyChange.NewValue ?? string.Empty);

                    detailsNode.AddChild(propertyNode);
                }
                return;
            }

            var propertyNameValue = detail as PropertyNameValue;
            if (propertyNameValue != null)
            {
                using (var propertyNode = ACNodeFactory.CreateNode(null, "PropertyValue"))
                {
                    propertyNode.SetAttribute("InternalName", propertyNameValue.InternalName);
                    propertyNode.SetAttribute("Name", propertyNameValue.Name);
                    // Value is passed through without a null check, unlike the old and new values
                    // in the cases above.
                    propertyNode.SetAttribute("Value", propertyNameValue.Value);
                    detailsNode.AddChild(propertyNode);
                }
                return;
            }

            var propertyNameChange = detail as PropertyNameChange;
            if (propertyNameChange != null)
            {
                // Only the two names are recorded for this detail type, with no value attributes.
                using (var propertyNode = ACNodeFactory.CreateNode(null, "PropertyName"))
                {
                    propertyNode.SetAttribute("InternalName", propertyNameChange.InternalName);
                    propertyNode.SetAttribute("Name", propertyNameChange.Name);
                    detailsNode.AddChild(propertyNode);
                }
                return;
            }

            // A null detail fails every as cast and ends up here. The null-conditional call then
            // yields a null type name, so the message shows empty quotes.
            throw new NotImplementedException($@"Detail object of type ""{detail?.GetType().Name}"" is not yet supported");
        }
    }
}

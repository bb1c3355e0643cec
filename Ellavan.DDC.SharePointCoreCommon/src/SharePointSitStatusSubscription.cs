/*
 * Decides when a change under the SIT status configuration node should raise an event. The
 * constructor resolves that node's path for the given data source type through
 * SitSessionDataReader and hands it to the base subscription. On each modification
 * ShouldRaiseEvent keeps only the non-empty modified attributes and needs two separate matches
 * among them: an upload status attribute whose value is the completed state, and a last completed
 * date attribute. Attribute names and the status value compare case-insensitively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointSitStatusSubscription : ConfigurationSubscriptionBase
    {
        public SharePointSitStatusSubscription(Guid supportedDataSourceType, ILogWriter logWriter)
            : base(SitSessionDataReader.ReadSitStatusNodePath(supportedDataSourceType), logWriter)
        {
        }

        /// <summary>
        /// Both scans must succeed; a change carrying the completed status but no last completed
        /// date raises nothing. The non-short-circuit &amp; runs the second scan even when the
        /// first fails, and the lazy filtered sequence is enumerated once per scan.
        /// </summary>
        protected override bool ShouldRaiseEvent(IConfigServerSubscription subscription, bool bInitialData, ISubscribeModification subscriptionModification)
        {
            var modifiedAttributes = GetModifiedStatusAttributes(subscriptionModification);
            return modifiedAttributes.Any(IsStatusAttributeEntryModified) 
                   & modifiedAttributes.Any(IsLastCompletedDateEntryModified);
        }

        private IEnumerable<KeyValuePair<string, IACNodeAttribute>> GetModifiedStatusAttributes(
            ISubscribeModification subscriptionModification)
        {
            var attributes = subscriptionModification.ModifiedData.AttributesDict;
            return attributes.Where(a => !a.Value.Empty);
        }

        /// <summary>
        /// Name and value must both match; a completed value on any other attribute does not count.
        /// </summary>
        private bool IsStatusAttributeModified(IACNodeAttribute attr)
        {
            var value = attr.GetString();
            var name = attr.GetName();

            if (string.Equals(value, ConfigStorePaths.StateCompletedValue, StringComparison.OrdinalIgnoreCase)
                && string.Equals(name, ConfigStorePaths.UploadStatusAttribute, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the name is checked, so any non-empty new date value qualifies.
        /// </summary>
        private bool IsLastCompletedDateAttributeModified(IACNodeAttribute attr)
        {
            return string.Equals(attr.GetName(), ConfigStorePaths.SitStatusLastCompletedDateTimeAttribute, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsStatusAttributeEntryModified(KeyValuePair<string, IACNodeAttribute> attribute)
        {
            return IsStatusAttributeModified(attribute.Value);
        }

        private bool IsLastCompletedDateEntryModified(KeyValuePair<string, IACNodeAttribute> attribute)
        {
            return IsLastCompletedDateAttributeModified(attribute.Value);
        }
    }
}

/*
 * Strips HTML from group policy objects in place. It rewrites each object's name, its path, and
 * each property's name and values. The container overload applies the same cleanup to the Details,
 * GroupPolicyLinks, Security and Policy collections, in that order.
 */
using Ellavan.ADA.AuditDataModel;
using System.Collections.Generic;

namespace Ellavan.ADA.GroupPolicy
{
	public class HtmlConverterGpObject
	{
		public void RemoveHtmlCharsAndTags(GpObject gpObject)
		{
			gpObject.ObjectName = HtmlConverter.ConvertHtmlCharsAndTags(gpObject.ObjectName);
			gpObject.ObjectPath = HtmlConverter.ConvertHtmlCharsAndTags(gpObject.ObjectPath);
			foreach (ObjectProperty property in gpObject.Properties)
            {
				property.Name = HtmlConverter.ConvertHtmlCharsAndTags(property.Name);
				// Values is replaced with a new converted list rather than edited item by item.
				property.Values = HtmlConverter.ConvertHtmlCharsAndTags(property.Values);
			}
		}

		public void RemoveHtmlCharsAndTags(IEnumerable<GpObject> gpObjects)
        {
			foreach (GpObject gpObject in gpObjects)
            {
				this.RemoveHtmlCharsAndTags(gpObject);
			}
		}

		public void RemoveHtmlCharsAndTags(GpObjectContainer gpObjectContainer)
		{
			RemoveHtmlCharsAndTags(gpObjectContainer.Details);
			RemoveHtmlCharsAndTags(gpObjectContainer.GroupPolicyLinks);
			RemoveHtmlCharsAndTags(gpObjectContainer.Security);
			RemoveHtmlCharsAndTags(gpObjectContainer.Policy);
		}
	}
}

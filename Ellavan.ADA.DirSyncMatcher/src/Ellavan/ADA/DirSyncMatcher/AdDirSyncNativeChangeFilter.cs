/*
 * Trims DirSync changes of type NotDefined. From each such change it removes the detail entries
 * whose property the domain's unomit container lists for that change's object type. It then drops
 * any change that has no details left. Changes of every other type pass through unchanged.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.DirSyncMatcher
{
	/// <summary>
	/// Report filter specific for DirSync. It removes detail members from attribute list for Undetermined changes.
	/// </summary>
	public class AdDirSyncNativeChangeFilter : IListFilter<ADChangeElem>
	{
		/// <summary>
		/// Loaded once per filter instance from the domain name given to the constructor.
		/// </summary>
		private readonly IOmitContainer _propertyContainer;

		public AdDirSyncNativeChangeFilter(string domainName)
		{
			var loader = new ListContainersLoader(domainName, null);
			_propertyContainer = loader.DirSyncSpecialUnomitPropertyContainer();
		}

		#region IListFilter<ADChangeElem> Members

		public void Filter(IList<ADChangeElem> changes)
		{
			// Iterating backward lets RemoveAt run without shifting the indices still to be
			// visited; the inner loop does the same.
			for (int i = changes.Count - 1; i >= 0; i--)
			{
				var change = changes[i];
				if (change.ctChangeType == ChangeType.NotDefined)
				{
					for (int j = change.arrDetails.Count - 1; j >= 0; j--)
					{
						var detail = (ADChangeDetails)change.arrDetails[j];
						if (_propertyContainer.Contains(change.strObjectType, detail.strPropName))
						{
							change.arrDetails.RemoveAt(j);
						}
					}
					// A NotDefined change that had no details to begin with is also removed.
					if (change.arrDetails.Count == 0)
					{
						changes.RemoveAt(i);
					}
				}
			}
		}

		#endregion
	}
}

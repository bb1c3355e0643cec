/*
 * Prunes an Active Directory change element before it is shown for rollback, using an omit list
 * loaded once per domain. The filter has two steps, and they run in order. First it removes change
 * details whose object-type/property pair is listed. Then it either blanks the whole element, when
 * its object type is listed, or removes listed properties from the read-write property table.
 */
using System.Collections.Generic;

using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common {
	public class RollbackWizardFilter : IPropertiesFilter {
		private readonly IOmitContainer _rollbackListOmitPropertyContainer = null;

		public RollbackWizardFilter(string domainName) {
			// The omit container is loaded once here and reused for every element this instance
			// filters.
			this._rollbackListOmitPropertyContainer = (new ListContainersLoader(domainName, null)).RollbackWizardOmitPropertyContainer();
		}

		public void Filter(ADChangeElem elem) {
			this.FilterChangeDetails(elem);

			//Check object type
			this.FilterObjectType(elem);
		}

		private void FilterChangeDetails(ADChangeElem oadChangeItem) {
			// Walks backwards so RemoveAt never shifts an entry that has not been checked yet.
			for (int i = oadChangeItem.arrDetails.Count - 1; i >= 0; i--) {
                if (this._rollbackListOmitPropertyContainer.Contains(EllaVanListsUtils.CreateObjectTypePropertyString(oadChangeItem.strObjectType, (oadChangeItem.arrDetails[i] as ADChangeDetails).strPropName)))
                    oadChangeItem.arrDetails.RemoveAt(i);
			}
		}

		private void FilterObjectType(ADChangeElem oadChangeItem) {

			// A type matches when it is listed either as-is or with "Object" appended. A matching
			// element keeps no type, details or properties.
			if (this._rollbackListOmitPropertyContainer.Contains(oadChangeItem.strObjectType)
				|| this._rollbackListOmitPropertyContainer.Contains(oadChangeItem.strObjectType + "Object")) {
				oadChangeItem.strObjectType = string.Empty;
				oadChangeItem.arrDetails.Clear();
				oadChangeItem.htObjProps.Clear();
				oadChangeItem.htRWObjProps.Clear();
			} 
			else {
				// The keys are copied first so entries are not removed while Keys is being
				// enumerated. Only htRWObjProps is pruned here; htObjProps keeps every entry.
				List<string> propsToRemove = new List<string>();
				foreach (string key in oadChangeItem.htRWObjProps.Keys) {
                    propsToRemove.Add(key);				    
				}

			    foreach (string prop in propsToRemove)
			    {
			        if (this._rollbackListOmitPropertyContainer.Contains(EllaVanListsUtils.CreateObjectTypePropertyString(oadChangeItem.strObjectType, prop)))
			        {
			            oadChangeItem.htRWObjProps.Remove(prop);
			        }
			    }
			}
		}
	}
}

/*
 * Normalizes group policy change lists so that each change element carries a single subject.
 * ProcessChanges acts only on a GPChanges list and ignores any other list type. It stamps every
 * existing element with a fresh DuplicateId, then replaces each element that has several subjects
 * with one clone per unique subject, appended to the end of the list.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;

namespace Ellavan.ADA.GroupPolicy.ChangeProcessors
{
	public class GroupPolicyAuditCoreView : IChangesProcessor
	{
		#region Instance Fields Changed Duplicate

		private static void ProcessChangedDuplicate(GPChanges gpChanges)
		{
			if (gpChanges == null || gpChanges.changes == null) return;
			// Walking backwards means removing at i and appending clones at the end never shifts
			// an element still to be visited, and the appended clones are not reprocessed.
			for (int i = gpChanges.changes.Count - 1; i >= 0; i--)
			{
				GPChangeElem gpChangeElem = gpChanges.changes[i];
				// The id is set before splitting, so the clones are made from the already stamped
				// element.
				gpChangeElem.DuplicateId = IdentifierCreator.CreateGuid();
				if (gpChangeElem.Subjects.Count > 1)
				{
					var uniqueGPChangeElems = SplitToUniqueGpChangeElems(gpChangeElem);
					gpChanges.changes.RemoveAt(i);
					foreach (var uniqueGPChangeElem in uniqueGPChangeElems)
					{
						gpChanges.changes.Add(uniqueGPChangeElem);
					}
				}
			}
		}

		private static IEnumerable<GPChangeElem> SplitToUniqueGpChangeElems(GPChangeElem changeItem)
		{
			List<GPChangeElem> list = new List<GPChangeElem>();
			if (changeItem.Subjects.Count <= 1) return list;
			foreach (Subject subject in SubjectHelper.UniqueSubjects(changeItem.Subjects))
			{
				// Each clone keeps the element's other data, and its subject list is cut down to
				// exactly one subject.
				GPChangeElem aChangeItem = (GPChangeElem) changeItem.Clone();
				aChangeItem.Subjects.Clear();
				aChangeItem.Subjects.Add(subject);
				list.Add(aChangeItem);
			}
			return list;
		}

		#endregion

		#region IChangesProcessor implementation

		public void ProcessChanges(IList<IChange> changes)
		{
			GPChanges gpChanges = changes as GPChanges;
			if (gpChanges == null) return;
			ProcessChangedDuplicate(gpChanges);
		}

		#endregion
	}
}

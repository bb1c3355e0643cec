/*
 * Computes the differences between two snapshots of directory objects, pairing objects by path and
 * turning the result into Change records. Build sorts both inputs with the same path comparer,
 * walks the old list, and passes each matched pair to CompareModified, which diffs properties by
 * name through CreateModified and CreateAddRemove. Objects left unmatched become whole-object
 * added or removed changes. Every step is virtual, so a subclass can replace any one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common
{
	public class ChangeBuilder
	{
        public virtual List<Change> Build(IEnumerable<IObject> oldIObjects, IEnumerable<IObject> newIObjects)
        {
            List<Change> result = new List<Change>();
            
            // Both sorts and the BinarySearch must use this same comparer, because BinarySearch
            // only finds matches in a list ordered by it.
            var comparer = new ActiveDirectoryChangesServices.PathComparerIObject();

            List<IObject> oldObjectsSorted = new List<IObject>(oldIObjects);
            oldObjectsSorted.Sort(comparer);
            List<IObject> newObjectsSorted = new List<IObject>(newIObjects);
            newObjectsSorted.Sort(comparer);
            // Walking backwards lets RemoveAt(oldIndex) drop the current item without shifting
            // items not yet visited. Matched objects leave both lists, so afterwards each list
            // holds only unmatched objects. Example: old paths A,B,C and new paths B,C,D give
            // diffs for C and then B, D as added and A as removed.
            for (int oldIndex = oldObjectsSorted.Count - 1; oldIndex >= 0; oldIndex--)
            {
                var index = newObjectsSorted.BinarySearch(oldObjectsSorted[oldIndex], comparer);
                
                if (index >= 0)
                {
                    result.AddRange(CompareModified(oldObjectsSorted[oldIndex], newObjectsSorted[index]));

                    newObjectsSorted.RemoveAt(index);
                    oldObjectsSorted.RemoveAt(oldIndex);
                }
            }
            
            // Result order is modifications first, then added objects, then removed objects.
            result.AddRange(CreateAddedRemoved(newObjectsSorted, true));
            result.AddRange(CreateAddedRemoved(oldObjectsSorted, false));
            return result;
        }

        protected virtual IEnumerable<Change> CreateAddedRemoved(IEnumerable<IObject> IObjects, bool add)
        {
            return IObjects.Select(o => CreateAddedRemoved(o, add));
        }
        
        /// <summary>
        /// Copies every property of the object, so an added or removed object carries its full
        /// property set.
        /// </summary>
        protected virtual Change CreateAddedRemoved(IObject IObject, bool add)
        {
            var change = CreateChange(IObject);
            change.What = add ? ChangeType.added : ChangeType.removed;

            foreach (ObjectProperty prop in IObject.Properties)
            {
                var chop = new ChangeObjectProperty() { Key = prop.Name, Value = prop.Value };
                change.ObjectProperties.Add(chop);
            }
            return change;
        }

        protected virtual Change CreateChange(IObject IObject)
        {
            Change change = new Change();
            change.ObjectPath = IObject.ObjectPath;
            change.ObjectType = IObject.ObjectType;
            change.Name = IObject.ObjectName;
            return change;
        }
		
		/// <summary>
		/// Emits at most one validation Change per object pair, holding one detail per differing
		/// property; an empty list means nothing differs. ToDictionary throws if an object lists
		/// the same property name twice.
		/// </summary>
		protected virtual List<Change> CompareModified(IObject oldIObject, IObject newIObject)
		{
			List<Change> result = new List<Change>();

			var change = CreateChange(oldIObject);
			change.What = ChangeType.validation;

			Dictionary<string, ObjectProperty> newProperties = newIObject.Properties.ToDictionary(p => p.Name);
			Dictionary<string, ObjectProperty> oldProperties = oldIObject.Properties.ToDictionary(p => p.Name);

			foreach (var key in oldProperties.Keys)
			{
				if (newProperties.ContainsKey(key))
				{
					change.ChangeDetails.AddRange(CreateModified(oldProperties[key], newProperties[key]));
				}
				else
				{
					// A property present only in the old object becomes a detail with before
					// values and no after values.
					change.ChangeDetails.Add(CreateAddRemove(oldProperties[key], false));
				}
			}
			foreach (var key in newProperties.Keys)
			{
				if (!oldProperties.ContainsKey(key))
				{
					change.ChangeDetails.Add(CreateAddRemove(newProperties[key], true));
				}
			}
			
			if (change.ChangeDetails.Count > 0)
			{
				result.Add(change);
			}
			return result;
		}

		protected virtual List<ChangeDetail> CreateModified(IObjectProperty oldProp, IObjectProperty newProp)
		{
			List<ChangeDetail> result = new List<ChangeDetail>();
			// Compares the single Value strings, not the Values lists; equal strings, including
			// two nulls, yield no detail.
			if (string.Compare(oldProp.Value, newProp.Value) == 0) return result;

			ChangeDetail cd = CreateWithoutValues(oldProp);

			cd.AfterValues.AddRange(newProp.Values);
			cd.BeforeValues.AddRange(oldProp.Values);
			result.Add(cd);
			return result;
		}

		protected virtual ChangeDetail CreateAddRemove(IObjectProperty property, bool add)
		{
			ChangeDetail cd = CreateWithoutValues(property);
			if (add)
			{
				cd.AfterValues.AddRange(property.Values);
			}
			else
			{
				cd.BeforeValues.AddRange(property.Values);
			}
			return cd;
		}

		/// <summary>
		/// Sets both the display and internal names to the raw property name and leaves value
		/// filling to the caller.
		/// </summary>
		protected virtual ChangeDetail CreateWithoutValues(IObjectProperty property)
		{
			ChangeDetail cd = new ChangeDetail();
			cd.IsMultiValue = property.MultiValue;
			cd.PropertyName = property.Name;
			cd.PropertyNameInternal = property.Name;
			return cd;
		}

    }
}

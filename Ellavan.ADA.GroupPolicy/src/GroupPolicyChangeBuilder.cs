/*
 * Turns old and new Group Policy object sets into GpChange records by reusing the generic diff in
 * ChangeBuilder. Build casts the inputs to IObject, lets the base class match and compare them,
 * and casts each result back to GpChange. That last cast holds because the base creates changes
 * through the overridden CreateChange, which always yields a GpChange.
 */
namespace Ellavan.ADA.GroupPolicy
{
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.ADA.AuditDataModel;
    using Ellavan.ADA.Common;
    using Ellavan.ADA.GroupPolicyReportingLibrary;
    using Ellavan.Common.Services;

    public class GroupPolicyChangeBuilder : ChangeBuilder
    {
        /// <summary>
        /// Builds the specified change collection.
        /// </summary>
        /// <param name="oldGpObjects">The old gp objects.</param>
        /// <param name="newGpObjects">The new gp objects.</param>
        /// <returns></returns>
        public virtual List<GpChange> Build(IEnumerable<GpObject> oldGpObjects, IEnumerable<GpObject> newGpObjects)
        {
            // Both sequences are checked before any casting, so a null argument fails with its
            // parameter name rather than deep inside the base diff.
            ThrowHelper.ThrowIfNull(oldGpObjects, "oldGpObjects");
            ThrowHelper.ThrowIfNull(newGpObjects, "newGpObjects");

            return base.Build(oldGpObjects.Cast<IObject>(), newGpObjects.Cast<IObject>()).Cast<GpChange>().ToList();
        }

        protected override AuditDataModel.Change CreateChange(IObject IObject)
        {
            var change = new GpChange
                             {
                                 ObjectPath = IObject.ObjectPath,
                                 ObjectType = IObject.ObjectType,
                                 Name = IObject.ObjectName,
                             };

            //AD changes don't have PolicyGuid and PolicyName parameter
            if (IObject is GpObject)
            {
                var gpObject = (GpObject)IObject;
                change.PolicyGuid = gpObject.PolicyGuid;
                change.PolicyName = gpObject.PolicyName;
            }

            return change;
        }

        protected override Change CreateAddedRemoved(IObject IObject, bool add)
        {
            IObjectProperty objectProperty = null;
            // The header fields come from CreateChange, so GpObject inputs also carry the policy
            // id and name here.
            var change = CreateChange(IObject);

            if (add)
                change.What = ChangeType.Added;
            else
                change.What = ChangeType.Removed;

            // Each property becomes one detail entry with the same add flag as the change itself,
            // so an object with no properties yields a change with no details.
            foreach (ObjectProperty property in IObject.Properties)
            {
                objectProperty = property;

                if (add)
                    change.ChangeDetails.Add(CreateAddRemove(objectProperty, true));
                else
                    change.ChangeDetails.Add(CreateAddRemove(objectProperty, false));
            }

            return change;
        }
    }
}

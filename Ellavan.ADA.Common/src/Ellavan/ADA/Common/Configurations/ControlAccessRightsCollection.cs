/*
 * Groups control access rights by rights GUID and answers two lookups: the rights sharing one
 * rights GUID, and the rights that apply to a schema object type. The rights GUID grouping is
 * filled in the constructor. The per-object-type index is built lazily on the first object-type
 * lookup, by filing each grouped right under every GUID in its AppliesTo list. If that build
 * throws, a failure flag is set, and rights GUID lookups then return empty collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Properties;

namespace Ellavan.ADA.Common.Configurations
{
	public class ControlAccessRightsCollection
	{
		/// <summary>
		/// Rights with the same RightsGuid share one collection in input order; for example, two
		/// inputs with one GUID give one key with two entries.
		/// </summary>
		public ControlAccessRightsCollection(IEnumerable<ControlAccessRight> rights)
		{
			foreach (var r in rights)
			{
				if (!this.controlAccessRightsCollection.TryGetValue(r.RightsGuid, out var cs))
				{
					cs = new Collection<ControlAccessRight>();
					this.controlAccessRightsCollection.Add(r.RightsGuid, cs);
				}

				cs.Add(r);
			}
		}

		/// <summary>
		/// Returns the index's own list when the type is known, and a new empty list otherwise.
		/// </summary>
		public IList<ControlAccessRight> GetExtendedRightsAppliedToObject(Guid objectTypeSchemaGuid)
		{
			this.EnsureSchemaRightsBuilt();
			if (!(this.schemaControlRights.TryGetValue(objectTypeSchemaGuid, out var controlAccessRightList)))
			{
				return new List<ControlAccessRight>();
			}

			return controlAccessRightList;
		}

		public Collection<ControlAccessRight> GetExtendedRightsByGuid(Guid extendedRightGuid)
		{
			// Once the object-type build has failed, every GUID lookup gives an empty collection,
			// even for GUIDs that are in the grouping.
			if (this.schemaRightsBuildFailed || !(this.controlAccessRightsCollection.TryGetValue(extendedRightGuid, out var rightCollection)))
			{
				rightCollection = new Collection<ControlAccessRight>();
			}

			return rightCollection;
		}

		private void EnsureSchemaRightsBuilt()
		{
			// A non-null index means a build was already tried, so the walk runs at most once; the
			// index is assigned before the walk so the callbacks can write into it.
			if (this.schemaControlRights != null)
				return;

			this.schemaControlRights = new Dictionary<Guid, List<ControlAccessRight>>();
			if (this.schemaRightsBuildFailed)
				return;

			try
			{
				// The callback runs only for an object type not yet in the index, and starts that
				// type's list with the current right.
				this.BuildScopedRights(this.TryGetSchemaRights, (a, b) =>
					{
						var stub = new List<ControlAccessRight> { b };
						this.schemaControlRights.Add(a, stub);
					}
				);
			}
			catch (Exception ex)
			{
				this.schemaRightsBuildFailed = true;
				Trace.TraceError(QAR.D_ControlAccessRightsCollection_CannotBuildScopedRightsCollection, ex);
			}
		}

		private void BuildScopedRights(TryGetRights<Guid, List<ControlAccessRight>> valueGetterFallback, Action<Guid, ControlAccessRight> addToFallback)
		{
			foreach (var enumerateControlAccessRights in this.controlAccessRightsCollection.Values)
			{
				foreach (var right in enumerateControlAccessRights)
				{
					// Rights without an object GUID, a name or any AppliesTo entry are left out of
					// the index.
					if (right.ObjectGuid == Guid.Empty || String.IsNullOrEmpty(right.Name) || right.AppliesTo.Count == 0)
						continue;

					foreach (var applied in right.AppliesTo)
					{
						if (valueGetterFallback(applied, out var allowedItems))
						{
							// Within one object type, a right is skipped when a right with the
							// same ObjectGuid is already listed, so equal ObjectGuids from
							// different rights GUID groups appear once.
							if (allowedItems.FirstOrDefault(a => right.ObjectGuid.Equals(a.ObjectGuid)) == null)
								allowedItems.Add(right);
						}
						else
							addToFallback(applied, right);
					}
				}
			}
		}


		private bool TryGetSchemaRights(Guid rightGuid, out List<ControlAccessRight> controlAccessRights)
		{
			return this.schemaControlRights.TryGetValue(rightGuid, out controlAccessRights);
		}

		private void AppendValue(Guid rightGuid, ControlAccessRight controlAccessRight)
		{
			this.schemaControlRights.Add(rightGuid, new List<ControlAccessRight> { controlAccessRight });
		}

		private readonly Dictionary<Guid, Collection<ControlAccessRight>> controlAccessRightsCollection =
			new Dictionary<Guid, Collection<ControlAccessRight>>();

		private Dictionary<Guid, List<ControlAccessRight>> schemaControlRights;

		private bool schemaRightsBuildFailed;

		private delegate bool TryGetRights<in TKey, TValue>(TKey key, out TValue value);
	}
}

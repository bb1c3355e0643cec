/*
 * Reads the extendedRights entries of a snapshot and turns each entry whose objectClass text
 * contains controlAccessRight into a ControlAccessRight, which the collection then enumerates in
 * storage order. Entries with no objectClass or no rightsGuid are skipped.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.Common.Configurations
{
	public class ControlAccessRightsSnapshotCollection : IEnumerable<ControlAccessRight>
	{
		public ControlAccessRightsSnapshotCollection(SnapshotReadOnlyStorage<string> storage)
		{

			foreach (var entry in storage.GetObjectProperties("extendedRights"))
			{
				var objectClassTypes = entry.GetPropertyValue("objectClass");
				if (String.IsNullOrEmpty(objectClassTypes))
					continue;

				// This is a substring test on the whole objectClass value, not a match against
				// separate class names.
				if (objectClassTypes.Contains(@"controlAccessRight"))
				{
					var extendedRight = this.BuildControlAccessRight(entry);
					if (extendedRight != null)
						this.controlAccessRights.Add(extendedRight);
				}
			}
		}

		private ControlAccessRight BuildControlAccessRight(IObjectPropertiesContext entry)
		{
			var rightsGuid = entry.GetPropertyValue("rightsGuid");
			if (String.IsNullOrEmpty(rightsGuid))
				return null;

			// The right's ObjectGuid is the entry's object id; a rightsGuid that is not valid GUID
			// text makes the Guid constructor throw, which ends the whole constructor.
			var result = new ControlAccessRight
			{
				RightsGuid = new Guid(rightsGuid), 
				ObjectGuid = entry.ObjectId,
				Name = entry.GetPropertyValue("Name"),
				DisplayName = entry.GetPropertyValue("displayName"),
			};

			var rightsType = entry.GetPropertyValue("rightsType");
			if (!string.IsNullOrEmpty(rightsType))
				result.Type = GetRightsType(rightsType);

			// appliesTo holds ';'-separated GUIDs, for example "a;;b" gives two GUIDs. Empty
			// parts are dropped, but a malformed part throws.
			var appliesTo = entry.GetPropertyValue("appliesTo");
			if (!string.IsNullOrEmpty(appliesTo))
				foreach (var _guid in appliesTo.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries))
					result.AppliesTo.Add(new Guid(_guid));

			return result;
		}

		public IEnumerator<ControlAccessRight> GetEnumerator()
		{
			return this.controlAccessRights.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		private static ControlAccessRightType GetRightsType(string rightsType)
		{
			// A non-numeric rightsType throws here. Bit 256 is tested before bit 8, so 264 (256 +
			// 8) maps to ExtendedRight, 8 maps to ValidatedWrite, and 0 or any value with neither
			// bit gives PropertySet.
			var value = Convert.ToInt32(rightsType);
			if ((value & 256) > 0)
				return ControlAccessRightType.ExtendedRight;
			if ((value & 8) > 0)
				return ControlAccessRightType.ValidatedWrite;
			return ControlAccessRightType.PropertySet;
		}

		private readonly List<ControlAccessRight> controlAccessRights = new List<ControlAccessRight>();
	}
}

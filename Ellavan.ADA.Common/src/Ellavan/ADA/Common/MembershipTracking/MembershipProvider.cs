/*
 * Base class for membership providers: subclasses implement lookup by SID, and the shared helpers
 * build User and Group objects from an object's property context by reading its type, SID and
 * name.
 */
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Auditing.Workflow.ActiveDirectory;
using System.Security.Principal;
using Group = Ellavan.ADA.ActiveDirectory.Services.Group;
using User = Ellavan.ADA.ActiveDirectory.Services.User;

namespace Ellavan.ADA.Common.MembershipTracking
{
	public abstract class MembershipProvider : IMembershipProvider
	{
		public abstract Group GetMembership(SecurityIdentifier sid);

		/// <summary>
		/// ObjectType is empty when the type property is empty; the SID is rebuilt from the
		/// snapshot bytes starting at offset 0.
		/// </summary>
		protected virtual User CreateUser(IObjectPropertiesContext ctx)
		{
			var typeString = ctx.GetPropertyValue(Properties.Resources.ATTR_OBJECT_TYPE);
			var sidString = ctx.GetPropertyValue(Properties.Resources.ATTR_OBJECT_SID);

			return new User
			{
				Guid = ctx.ObjectId,
				Name = ctx.GetPropertyValue(Properties.Resources.ATTR_OBJECT_NAME),
				ObjectType = !string.IsNullOrEmpty(typeString) ? TypeManager.GetObjectType(typeString) : string.Empty,
				Sid = new SecurityIdentifier(SidHelper.GetSnapshotSidBytes(sidString), 0)
			};
		}

		protected Group CreateGroup(IObjectPropertiesContext ctx)
		{
			return Create(ctx);
		}

		/// <summary>
		/// Static, so a Group can be built from a property context without a provider instance; it
		/// uses the same mapping as CreateUser.
		/// </summary>
		public static Group Create(IObjectPropertiesContext ctx)
		{
			var typeString = ctx.GetPropertyValue(Properties.Resources.ATTR_OBJECT_TYPE);
			var sidString = ctx.GetPropertyValue(Properties.Resources.ATTR_OBJECT_SID);

			return new Group
			{
				Sid = new SecurityIdentifier(SidHelper.GetSnapshotSidBytes(sidString), 0),
				Guid = ctx.ObjectId,
				ObjectType = !string.IsNullOrEmpty(typeString) ? TypeManager.GetObjectType(typeString) : string.Empty,
				Name = ctx.GetPropertyValue(Properties.Resources.ATTR_OBJECT_NAME)
			};
		}
	}
}

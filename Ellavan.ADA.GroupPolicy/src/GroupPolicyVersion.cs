/*
 * Holds the two revision counters packed into a group policy version number and compares versions
 * by value. Parse unpacks the number. Equals and GetHashCode both use only the two revisions, so
 * equal versions hash alike.
 */
namespace Ellavan.ADA.GroupPolicy
{
	public class GroupPolicyVersion
	{
		private int computerRevision;

		private int userRevision;

		public int ComputerRevision
		{
			get
			{
				return computerRevision;
			}
			set
			{
				computerRevision = value;
			}
		}

		public int UserRevision
		{
			get
			{
				return userRevision;
			}
			set
			{
				userRevision = value;
			}
		}

		public override int GetHashCode()
		{
			int definedRevision = ComputerRevision;
			int result = definedRevision.GetHashCode();
			int userRevision = UserRevision;
			// XOR of the two revisions. For example, computer 5 and user 2 give 7.
			return result ^ userRevision.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			GroupPolicyVersion grp = obj as GroupPolicyVersion;
			if (grp == null)
			{
				return false;
			}
			return Equals(grp);
		}

		public bool Equals(GroupPolicyVersion version)
		{
			if (version.ComputerRevision != ComputerRevision)
			{
				return false;
			}
			return version.UserRevision == UserRevision;
		}

		public static GroupPolicyVersion Parse(int versionNumber)
		{
			// Reading the number as unsigned means a negative value still splits as 32 raw bits.
			// Example: 131077 (0x00020005) gives computer revision 5 and user revision 2, and -1
			// gives 65535 for both.
			uint value = (uint)versionNumber;
			return new GroupPolicyVersion
			{
				ComputerRevision = (int)(value & 65535),
				UserRevision = (int)((value & 0xFFFF0000u) >> 16)
			};
		}
	}
}

/*
 * Describes a principal by an optional id, a flag saying whether its effective membership is
 * required, and an object id and Guid that can be set.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Upload.Importer.Farm
{
	public class PrincipalInfo
	{
		/// <summary>
		/// Stays null unless the (int, bool) constructor is used.
		/// </summary>
		private readonly int? id;

		private readonly bool effectiveMemberOfRequired;

		private int objectId;

		private Guid objectGuid;

		public int? Id
		{
			get
			{
				return id;
			}
		}

		public bool EffectiveMemberOfRequired
		{
			get
			{
				return effectiveMemberOfRequired;
			}
		}

		public int ObjectId
		{
			get
			{
				return objectId;
			}
			set
			{
				objectId = value;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return objectGuid;
			}
			set
			{
				objectGuid = value;
			}
		}

		/// <summary>
		/// Leaves Id null and EffectiveMemberOfRequired false.
		/// </summary>
		public PrincipalInfo(int objectId, Guid objectGuid)
		{
			ObjectId = objectId;
			ObjectGuid = objectGuid;
		}

		/// <summary>
		/// ObjectId and ObjectGuid keep their default values until they are set through the
		/// properties.
		/// </summary>
		public PrincipalInfo(bool effectiveMemberOfRequired)
		{
			this.effectiveMemberOfRequired = effectiveMemberOfRequired;
		}

		public PrincipalInfo(int principalId, bool effectiveMemberOfRequired)
		{
			id = principalId;
			this.effectiveMemberOfRequired = effectiveMemberOfRequired;
		}
	}
}

/*
 * The object id of one member of a directory role.
 */
using System;




namespace Ellavan.O365.AzureAd.StateInTime
{
	public class DirectoryRoleMember
	{
		private System.Guid objectId;

		public System.Guid ObjectId
		{
			get
			{
				return this.objectId;
			}
			set
			{
				this.objectId = value;
			}
		}
	}
}

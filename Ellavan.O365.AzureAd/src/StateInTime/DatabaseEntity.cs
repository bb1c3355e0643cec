/*
 * Base for uploadable entities; the Attached flag lets a storage add each entity's rows only once.
 */
namespace Ellavan.O365.AzureAd.StateInTime
{
	public abstract class DatabaseEntity
	{
		private bool attached;

		public virtual bool Attached
		{
			get
			{
				return this.attached;
			}
			set
			{
				this.attached = value;
			}
		}

		protected DatabaseEntity()
		{
		}
	}
}

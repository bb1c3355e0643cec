[assembly: System.Reflection.AssemblyVersion("10.6.12299.0")]
namespace Ellavan.ADA.DirSyncMatcher
{
	/// <summary>
	/// Filter that is used to match report data
	/// </summary>
	public class ActiveDirectoryAttributeFilter : Ellavan.ADA.Common.IFilter<Ellavan.ADA.Common.ADChangeDetails>
	{
		/// <summary>
		/// Indicates whether events informing about deleted objects should be shown
		/// </summary>
		private NWBool _deleted;

		/// <summary>
		/// Indicates whether events informing about repeated events should be shown
		/// </summary>
		private NWBool _repeated;

		/// <summary>
		/// Indicates whether events informing about deleted objects should be shown
		/// </summary>
		public NWBool Deleted
		{
			get { return _deleted; }
			set { _deleted = value; }
		}

		/// <summary>
		/// Indicates whether events informing about repeated events should be shown
		/// </summary>
		public NWBool Repeated
		{
			get { return _repeated; }
			set { _repeated = value; }
		}

		/// <summary>
		/// Applies filter to the object
		/// </summary>
		/// <param name="obj">ADChangeDetails object to filter</param>
		/// <returns>true if object fits filter</returns>
		public bool Filter(Ellavan.ADA.Common.ADChangeDetails obj)
		{
			// Zero means the flag does not filter; any other value requires bDeleted to equal
			// whether Deleted is True.
			if (this.Deleted != 0)
			{
				// For example, Deleted True keeps only deleted objects, and Deleted set but not
				// True keeps only objects that were not deleted.
				if ((this.Deleted == NWBool.True) != obj.bDeleted)
					return false;
			}

			// Checked only after the deleted test passes; zero leaves repeated and non-repeated
			// entries alike.
			if (this.Repeated != 0)
			{
				return (this.Repeated == NWBool.True) == obj.bRepeat;
			}
			// With both flags zero, every entry passes.
			return true;
		}
	}
}

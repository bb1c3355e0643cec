namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel {
	//
	// It is copied from SPObjectLockStatus but extended by 'Unknown' value
	//
	public enum LockStatus {
		/// <summary>
		/// Unknown is -1 so that the other members keep their values 0 to 3 from the copied source.
		/// </summary>
		Unknown = -1,
		NoLocked = 0,
		AddContentPrevented = 1,
		ReadOnly = 2,
		NoAccess = 3
	}
}

namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel {
	//
	// It is copied from SPWebPermissions.DenyAddAndCustomizePages
	//
	public enum DenyAddAndCustomizePages {
		Unknown,
		Disabled,
		Enabled
	}
}

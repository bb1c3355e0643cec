namespace Ellavan.ADA.Common.LogonEventsStorage
{
	/// <summary>
	/// Defines the logon settings.
	/// </summary>
	public class LogonSettings
	{
		/// <summary>
		/// False by default, which selects the plain ReadLock synchronization.
		/// </summary>
		private bool _useReadBlockingSync = false;

		/// <summary>
		/// Accesses the UseReadBlockingSync property.
		/// </summary>
		public bool UseReadBlockingSync
		{
			get { return _useReadBlockingSync; }
			set { _useReadBlockingSync = value; }
		}
	}
}

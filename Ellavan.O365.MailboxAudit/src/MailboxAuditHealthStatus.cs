namespace Ellavan.O365.MailboxAudit
{
	/// <summary>
	/// Health outcome of a mailbox audit run.
	/// </summary>
	public enum MailboxAuditHealthStatus
	{
		/// <summary>
		/// No worth action detected
		/// </summary>
		None,

		/// <summary>
		/// Everything went fine
		/// </summary>
		Success,

		/// <summary>
		/// Data received but not available (TimeoutException)
		/// </summary>
		Warning,

		/// <summary>
		/// All other cases (NRE, throttling etc.)
		/// </summary>
		Error
	}
}

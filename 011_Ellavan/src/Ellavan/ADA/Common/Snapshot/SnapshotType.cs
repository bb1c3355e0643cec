namespace Ellavan.ADA.Common.Snapshot
{
	/// <summary>
	/// Determines auditing mode
	/// </summary>
	public enum SnapshotType
	{
		/// <summary>
		/// File is zero and is therefore the default for unset fields.
		/// </summary>
		File = 0,
		Directory = 1,
	}
}

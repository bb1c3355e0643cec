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
		// Kinds Ellavan.ADA.Workflow (026) files snapshots under.
		Raw = 2,
		Ad = 3,
		Gp = 4,
	}
}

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
		// Kinds 006 (Summary) and 022 (StateInTime, All) list snapshots under; listed as files.
		Summary = 5,
		StateInTime = 6,
		All = 7,
		// The name 014 (DirSync workflow) looks the active AD snapshots up under.
		ADActive = Ad,
		// The names the group policy collector (017) files its snapshots under.
		GroupPolicy = Gp,
		Full = 8,
		Native = 9,
	}
}

namespace Ellavan.O365.Spa.Sit.Collect.Snapshot {
	/// <summary>
	/// The type of data that is collected in snapshot
	/// </summary>
	public enum SnapshotType {
		/// <summary>
		/// Ellavan Change Reporter reads 'Sit' snapshot
		/// </summary>
		Sit,
		/// <summary>
		/// Ellavan AIC reads 'Aic' snapshot
		/// </summary>
		Aic,
		/// <summary>
		/// Ellavan AIC reads 'SPO Teams' snapshot
		/// </summary>
		Teams
	}

}

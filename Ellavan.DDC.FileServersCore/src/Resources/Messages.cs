namespace Resources
{
	/// <summary>
	/// Texts of MissingFoldersReader's log entries, as their names give them.
	/// </summary>
	internal static class Messages
	{
		public const string MissingFilesReader_0 = "Reading missing files from a cache of {0} paths";
		public const string MissingFilesReader_1 = "Merging classifications of {0} missing files";
	}
}

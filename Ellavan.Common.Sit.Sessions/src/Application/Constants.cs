namespace Ellavan.Common.Sit.Application
{
	/// <summary>
	/// Lost from the decompiled tree (no part declares Ellavan.Common.Sit.Application; only this
	/// part reads it): the folder names of the zero and database sessions inside a container
	/// folder, the same names as the Spa fork uses (143 FolderContainerSessionsExtended). Neither
	/// parses as a session key, so the historical catalog never lists them.
	/// </summary>
	public static class Constants
	{
		public static class SessionNames
		{
			public const string ZERO_SESSION = "0";
			public const string DATABASE_SESSION = "0.old";
		}
	}
}

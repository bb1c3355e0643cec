using System;

namespace Ellavan.Powershell.PowershellHelpers
{
	/// <summary>
	/// Contains some helper methods that are used widely
	/// </summary>
	/// <remarks>
	/// Maybe <see cref="Strings"/> could be extracted to another class (Strings PowershellHelpers class)
	/// </remarks>
	public static class CommonHelper
	{
		/// <summary>
		/// Puts one more apostrophe
		/// </summary>
		/// <param name="val"></param>
		/// <returns>val with one apostrophe for every Apostrophe in val</returns>
		public static string EscapeString(string val)
		{
			// Apostrophes are doubled first; running the replacements the other way round would
			// double the apostrophes produced by the later replacements too.
			return 	val
				.Replace("'", "''")
				.Replace("â€œ", "''")
				.Replace("â€", "''");
		}

	}
}

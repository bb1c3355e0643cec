namespace Ellavan.DDC.FileServersCore
{
	using Ellavan.DataClassification.Core;

	public partial class FileServersObjectPathSplitter
	{
		/// <summary>
		/// Sets Server (\\server), Share (\\server\share) and TopFolder (\\server\share\folder)
		/// from a UNC path; a file's own name is left out. A level the path lacks is empty, so
		/// it is not counted.
		/// </summary>
		private void SplitPath(string objectPath, bool isFile)
		{
			var parts = SlashSymbolParser.Split(objectPath);
			if (isFile && parts.Length > 1)
			{
				parts = SubArray(parts, 0, parts.Length - 1);
			}

			Server = Join(parts, 1);
			Share = Join(parts, 2);
			TopFolder = Join(parts, 3);
		}

		private static string Join(string[] parts, int count)
		{
			if (parts.Length < count)
			{
				return string.Empty;
			}
			return SlashSymbolParser.Prefix() + string.Join(SlashSymbolParser.BackSlashSymbol, SubArray(parts, 0, count));
		}
	}
}

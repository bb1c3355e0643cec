/*
 * Splits a file or folder path into the list of its cumulative ancestor paths, wrapping any
 * parsing failure in a ParsePathException that carries the offending path.
 */
namespace Ellavan.DDC.FileServersCore
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Ellavan.DataClassification.Core;

	public class FileServersFolderPathSplitter : IFolderPathSplitter
	{
		public IEnumerable<string> SplitFolder(string folderPath)
		{
			try
			{
				return Split(folderPath);
			}
			catch (Exception exc)
			{
				throw new ParsePathException(folderPath, exc);
			}
		}

		private static IEnumerable<string> Split(string path)
		{
			// Parts [srv, share, dir] with prefix P yield "P srv\share" and "P srv\share\dir" (no
			// space). The lone "Psrv" is built but skipped at i == 0.
			var result = new List<string>();

			var prefix = SlashSymbolParser.Prefix();
			var parts = SlashSymbolParser.Split(path);

			var sb = new StringBuilder();
			for (var i = 0; i < parts.Length; i++)
			{
				sb.AppendFormat("{0}{1}", i > 0 ? @"\" : prefix, parts[i]);
				if (i == 0)
				{
					continue;
				}

				result.Add(sb.ToString());
			}

			return result;
		}

		public IEnumerable<string> SplitFile(string filePath)
		{
			try
			{
				// The text after the last backslash (the file name) is cut off before splitting. A
				// path with no backslash gives index -1, Substring throws, and the catch wraps
				// that.
				return Split(filePath.Substring(0, filePath.LastIndexOf(@"\", StringComparison.Ordinal)));
			}
			catch (Exception exc)
			{
				throw new ParsePathException(filePath, exc);
			}
		}
	}
}

/*
 * Holds the server, share and top-folder parts of an object path. SplitFile and SplitFolder fill
 * them, differing only in the isFile flag they pass to SplitPath.
 */
namespace Ellavan.DDC.FileServersCore
{
	using System;
	using Ellavan.DataClassification.Core;

	public partial class FileServersObjectPathSplitter
	{
		public string Server { get; private set; }

		public string Share { get; private set; }

		public string TopFolder { get; private set; }

		public void SplitFile(string objectPath)
		{
			SplitPath(objectPath, isFile: true);
		}

		public void SplitFolder(string objectPath)
		{
			SplitPath(objectPath, isFile: false);
		}

		private static T[] SubArray<T>(T[] data, int index, int count)
		{
			// A count below 1 returns the input array itself, not an empty copy.
			if (count < 1)
			{
				return data;
			}
			var result = new T[count];
			Array.Copy(data, index, result, 0, count);
			return result;
		}
	}
}

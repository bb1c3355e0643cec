namespace Ellavan.Auditing.Services
{
	using System.IO;
	using Ellavan.Common.Services.IO;

	/// <summary>
	/// Creates temp file names based on full agent-side paths.
	/// </summary>
	public class TempFileNameCreator : ITempFileNameCreator
	{
		#region ITempFileNameCreator Members

		/// <summary>
		/// The temp file is placed next to the target path, in the same directory as that file.
		/// </summary>
		public string GetTempFileName(string path)
		{
			return Path.Combine(Path.GetDirectoryName(path), FileHelper.CreateTempFileName());
		}

		#endregion
	}
}

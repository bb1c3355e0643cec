using System;

namespace Ellavan.Common.DcLib.Ixdevo
{
	/// <summary>
	/// Thrown when the archive format version is not supported.
	/// </summary>
	public class IxdevoVersionException : Exception
	{
		readonly Version ixdevoVersion;

		/// <summary>
		/// The version is embedded in the message and kept separately, so handlers can read
		/// IxdevoVersion without parsing text; a null version leaves it blank.
		/// </summary>
		public IxdevoVersionException(Version ndcv)
			: base($"Unsupported Archive Format version {ndcv}")
		{
			ixdevoVersion = ndcv;
		}

		/// <summary>
		/// The value of index archive archive format that causes this exception.
		/// </summary>
		public Version IxdevoVersion { get { return ixdevoVersion; } }
	}
}

namespace Ellavan.Cancellation
{
	/// <summary>
	/// The error codes.
	/// </summary>
	internal static class HResultCodes
	{
		/// <summary>
		/// Error with assembly version.
		/// </summary>
		public static int ASSEMBLE_VERSION_ERROR = -2146234304;

		/// <summary>
		/// The file not exist.
		/// </summary>
		public static int FILE_NOT_FOUND = -2147024894;

		/// <summary>
		/// The DLL not exist.
		/// </summary>
		public static int DLL_NOT_FOUND = -2146233036;

		/// <summary>
		/// The unable to load DLL.
		/// </summary>
		public static int UNABLE_TO_DLL = -2146233052;
	}
}

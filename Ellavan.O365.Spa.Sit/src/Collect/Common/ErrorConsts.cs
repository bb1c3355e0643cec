/*
 * Named numeric error codes and one SharePoint exception type name, kept as constants for
 * collector code to compare against.
 */
namespace Ellavan.O365.Spa.Sit.Collect.Common {
	internal static class ErrorConsts {
		public const long AccessDenied = -2147024891L;
		public const long UnknownError = -1L;
		public const long SPExceptionError = -2146232832L;
		public const string SPRequestLimitExceededExceptionTypeName = "Microsoft.SharePoint.SPRequestLimitExceededException";
	}
}

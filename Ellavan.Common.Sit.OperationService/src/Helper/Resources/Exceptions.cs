namespace Ellavan.Common.Sit.OperationService.Helper.Resources
{
	/// <summary>
	/// Exception texts of SystemNonPeriodicTimer, read by name from Helper/Resources/Exceptions.resx
	/// (lost from the decompiled tree; written from where the timer uses them).
	/// </summary>
	internal static class Exceptions
	{
		private static readonly global::System.Resources.ResourceManager ResourceManager =
			new global::System.Resources.ResourceManager("Ellavan.Common.Sit.OperationService.Helper.Resources.Exceptions", typeof(Exceptions).Assembly);

		internal static string ArgumentException_NumberOfCalls => ResourceManager.GetString("ArgumentException_NumberOfCalls");

		internal static string ExceptionNumberMustBeNoLessThen => ResourceManager.GetString("ExceptionNumberMustBeNoLessThen");

		internal static string ExceptionNumberMustBeNoGreaterThen => ResourceManager.GetString("ExceptionNumberMustBeNoGreaterThen");

		internal static string ObjectDisposedException_CanntAccess => ResourceManager.GetString("ObjectDisposedException_CanntAccess");

		internal static string ObjectDisposedException_Disposed => ResourceManager.GetString("ObjectDisposedException_Disposed");
	}
}

/*
 * Builds an exception whose message is the caller's text inserted into a resource format string,
 * with Environment.NewLine passed as the first format argument.
 */
using System;

namespace Ellavan.Common.Sit.OperationService.Exceptions
{
	public class AbortOperationException : Exception
	{
		public AbortOperationException(string message)
			: base(GetMessage(message))
		{
		}

		public AbortOperationException(string message, Exception exception)
			: base(GetMessage(message), exception)
		{
		}

		private static string GetMessage(string message)
		{
			return string.Format(Properties.Resources.AbortOperationExceptionMessageFormat, Environment.NewLine, message);
		}
	}
}

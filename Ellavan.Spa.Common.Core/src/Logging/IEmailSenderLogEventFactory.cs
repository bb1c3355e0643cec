/*
 * Builds log events for a failed send to one recipient and for an unexpected email error.
 */
namespace Ellavan.Spa.Common.Core.Logging
{
	public interface IEmailSenderLogEventFactory
	{
        LogEventInfo GetSendEmailError(string recepient, string error);
        LogEventInfo GetSendEmailUnexpectedError(string error);
    }
}

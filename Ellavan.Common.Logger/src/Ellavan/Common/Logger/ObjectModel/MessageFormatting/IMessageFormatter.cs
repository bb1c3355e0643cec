/*
 * Declares one call that combines a trace level, source id and message into a single string.
 */
namespace Ellavan.Common.Logger.ObjectModel.MessageFormatting
{
	public interface IMessageFormatter
	{
		string Format(TraceLevel level, TraceSourceId source, string message);
	}
}

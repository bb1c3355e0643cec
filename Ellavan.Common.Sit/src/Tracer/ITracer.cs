/*
 * Sink for messages at four severities: error, warning, info and debug.
 */
namespace Ellavan.Common.Sit.Tracer
{
    public interface ITracer
    {
        void Error(string message);

        void Warning(string message);

        void Info(string message);

        void Debug(string message);
    }
}

/*
 * ITracer whose methods all have empty bodies, so every message is discarded.
 */
namespace Ellavan.Common.Sit.Tracer
{
    public class TracerStub : ITracer
    {
        public void Debug(string message)
        {
        }

        public void Error(string message)
        {
        }

        public void Info(string message)
        {
        }

        public void Warning(string message)
        {
        }
    }
}

// Part of UAVR.Common, missing from the tree and written from its caller (158 ConfigurationHelper).
namespace UAVR.Common
{
    /// <summary>Logs nothing; stands for a missing logger.</summary>
    public class EmptyLogger : ILogger
    {
        public void Error(string message, params object[] args)
        {
        }

        public void Warning(string message, params object[] args)
        {
        }

        public void Debug(string format, params object[] args)
        {
        }

        public void Info(string format, params object[] args)
        {
        }

        public void Fatal(string message, params object[] args)
        {
        }

        public void ErrorInner(string message, System.Exception exception)
        {
        }

        public void FatalInner(string message, System.Exception exception)
        {
        }
    }
}

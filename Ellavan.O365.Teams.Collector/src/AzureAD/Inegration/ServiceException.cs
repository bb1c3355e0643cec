/*
 * An exception carrying the service name, the command name and the ErrorInfo of a failed request;
 * its Message combines them into one line with the code in hex.
 */
using System;

namespace Ellavan.O365.Teams.Collector.AzureAD.Inegration
{
    /// <summary>
    /// Service error so exception.
    /// </summary>
    public class ServiceException : Exception
    {
        private string _serviceName;
        private string _commandName;
        private ErrorInfo _errorInfo;
        
        /// <summary>
        /// The base message is the ErrorInfo message, which the Message override inserts as its
        /// third field.
        /// </summary>
        internal ServiceException(string serviceName, string commandName, ErrorInfo errorInfo)
            : base(errorInfo.Message)
        {
            SetServiceName(serviceName);
            SetCommandName(commandName);
            SetErrorInfo(errorInfo);
        }

        public string ServiceName
        {
            get { return _serviceName; }
        }
        private void SetServiceName(string value)
        {
            _serviceName = value;
        }
        public string Command
        {
            get { return _commandName; }
        }
        private void SetCommandName(string value)
        {
            _commandName = value;
        }
        public ErrorInfo ErrorInfo
        {
            get { return _errorInfo; }
        }
        private void SetErrorInfo(ErrorInfo value)
        {
            _errorInfo = value;
        }

        public override string Message
        {
            get
            {
                // The code is already hex text before formatting, so the x8 in the pattern has no
                // further effect; for example, code -1 gives "ffffffff" with IsCritical True.
                return string.Format(
                    "Service {0} has returned error. Request: {1}. Message: {2}. Code: {3:x8}, IsCritical: {4}.",
                    ServiceName, 
                    Command, 
                    base.Message, 
                    ErrorInfo.Code.ToString("x8"), 
                    ErrorInfo.IsCritical);
            }
        }
    }
}

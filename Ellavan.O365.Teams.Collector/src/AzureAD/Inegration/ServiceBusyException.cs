using System;

namespace Ellavan.O365.Teams.Collector.AzureAD.Inegration
{
    /// <summary>
    /// The service answered a request with the Busy status: another collection holds it.
    /// </summary>
    public class ServiceBusyException : Exception
    {
        public ServiceBusyException(string serviceName, string commandName)
            : base($"Service {serviceName} is busy. Request: {commandName}.")
        {
            ServiceName = serviceName;
            Command = commandName;
        }

        public string ServiceName { get; }

        public string Command { get; }
    }
}

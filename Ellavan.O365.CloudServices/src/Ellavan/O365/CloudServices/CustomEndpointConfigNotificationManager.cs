using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Common.AzureAd;

namespace Ellavan.O365.CloudServices
{
    /// <summary>
    /// Missing from the tree; written from its callers (102's Azure AD and Teams endpoint
    /// validators, 111's). When the endpoints of a scope come from a custom template, one event is
    /// written to the collector's event log; a marker file in the given directory keeps it from
    /// being written again on every run, and is removed once the scope is back on the built-in
    /// endpoints.
    /// </summary>
    public class CustomEndpointConfigNotificationManager
    {
        private readonly string _markerPath;
        private readonly string _eventSource;
        private readonly Guid _scopeId;

        public CustomEndpointConfigNotificationManager(string directory, string eventSource, Guid scopeId)
        {
            _markerPath = Path.Combine(directory, string.Format("CustomEndpointConfigNotified_{0}.flag", scopeId));
            _eventSource = eventSource;
            _scopeId = scopeId;
        }

        public void ProcessEndpoint(ApiEndpointConfig endpointConfig)
        {
            if (endpointConfig == null || !endpointConfig.HasCustomTemplate)
            {
                if (File.Exists(_markerPath))
                    File.Delete(_markerPath);
                return;
            }

            if (File.Exists(_markerPath))
                return;

            Trace.TraceInformation("Custom API endpoint configuration is in use for scope {0}", _scopeId);
            SystemHealthEventLogger.WriteEvent(_eventSource, SystemHealthLogEvents.evGeneralInfo,
                _scopeId.ToString(), "General",
                string.Format("Custom API endpoint configuration is in use (Microsoft Graph: {0}).", endpointConfig.MicrosoftGraphEndpoint));

            Directory.CreateDirectory(Path.GetDirectoryName(_markerPath));
            File.WriteAllText(_markerPath, DateTime.UtcNow.ToString("o"));
        }
    }
}

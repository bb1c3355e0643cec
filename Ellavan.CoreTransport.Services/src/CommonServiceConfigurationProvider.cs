/*
 * Builds a CommonServiceConfiguration from a file. The text is turned into UTF-8 bytes and
 * deserialized as binary nodes, and the Settings node under the EllavanAuditConnector root
 * supplies the values. A missing file yields the defaults.
 */
using Ellavan.AuditCore;
using System;
using System.Linq;
using System.Text;

namespace Ellavan.CoreTransport.Services
{
    public class CommonServiceConfigurationProvider
    {
        private static string LoadConfig(string path)
        {
            return System.IO.File.ReadAllText(path);
        }

        // Load configuration.
        public static CommonServiceConfiguration Load(string path)
        {
            if(System.IO.File.Exists(path))
            {
                var fileText = LoadConfig(path);
                var serializer = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.Bin);
                var bytes = Encoding.UTF8.GetBytes(fileText);
                // If no root node has this name, First throws here, outside the try, so the
                // exception reaches the caller.
                var configRoot = serializer.Deserialize(bytes).First(n => (n.Name == "EllavanAuditConnector"));
                var config = new CommonServiceConfiguration();
                try
                {
                    var configSection = configRoot.GetChildByName(NodeNames.CommonServiceConfiguration).GetChildByName(NodeNames.Settings);
                    config.Enabled = (configSection.GetAttributeBool(NodeNames.Enabled, true));
                    // The attribute is in seconds, and its default is the current lifetime of
                    // 10800 seconds (three hours), so an attribute of 600 gives ten minutes.
                    config.SessionExpirationTime = TimeSpan.FromSeconds(configSection.GetAttributeInt32(NodeNames.ExpirationTime, (int)config.SessionExpirationTime.TotalSeconds));
                }
                catch (Exception e)
                {
                    // A failure part way leaves earlier values in place; for example, Enabled
                    // stays as read if reading the time then throws.
                    System.Diagnostics.Trace.TraceInformation(string.Format("[NTS] Invalid service configuration. {0}", e));
                }
                return config;
            }
            return new CommonServiceConfiguration();
        }
    }
}

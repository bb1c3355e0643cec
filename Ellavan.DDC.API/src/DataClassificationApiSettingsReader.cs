/*
 * Builds API settings from the configuration store. It gets a config server from the factory and
 * retrieves the node at the API endpoint path. Host, user name and password are then read from
 * that node's attributes, with an empty string as the default for each.
 */
using System.Diagnostics.CodeAnalysis;
using Ellavan.AuditCore;
using Ellavan.DataClassification;

namespace Ellavan.DDC.API
{
    public abstract class DataClassificationApiSettingsReader : IDataClassificationApiSettingsReader
    {
        private IConfigServer CreateConfigServer()
        {
            return ConfigServerFactory.GetInstance();
        } // CreateConfigServer

        private IACNode RetrieveByPath(string apiPath)
        {
            return CreateConfigServer().RetrieveByPath(apiPath);
        }

        public DataClassificationApiSettings Read()
        {
            return
               CreateApiSettings(
                   RetrieveByPath(
                       ConfigStorePaths.DdcApiEndpointSettingsNodePath
                   )
               );
        }

        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
        private static DataClassificationApiSettings CreateApiSettings(IACNode apiSettingsNode)
        {
            // The connection created by the constructor is replaced by one filled from the node's
            // attributes.
            var dataClassificationApiSettings = new DataClassificationApiSettings();
            dataClassificationApiSettings.ApiConnection = new DataClassificationApiConnection
            {
                Host = apiSettingsNode.GetAttributeString(
                    ConfigStorePaths.ApiEndpointHostAttribute,
                    string.Empty
                ),
                UserName = apiSettingsNode.GetAttributeString(
                    ConfigStorePaths.ApiEndpointUserNameAttribute,
                    string.Empty
                ),
                Password = apiSettingsNode.GetAttributeString(
                    ConfigStorePaths.ApiEndpointPasswordAttribute,
                    string.Empty
                )
            };
            return dataClassificationApiSettings;
        }
    }
}

/*
 * Turns a JSON collection from the directory API into SecurityPrincipal objects by giving
 * GenericCollectionParser a factory that builds one principal per item from its id and string
 * properties. Items whose OData type is the group type become Group instances; all others become
 * plain SecurityPrincipal.
 */
using System;
using System.Collections.Generic;

using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd
{
    public class CollectionParserToSecurityPrincipal :
        ICollectionParser<SecurityPrincipal>
    {
        private readonly GenericCollectionParser<SecurityPrincipal> _parser;

        public CollectionParserToSecurityPrincipal()
        {
            _parser = new GenericCollectionParser<SecurityPrincipal>(CreateSecurityPrincipal);
        }

        /// <summary>
        /// Adds displayName to the directory object's mandatory properties; it is the value the
        /// factory copies into Name.
        /// </summary>
        public static readonly IEnumerable<string> MandatoryProperties = new List<string>(GenericCollectionParser<MsGraphDirectoryObject>.MandatoryProperties) { "displayName" };

        public IEnumerable<SecurityPrincipal> Parse(JsonNode jsonNode)
        {
            return _parser.Parse(jsonNode);
        }

        /// <summary>
        /// Keys are matched ignoring case. The type and display name are taken out, and every other
        /// pair goes into Properties. A repeated other key makes Dictionary.Add throw, while a
        /// repeated type or name keeps the last value. A missing displayName leaves Name null.
        /// </summary>
        private static SecurityPrincipal CreateSecurityPrincipal(Guid guid, IEnumerable<KeyValuePair<string, string>> properties)
        {
            SecurityPrincipal securityPrincipal;

            string name = null;
            string objectType = null;

            var otherProperties = new Dictionary<string, string>();
            foreach (var property in properties)
            {
                if (string.Equals("@odata.type", property.Key, StringComparison.OrdinalIgnoreCase))
                {
                    objectType = property.Value;
                }
                else if (string.Equals("displayName", property.Key, StringComparison.OrdinalIgnoreCase))
                {
                    name = property.Value;
                }
                else
                {
                    otherProperties.Add(property.Key, property.Value);
                }
            }

            if (string.Equals(objectType, "#microsoft.graph.group", StringComparison.OrdinalIgnoreCase))
            {
                securityPrincipal = new Group();
            }
            else
            {
                securityPrincipal = new SecurityPrincipal();
            }
            securityPrincipal.Guid = guid;
            securityPrincipal.Name = name;
            securityPrincipal.Properties = otherProperties;

            return securityPrincipal;
        }

    }
}

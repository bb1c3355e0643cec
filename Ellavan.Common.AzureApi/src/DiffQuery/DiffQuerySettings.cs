/*
 * Holds the choices for a diff query: which resource, which Graph API version, and whether a
 * minimal response is wanted. The properties are plain get/set pairs, with no validation.
 */
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.Common.AzureApi.DiffQuery
{
    public class DiffQuerySettings
    {
        private Resource resource;
        private GraphApiVersion graphApiVersion;
        /// <summary>
        /// Stays false until it is set. The enum fields start at their zero value.
        /// </summary>
        private bool requestMinimal;

        public Resource Resource
        {
            get
            {
                return resource;
            }
            set
            {
                resource = value;
            }
        }

        public GraphApiVersion GraphApiVersion
        {
            get
            {
                return graphApiVersion;
            }
            set
            {
                graphApiVersion = value;
            }
        }

        public bool RequestMinimal
        {
            get
            {
                return requestMinimal;
            }
            set
            {
                requestMinimal = value;
            }
        }
    }
}

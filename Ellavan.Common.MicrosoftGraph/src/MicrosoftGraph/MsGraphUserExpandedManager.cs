/*
 * Extends the user model with a list of manager objects, read from the JSON member
 * "manager@delta". It reports its relative path as the expanded-manager helper's endpoint part.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphUserExpandedManager : MsGraphUser, IGraphUserExpandedManager
    {
        public override string RelativePath
        {
            get { return MsGraphUserExpandedManagerApiHelper.SvcEndpointPart; }
        }

        [DataMember(Name = "manager@delta")]
        public List<MsGraphObject> Managers { get; set; }
    }
}

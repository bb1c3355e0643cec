/*
 * Tree node for a directory object: a Guid id, its type name, child nodes and a free-form string
 * property bag, serialized under the property names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphDirectoryObject
    {
        [DataMember]
        public Guid Id { get; set; }
        
        [DataMember]
        public string OdataType { get; set; }

        [DataMember]
        public List<MsGraphDirectoryObject> Childs { get; set; }

        [DataMember]
        public Dictionary<string, string> Properties { get; set; }
    }
}

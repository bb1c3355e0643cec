/*
 * Data contract for an add-in entry with an optional id, type and key/value property list. None of
 * these are required, so any missing JSON member stays null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    [DataContract]
    public class AddIn
    {
        [DataMember(IsRequired = false)]
        public Guid? id { get; set; }

        [DataMember(IsRequired = false)]
        public string type { get; set; }

        [DataMember(IsRequired = false)]
        public List<KeyValue> properties { get; set; }
    }
}

/*
 * Defines the WCF data contracts exchanged over the service interfaces. DocumentKey locates a
 * document by path, by instance, database, schema and table names, by optional numeric ids, and by
 * a timestamp with a range. The other contracts carry receiver connection settings, a server with
 * its database names, a status message with a severity, and a path with its taxonomies.
 */
namespace Ellavan.SQLA.Common.Services.Interfaces
{
    using Ellavan.SQLA.Common.StateProvider;
    using System;
    using System.Collections.Generic;
    using System.Net.Security;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    [DataContract]
    public class DocumentKey
    {
        [DataMember]
        public string Path { get; set; }
        [DataMember]
        public string Instance { get; set; }
        [DataMember]
        public string Database { get; set; }
        [DataMember]
        public string Schema { get; set; }
        [DataMember]
        public string Table { get; set; }
        /// <summary>
        /// The ids are nullable so that a key can omit any of them and identify the object by name
        /// alone.
        /// </summary>
        [DataMember]
        public int? DatabaseId { get; set; }
        [DataMember]
        public int? SchemaId { get; set; }
        [DataMember]
        public int? TableId { get; set; }
        [DataMember]
        public DateTime TimeStamp { get; set; }
        [DataMember]
        public TimeSpan TimeStampRange { get; set; }
    }
    [DataContract]
    public class RestApiDcReceiverSettings
    {
        /// <summary>
        /// With IsRequired false, a message may leave out any of these settings without failing
        /// deserialization, and the property then stays null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string ServerUrl { get; set; }
        [DataMember(IsRequired = false)]
        public string Account { get; set; }
        [DataMember(IsRequired = false)]
        public string Domain { get; set; }
        [DataMember(IsRequired = false)]
        public string Password { get; set; }
    }
    [DataContract]
    public class ServerInfo
    {
        private List<string> databases;
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public List<string> Databases
        {
            // The list is created on first read, so the getter never returns null. This also
            // covers instances built by DataContractSerializer, which runs no constructors or
            // field initializers.
            get { return databases ?? (databases = new List<string>()); }
        }
    }
    [DataContract]
    public class StatusInfo
    {
        [DataMember]
        public Severity Severity { get; set; }
        [DataMember]
        public string Server { get; set; }
        [DataMember]
        public string Database { get; set; }
        [DataMember]
        public string Message { get; set; }
    }
    [DataContract]
    public class TaxonomiesInfo
    {
        private List<Taxonomy> taxonomies;
        [DataMember]
        public string Path { get; set; }
        [DataMember]
        public List<Taxonomy> Taxonomies
        {
            // Same lazy creation as ServerInfo.Databases, so an empty taxonomy list is returned
            // instead of null.
            get { return taxonomies ?? (taxonomies = new List<Taxonomy>()); }
        }
    }
    [DataContract]
    public class Taxonomy
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Id { get; set; }
    }
}

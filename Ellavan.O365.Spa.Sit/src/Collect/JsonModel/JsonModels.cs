/*
 * Data contracts for typed JSON objects. Most types derive from JsonTypedObject, and those with an
 * identity derive from JsonIdentityObject, which adds _ObjectIdentity_. Collections carry their
 * items in _Child_Items_. Lists nest a root folder and a role assignment collection, and groups
 * nest a user collection, so a single response deserializes as a tree. JsonErrorInfo, JsonInfo and
 * JsonIsNull stand apart from that hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
    [DataContract]
    class JsonBasePermissions : JsonTypedObject
    {
        /// <summary>
        /// High and Low are separate unsigned 32-bit members, so each JSON value must fit that
        /// range to deserialize.
        /// </summary>
        [DataMember]
        public uint High { get; set; }
        [DataMember]
        public uint Low { get; set; }
    }

    /// <summary>
    /// The constraint means a collection can only hold typed objects; _Child_Items_ stays null when
    /// the field is absent.
    /// </summary>
    [DataContract]
    class JsonCollection<T> : JsonTypedObject
            where T : JsonTypedObject
    {
        [DataMember]
        public List<T> _Child_Items_ { get; set; }
    }

    [DataContract]
    class JsonContentType : JsonTypedObject
    {
        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    class JsonErrorInfo
    {
        [DataMember]
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Declared as object, so this contract does not fix the shape of the error value.
        /// </summary>
        [DataMember]
        public object ErrorValue { get; set; }
        /// <summary>
        /// Non-nullable here, unlike the one in JsonInfo, so a JSON null cannot be read into it.
        /// </summary>
        [DataMember]
        public System.Guid TraceCorrelationId { get; set; }
        [DataMember]
        public long ErrorCode { get; set; }
        [DataMember]
        public string ErrorTypeName { get; set; }
    }

    [DataContract]
    class JsonFeature : JsonIdentityObject
    {
        [DataMember]
        public string DefinitionId { get; set; }
    }

    [DataContract]
    class JsonFieldValuesAsText : JsonTypedObject
    {
        /// <summary>
        /// All three members are optional, and ID is a nullable long, so a missing or null ID stays
        /// null instead of becoming 0.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string AvailableLinks { get; set; }
        [DataMember(IsRequired = false)]
        public string SharingDocId { get; set; }
        [DataMember(IsRequired = false)]
        public long? ID { get; set; }
    }

    [DataContract]
    class JsonFolder : JsonIdentityObject
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string ServerRelativeUrl { get; set; }
        [DataMember]
        public string UniqueId { get; set; }
        [DataMember]
        public JsonListItemAllFields ListItemAllFields { get; set; }
    }

    [DataContract]
    class JsonGroup : JsonIdentityObject
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public string LoginName { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public JsonCollection<JsonUser> Users { get; set; }
    }

    /// <summary>
    /// Abstract, so it only serves as the base that gives derived objects their _ObjectIdentity_.
    /// </summary>
    [DataContract]
    abstract class JsonIdentityObject : JsonTypedObject
    {
        [DataMember]
        public string _ObjectIdentity_ { get; set; }
    }

    [DataContract]
    class JsonInfo
    {
        [DataMember]
        public string SchemaVersion { get; set; }
        [DataMember]
        public string LibraryVersion { get; set; }
        /// <summary>
        /// Typed as object rather than JsonErrorInfo, so any error shape is accepted as it comes.
        /// </summary>
        [DataMember]
        public object ErrorInfo { get; set; }
        [DataMember]
        public System.Guid? TraceCorrelationId { get; set; }
    }

    [DataContract]
    class JsonIsNull
    {
        /// <summary>
        /// Nullable, so an absent value stays null and can be told apart from an explicit false.
        /// </summary>
        [DataMember]
        public bool? IsNull { get; set; }
    }

    [DataContract]
    class JsonList : JsonIdentityObject
    {
        [DataMember]
        public long ItemCount { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public bool HasUniqueRoleAssignments { get; set; }
        [DataMember]
        public string DefaultViewUrl { get; set; }
        [DataMember]
        public JsonFolder RootFolder { get; set; }
        /// <summary>
        /// Each role assignment arrives inside a JsonCollection, so the items are read from its
        /// _Child_Items_.
        /// </summary>
        [DataMember]
        public JsonCollection<JsonRoleAssignment> RoleAssignments { get; set; }
    }


}

/*
 * Holds one list entry read from a JSON payload through data contract serialization. Each
 * [DataMember] property binds to a JSON key with the same name, and the serializer fills it
 * through its setter. A key missing from the payload leaves the property at its default: null, 0
 * or false. The entry nests other model types, namely role assignments, a content type and text
 * field values, so one item deserializes as a small tree.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
  [DataContract]
  internal class JsonListItem : JsonIdentityObject
  {
    private String displayName;
    /// <summary>
    /// Renaming any [DataMember] property changes the JSON key it binds to, so property names must
    /// match the payload exactly; removing a setter stops the serializer from filling the property.
    /// </summary>
    [DataMember]
    public String DisplayName
    {
      get
      {
        return displayName;
      }
      set
      {
        displayName = value;
      }
    }
    private bool hasUniqueRoleAssignments;
    [DataMember]
    public bool HasUniqueRoleAssignments
    {
      get
      {
        return hasUniqueRoleAssignments;
      }
      set
      {
        hasUniqueRoleAssignments = value;
      }
    }
    private int id;
    [DataMember]
    public int Id
    {
      get
      {
        return id;
      }
      set
      {
        id = value;
      }
    }
    /// <summary>
    /// Null when the payload has no RoleAssignments key, so code reading it must check before
    /// iterating.
    /// </summary>
    private JsonCollection<JsonRoleAssignment> roleAssignments;
    [DataMember]
    public JsonCollection<JsonRoleAssignment> RoleAssignments
    {
      get
      {
        return roleAssignments;
      }
      set
      {
        roleAssignments = value;
      }
    }
    private String fileRef;
    [DataMember]
    public String FileRef
    {
      get
      {
        return fileRef;
      }
      set
      {
        fileRef = value;
      }
    }
    private String fileDirRef;
    [DataMember]
    public String FileDirRef
    {
      get
      {
        return fileDirRef;
      }
      set
      {
        fileDirRef = value;
      }
    }
    private String uniqueId;
    [DataMember]
    public String UniqueId
    {
      get
      {
        return uniqueId;
      }
      set
      {
        uniqueId = value;
      }
    }
    private JsonContentType contentType;
    [DataMember]
    public JsonContentType ContentType
    {
      get
      {
        return contentType;
      }
      set
      {
        contentType = value;
      }
    }
    private JsonFieldValuesAsText fieldValuesAsText;
    /// <summary>
    /// IsRequired = false lets a payload without this key deserialize, leaving the property null.
    /// </summary>
    [DataMember(IsRequired = false)]
    public JsonFieldValuesAsText FieldValuesAsText
    {
      get
      {
        return fieldValuesAsText;
      }
      set
      {
        fieldValuesAsText = value;
      }
    }
  }
}

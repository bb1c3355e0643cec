/*
 * Wraps an object type name; the parameterless constructor sets it to an empty string rather than
 * null.
 */
using System;
using System.Data.SqlClient;

namespace Ellavan.Common.StateInTimeUpload
{
    public class ConfRepObjectType : IConfRepObjectType
    {
        public ConfRepObjectType(string sObjectTypeName)
        {
            this.ObjectTypeName = sObjectTypeName;
        }
        public ConfRepObjectType()
        {
            this.ObjectTypeName = String.Empty;
        }
        public string ObjectTypeName { get; set; }
    }
}

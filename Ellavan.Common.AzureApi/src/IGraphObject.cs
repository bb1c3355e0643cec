/*
 * Base for Graph objects: a relative path, a settable object id and reflection access to data
 * member properties.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Ellavan.Common.AzureApi
{
    public interface IGraphObject
    {
        string RelativePath { get; }
        string ObjectId { get; set; }
        IList<PropertyInfo> GetDataMemberProperties();
        IDictionary<string, string> GetDataMemberPropertyValues();
    }
}

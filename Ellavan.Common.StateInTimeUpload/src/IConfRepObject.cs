/*
 * A captured object: besides the shared identity fields it carries a numeric id, its session and
 * item, and lists of plain values, principal-reference values and meta-information values. The
 * lists are get-only, so callers add to them rather than replace them.
 */
using System.Collections.Generic;

namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepObject : IConfRepObjectInfo
    {
        long ObjectId { get; set; }
        IConfRepSession Session { get; set; }
        IConfRepItem Item { get; set; }
        IList<IConfRepPropertyValue> PropertyValues { get; }
        IList<IConfRepReferencedPropertyValue> ReferencedPropertyValues { get; }
        IList<IConfRepPropertyValue> MetaInformation { get; }
    }
}

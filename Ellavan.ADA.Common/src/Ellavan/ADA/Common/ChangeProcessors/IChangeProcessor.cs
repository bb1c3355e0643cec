/*
 * Contract that takes one change and returns a processed change.
 */
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public interface IChangeProcessor
    {
        IChange ProcessChange(IChange change);
    }
}

/*
 * Pairs a dataset writer for events of type TEvent with a keyed event cache over the same event
 * type.
 */
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Core.Audit
{
    public interface ISharePointEventWriter<TEvent, TCustomEvent>
    {
        IDataSetWriter<TEvent> EventWriter { get; }
        IKeyedEventCacheManager<string, TEvent, TCustomEvent> Cache { get; }
    }
}

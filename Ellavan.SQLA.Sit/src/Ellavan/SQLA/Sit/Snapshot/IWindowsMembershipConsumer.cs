/*
 * Receives principals and relations through two Put overloads, plus a Complete call.
 */
using Ellavan.SQLA.Sit.ObjectModel;

namespace Ellavan.SQLA.Sit.Snapshot
{
    public interface IWindowsMembershipConsumer
    {
        void Put(WsPrincipal principal);
        void Put(WsRelation relation);
        void Complete();
    }
}

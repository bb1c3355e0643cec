/*
 * Factory contract that hands out an accessor for items of type T.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Verification;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    interface ISynchronousPocketFactory<T>
    {
        ISynchronousPocketAccessor<T> GetSynchronousPocketAccessor();
    }
}

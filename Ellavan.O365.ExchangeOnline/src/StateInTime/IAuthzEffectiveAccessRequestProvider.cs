/*
 * Contract for building an effective access request for an object class.
 */
using Ellavan.Common.EffectiveAccess;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    public interface IAuthzEffectiveAccessRequestProvider
    {
        EffectiveAccessRequest CreateRequest(string objectClass);
    }
}

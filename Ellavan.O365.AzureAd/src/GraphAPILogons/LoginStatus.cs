/*
 * Serializable sign-in outcomes; NotDefined is first, so it is the zero default.
 */
using System;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    [Serializable]
    public enum LoginStatus
    {
        NotDefined,
        Unknown,
        Success,
        Failure,
        Interrupt,
    }
}

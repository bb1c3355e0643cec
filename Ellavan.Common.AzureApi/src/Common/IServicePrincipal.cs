/*
 * Read-only service principal object; AccountEnabled is nullable, and ServicePrincipalNames holds
 * several names.
 */
using System.Collections.Generic;

namespace Ellavan.Common.AzureApi.Common
{
    public interface IServicePrincipal : IGraphObject
    {
        bool? AccountEnabled { get; }
        string AppId { get; }
        List<string> ServicePrincipalNames { get; }
        string DisplayName { get; }
        string ServicePrincipalType { get; }
    }
}

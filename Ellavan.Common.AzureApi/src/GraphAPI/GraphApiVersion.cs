using System;

namespace Ellavan.Common.AzureApi.GraphApi
{
#pragma warning disable CS0618
    /// <summary>
    /// Older version enum kept under its obsolete attribute; the Common namespace holds the current
    /// one.
    /// </summary>
    [Obsolete("Used in SPA")]
    public enum GraphApiVersion
    {
        Version16,
        VersionBeta
    }
    #pragma warning restore
}

/*
 * Try-pattern contract that reads a group policy's version by its GUID.
 */
using Ellavan.Auditing.Data;
using Ellavan.Common.Verification;
using System;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    interface IGpoVersionReader
    {
        bool TryReadPolicyVersion(Guid guid, out GroupPolicyVersion version);
    }
}

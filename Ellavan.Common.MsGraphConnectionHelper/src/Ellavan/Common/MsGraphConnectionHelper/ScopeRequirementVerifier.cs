// Written from its caller (ModernAuthMetadataFactory): the registration must hold one delegated
// permission (scope); checked as ModernAuthPermissionVerifier checks a list.
using System.Collections.Generic;
using Ellavan.Common.MicrosoftGraph.Permissions;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    public class ScopeRequirementVerifier : ModernAuthPermissionVerifier
    {
        public ScopeRequirementVerifier(Permission scope) : base(new List<Permission> { scope })
        {
        }
    }
}

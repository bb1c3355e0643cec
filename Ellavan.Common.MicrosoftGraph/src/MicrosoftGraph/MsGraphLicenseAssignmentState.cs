// Written from its caller (MsGraphUser.LicenseAssignmentStates): the element type of the user's
// licenseAssignmentStates list; no caller reads its members.
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphLicenseAssignmentState
    {
    }
}

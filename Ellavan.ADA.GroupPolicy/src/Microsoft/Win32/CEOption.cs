// The product's own type in a Microsoft namespace, written in this assembly from its caller
// (GPChangeBuilder, which loads the GPOs left out of the audit from this list): the name of the
// omit list of group policy objects, the one EllaVanListNames keeps for UserListNames.OmitObjListGp.
using Ellavan.ADA.Common.EllavanLists;

namespace Microsoft.Win32
{
    internal static class CEOption
    {
        public static string FilterGPOString
        {
            get { return EllaVanListNames.ListName[UserListNames.OmitObjListGp]; }
        }
    }
}

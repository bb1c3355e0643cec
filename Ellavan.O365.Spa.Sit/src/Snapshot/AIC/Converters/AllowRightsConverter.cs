/*
 * Encodes one Permissions value as a byte of AIC flags: read 1, write 2, delete 4, manage 8 and
 * admin 16. Each flag is added when an AicPermissionsExpert built from the rights map places the
 * permission in that category. For example, a permission classed as read and delete yields 5, and
 * all five categories together yield 31.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Sit.Snapshot.AIC.Expert;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC.Converters
{
    internal class AllowRightsConverter : IConverter<Permissions, byte>
    {
        private readonly Dictionary<AicRightsMappingSource, HashSet<Permissions>> rightsMap;

        public AllowRightsConverter(Dictionary<AicRightsMappingSource, HashSet<Permissions>> aicRightsMap)
        {
            // The map must be non-null, and it is kept as given for later Convert calls.
            rightsMap = Throw.IfNullElseReturn<Dictionary<AicRightsMappingSource, HashSet<Permissions>>>(aicRightsMap, "aicRightsMap");
        }

        public byte Convert(Permissions permission)
        {
            byte result = 0;
            // A new expert is built from the same map on every call, so each conversion sees the
            // map's current contents.
            AicPermissionsExpert permissionsExpert = new AicPermissionsExpert(rightsMap);

            if (permissionsExpert.IsAicReadPermission(permission))
            {
                result += 1;
            }

            if (permissionsExpert.IsAicWritePermission(permission))
            {
                result += 2;
            }

            if (permissionsExpert.IsAicDeletePermission(permission))
            {
                result += 4;
            }

            if (permissionsExpert.IsAicManagePermission(permission))
            {
                result += 8;
            }

            if (permissionsExpert.IsAicAdminPermission(permission))
            {
                result += 16;
            }

            return result;
        }
    }
}

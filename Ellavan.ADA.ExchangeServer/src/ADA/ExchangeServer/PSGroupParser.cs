/*
 * Maps one PowerShell group object onto a PSGroup. The scalar properties are copied as strings in
 * an object initializer, and the ManagedBy and Members arrays are then appended, in order, to the
 * lists PSGroup creates for them.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Management.Automation;
using Ellavan.Common.Powershell.Extensions;

namespace Ellavan.ADA.ExchangeServer
{
    public class PSGroupParser
    {
        public static PSGroup Parse(PSObject pso)
        {
            // ExchangeObjectId goes through the Guid constructor, so text that is not a valid GUID
            // makes Parse throw and no group is returned.
            PSGroup group = new PSGroup
            {
                Name = pso.GetAttribute("Name"),
                DisplayName = pso.GetAttribute("DisplayName"),
                DistinguishedName = pso.GetAttribute("DistinguishedName"),
                Sid = pso.GetAttribute("Sid"),
                SamAccountName = pso.GetAttribute("SamAccountName"),
                WindowsEmailAddress = pso.GetAttribute("WindowsEmailAddress"),
                Identity = pso.GetAttribute("Identity"),
                Id = pso.GetAttribute("Id"),
                ExchangeObjectId = new Guid(pso.GetAttribute("ExchangeObjectId")),
                GroupType = pso.GetAttribute("GroupType"),
                RecipientType = pso.GetAttribute("RecipientType"),
                RecipientTypeDetails = pso.GetAttribute("RecipientTypeDetails")
            };

            string[] managedByArr = pso.GetArrAttribute("ManagedBy");
            group.ManagedBy.AddRange(managedByArr);

            string[] membersArr = pso.GetArrAttribute("Members");
            group.Members.AddRange(membersArr);

            return group;
        }
    }
}

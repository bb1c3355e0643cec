/*
 * Models an Exchange role group and builds one from a PowerShell result object. PSRoleGroup is a
 * data-contract container whose constructor creates empty ManagedBy and Members lists.
 * PSRoleGroupParser.Parse reads named attributes from a PSObject into the scalar properties, then
 * appends the array attributes to those pre-created lists.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Runtime.Serialization;
using Ellavan.Common.Powershell.Extensions;

namespace Ellavan.ADA.ExchangeServer
{
    [DataContract]
    public class PSRoleGroup : PSExchangeObject
    {
        private string name;
        private string displayName;
        private string distinguishedName;
        private string samAccountName;
        private string id;
        private Guid exchangeObjectId;
        private string roleGroupType;
        /// <summary>
        /// These lists are created in the constructor so Parse can AddRange into them directly. The
        /// public setters can still replace them, including with null, and Parse would then fail on
        /// AddRange.
        /// </summary>
        private List<string> managedBy;
        private List<string> members;

        public PSRoleGroup()
        {
            managedBy = new List<string>();
            members = new List<string>();
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [DataMember]
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        [DataMember]
        public string DistinguishedName
        {
            get { return distinguishedName; }
            set { distinguishedName = value; }
        }

        [DataMember]
        public string SamAccountName
        {
            get { return samAccountName; }
            set { samAccountName = value; }
        }

        [DataMember]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        [DataMember]
        public Guid ExchangeObjectId
        {
            get { return exchangeObjectId; }
            set { exchangeObjectId = value; }
        }

        [DataMember]
        public string RoleGroupType
        {
            get { return roleGroupType; }
            set { roleGroupType = value; }
        }

        [DataMember]
        public List<string> ManagedBy
        {
            get { return managedBy; }
            set { managedBy = value; }
        }

        [DataMember]
        public List<string> Members
        {
            get { return members; }
            set { members = value; }
        }
    }

    public class PSRoleGroupParser
    {
        public static PSRoleGroup Parse(PSObject pso)
        {
            // Identity is not declared in PSRoleGroup, so it comes from the PSExchangeObject base.
            // Id is filled from the Guid attribute and kept as text, while ExchangeObjectId must
            // parse. A null or malformed ExchangeObjectId makes new Guid throw, and the exception
            // leaves Parse with no role group returned.
            PSRoleGroup roleGroup = new PSRoleGroup
            {
                Name = pso.GetAttribute("Name"),
                DisplayName = pso.GetAttribute("DisplayName"),
                DistinguishedName = pso.GetAttribute("DistinguishedName"),
                SamAccountName = pso.GetAttribute("SamAccountName"),
                Identity = pso.GetAttribute("Identity"),
                Id = pso.GetAttribute("Guid"),
                ExchangeObjectId = new Guid(pso.GetAttribute("ExchangeObjectId")),
                RoleGroupType = pso.GetAttribute("RoleGroupType")
            };

            // Appends to the lists the constructor created rather than replacing them. AddRange
            // throws on a null collection, so this step depends on GetArrAttribute returning a
            // sequence even when the attribute is absent.
            var managedBy = pso.GetArrAttribute("ManagedBy");
            roleGroup.ManagedBy.AddRange(managedBy);

            var members = pso.GetArrAttribute("Members");
            roleGroup.Members.AddRange(members);

            return roleGroup;
        }
    }
}

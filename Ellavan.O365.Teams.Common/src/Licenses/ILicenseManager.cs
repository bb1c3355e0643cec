/*
 * Declares one call that returns a License, leaving how it is obtained to implementations.
 */
using Ellavan.AuditCore.ConfigServer.DevMod;
using Ellavan.AuditCore.ConfigServer.Sources.System;
using System.Xml.Serialization;


namespace Ellavan.O365.Teams.Common.Licenses
{
    public interface ILicenseManager
    {
        License GetLicense();
    }
}

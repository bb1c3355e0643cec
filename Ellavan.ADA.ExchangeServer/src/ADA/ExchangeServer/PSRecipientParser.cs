/*
 * Builds a PSRecipient from a PowerShell result object. Plain attributes are copied first,
 * including Identity, which the later step needs. If the object carries a SerializationData byte
 * array, it is deserialized and walked once with two runtime environments: one built from the
 * Identity that yields the security principal for Sid, and an ObjectLocator whose result supplies
 * IsDirSynced. Errors in that step are only traced, so the recipient is still returned with
 * whatever was set before the failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.Powershell.Extensions;
using Ellavan.Common.Services.Serialization.Deserialized;

namespace Ellavan.ADA.ExchangeServer
{
  public class PSRecipientParser
  {
    public static PSRecipient Parse(PSObject pso)
    {
      PSRecipient data = new PSRecipient();
      data.Name = pso.GetAttribute("Name");
      data.DisplayName = pso.GetAttribute("DisplayName");
      data.DistinguishedName = pso.GetAttribute("DistinguishedName");
      data.SamAccountName = pso.GetAttribute("SamAccountName");
      data.PrimarySmtpAddress = pso.GetAttribute("PrimarySmtpAddress");
      // Identity has to be set before the deserialization step, because that step builds its
      // IdentityEnvironment from data.Identity.
      data.Identity = pso.GetAttribute("Identity");
      data.Id = pso.GetAttribute("Id");
      // new Guid throws on a null or malformed ExchangeObjectId, and this line sits outside the try,
      // so such a recipient fails the whole Parse call. An empty ExternalDirectoryObjectId stays empty.
      data.ExchangeObjectId = new Guid(pso.GetAttribute("ExchangeObjectId"));
      string externalDirectoryObjectId = pso.GetAttribute("ExternalDirectoryObjectId");
      // A non-empty value that is not a valid GUID makes new Guid throw a FormatException out of
      // Parse.
      data.ExternalDirectoryObjectId = string.IsNullOrEmpty(externalDirectoryObjectId) ? Guid.Empty : new Guid(externalDirectoryObjectId);
      data.RecipientType = pso.GetAttribute("RecipientType");
      data.RecipientTypeDetails = pso.GetAttribute("RecipientTypeDetails");
      // Without SerializationData, Sid stays null and IsDirSynced stays false, so
      // SecurityIdentifier later returns null.
      byte[] buffer = pso.GetAttribute<byte[]>("SerializationData");
      if (buffer != null)
      {
        using (MemoryStream input = new MemoryStream(buffer))
        {
          BinaryDeserializer bs = new BinaryDeserializer();
          try
          {
            DeserializedInstance deserializedInstance = bs.Deserialize((Stream) input);
            IdentityEnvironment identityEnvironment = new IdentityEnvironment(data.Identity);
            ObjectLocator locator = new ObjectLocator("eu-stat-api-management");
            // One traversal feeds both environments; each one's result is read only after this
            // call returns.
            new DeserializedInstanceTraversal().Traverse(deserializedInstance, (System.Collections.Generic.IEnumerable<RuntimeEnvironment>) new System.Collections.Generic.List<RuntimeEnvironment>()
            {
              (RuntimeEnvironment) identityEnvironment,
              (RuntimeEnvironment) locator
            });
            SecurityPrincipal securityPrincipal = identityEnvironment.GetSecurityPrincipal();
            // Sid is assigned before IsDirSynced is read, so a failure in the later step still
            // keeps the Sid.
            if (securityPrincipal != null && securityPrincipal.Sid != (System.Security.Principal.SecurityIdentifier) null)
              data.Sid = securityPrincipal.Sid.Value;
            DeserializedPrimitive deserializedPrimitive = ((object) locator.GetResult()) as DeserializedPrimitive;
            bool result;
            // The value is compared as text, so bool.TryParse accepts "True" or "true" in any
            // case. Any other text, or a result that is not a DeserializedPrimitive, leaves
            // IsDirSynced false. A null Value throws here and goes to the catch.
            if (deserializedPrimitive != null && bool.TryParse(((object) deserializedPrimitive.Value).ToString(), out result))
              data.IsDirSynced = result;
          }
          catch (Exception ex)
          {
            // Any exception from deserializing, traversing or reading results is logged as a
            // warning and then swallowed.
            Trace.TraceWarning("Failed to parse ExchangeRights retrieved from AttributeDataDelta", new object[1]
            {
              (object) ex
            });
          }
        }
      }
      return data;
    }
  }
}

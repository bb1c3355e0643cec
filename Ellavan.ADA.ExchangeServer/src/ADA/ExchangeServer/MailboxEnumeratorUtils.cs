/*
 * Turns Exchange Get-Mailbox results, delivered as PowerShell objects, into PSMailbox records.
 * GetSpecificMailbox runs the command for one identity and passes each returned object through
 * ToMailbox. ToMailbox copies the plain properties and, when binary SerializationData is present,
 * deserializes it and walks the result to recover the mailbox SID, send-on-behalf principals and
 * the Exchange security descriptor as SDDL. IsSupportedMailboxType checks a mailbox type against
 * the factory's supported list through a case-insensitive set kept in a static field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Powershell.Extensions;
using Ellavan.Common.Powershell;
using System.Management.Automation;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.Powershell.Extensions;
using Ellavan.Common.Services.Serialization.Deserialized;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Ellavan.ADA.ExchangeServer
{
    public class MailboxEnumeratorUtils
    {
        /// <summary>
        /// Lowercased copy of MailboxEnumeratorFactory.SupportedMailboxTypes, built on the first
        /// IsSupportedMailboxType call and reused after that.
        /// </summary>
        private static HashSet<string> supportedMailboxTypesSet;

        /// <summary>
        /// A malformed ExchangeObjectId makes the Guid constructor throw, which fails
        /// the whole mailbox; a malformed ExternalDirectoryObjectId does the same.
        /// </summary>
        internal static PSMailbox ToMailbox(PSObject PSObj)
        {
            PSMailbox mbx = new PSMailbox();
            mbx.Guid = PSObj.GetAttribute<Guid>("Guid");
            mbx.ArchiveGuid = PSObj.GetAttribute<Guid>("ArchiveGuid");
            string textGuid = PSObj.GetAttribute("ExternalDirectoryObjectId");
            if (!string.IsNullOrEmpty(textGuid))
            {
                mbx.ExternalDirectoryObjectId = new Guid(textGuid);
            }
            string ExchangeGuid = PSObj.GetAttribute("ExchangeObjectId");
            if (!string.IsNullOrEmpty(ExchangeGuid))
            {
                mbx.ExchangeObjectId = new Guid(ExchangeGuid);
            }
            mbx.Identity = PSObj.GetAttribute("Identity");
            mbx.DisplayName = PSObj.GetAttribute("DisplayName");
            mbx.PrimarySmtpAddress = PSObj.GetAttribute("PrimarySmtpAddress");

            // When PrimarySmtpAddress is empty, WindowsEmailAddress is used in its place; the same
            // attribute also fills OwnerUPN below.
            if (string.IsNullOrEmpty(mbx.PrimarySmtpAddress))
            {
                mbx.PrimarySmtpAddress = PSObj.GetAttribute("WindowsEmailAddress");
                Trace.TraceInformation("Exchange 2010: process policies for AE and DR. Use EmailAddress as PrimarySmtpAddress.");
            }
            mbx.AuditEnabled = PSObj.GetAttribute<bool>("AuditEnabled");
            mbx.Name = PSObj.GetAttribute<string>("Name");
            mbx.DistinguishedName = PSObj.GetAttribute<string>("DistinguishedName");
            mbx.AuditDelegate = PSObj.GetArrAttribute("AuditDelegate");
            mbx.AuditAdmin = PSObj.GetArrAttribute("AuditAdmin");
            mbx.Type = PSObj.GetAttribute<string>("RecipientTypeDetails");
            mbx.OwnerUPN = PSObj.GetAttribute("WindowsEmailAddress");
            mbx.IsDirSynced = PSObj.GetAttribute<bool>("IsDirSynced");
            var serializationData = PSObj.GetAttribute<byte[]>("SerializationData");
            // The raw bytes are kept as Base64 whatever the parse outcome, and a parse failure is
            // only logged, so Sid, SendOnBehalfPrincipals and the SDDL stay unset while the rest
            // of the mailbox is still returned.
            if (serializationData != null)
            {
                mbx.SerializationData = Convert.ToBase64String(serializationData);
                try
                {
                    ParseSerializationData(PSObj, mbx);
                }
                catch(Exception)
                {
                    Trace.TraceWarning("Failed parsing serialization data for mailbox - {0}. Possibly a cloud mailbox, mailbox SID won't be collected.", mbx.Name);
                }
            }
            mbx.AuditLogAgeLimit = GetAuditLogAgeLimitAttribute(PSObj);
            return mbx;
        }

        public static IEnumerable<PSMailbox> GetSpecificMailbox(IPowershellConnection connection, string identity, bool onlySupportedMbxType)
        {
            try
            {
                var list = new List<PSMailbox>();
                // Select is lazy, so AddRange must run inside the using block: it enumerates the
                // results and converts each one through ToMailbox before the command is disposed.
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "Get-Mailbox";
                    cmd.Parameters.Add(new PowershellCommandParameter("Identity", identity));
                    // With the filter on, RecipientTypeDetails limits Get-Mailbox to the supported
                    // types, so a mailbox of another type is not returned.
                    if (onlySupportedMbxType)
                    {
                        cmd.Parameters.Add(new PowershellCommandParameter("RecipientTypeDetails", MailboxEnumeratorFactory.SupportedMailboxTypes));
                    }
                    list.AddRange(cmd.Execute().Select(ToMailbox));
                }
                return list;
            }
            catch (Exception ex)
            {
                // The full exception is logged and then rethrown unchanged, so callers still see
                // the original error.
                Trace.TraceError("Get-Mailbox failed. Error: " + ex.ToString());
                throw;
            }
        }

        public static bool IsSupportedMailboxType(PSMailbox mbx)
        {
            if(supportedMailboxTypesSet == null)
            {
                supportedMailboxTypesSet = new HashSet<string>();
                MailboxEnumeratorFactory.SupportedMailboxTypes.ToList().ForEach(x => supportedMailboxTypesSet.Add(x.ToLower()));
            }
            // Both sides are lowercased, so the match ignores case: a Type of "SharedMailbox"
            // matches a supported entry written "sharedmailbox".
            return supportedMailboxTypesSet.Contains(mbx.Type.ToLower());
        }

        private static void ParseSerializationData(PSObject PSObj, PSMailbox mbx)
        {
            var root = DeserializeSerializationData(PSObj);

            // Positions in this list are fixed and read back below: index 0 resolves the mailbox's
            // own identity, index 1 collects the security descriptor, and each later index
            // resolves one send-on-behalf identity, so any new environment must be appended after
            // these.
            var objEnv = new List<RuntimeEnvironment>(){
                new IdentityEnvironment(mbx.Identity),
                new SecurityDescriptorEnvironment()
            };
            foreach (string sendOnBehalfIdentiy in GetSendOnBehalfIdentities(PSObj))
            {
                objEnv.Add(new IdentityEnvironment(sendOnBehalfIdentiy, "SendOnBehalf"));
            }
            var walker = new DeserializedInstanceTraversal();
            // The traversal walks the deserialized object with all environments at once; the
            // results are then read from the environments, not from a return value.
            walker.Traverse(root, objEnv);

            //Mailbox SID parsing
            SecurityPrincipal principal = ((IdentityEnvironment)objEnv.First()).GetSecurityPrincipal();
            if (principal != null && principal.Sid != null)
            {
                mbx.Sid = principal.Sid.Value;
            }

            // Starts at 2 to skip the mailbox identity and security descriptor entries; each
            // send-on-behalf principal is added as returned, even when it is null.
            for (int i = 2; i < objEnv.Count; ++i)
            {
                mbx.SendOnBehalfPrincipals.Add(((IdentityEnvironment)objEnv[i]).GetSecurityPrincipal());
            }
            // The descriptor conversion has its own catch, so a failure here is logged at
            // information level and leaves the SID and send-on-behalf results already set.
            try
            {
                RawSecurityDescriptor sd = ((SecurityDescriptorEnvironment)objEnv[1]).GetRawSecurityDescriptor();
                if (sd != null)
                {
                    mbx.ExchangeSecurityDescriptorSddl = sd.GetSddlForm(AccessControlSections.All);
                }
            }
            catch (Exception ex)
            { Trace.TraceInformation(ex.ToString()); }            
        }

        //Mailbox Audit Logs property parsing
        public static int GetAuditLogAgeLimitAttribute(PSObject psObj)
        {
            // Stays 0 when the property is missing, has no '.', starts with '.', or has a prefix
            // that is not an integer.
            int intValue = 0;
            PSPropertyInfo pi = psObj.Properties["AuditLogAgeLimit"];
            if (pi == null)
            {
                return intValue;
            }
            string ageLimitText = pi.Value.ToString();
            // Only the text before the first '.' is parsed: "90.00:00:00" gives index 2, substring
            // "90" and result 90, while "23:00:00" has no '.' and yields 0.
            var index = ageLimitText.IndexOf('.');
            if (index > 0)
            {
                if (!int.TryParse(ageLimitText.Substring(0, index), out intValue))
                {
                    intValue = 0;
                }
            }
            return intValue;
        }

        private static DeserializedInstance DeserializeSerializationData(PSObject psObj)
        {
            // Reads SerializationData from the PowerShell object again instead of taking the bytes
            // ToMailbox already fetched.
            using (var stream = new MemoryStream(psObj.GetAttribute<byte[]>("SerializationData")))
            {
                var deserializer = new BinaryDeserializer();
                return deserializer.Deserialize(stream);
            }
        }

        private static List<string> GetSendOnBehalfIdentities(PSObject psObj)
        {
            var result = new List<string>();
            PSPropertyInfo pi = psObj.Properties["GrantSendOnBehalfTo"];
            if (pi == null)
            {
                return result;
            }
            PSObject psObjArray = pi.Value as PSObject;
            if (psObjArray == null)
            {
                return result;
            }
            // Only a PSObject wrapping an ArrayList is read; any other shape gives an empty list,
            // and each item contributes its ToString text as an identity.
            ArrayList arrayList = psObjArray.BaseObject as ArrayList;
            if (arrayList != null)
            {
                foreach (var item in arrayList)
                {
                    result.Add(item.ToString());
                }
            }
            return result;
        }
    }
}

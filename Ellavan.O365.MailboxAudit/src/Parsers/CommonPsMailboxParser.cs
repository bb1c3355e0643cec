/*
 * Builds a PSMailbox from a PowerShell mailbox object. It first copies plain attributes, then
 * requires a non-blank ExchangeObjectId and falls back to the owner's WindowsLiveID when there is
 * no primary SMTP address. It then resolves the mailbox SID through the object principal provider
 * and the send-on-behalf principals through the group provider. Finally it stores the SDDL of the
 * descriptor built for the mailbox identity. Identity is set in the initializer before any of
 * these lookups, because every provider and creator call keys on mailbox.Identity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Common.Powershell.Extensions;
using Ellavan.O365.MailboxAudit.Sid;
using Ellavan.O365.MailboxAudit.SecurityDescriptor;
using System.Management.Automation;
using Ellavan.ADA.ExchangeServer;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.O365.MailboxAuditLog;

namespace Ellavan.O365.MailboxAudit.Parsers
{
	public class CommonPsMailboxParser : IPsMailboxParser
	{
		public CommonPsMailboxParser(
			IIdentitySecurityDescriptorCreator descriptorCreator,
			ISecurityPrincipalProvider objectSecurityPrincipalProvider,
			ISecurityPrincipalProvider groupSecurityPrincipalProvider)
		{
			this.descriptorCreator = descriptorCreator;
			this.objectSecurityPrincipalProvider = objectSecurityPrincipalProvider;
			this.groupSecurityPrincipalProvider = groupSecurityPrincipalProvider;
		}
		public PSMailbox Parse(PSObject psObject) 
		{ 
		  var mailbox = new PSMailbox
    	{
    		Guid = psObject.GetAttribute<Guid>("Guid"),
			ArchiveGuid = psObject.GetAttribute<Guid>("ArchiveGuid"),
			AuditEnabled = psObject.GetAttribute<bool>("AuditEnabled"),
			Name = psObject.GetAttribute<string>("Name"),
			DistinguishedName = psObject.GetAttribute<string>("DistinguishedName"),
			AuditDelegate = psObject.GetArrAttribute("AuditDelegate"),
			AuditAdmin = psObject.GetArrAttribute("AuditAdmin"),
			Type = psObject.GetAttribute<string>("RecipientTypeDetails"),
			OwnerUPN = psObject.GetAttribute("WindowsLiveID"),
			IsDirSynced = psObject.GetAttribute<bool>("IsDirSynced"),
			Identity = psObject.GetAttribute("Identity"),
			DisplayName = psObject.GetAttribute("DisplayName"),
    		SendOnBehalfPrincipals = new List<SecurityPrincipal>(),
    		AuditLogAgeLimit = MailboxEnumeratorUtils.GetAuditLogAgeLimitAttribute(psObject)
		};

		// A missing or blank id aborts the whole parse with ParsingArgumentException; non-blank
		// text that is not a GUID makes the Guid constructor throw FormatException instead.
		var exchangeObjectIdString = psObject.GetAttribute("ExchangeObjectId");
		if (!string.IsNullOrWhiteSpace(exchangeObjectIdString))
		{
			mailbox.ExchangeObjectId = new Guid(exchangeObjectIdString);
		}
		else
		{
			throw new ParsingArgumentException("Exchange object id string is WhiteSpace.", "ExchangeObjectId");
		}

		// Unlike ExchangeObjectId, this id is optional: when it is blank, the property is left at
		// its default value and parsing continues.
		var externalObjectDirectoryIDstring = psObject.GetAttribute("ExternalDirectoryObjectId");
		if (!string.IsNullOrWhiteSpace(externalObjectDirectoryIDstring))
		{
			mailbox.ExternalDirectoryObjectId = new Guid(externalObjectDirectoryIDstring);
		}
		
		// The fallback reads WindowsLiveID again, the same attribute already stored as OwnerUPN,
		// so both fields end up holding the same value.
		var primarySmtpAddress = psObject.GetAttribute("PrimarySmtpAddress");
		if (!string.IsNullOrWhiteSpace(primarySmtpAddress))
		{
			mailbox.PrimarySmtpAddress = primarySmtpAddress;
		}
		else
		{
			// no primary SMTP address, so we will use SMTP address of owner
			mailbox.PrimarySmtpAddress = psObject.GetAttribute("WindowsLiveID");
			Trace.TraceInformation("Primary SMTP address of resource mailbox is empty, it will be set from the related SMTP address of owner "
					+ mailbox.PrimarySmtpAddress
				);
		}
		
		// If the lookup fails, Sid keeps its default value and no error is raised.
		if (objectSecurityPrincipalProvider.TryGetPrincipal(mailbox.Identity, out var securityPrincipal))
		{
			mailbox.Sid = securityPrincipal.Sid;
		}
			

		// Principals are read only when the property value is a PSObject wrapping an ArrayList;
		// any other shape leaves SendOnBehalfPrincipals as the empty list created above.
		var grantSendOnBehalfTo = psObject.Properties["GrantSendOnBehalfTo"];
		if (grantSendOnBehalfTo?.Value is PSObject semiArray
			&& semiArray.BaseObject is ArrayList principalIdentities)
		{
			foreach (var principalIdentity in principalIdentities)
			{
				// Each entry is looked up by its ToString() text, and entries the group provider
				// cannot resolve are skipped. The out variable from the SID lookup is reused here.
				if (groupSecurityPrincipalProvider.TryGetPrincipal(principalIdentity.ToString(), out securityPrincipal))
				{
					// Fields are remapped: Guid comes from ExchangeObjectId, ObjectType from
					// ObjectCategory, and Sid from SecurityIdentifier.
					var principal = new SecurityPrincipal
					{
						DistinguishedName = securityPrincipal.DistinguishedName,
						Guid = securityPrincipal.ExchangeObjectId,
						Name = securityPrincipal.Name,
						ObjectType = securityPrincipal.ObjectCategory,
						Sid = securityPrincipal.SecurityIdentifier
					};
					mailbox.SendOnBehalfPrincipals.Add(principal);
				}
			}
		}

		// All sections are serialized, so the stored SDDL covers owner, group, DACL and SACL as
		// the creator built them.
		var descriptor = descriptorCreator.Create(mailbox.Identity);
		mailbox.ExchangeSecurityDescriptorSddl = descriptor.GetSddlForm(System.Security.AccessControl.AccessControlSections.All);

		return mailbox;
		}
		private readonly IIdentitySecurityDescriptorCreator descriptorCreator;
		private readonly ISecurityPrincipalProvider objectSecurityPrincipalProvider;
		private readonly ISecurityPrincipalProvider groupSecurityPrincipalProvider;
	}
}

/*
 * Checks whether the SACL of the domain or configuration partition already holds the audit entries
 * that a requested configuration asks for. The configuration is turned into an access control
 * list, and its first system ACE supplies the principal SID, which is translated to a DOMAIN\User
 * name when possible. The SACL is read in SDDL form from the naming context the list targets.
 * Matching audit ACEs for that SID are merged into one. That ACE and the requested configuration
 * are converted into a pair and diffed, and a node of missing ACEs is returned, or null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

using Ellavan.ADA.Common.Audit;
using Ellavan.AuditCore;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services;

namespace Ellavan.ADA.PreflightAudit.Handler
{
	public class GetSaclCommandHandler : CommandHandler
	{
		protected override DataResponse CreateResponseCore(Command command, System.Threading.CancellationToken cancellationToken)
		{
			Trace.TraceInformation("A SACL preflight request arrived.");

			System.Net.NetworkCredential credential = null;

			{
				System.Net.NetworkCredential commandParamCredential = CredentialManager.GetCredential(command.Parameters.First(p => p.Name.EqualsOrdinalIgnoreCase("CredentialUsername")).Value as IACNode);
				if (commandParamCredential != null)
				{
					credential = commandParamCredential;
				}
			}

			string domainName = command.Parameters.First(p => p.Name.EqualsOrdinalIgnoreCase("DomainName")).Value.ToString();

			AuditConfiguration auditConfiguration = AuditConfigurationConverter.Convert(command.Parameters.First(p => p.Name.EqualsOrdinalIgnoreCase("Configuration")).Value as IACNode);
			var acl = AccessControlListConverter.Convert(auditConfiguration);

			// Only the first system ACE's principal is used throughout; it must parse as a SID
			// string for the constructor below.
			string principal = acl.SystemAce.First().Principal;

			var principalId = new SecurityIdentifier(acl.SystemAce.First().Principal);

			var translator = new IdentityTranslator(domainName, credential);

			// Resolve to DOMAIN\\User
			try
			{
				// On failure principal keeps the SID string, and the method continues after
				// logging a warning.
				principal = translator.TranslateNtAccount(principalId);
			}

			catch (Exception exception)
			{ System.Diagnostics.Trace.TraceWarning($"Cannot get NTAccount from principal {principal} Aces: {exception}"); }

			string sddlForm = null;


			// Any other naming context leaves sddlForm null, which leads to the ErrorReadSacl
			// exception below.
			if (acl.NamingContext == NamingContext.Domain)
			{
				Trace.TraceInformation("GetSacl on domain.");
				sddlForm = AD_Audit_Functions.GetDomainSacl(domainName, credential);
			}
			else if (acl.NamingContext == NamingContext.Configuration)
			{
				Trace.TraceInformation("GetSacl on configuration.");
				sddlForm = AD_Audit_Functions.GetConfigurationSacl(domainName, credential);
			}

			KnownAce aclKnownAce = null;

			if (sddlForm != null)
			{
				ActiveDirectorySecurity ads = new ActiveDirectorySecurity();
				// ads holds only the audit section, so that FindCorrespondingAuditRule can map a
				// raw ACE back to an audit rule.
				ads.SetSecurityDescriptorSddlForm(sddlForm, AccessControlSections.Audit);

				foreach (var systemAce in acl.SystemAce)
				{
					// The SDDL is parsed again for each requested ACE, and each pass walks the
					// whole SACL.
					var rsd = new RawSecurityDescriptor(sddlForm);

					var aceEnumerator = rsd.SystemAcl.GetEnumerator();
					while (aceEnumerator.MoveNext())
					{
						KnownAce knownAce = (KnownAce)aceEnumerator.Current;

						if (knownAce.AceType != AceType.SystemAudit)
							continue;
						//Correct user/SID?
						if (!principalId.Equals(knownAce.SecurityIdentifier))
							continue;

						//we also apply failed operations with granted ones
						if (((systemAce.AuditFlags & knownAce.AuditFlags) == 0))
							continue;

						//Correct rule?
						ActiveDirectoryAuditRule rule = ActiveDirectoryAudit.FindCorrespondingAuditRule(ads, knownAce);
						// By now an ACE is an audit ACE for the same SID that shares at least one
						// audit flag: a requested Success against Success|Failure passes, because
						// the AND is non-zero.
						if (rule == null)
							continue;
						if (rule.InheritanceType != systemAce.InheritanceType)
							continue;
						else
						{
							// The first match becomes the result, and aclKnownAce stays null when
							// nothing matches.
							if (aclKnownAce == null)
							{
								aclKnownAce = knownAce;
							}
							else//combine if we find several
							{
								// Later matches OR their masks into the first ACE object itself,
								// so masks 0x10 and 0x20 give 0x30.
								aclKnownAce.AccessMask |= knownAce.AccessMask;
							}
						}
					}
				}
			}
			else
			{
				throw new AuditConfigurationException(Properties.Resources.ErrorReadSacl);
			}

			// Builds the pair that is diffed below from the principal name, SID, merged ACE
			// (possibly null) and requested configuration.
			Tuple<AuditConfiguration, AuditConfiguration> auditConfigurationTuple = AccessControlListConverter.Convert(principal, principalId, aclKnownAce, auditConfiguration);


			// AppliesTo and InheritanceType are written as attributes in the output node.
			MappingSchema mapping = new MappingSchema();
			mapping.Rules.Add(new Rule() { Name = "AppliesTo", Syntax = SchemaSyntax.Attribute });
			mapping.Rules.Add(new Rule() { Name = "InheritanceType", Syntax = SchemaSyntax.Attribute });

			// These four names are skipped by Diff, and their count is reused as the threshold
			// below.
			List<string> excludePropertyNames = new List<string>()
			{
				"AppliesTo", "InheritanceType", "ActiveDirectoryRights", "WriteAccess"
			};

			AuditConfigurationComparer.Diff(auditConfigurationTuple.Item1, auditConfigurationTuple.Item2, excludePropertyNames);

			IACNode missingACEsNode = null;

			{
				// A node is built only if the first entry holds more settings than the four
				// excluded names: 4 settings give null, 5 give a node.
				if (auditConfigurationTuple.Item1.Entries.First().Settings.Count > excludePropertyNames.Count)
				{
					missingACEsNode = ACNodeFactory.CreateNode(MappingSchema.DefaultName);

					AuditConfigurationConverter.Convert(missingACEsNode, auditConfigurationTuple.Item1, auditConfigurationTuple.Item2, mapping);
				}
			}
			return new DataResponse(missingACEsNode);

		}

	}
}

/*
 * Wraps a SnapshotToDB processor so each exported directory object is paired with its raw security
 * descriptor and, for descriptors not seen before, an effective-access security value built from
 * it. The constructor picks SDDL parsers that resolve SID aliases against the forest root domain
 * SID or, for child domains, against the null SID. The processed set lives for the whole instance,
 * so results depend on the order of GetADObject calls. Dispose releases the access manager.
 */
using System;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.StateInTimeUpload;
using System.Security.Principal;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Security;

namespace Ellavan.ADA.Common.DBReporting
{
	public class PermissionSnapshotToDB : ISnapshotToDbProcessor, IDisposable
	{
		private SnapshotToDB snapshotToDB;
		private EffectiveAccessManager accessManager;
		/// <summary>
		/// A security value is computed only when Add succeeds, so later objects with an equal
		/// descriptor get an empty security value.
		/// </summary>
		private StrongTypedSecurityDescriptorHashSet processed = new StrongTypedSecurityDescriptorHashSet();
		private static readonly SecurityIdentifier nullSid = new SecurityIdentifier(WellKnownSidType.NullSid, null);
		private SddlParser parser;
		private SddlParser configurationParser;

		public PermissionSnapshotToDB(SnapshotToDB processor, EffectiveAccessManager accessManager, DomainSnapshot snapshot)
		{
			this.snapshotToDB = processor;
			this.accessManager = accessManager;

			if (snapshot.DomainInfo.IsForestRootDomain)
			{
				this.parser = new SddlParser(new RootDomainSidAliasResolver(snapshot.DomainInfo.Sid));
				// In the forest root domain, configuration objects share the same parser.
				this.configurationParser = this.parser;
			}
			else
			{
				this.parser = new SddlParser(new ChildDomainSidAliasResolver(nullSid));
				this.configurationParser = new SddlParser(new ChildDomainSidAliasResolver(nullSid));
			}
		}

		public IConfRepObject GetADObject(ADObject adO)
		{
			IConfRepSecurityValue repValue = null;
			IConfRepObject snapshotObject = snapshotToDB.GetADObject(adO);

			// Objects the underlying processor returns null for are dropped here too.
			if (snapshotObject == null)
			{
				return null;
			}

			if (!String.IsNullOrEmpty(adO.GetSD()))
			{
				StrongTypedSecurityDescriptor securityDescriptor = new StrongTypedSecurityDescriptor(adO.GetSD(), adO.m_strObjectType);

				if (this.processed.Add(securityDescriptor))
				{
					if (adO.m_arrProps.ContainsKey("distinguishedName"))
					{
						string sd;

						// Objects in the configuration partition use the separate configuration
						// parser.
						if (DistinguishedNameParser.IsConfigurationObject(((ADProp)(adO.m_arrProps["distinguishedName"])).m_value))
						{
							sd = this.configurationParser.ReplaceSidStrings(adO.GetSD());
						}
						else
						{
							sd = this.parser.ReplaceSidStrings(adO.GetSD());
						}
						repValue = this.accessManager.BuildSecurityValue(adO.m_strObjectType, sd);
					}
				}
			}

			// When no value was built (empty descriptor, repeated descriptor or no
			// distinguishedName), an empty ConfRepSecurityValue is used, and the raw descriptor
			// string is attached either way.
			return new ConfRepSecurityObject(snapshotObject, repValue ?? new ConfRepSecurityValue(), adO.GetSD());
		}

		public void Dispose()
		{
			if (this.accessManager != null)
			{
				this.accessManager.Dispose();
			}

			return;
		}
	}
}

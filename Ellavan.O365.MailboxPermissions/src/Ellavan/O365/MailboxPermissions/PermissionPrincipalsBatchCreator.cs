/*
 * Turns a batch of mailboxes into the principals whose permissions must be resolved. CreateBatch
 * gathers three sets: send-on-behalf principals keyed by SID, mailbox identities for send-as, and
 * each owner and access-entry SID found in the mailboxes' SDDL security descriptors. It then drops
 * SIDs already known from send-on-behalf and packs the three sets into a
 * PermissionParametersBatch. The folder variant feeds folder descriptors through the same SID
 * extraction.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ExchangeServer;
using Ellavan.O365.AzureAd.MsGraph;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Ellavan.O365.MailboxPermissions
{
	public class PermissionPrincipalsBatchCreator
	{
		/// <summary>
		/// Gets unique delegates
		/// </summary>
		/// <param name="batch">Mailboxes</param>
		/// <returns>Dictionary (key = Sid, value = SecurityPrincipal)</returns>
		public static Dictionary<string, SecurityPrincipal> GetSendOnBehalf(
			IEnumerable<PSMailbox> batch)
		{
			var result = new Dictionary<string, SecurityPrincipal>();
			// Flattens the delegates of every mailbox; when several mailboxes share a delegate
			// SID, the first principal met is kept.
			foreach (var sendOnBehalfItem in batch.SelectMany(pop => pop.SendOnBehalfPrincipals))
			{
				// Sid can be null
				if (sendOnBehalfItem.Sid != null &&
					!result.ContainsKey(sendOnBehalfItem.Sid.Value))
				{
					result.Add(sendOnBehalfItem.Sid.Value, sendOnBehalfItem);
				}
			}
			return result;
		}

		/// <summary>
		/// Gets unique delegates
		/// </summary>
		/// <param name="batch">Mailboxes</param>
		/// <returns>HashSet</returns>
		public static HashSet<string> GetSendAs(
			IEnumerable<PSMailbox> batch)
		{
			var sendAsList = new HashSet<string>();
			foreach (var mbx in batch)
			{
				// Duplicate identities collapse into one entry; the set uses the default
				// case-sensitive string comparison.
				sendAsList.Add(mbx.Identity);
			}
			return sendAsList;
		}

		/// <summary>
		/// Creates [sid, SecurityIdentifier]
		/// </summary>
		public static Dictionary<string, SecurityIdentifier> GetSidsFormMbxSecurityDescriptors(
			IEnumerable<PSMailbox> batch)
		{
			// null - skip
			var securityDescrtiptors = batch.Select(m => m.ExchangeSecurityDescriptorSddl);
			return GetSids(securityDescrtiptors);
		}

		public static Dictionary<string, SecurityIdentifier> GetSidsFormFolderSecurityDescriptors(
			IEnumerable<MailboxFolder> batch)
		{
			// null - skip
			var securityDescrtiptors = batch.Select(m => m.SecurityDescriptorSddl);
			return GetSids(securityDescrtiptors);
		}

		private static Dictionary<string, SecurityIdentifier> GetSids(
			IEnumerable<string> securityDescrtiptors)
		{
			var material = new Dictionary<string, SecurityIdentifier>();
			foreach (string securityDescriptorSddl in securityDescrtiptors)
			{
				// Mailboxes or folders with no descriptor add nothing; any other string must be
				// valid SDDL, or the RawSecurityDescriptor constructor throws.
				if (string.IsNullOrEmpty(securityDescriptorSddl))
				{
					continue;
				}
				var descriptor = new RawSecurityDescriptor(securityDescriptorSddl);
				// Owner 
				if (!material.ContainsKey(descriptor.Owner.Value))
				{
					material.Add(descriptor.Owner.Value, descriptor.Owner);
				}
				foreach (GenericAce genericAce in descriptor.DiscretionaryAcl)
				{
					// Only CommonAce entries yield a SID here; other ACE kinds are passed over.
					if (genericAce is CommonAce ace)
					{
						SecurityIdentifier sid = ace.SecurityIdentifier;
						if (!material.ContainsKey(descriptor.Owner.Value))
						{
							material.Add(descriptor.Owner.Value, descriptor.Owner);
						}
						if (!material.ContainsKey(sid.Value))
						{
							material.Add(sid.Value, sid);
						}
					}
				}
			}
			return material;
		}

		/// <summary>
		/// Uses sendOnBehalf and sendAs to skip resolving
		/// </summary>
		public static PermissionParametersBatch CreateBatch(
			IEnumerable<PSMailbox> batch)
		{
			var soBMaterial = GetSendOnBehalf(batch);
			var sendAsMaterial = GetSendAs(batch);
			var sidsMaterial = GetSidsFormMbxSecurityDescriptors(batch);

			// remove known material
			foreach (KeyValuePair<string, SecurityPrincipal> soB in soBMaterial)
			{
				// Example: a mailbox delegates send-on-behalf to SID A, and its descriptor has
				// owner B plus an entry for A. SidList ends with B only, so A is not resolved
				// twice.
				sidsMaterial.Remove(soB.Key);
			}

			var result = new PermissionParametersBatch();
			result.SendOnBehalfList.AddRange(soBMaterial.Values);
			result.SendAsList.AddRange(sendAsMaterial);
			result.SidList.AddRange(sidsMaterial.Values);
			return result;
		}
	}
}

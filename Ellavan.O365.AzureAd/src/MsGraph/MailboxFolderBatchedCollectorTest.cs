/*
 * Builds a folder tree for each mailbox from Microsoft Graph JSON sent through batch requests. The
 * mailbox root folder is fetched only to read its parent folder id. One named subfolder under that
 * parent is then fetched and becomes the returned node. Its children are added by a recursive walk
 * that uses a paginated batcher. Each JSON node is mapped to a MailboxFolder field by field, and
 * the matching extended property is decoded from base64 into SDDL text. Any exception raised
 * during a single mailbox's walk is traced, and that mailbox yields null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;

using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd.MsGraph
{
	public partial class MailboxFolderBatchedCollectorTest
	{
		/// <summary>
		/// Lowercased once when the type is initialized. The security id is formatted into request
		/// URIs, and both ids are compared case-insensitively against property ids.
		/// </summary>
		private static readonly string DisabledSecurityFolderIdGraphConst = HexIdOfDisabledSecurityFolderGraphConst.ToLower();
		private static readonly string DisabledRulesFolderIdGraphConst = HexIdOfDisabledRulesFolderGraphConst.ToLower();
		
		private readonly IGraphApiConnection mGraphApiConnection;

		public MailboxFolderBatchedCollectorTest(IGraphApiConnection connection)
		{
			mGraphApiConnection = connection;
		}

		public IEnumerable<MailboxFolder> Collect(IEnumerable<Guid> mailboxes)
		{
			// Select is lazy, so each mailbox is collected only when the result is enumerated. A
			// mailbox that fails appears as a null entry rather than being skipped.
			return mailboxes.Select(Collect);
		}

		public MailboxFolder Collect(Guid mailbox)
		{
			try
			{
				// One batcher serves both lookups, and each lookup is sent as a one-item batch.
				MsGraphBatcher batcher = new MsGraphBatcher(mGraphApiConnection);
				BatchRequest mailboxRequest = new BatchRequest(mailbox, String.Format(GetMailboxRootFolderUriPatternGraphConst, mailbox), true);
				IEnumerable<BatchResponse> mailboxRootFolderResponses = batcher.ExecuteBatchGet(new List<BatchRequest>() { mailboxRequest });

				// Two empty cases end the walk the same way: no response at all, or a response
				// whose body holds no values.
				if (!mailboxRootFolderResponses.Any())
				{
					Trace.TraceInformation(String.Format(NoRootFolderForMailboxMessage, mailbox));
					return null;
				}

				IEnumerable<JsonVal> mailboxRootFolderResponseContents = mailboxRootFolderResponses.First().Body.Values;
				if (!mailboxRootFolderResponseContents.Any())
				{
					Trace.TraceInformation(String.Format(NoRootFolderForMailboxMessage, mailbox));
					return null;
				}

				JsonNode mailboxRootFolder = mailboxRootFolderResponseContents.First().GetNodeValue();
				// The return value is ignored. If the key is absent, the id goes into the URI as
				// whatever TryGetValue left in it.
				mailboxRootFolder.TryGetValue(ParentFolderIdGraphConst, out string parentFolderId);

				string requestUri = String.Format(GetSpecificSubFolderUriPatternGraphConst, mailbox,
					parentFolderId, DisabledSecurityFolderIdGraphConst);
				
				BatchRequest mailboxChildFolderRequest = new BatchRequest(mailbox, requestUri, true);

				IEnumerable<BatchResponse> mailboxSubFolderResponses = batcher.ExecuteBatchGet(new List<BatchRequest>() { mailboxChildFolderRequest });

				if (!mailboxSubFolderResponses.Any())
				{
					Trace.TraceInformation(String.Format(NoSubFoldersForRootMessage, mailbox));
					return null;
				}

				IEnumerable<JsonVal> mailboxSubFolderResponseContents = mailboxSubFolderResponses.First().Body.Values;
				if (!mailboxSubFolderResponseContents.Any())
				{
					Trace.TraceInformation(String.Format(NoSubFoldersForRootMessage, mailbox));
					return null;
				}

				JsonNode subFolderNode = mailboxSubFolderResponseContents.First().GetNodeValue();
				
				// The returned node is the fetched subfolder, not the root. Its Childs list is
				// filled in place by the recursive overload before it is returned.
				MailboxFolder result = ConvertToMailboxFolder(subFolderNode, mailbox);
				Collect(mailbox, result);
				return result;
			}
			catch (Exception ex)
			{
				Trace.TraceError(String.Format(InternalErrorCollectMailboxFolderMessage, mailbox, ex.ToString()));
				return null;
			}
		}

		private MailboxFolder ConvertToMailboxFolder(JsonNode node, Guid mailbox)
		{
			MailboxFolder result = new MailboxFolder() { MailboxGuid = mailbox };

			node.TryGetValue(IdGraphConst, out string objectId);
			node.TryGetValue(ODataTypeGraphConst, out string oDataTypeAsMsGraphObjectType);
			node.TryGetValue(DisplayNameGraphConst, out string displayName);
			node.TryGetValue(ParentFolderIdGraphConst, out string parentFolderId);
			node.TryGetValue(WellKnownNameGraphConst, out string wellKnownName);

			result.DisplayName = displayName;
			result.ObjectType = oDataTypeAsMsGraphObjectType;
			result.ObjectId = objectId;
			result.ParentFolderId = parentFolderId;
			result.WellKnownName = wellKnownName;

			node.TryGetValue(ChildFolderCountGraphConst, out string childFolderCount);
			node.TryGetValue(UnreadItemCountGraphConst, out string unreadItemCount);
			node.TryGetValue(TotalItemCountGraphConst, out string totalItemCount);

			// A missing or non-numeric count leaves the out value at 0. For example, an absent
			// count gives a null string, TryParse fails, and the count becomes 0.
			_ = int.TryParse(childFolderCount, out int intChildFolderCount);
			result.ChildFolderCount = intChildFolderCount;

			_ = int.TryParse(unreadItemCount, out int intUnreadItemCount);
			result.UnreadItemCount = intUnreadItemCount;

			_ = int.TryParse(totalItemCount, out int intTotalItemCount);
			result.TotalItemCount = intTotalItemCount;

			// Stays empty when no property matches. The check at the end turns an empty or null
			// value into an empty SDDL instead of trying to decode it.
			string sddl = string.Empty;
			if (node.TryGetJsonNodes(SingleValueExtendedPropertiesGraphConst, out ICollection<JsonVal> extendedProperties_graph))
			{
				foreach (JsonVal property in extendedProperties_graph)    
				{
					JsonNode propertyNode = property.GetNodeValue();

					if (!propertyNode.TryGetValue(IdGraphConst, out string propertyId)) continue;
					// A property counts if its id equals either of the two ids. The break means
					// the first match wins.
					if (!string.Equals(propertyId, DisabledRulesFolderIdGraphConst, StringComparison.OrdinalIgnoreCase) && 
					    !string.Equals(propertyId, DisabledSecurityFolderIdGraphConst, StringComparison.OrdinalIgnoreCase)) continue;
					propertyNode.TryGetValue(ValueGraphConst, out sddl);
					break;
				}
			}

			result.SecurityDescriptorSddl = !string.IsNullOrEmpty(sddl) ?  GetSecurityDescriptor(sddl) : string.Empty;

			return result;
		}

		/// <summary>
		/// The paginated batcher follows the next links, so children on every page of the
		/// response are collected.
		/// </summary>
		public void Collect(Guid mailbox, MailboxFolder parent)
		{
			MsGraphPaginatedBatcher batcher = new MsGraphPaginatedBatcher(mGraphApiConnection, 1);
            // The lowercased security id is passed as the third format argument, alongside the
            // mailbox and the parent's ObjectId.
            string requestUri = string.Format(GetMailboxSubFolderUriPatternGraphConst, mailbox, parent.ObjectId, DisabledSecurityFolderIdGraphConst);
			BatchRequest mailboxSubfolderRequest = new BatchRequest(mailbox, requestUri, true);

			IEnumerable<BatchResponse> mailboxSubFolderResponses = batcher.ExecuteBatchGet(new List<BatchRequest>() { mailboxSubfolderRequest });
			
			// Only the first response's values are read, and they are walked depth-first. Each
			// child issues its own request before the next sibling is handled.
			if (!mailboxSubFolderResponses.Any()) return;

			foreach (JsonNode subFolderNode in mailboxSubFolderResponses.First().Body.Values.Select(v => v.GetNodeValue()))
			{
				MailboxFolder subFolder = ConvertToMailboxFolder(subFolderNode, mailbox);
				parent.Childs.Add(subFolder);
				Collect(mailbox, subFolder);
			}
		}

		public static string GetSecurityDescriptor(string value)
		{
			// Invalid base64 throws FormatException. Fewer than two bytes throws when indexing.
			var descriptorBytes = Convert.FromBase64String(value);
			// The first two bytes are read as a little-endian 16-bit number. For example, bytes
			// 0x08, 0x00 give 0 << 8 plus 8, which is 8.
			var count = descriptorBytes[1] << 8;
			count += descriptorBytes[0];

			// The second constructor argument of RawSecurityDescriptor is the offset at which it
			// starts parsing the binary form, so the number read above sets where parsing begins.
			var descriptor = new RawSecurityDescriptor(descriptorBytes, count);

			return descriptor.GetSddlForm(AccessControlSections.All);
		}
	}
}

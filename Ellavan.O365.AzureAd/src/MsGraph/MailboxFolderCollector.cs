/*
 * Builds the same folder tree as the batched variant, but through the typed MsGraphObjectsApi
 * instead of raw JSON. The first page of the root-folder query supplies the parent folder id. One
 * named subfolder under that parent is fetched by relative path and converted, and its descendants
 * are added recursively from GetAll. Conversion copies typed fields and decodes the first matching
 * extended property into SDDL. Exceptions during a single mailbox's walk are traced and turn that
 * mailbox's result into null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;

using Ellavan.Common.AzureApi;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd.MsGraph
{
	public partial class MailboxFolderCollector
	{
		private static readonly string DisabledSecurityFolderIdGraphConst = HexIdOfDisabledSecurityFolderGraphConst.ToLower();
		private static readonly string DisabledRulesFolderIdGraphConst = HexIdOfDisabledRulesFolderGraphConst.ToLower();
		
		private readonly IGraphApiConnection mGraphApiConnection;
		private readonly MsGraphObjectsApi<MsGraphMailFolder> mMsGraphObjectsApi = new MsGraphObjectsApi<MsGraphMailFolder>();

		public MailboxFolderCollector(IGraphApiConnection connection)
		{
			mGraphApiConnection = connection;
		}

        public IEnumerable<MailboxFolder> Collect(IEnumerable<Guid> mailboxes)
		{
			// Lazy like any Select: mailboxes are collected only as the sequence is enumerated,
			// with null for each mailbox that fails.
			return mailboxes.Select(Collect);
		}

		public MailboxFolder Collect(Guid mailbox)
		{
			try
			{
				IEnumerable<MsGraphMailFolder> mailboxRootFolders = mMsGraphObjectsApi.GetFirstPage(mGraphApiConnection, String.Format(GetMailboxRootFolderUriPatternGraphConst, mailbox));

				// Only the first page is requested, and only its first folder is used to read the
				// parent folder id.
				if (!mailboxRootFolders.Any())
				{
                    Trace.TraceInformation(String.Format(NoRootFolderForMailboxMessage, mailbox));
					return null;
				}

				string parentFolderId = mailboxRootFolders.First().ParentFolderId;
				string requestUri = String.Format(GetSpecificSubFolderUriPatternGraphConst, mailbox,
                    parentFolderId, DisabledSecurityFolderIdGraphConst);
				MsGraphMailFolder mailboxRootFolder = mMsGraphObjectsApi.GetByObjectRelativePath(mGraphApiConnection, requestUri);

				MailboxFolder root = ConvertToMailboxFolder(mailboxRootFolder, mailbox);
				// Recursion happens inside the try, so a failure anywhere in the subtree discards
				// the whole mailbox result.
				Collect(mailbox, root);
				return root;
			}
			catch (Exception ex)
			{
                Trace.TraceError(String.Format(InternalErrorCollectMailboxFolderMessage, mailbox, ex.ToString()));
				return null;
			}
		}

		public void Collect(Guid mailbox, MailboxFolder parent)
		{
			foreach (MsGraphMailFolder subFolder in mMsGraphObjectsApi.GetAll(mGraphApiConnection,
                String.Format(GetMailboxSubFolderUriPatternGraphConst, mailbox, parent.ObjectId, DisabledSecurityFolderIdGraphConst)))
			{
				MailboxFolder mailboxFolder = ConvertToMailboxFolder(subFolder, mailbox);
				parent.Childs.Add(mailboxFolder);
				// Depth-first: a child's full subtree is collected before its next sibling, with
				// one GetAll call per folder.
				Collect(mailbox, mailboxFolder);
			}
		}

		private MailboxFolder ConvertToMailboxFolder(MsGraphMailFolder folder, Guid mailbox)
		{
			MailboxFolder result = new MailboxFolder() { MailboxGuid = mailbox };

			ExtendedProperty disabledFolderProperty = null;
			// Takes the first property whose id equals either lowercased id, compared
			// case-insensitively. If none matches, the SDDL is left empty.
			foreach (ExtendedProperty property in folder.Properties)
			{
				if (!string.Equals(property.Id, DisabledRulesFolderIdGraphConst, StringComparison.OrdinalIgnoreCase) && 
				    !string.Equals(property.Id, DisabledSecurityFolderIdGraphConst, StringComparison.OrdinalIgnoreCase)) continue;
				disabledFolderProperty = property;
				break;
			}

			result.SecurityDescriptorSddl = disabledFolderProperty != null ? GetSecurityDescriptor(disabledFolderProperty.Value) : string.Empty;
			result.DisplayName = folder.DisplayName;
			result.ObjectType = folder.ObjectType;
			result.ObjectId = folder.ObjectId;
			result.ParentFolderId = folder.ParentFolderId;
			result.ChildFolderCount = folder.ChildFolderCount;
			result.UnreadItemCount = folder.UnreadItemCount;
			result.TotalItemCount = folder.TotalItemCount;
			result.WellKnownName = folder.WellKnownName;

			return result;
		}

		public static string GetSecurityDescriptor(string value)
		{
			var descriptorBytes = Convert.FromBase64String(value);
			// Little-endian read of the first two bytes. For example, bytes 0x10, 0x00 give 16,
			// which RawSecurityDescriptor takes as the offset where parsing begins.
			var count = descriptorBytes[1] << 8;
			count += descriptorBytes[0];

			var descriptor = new RawSecurityDescriptor(descriptorBytes, count);

			return descriptor.GetSddlForm(AccessControlSections.All);
		}
	}
}

/*
 * Adds initiator details from an Azure AD change to an audit change node. These are a workstation
 * name attribute, a Who child with the user name and, optionally, the initiator's object id, and a
 * network info child when any addresses exist. WriteChange does nothing when the change has no
 * Subject. Otherwise EnrichByInitiatorDetails fills the node and asks CreateNetworkInfoNode for
 * the optional network child.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.O365.AzureActivityDataProvider;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.Auditing.Workflow;

internal sealed class AzureAdChangeNodeWriter
{
	public void WriteChange(IACNode changeNode, IAzureAdChange change, ChangeMetadata teamsChange)
	{
		Subject subject = change.Subject;
		if (subject != null)
		{
			EnrichByInitiatorDetails(changeNode, subject, teamsChange);
		}
	}

	private void EnrichByInitiatorDetails(IACNode changeNode, Subject subject, ChangeMetadata teamsChange)
	{
		// set WorkstationName
		var workstationName = subject.OriginatingServer;
		// A null or empty originating server is recorded as GeneralConstants.Unknown rather than
		// left blank.
		if (string.IsNullOrEmpty(workstationName))
		{
			workstationName = GeneralConstants.Unknown;
		}
		changeNode.SetAttribute(ChangeAttributes.WorkstationName, workstationName);

		// set Who node
		var whoNode = ACNodeFactory.CreateNode();
		whoNode.NodeType = ChangeNodes.Who;
		whoNode.Name = ChangeNodes.Who;
		string initiator = subject.Initiator;
		// System-initiated subjects get an empty user name instead of their Initiator value.
		if (subject.IsSystem())
		{
			initiator = string.Empty;
		}
		whoNode.SetAttribute(ChangeAttributes.UserName, initiator);

		// The initiator object id is written only when the membership account id is not
		// Guid.Empty.
		if (teamsChange.MembershipAccountId != Guid.Empty)
		{
			whoNode.SetAttribute(ChangeAttributes.ObjectIdOfInitiator, teamsChange.MembershipAccountId);
		}

		changeNode.AddChild(whoNode);

		// Network Info
		IACNode networkInfo = CreateNetworkInfoNode(subject.NetworkInfo);
		if (networkInfo != null)
		{
			changeNode.AddChild(networkInfo);
		}
	}

	/// <summary>
	/// Collects the non-empty Workstation and MAC values from items into two arrays, and items must
	/// not be null. It returns null when both arrays are empty, so the caller adds no child. For
	/// example, a single item with only a MAC yields a node with just the MAC attribute.
	/// </summary>
	private IACNode CreateNetworkInfoNode(System.Collections.Generic.IEnumerable<NetworkInfo> items)
	{
		IACNode node = null;
		var addresses = new System.Collections.Generic.List<string>();
		var macs = new System.Collections.Generic.List<string>();
		foreach(var item in items)
        {
			if (!string.IsNullOrEmpty(item.Workstation))
            {
				addresses.Add(item.Workstation);
            }
			if (!string.IsNullOrEmpty(item.MAC))
            {
				macs.Add(item.MAC);
            }
        }

		if (addresses.Count > 0 || macs.Count > 0)
        {
			node = ACNodeFactory.CreateNode();
			node.NodeType = GeneralConstants.NodeNameNetworkInfo;
			node.Name = GeneralConstants.NodeNameNetworkInfo;
			if (addresses.Count > 0)
			{
				node.SetAttribute(GeneralConstants.AttributeNameIPAddresses, addresses.ToArray());
			}
			if (macs.Count > 0)
			{
				node.SetAttribute(GeneralConstants.AttributeNameMacAddress, macs.ToArray());
			}
        }

		return node;
	}
}

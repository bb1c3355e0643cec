/*
 * Pairs a string key with a tree node. The constructor sets both, and the setters can replace
 * either later.
 */
using System.Windows.Forms;

public sealed class TreeNodeInfo
{
	/// <summary>
	/// The constructor always overwrites this empty default, so the key can hold null if null is
	/// passed in.
	/// </summary>
	private string nodeKey = string.Empty;

	private TreeNode treeNode = null;

	public TreeNodeInfo(string strDomainName, TreeNode parentNode)
	{
		this.nodeKey = strDomainName;
		this.treeNode = parentNode;
	}

	public TreeNode GetTreeNode()
	{
		return this.treeNode;
	}

	public void SetTreeNode(TreeNode parentNode)
	{
		this.treeNode = parentNode;
	}

	public string GetNodeKey()
	{
		return this.nodeKey;
	}

	public void SetNodeKey(string strDomainName)
	{
		this.nodeKey = strDomainName;
	}
}

using System.Linq;
using Ellavan.AuditCore;
using Ellavan.O365.AzureAdAuditDataModel;

// The member of this partial class that its other file calls and that the tree lost.
internal sealed partial class ChangeConverter
{
	/// <summary>
	/// A detail that is neither an object, a collection nor a string: the property node with all
	/// its previous and current values (the string form keeps only the first of each).
	/// </summary>
	private static IACNode ToPropertyNode(AzureAdChangeDetail source)
	{
		var node = ToAuditNode(source, "Property");
		node.SetAttribute("OldValues", source.PreviousValues.Select(v => v.Value ?? string.Empty).ToArray());
		node.SetAttribute("NewValues", source.CurrentValues.Select(v => v.Value ?? string.Empty).ToArray());
		return node;
	}
}

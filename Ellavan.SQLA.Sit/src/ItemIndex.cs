/*
 * Indexes access-check operations by name, matching names case-insensitively with ordinal rules.
 * The static Defaults and Lookup instances are created once and shared by all callers.
 */
using System.Collections.Generic;

internal class ItemIndex
{
    private Dictionary<string, AccessCheckBase> Operations = new Dictionary<string, AccessCheckBase>(System.StringComparer.OrdinalIgnoreCase);

    public ItemIndex(ICollection<AccessCheckBase> operations)
    {
        // Add throws on a repeated name, including names that differ only in case, so each
        // operation name must be unique when case is ignored.
        foreach (AccessCheckBase operation in operations)
        {
            Operations.Add(operation.GetName(), operation);
        }
    }

    public static DefaultTemplateCatalog Defaults = new DefaultTemplateCatalog();

    public static Lookups Lookup = new Lookups();

    public bool TryGetNameOperation(string name, out AccessCheckBase operation)
    {
        return Operations.TryGetValue(name, out operation);
    }
}

// Stand-in for the obfuscator's hidden-string decoder that ExchangeWorkflowFactory2 reads
// (ResourceStrings.GetString(int)); its encrypted strings are not in the tree. It decodes nothing:
// it returns the key's number as text.
internal static class ResourceStrings
{
    internal static string GetString(int id)
    {
        return id.ToString();
    }
}

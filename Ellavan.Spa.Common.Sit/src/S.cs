namespace Ellavan.Spa.Common.Sit
{
    /// <summary>
    /// Lost type, written from its callers (the container tasks): the marker around plain message
    /// texts meant for translation. No translation is in the tree, so the text is returned as given.
    /// </summary>
    internal static class S
    {
        public static string _(string text) => text;
    }
}

namespace Ellavan.Common.Services.Exceptions
{
    /// <summary>
    /// Messages of the library's exceptions, read from Messages.resx.
    /// </summary>
    internal static class Messages
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Ellavan.Common.Services.Exceptions.Messages", typeof(Messages).Assembly);
                return resourceMan;
            }
        }

        internal static string DeletedContextAccess
        {
            get { return ResourceManager.GetString("DeletedContextAccess"); }
        }
    }
}

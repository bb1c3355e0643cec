namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Provides programming interface to process object read contexts.
    /// </summary>
    public interface IReadContextHandler
    {
        /// <summary>
        /// Called on each read context.
        /// </summary>
        /// <param name="readContext">Context to be processed.</param>
        void Process(IObjectPropertiesReadContext readContext);
    }
}

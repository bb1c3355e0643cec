namespace Ellavan.Common.StateInTimeUpload
{
    /// <summary>
    /// Session tied to a managed object, with its location, identifier and product.
    /// </summary>
    public interface IManagedObjectConfSession : IConfRepSession
    {
        /// <summary>
        ///  Where Managed Object lives
        /// </summary>
        string ManagedObject { get; set; }

        /// <summary>
        /// Managed Object identifier
        /// </summary>
        string ManagedObjectId { get; set; }

        /// <summary>
        ///  Product identifier
        /// </summary>
        int ProductId { get; set; }
    }
}

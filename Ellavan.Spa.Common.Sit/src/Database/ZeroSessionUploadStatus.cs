namespace Ellavan.Spa.Common.Sit.Database
{
    // !!! IMPORTANT !!!
    // THIS CLASS IS CACHED INTO DATABASE !
    // IF ANY VALUES WILL BE REMOVED OR CHANGED --- THIS WILL CAUSE APPLICATION ERRORS
    public enum ZeroSessionUploadStatus
    {
        // !!! IMPORTANT !!!
        // THIS CLASS IS CACHED INTO DATABASE !
        // IF ANY VALUES WILL BE REMOVED OR CHANGED --- THIS WILL CAUSE APPLICATION ERRORS

        None,
        /// <summary>
        /// Numeric values follow declaration order, so None is 0 and NotUploaded is 3; inserting a
        /// value in between shifts every stored value after it.
        /// </summary>
        RunInProgress,
        Completed,
        NotUploaded
    }
}

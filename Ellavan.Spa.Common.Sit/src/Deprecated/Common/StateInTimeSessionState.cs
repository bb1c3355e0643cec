namespace Ellavan.Spa.Common.Sit.Deprecated.Common
{
    // !!! IMPORTANT !!!
    // THIS CLASS IS CACHED INTO DATABASE !
    // IF ANY VALUES WILL BE REMOVED OR CHANGED --- THIS WILL CAUSE APPLICATION ERRORS
    public enum StateInTimeSessionState
    {
        // This state is set when:
        // 1) STS session is created and setup has not finished yet
        // 2) STS session is created and setup has been interrupted (for reasons : (i) be followed by timer, (ii) database error, (iii) all data lost)
        NotReady,

        /// <summary>
        /// Numeric values follow declaration order: NotReady 0, Ready 1, Removing 2. Reordering
        /// changes what stored values mean.
        /// </summary>
        Ready,

        // This state is set when user off STS (from “configuration manager” and “currently uploading session is NOT lts” flag is set to FALSE)
        Removing
    }
}

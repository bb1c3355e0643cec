namespace SCMLib.Streams.Util
{
    /// <summary>
    /// Base class for input conveyers that hold resources to be released
    /// </summary>
    /// <typeparam name="T">Type of conveyed object</typeparam>
    public abstract class DisposableInputConveyer< T > :
        IDisposableInputConveyer< T >, IInputConveyer< T >, System.IDisposable
    {
        /// <see cref="IInputConveyer<T>.Read"/>
        public abstract T Read();

        /// <summary>
        /// Releases the resources held by the conveyer
        /// </summary>
        /// <param name="disposing">True when called from <see cref="Dispose()"/></param>
        protected abstract void Dispose( bool disposing );

        /// <see cref="System.IDisposable.Dispose"/>
        public void Dispose()
        {
            // Dispose(true) tells the subclass it may release managed resources.
            Dispose( true );
            // Stops any finalizer from running a second release after explicit disposal.
            System.GC.SuppressFinalize( this );
        }
    }
}

namespace SCMLib.Streams.Util.Filters
{
    /// <summary>
    /// Filter that <see cref="CreateFilterCore">creates</see> stateful object to be used
    /// for filtering purpose. Each of the underlying objects is put into
    /// <see cref="IFilterCore.Mangle">filter core</see>, which transforms
    /// the object or returns false to indicate that the datum should not be
    /// available to underlying object
    /// </summary>
    public abstract class AlteringFilter< T > : Filter< T >
    {
        /// <summary>
        /// Core of the filter that is involved into filtering process
        /// </summary>
        public interface IFilterCore
        {
            /// <summary>
            /// Filters the specified object
            /// </summary>
            /// <param name="t">If object should be filtered out then this parameter contains <c>null</c></param>
            /// <returns>
            /// True if object should be available to underlying layer and
            /// false otherwise
            /// </returns>
            bool Mangle( ref T t );
        }

        /// <summary>
        /// Creates the filter core
        /// </summary>
        /// <returns></returns>
        protected abstract IFilterCore CreateFilterCore();

        /// <see cref="Filter< T >.GetFilteredInput"/>
        protected override IDisposableInputConveyer< T > GetFilteredInput( IDisposableInputConveyer< T > input )
        {
            return new InputProvider( CreateFilterCore(), input );
        }

        /// <see cref="Filter< T >.GetFilteredOutput"/>
        protected override IOutputConveyer< T > GetFilteredOutput( IOutputConveyer< T > output )
        {
            return new OutputConveyer( CreateFilterCore(), output );
        }

        /// <summary>
        /// Represents filtering entity that is <see cref="IInputConveyer< T >.Read">reading</see> objects
        /// from undelying input and mangling them using <see cref="AlteringFilter.IFilterCore">core</see>
        /// </summary>
        private sealed class InputProvider : DisposableInputConveyer< T >
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="InputProvider"/> class.
            /// </summary>
            /// <param name="core">Filtering core</param>
            /// <param name="provider">Underlying input provider</param>
            public InputProvider( IFilterCore core, IDisposableInputConveyer< T > provider )
            {
                m_core          = core;
                m_inputProvider = provider;
            }

            /// <see cref="IInputConveyer<T>.Read"/>
            public override T Read()
            {
                // Rejected objects are skipped so each Read returns the next accepted object or
                // null at end.
                T t;
                do
                {
                    t = m_inputProvider.Read();
                    // Null from the input ends reading; a core should not turn an accepted object
                    // into null.
                    if( t == null )
                        return default( T );
                }
                while( !m_core.Mangle( ref t ) );
                return t;
            }

            /// <see cref="IDisposable.Dispose"/>
            protected override void Dispose( bool disposing )
            {
                if( disposing )
                {
                    if( m_inputProvider != null )
                        m_inputProvider.Dispose();
                    // The core is disposed only if it implements IDisposable.
                    System.IDisposable resource = m_core as System.IDisposable;
                    if( resource != null )
                        resource.Dispose();
                }
            }

            /// <summary>
            /// Core of the filter
            /// </summary>
            private readonly IFilterCore m_core;

            /// <summary>
            /// Native input provider
            /// </summary>
            private readonly IDisposableInputConveyer< T > m_inputProvider;
        }

        /// <summary>
        /// Represents filtering entity that is <see cref="IOutputConveyer< T >.Write">writing</see> objects
        /// and mangling them using filtering <see cref="AlteringFilter.IFilterCore"/> before writing
        /// to underlying output
        /// </summary>
        private sealed class OutputConveyer : IOutputConveyer< T >
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="OutputConveyer"/> class.
            /// </summary>
            /// <param name="core">Filtering core</param>
            /// <param name="outputProvider">Underlying output provider</param>
            public OutputConveyer( IFilterCore core, IOutputConveyer< T > outputProvider )
            {
                m_core           = core;
                m_outputProvider = outputProvider;
            }

            /// <see cref="IOutputConveyer< T >.Write"/>
            public void Write( T t )
            {
                // The core may replace t; a false result drops the object silently.
                if( m_core.Mangle( ref t ) )
                    m_outputProvider.Write( t );
            }

            /// <see cref="IOutputConveyer< T >.Flush"/>
            public void Flush()
            {
                // Flushed even when objects were dropped.
                m_outputProvider.Flush();
            }

            /// <summary>
            /// Filtering core
            /// </summary>
            private readonly IFilterCore m_core;

            /// <summary>
            /// Underlying output provider
            /// </summary>
            private readonly IOutputConveyer< T > m_outputProvider;
        }
    }
}

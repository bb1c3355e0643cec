namespace SCMLib
{
	/// <summary>
	/// IAsyncResult whose completion state is set by hand; IsCompleted, the wait handle and the
	/// callback are not linked, so the owner must set the flag, signal AsyncWaitHandleEvent and
	/// call AsyncCallback itself.
	/// </summary>
	public class ManualAsyncResult : System.IAsyncResult
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="ManualAsyncResult"/> class.
        /// </summary>
        /// <param name="asyncCallback">The async callback.</param>
        /// <param name="asyncState">State of the async.</param>
        public ManualAsyncResult
        ( 
            System.AsyncCallback asyncCallback = null,
            System.Object       asyncState = null
        ) : 
            this()
        {
            // Both are optional and stay null when omitted.
            m_asyncState    = asyncState;
            // Stored only; this class never invokes the callback.
            m_asyncCallback = asyncCallback;
        }
        // ---------------------------------------------------------------------------------
        /// <summary>
        /// Gets a value that indicates whether the asynchronous operation completed synchronously.
        /// </summary>
        /// <value></value>
        /// <returns>true if the operation completed synchronously; otherwise, false.</returns>
		public bool CompletedSynchronously
		{
			// Settable so the completing code can report a synchronous finish.
			get { return m_completedSynchronously; }
			set { m_completedSynchronously = value; }
		}
		// ---------------------------------------------------------------------------------
        /// <summary>
        /// Gets a value that indicates whether the asynchronous operation has completed.
        /// </summary>
        /// <value></value>
        /// <returns>true if the operation is complete; otherwise, false.</returns>
        public bool IsCompleted
        {
            // Setting this does not signal the wait handle; waiters block until the event is set
            // separately.
            get { return m_isCompleted; }
            set { m_isCompleted = value; }
        }
        // ---------------------------------------------------------------------------------
        /// <summary>
        /// Gets a user-defined object that qualifies or contains information about an asynchronous operation.
        /// </summary>
        /// <value></value>
        /// <returns>A user-defined object that qualifies or contains information about an asynchronous operation.</returns>
        public System.Object AsyncState
        {
            get { return m_asyncState; }
        }
        // ---------------------------------------------------------------------------------
        /// <summary>
        /// Gets the async callback.
        /// </summary>
        /// <value>The async callback.</value>
        public System.AsyncCallback AsyncCallback
        {
            get { return m_asyncCallback; }
        }
        // ---------------------------------------------------------------------------------
        /// <summary>
        /// Gets the async wait handle event.
        /// </summary>
        /// <value>The async wait handle event.</value>
        public System.Threading.ManualResetEvent AsyncWaitHandleEvent
        {
            get { return m_asyncWaitHandle; }
        }
        // ---------------------------------------------------------------------------------
        #region IAsyncResult Members
        public System.Threading.WaitHandle AsyncWaitHandle
        {
            // Same event object as AsyncWaitHandleEvent, exposed as the base WaitHandle type.
            get { return ( System.Threading.WaitHandle )this.AsyncWaitHandleEvent; }
        }
        #endregion
        // ---------------------------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualAsyncResult"/> class.
        /// </summary>
        private ManualAsyncResult()
        {
            // Starts unsignalled so waiters block until completion. The class is not IDisposable,
            // so the owner releases the event.
            m_asyncWaitHandle            = new System.Threading.ManualResetEvent( false );
        }

		/// <summary>
		/// Whether the operation finished on the calling thread
		/// </summary>
		private bool                            m_completedSynchronously;

        /// <summary>
        /// Whether operation has been already completed
        /// </summary>
        private bool                            m_isCompleted;

        /// <summary>
        /// Custom state of the operation
        /// </summary>
        private readonly System.Object          m_asyncState;
        
        /// <summary>
        /// Callback to be invoked when operation finished
        /// </summary>
        private readonly System.AsyncCallback   m_asyncCallback;

        /// <summary>
        /// Event to signal about operation finish
        /// </summary>
        private readonly System.Threading.ManualResetEvent m_asyncWaitHandle;
    }
}

namespace Ellavan.O365.Teams.Collector.AzureAD.Inegration
{
    /// <summary>
    /// Contains information about service error.
    /// </summary>
    public class ErrorInfo
    {
        /// <summary>
        /// Zero by default, which Code treats as success.
        /// </summary>
        private int _code;
        private string _message = string.Empty;


        /// <summary>
        /// Service error code.
        /// Negative codes are service exceptions.
        /// Zero code means success.
        /// Positive codes are handled internal errors.
        /// </summary>
        public int Code
        {
            get { return _code; }
        }
        internal void SetCode(int value)
        {
            _code = value;
        }

        /// <summary>
        /// Gets a value indicating whether the error critical or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if it's critical error; otherwise, <c>false</c>.
        /// </value>
        public bool IsCritical
        {
            // Only negative codes count as critical, so success (0) and handled errors (positive)
            // are not critical.
            get { return Code < 0; }
        }


        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string Message
        {
            get { return _message; }
        }
        internal void SetMessage(string value)
        {
            _message = value;
        }
    }
}

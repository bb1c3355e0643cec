using System;

namespace Ellavan.O365.Teams.Common
{
    /// <summary>
    /// The kind of exception that is generated if the collector encounters an error that it handles
    /// </summary>
    [Serializable]
    public class HandledTeamsCollectorException : TeamsExceptionBase
    {
        private readonly bool _isFail;

        public HandledTeamsCollectorException(bool isFail)
        {
            _isFail = isFail;
        }

        public bool IsFail => _isFail;

        /// <summary>
        /// A failing handled error maps to Error, any other to Warning.
        /// </summary>
        public CompletionCode ToCompletionCode()
        {
            if (IsFail)
            {
                return CompletionCode.Error;
            }

            return CompletionCode.Warning;
        }
    }
}

    using System;

    namespace Ellavan.Common.ComponentStatus
    {
        /// <summary>
        /// Forwarded specified status in various situations
        /// </summary>
        public enum StatusForwardingOptions
        {
            /// <summary>Atomic statuses are not forwarded</summary>
            None = 0,
            /// <summary>Atomic statuses are forwarded in case of component failure</summary>
            FailureOnly = 1,
            /// <summary>Atomic statuses are forwarded in case of component failure with specific failure code</summary>
            FailureByCode = 2
        }

        /// <summary>
        /// Specifies common strategy of atomic statuses forwarding
        /// </summary>
        [Serializable]
        public enum StatusForwardingStrategy
        {
            /// <summary>Atomic statuses are forwarded in case of component failure</summary>
            Failed = 0,
            /// <summary>Atomic statuses are forwarded based on its execution time</summary>
            Time = 1
        }
    }

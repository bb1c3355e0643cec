/*
 * Retry options meaning no retries, with one shared Instance.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.Sit.OperationService.Configuration.Retry
{
    [DataContract(Name = "NoRetryOptions", Namespace = "sqla")]
    public sealed class NoRetryOptions : RetryOptions
    {
        private static readonly NoRetryOptions instance = new NoRetryOptions();
        public static NoRetryOptions Instance { get { return instance; } }

        /// <summary>
        /// Equality is by type alone, so any instance, including deserialized copies, equals
        /// Instance, and the constant hash code agrees with that.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is NoRetryOptions;
        }

        public override int GetHashCode()
        {
            return -1;
        }

        public override string ToString()
        {
            return "NoRetryOptions";
        }
    }
}

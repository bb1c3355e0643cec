/*
 * Holds the retention count of error-handling settings with value equality, so two instances with
 * the same count are equal and hash alike.
 */
namespace Ellavan.Common.Sit.Configuration
{
    public class ErrorHandlingConfiguration
    {
        private readonly int _retentionCount;

        public ErrorHandlingConfiguration(int retentionCount)
        {
            _retentionCount = retentionCount;
        }

        public int RetentionCount
        {
            get { return _retentionCount; }
        }


        public override bool Equals(object obj)
        {

            // Uses as, so an instance of a derived type with the same count also compares equal.
            ErrorHandlingConfiguration other = obj as ErrorHandlingConfiguration;

            if (other == null)
            {
                return false;
            }

            return RetentionCount == other.RetentionCount;
        }


        public override int GetHashCode()
        {
            unchecked
            {

                // An Int32 hashes to its own value and unchecked lets the sum wrap; for example, a
                // count of 5 gives -2129755027.
                int result = -2129755032;
                result = result + RetentionCount.GetHashCode();
                return result;
            }
        }

       
    }
}

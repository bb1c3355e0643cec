/*
 * Holds seven integer limits for bulk imports: a maximum bulk size and bulk count for security
 * ACLs and for objects, plus bulk counts for security objects, subject-on-object entries and
 * subject memberships. All values are stored in readonly fields set once by the constructor and
 * exposed through getters only. Equals and GetHashCode compare all seven values, so two instances
 * built from the same numbers are equal and hash alike. No range checks are made, so zero or
 * negative values are kept as given.
 */
namespace Ellavan.Common.Sit.Database.Configuration
{
    /// <summary>
    /// Thread safe this class is thread safe
    /// </summary>
    public class BulkImportSettings
    {
        /// <summary>
        /// Kept separate from _confSecurityAclBulkCount: one field holds a maximum size and the
        /// other a count, and the constructor keeps this order.
        /// </summary>
        private readonly int _confSecurityAclMaxBulkSize;
        private readonly int _confSecurityAclBulkCount;
        private readonly int _confObjectsMaxBulkSize;
        private readonly int _confObjectsBulkCount;
        private readonly int _confSecurityObjectsBulkCount;
        private readonly int _subjectOnObjectBulkCount;
        private readonly int _confSubjectMembershipBulkCount;

        /// <summary>
        /// Arguments map by position to fields of the same name, so swapping two ints at a call
        /// site compiles and goes unnoticed.
        /// </summary>
        public BulkImportSettings(int confSecurityAclMaxBulkSize, int confSecurityAclBulkCount, int confObjectsMaxBulkSize, int confObjectsBulkCount, int confSecurityObjectsBulkCount, int subjectOnObjectBulkCount, int confSubjectMembershipBulkCount)
        {
            _confSecurityAclMaxBulkSize = confSecurityAclMaxBulkSize;
            _confSecurityAclBulkCount = confSecurityAclBulkCount;
            _confObjectsMaxBulkSize = confObjectsMaxBulkSize;
            _confObjectsBulkCount = confObjectsBulkCount;
            _confSecurityObjectsBulkCount = confSecurityObjectsBulkCount;
            _subjectOnObjectBulkCount = subjectOnObjectBulkCount;
            _confSubjectMembershipBulkCount = confSubjectMembershipBulkCount;
        }

        public int ConfSecurityAclMaxBulkSize
        {
            get { return _confSecurityAclMaxBulkSize; }
        }

        public int ConfSecurityAclBulkCount
        {
            get { return _confSecurityAclBulkCount; }
        }

        public int ConfObjectsMaxBulkSize
        {
            get { return _confObjectsMaxBulkSize; }
        }

        public int ConfObjectsBulkCount
        {
            get { return _confObjectsBulkCount; }
        }

        public int ConfSecurityObjectsBulkCount
        {
            get { return _confSecurityObjectsBulkCount; }
        }

        public int SubjectOnObjectBulkCount
        {
            get { return _subjectOnObjectBulkCount; }
        }

        public int ConfSubjectMembershipBulkCount
        {
            get { return _confSubjectMembershipBulkCount; }
        }

        public override bool Equals(object obj)
        {
            // The as-cast yields null both for a null argument and for an unrelated type, and both
            // cases return false.
            var other = obj as BulkImportSettings;
            if (other == null)
                return false;
            // Compares the same seven properties that GetHashCode combines, which keeps equal
            // instances hashing alike.
            return
                ConfSecurityAclMaxBulkSize == other.ConfSecurityAclMaxBulkSize &&
                ConfSecurityAclBulkCount == other.ConfSecurityAclBulkCount &&
                ConfObjectsMaxBulkSize == other.ConfObjectsMaxBulkSize &&
                ConfObjectsBulkCount == other.ConfObjectsBulkCount &&
                ConfSecurityObjectsBulkCount == other.ConfSecurityObjectsBulkCount &&
                SubjectOnObjectBulkCount == other.SubjectOnObjectBulkCount &&
                ConfSubjectMembershipBulkCount == other.ConfSubjectMembershipBulkCount;
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 can overflow, and unchecked lets it wrap instead of throwing in a
            // checked build.
            unchecked
            {
                // Example with all seven values equal to 1: result starts at 1, then (1*397)^1 =
                // 396, then (396*397)^1 = 157213, and so on for the remaining fields.
                var result = ConfSecurityAclMaxBulkSize;
                result = (result*397) ^ ConfSecurityAclBulkCount;
                result = (result * 397) ^ ConfObjectsMaxBulkSize;
                result = (result * 397) ^ ConfObjectsBulkCount;
                result = (result * 397) ^ ConfSecurityObjectsBulkCount;
                result = (result * 397) ^ SubjectOnObjectBulkCount;
                result = (result * 397) ^ ConfSubjectMembershipBulkCount;
                return result;
            }
        }
    }
}

/*
 * Pairs an object id with the id of whoever shared it, stored as one two-column CSV record.
 * ConvertToCsv and ConvertFromCsv write and read the record in the column order given by Header.
 * Equality and hashing compare the two ids, so equal pairs collapse in hash-based collections.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Team
{
    using System;

    using Ellavan.Spa.Common;

    internal class TeamObjectSharedBy : IEquatable<TeamObjectSharedBy>
    {
        private readonly int objectId;
        private readonly int sharedById;

        public TeamObjectSharedBy(int objectId, int sharedById)
        {
            this.objectId = objectId;
            this.sharedById = sharedById;
        }

        /// <summary>
        /// Column order here must stay in step with ConvertToCsv and ConvertFromCsv, which use
        /// index 0 for ObjectId and index 1 for SharedById.
        /// </summary>
        private static readonly string header =
            CsvHelper.Join("ObjectId", "SharedById");

        public int ObjectId => this.objectId;
        public int SharedById => this.sharedById;

        public static string ConvertToCsv(TeamObjectSharedBy sharedBy)
        {
            var fields = new string[2];

            fields[0] = sharedBy.ObjectId.ToString();
            fields[1] = sharedBy.SharedById.ToString();

            return CsvHelper.Join(fields);
        }

        public static TeamObjectSharedBy ConvertFromCsv(string csvToken)
        {
            // Asks CsvHelper for two fields; int.Parse then throws if either field is not a valid
            // integer.
            string[] fields = CsvHelper.Split(csvToken, 2);

            return new TeamObjectSharedBy(int.Parse(fields[0]), int.Parse(fields[1]));
        }

        public static string Header => header;

        #region Base object comparer
        public bool Equals(TeamObjectSharedBy other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.ObjectId == other.ObjectId && this.SharedById == other.SharedById;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type match, so an instance of a derived type never equals a base instance even
            // with the same ids.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((TeamObjectSharedBy)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply wrap instead of throwing in a checked context; for
                // ObjectId 2 and SharedById 5 this gives 794 ^ 5 = 799.
                return (this.ObjectId * 397) ^ this.SharedById;
            }
        }
        #endregion
    }
}

/*
 * Holds one link from a principal to a source: the principal's id, the source's id and the kind of
 * source. It converts that link to a three-field CSV line and back. The source kind travels as its
 * int value. ConvertFromCsv parses the fields in the order ConvertToCsv writes them.
 */
using System;

using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Enums;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common
{
    /// <summary>
    /// PrincipalToSourceRelation - contain information about relations between trustee and his source.
    /// </summary>
    internal class PrincipalToSourceRelation
    {
        //REMARK: trustee = principal
        private readonly int _trusteeId;
        private readonly int _sourceId;
        private readonly PrincipalSourceType _sourceType;
        
        public PrincipalToSourceRelation(int trusteeId, int sourceId, PrincipalSourceType sourceType)
        {
            this._trusteeId = trusteeId;
            this._sourceId = sourceId;
            this._sourceType = sourceType;
        }

        /// <summary>
        /// Exposes _trusteeId under the principal name, following the remark above.
        /// </summary>
        public int PrincipalId
        {
            get
            {
                return this._trusteeId;
            }
        }

        public int SourceId
        {
            get
            {
                return this._sourceId;
            }
        }

        public PrincipalSourceType SourceType
        {
            get
            {
                return this._sourceType;
            }
        }

        public static string ConvertToCsv(PrincipalToSourceRelation principalToSourceRelation)
        {
            // For example, principal 7 linked to source 3 whose kind has value 2 is written as the
            // fields "7", "3" and "2".
            return CsvHelper.Join(
                principalToSourceRelation.PrincipalId.ToString(),
                principalToSourceRelation.SourceId.ToString(),
                ((int)principalToSourceRelation.SourceType).ToString());
        }

        public static PrincipalToSourceRelation ConvertFromCsv(string str)
        {
            // The cast to PrincipalSourceType does not check the number against the enum's
            // members. Non-numeric text in any field makes int.Parse throw.
            var splitStrings = CsvHelper.Split(str, 3);

            return new PrincipalToSourceRelation(
                int.Parse(splitStrings[0]),
                int.Parse(splitStrings[1]),
                (PrincipalSourceType)(int.Parse(splitStrings[2])));
        }
    }
}

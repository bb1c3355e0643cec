// Current snapshot entity, joined from its Obsolete/Version1_Alcyone copy (same fields and CSV form;
// the constructor's parameters carry the names its current caller, TransitPrincipalConverter, uses).
using System;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Entity.Common
{
    /// <summary>
    /// Pairs a transit Id with a principal Id, in that order on the line.
    /// </summary>
    internal class TransitPrincipal
    {
        private readonly int _transitId;
        private readonly int _principalId;

        public int TransitId => _transitId;

        public int PrincipalId => _principalId;

        public TransitPrincipal(int id, int globalId)
        {
            _transitId = id;
            _principalId = globalId;
        }

        public static string ConvertToCsv(TransitPrincipal item)
        {
            string[] items = {item.TransitId.ToString(), item.PrincipalId.ToString()};
            return CsvHelper.Join(items);
        }

        /// <summary>
        /// Expects exactly two integer fields in the order ConvertToCsv writes them.
        /// </summary>
        public static TransitPrincipal ConvertFromCsv(string data)
        {
            string[] items = CsvHelper.Split(data, 2);
            return new TransitPrincipal(int.Parse(items[0]), int.Parse(items[1]));
        }
    }
}

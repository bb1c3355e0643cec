/*
 * Wraps a non-empty array of row values: a null or empty array throws ArgumentException, and the
 * given array is kept and returned as is, not copied.
 */
using System;
using System.Linq;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public class DataRowContainer
    {
        private readonly string[] values;

        public DataRowContainer(params string[] values)
        {
            if (values == null || values.Count() <= 0)
                throw new ArgumentException();

            this.values = values;
        }

        public string[] Values
        {
            get { return values; }
        }
    }
}

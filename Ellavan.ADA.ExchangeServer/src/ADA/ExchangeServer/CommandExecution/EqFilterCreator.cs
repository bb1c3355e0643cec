/*
 * Splits a list of values into batches and turns each batch into one PowerShell filter string. A
 * cursor moves forward on every call, so an instance yields its batches once.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    public class EqFilterCreator : IFilterCreator
    {
        private readonly string _parameter;
        private readonly uint _size;
        private uint _currentSId;
        private readonly List<string> _paramValues = new List<string>();

        public EqFilterCreator(string parameter, uint size, IEnumerable<string> paramValues)
        {
            this._parameter = parameter;
            this._size = size;
            this._paramValues.AddRange(paramValues);
        }

        public bool TryGetNextFilter(out string filter)
        {
            if (_currentSId >= _paramValues.Count)
            {
                filter = null;
                return false;
            }
            // When size is 0 the cap is the list count, so every value goes into a single filter.
            // With 5 values and size 2, calls yield values 0–1, 2–3 and 4, and a fourth call
            // returns false.
            var cap = _size > 0 ? _currentSId + _size : (uint)_paramValues.Count;
            List<string> filterValues  = new List<string>();
            for (uint i = _currentSId; i < cap && i < _paramValues.Count; ++i)
            {
                // A null value becomes an empty string. Single quotes are doubled so the value
                // stays inside its quoted literal: O'Neil becomes 'O''Neil'.
                var value = (_paramValues[(int)i] ?? string.Empty).Replace("'", "''");
                var id = _parameter + " -eq '" + value + "'";
                filterValues.Add(id);
            }
            _currentSId = _size > 0 ? cap : (uint)_paramValues.Count;
            // With parameter Name and values a and b, the result is (Name -eq 'a' -or Name -eq
            // 'b'). An empty list returns false on the first call.
            var filterFormat = string.Join(" -or ", filterValues.ToArray());
            filterFormat = "(" + filterFormat + ")";
            filter = filterFormat;
            return true;
        }

        public bool MoreDataLeft()
        {
            return _currentSId < _paramValues.Count;
        }
    }
}

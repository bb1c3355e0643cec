/*
 * Serializable list of per-container session records, and the type SessionConfigStore loads and
 * saves; the list starts empty, not null.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.DataRiskCounters
{
    [Serializable]
    public class StateInTimeSessionConfiguration
    {
        private List<StateInTimeContainerConfiguration> _configuration = new List<StateInTimeContainerConfiguration>();
        public List<StateInTimeContainerConfiguration> Configuration { get => _configuration; set => _configuration = value; }
    }

}

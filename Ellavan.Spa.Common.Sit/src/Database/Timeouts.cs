/*
 * Supplies the database facade with one timeout: OptimizeTimeout returns the SIT import timeout
 * given at construction.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Database
{
    internal class Timeouts : DatabaseFacade.ITimeouts
    {
        private readonly TimeSpan _sitImportTimeout;
        public Timeouts(TimeSpan sitImportTimeout)
        {
            _sitImportTimeout = sitImportTimeout;
        }

        public TimeSpan OptimizeTimeout => _sitImportTimeout;
    }
}

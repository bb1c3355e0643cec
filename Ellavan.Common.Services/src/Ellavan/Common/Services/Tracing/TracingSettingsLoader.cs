/*
 * Ties a repository path to a loader delegate, so callers get TracingSettings without knowing
 * either one; each GetSettings call runs the delegate again, with no caching.
 */
using System;

namespace Ellavan.Common.Services.Tracing {
    public class TracingSettingsLoader
    {
        private readonly string _commonRepositoryPath;
        private readonly Func<string, TracingSettings> _tracingSettingsLoader;

        public TracingSettingsLoader(string commonRepositoryPath, Func<string, TracingSettings> tracingSettingsLoader)
        {
            _commonRepositoryPath = commonRepositoryPath;
            _tracingSettingsLoader = tracingSettingsLoader;
        }

        public TracingSettings GetSettings()
        {
            return _tracingSettingsLoader(_commonRepositoryPath);
        }
    }
}

/*
 * Wraps the provider from which a refresh task obtains its Parameters; the constructor throws on a
 * null provider, so ParametersProvider never returns null.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.Spa.Sit.Host.Refresh
{
    internal class Arguments : TaskArguments
    {
        private readonly IProvider<Parameters> _parametersProvider;

        public Arguments(IProvider<Parameters> parametersProvider)
        {
            _parametersProvider = Throw.IfNullElseReturn(parametersProvider, StringResources.Get(-843020951));
        }

        public IProvider<Parameters> ParametersProvider => _parametersProvider;
    }
}

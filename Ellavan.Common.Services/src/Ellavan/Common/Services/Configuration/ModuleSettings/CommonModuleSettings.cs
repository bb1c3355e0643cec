/*
 * Holds three integer settings with built-in defaults of 5, 20 and 259200, each a plain public
 * property with no range checks, so a minimum above the maximum is accepted as given.
 */
namespace Ellavan.Common.Services.Configuration.ModuleSettings
{
    public class CommonModuleSettings
    {
        private int containerThreadPoolMinThreads = 5;

        public int ContainerThreadPoolMinThreads
        {
            get => this.containerThreadPoolMinThreads;
            set => this.containerThreadPoolMinThreads = value;
        }

        private int containerThreadPoolMaxThreads = 20;

        public int ContainerThreadPoolMaxThreads
        {
            get => this.containerThreadPoolMaxThreads;
            set => this.containerThreadPoolMaxThreads = value;
        }

        private int scopeRunningTimeout = 259200;

        public int ScopeRunningTimeout
        {
            get => this.scopeRunningTimeout;
            set => this.scopeRunningTimeout = value;
        }

        public override string ToString()
        {
            // This text is what ModuleSettingsReader writes to the trace after loading settings of
            // this type.
            return $"[ContainerThreadPoolMinThreads:{this.ContainerThreadPoolMinThreads}]" +
                   $"[ContainerThreadPoolMaxThreads:{this.ContainerThreadPoolMaxThreads}]" +
                   $"[ScopeRunningTimeout:{this.ScopeRunningTimeout}";
        }
    }
}

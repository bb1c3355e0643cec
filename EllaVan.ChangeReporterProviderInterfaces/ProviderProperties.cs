// Part of EllaVan.ChangeReporterProviderInterfaces, written from the provider that implements it
// (139 Windows Server provider, its ProviderCommonHelper.ProviderPropertiesImpl): properties the console
// may ask a provider for and commands it may hand it, each by kind; and a provider's second scheduled
// task (139 keeps one beside its main task).
namespace EllaVan.ChangeReporterProviderInterfaces
{
    /// <summary>The properties a provider may answer (139: whether its agents are in use).</summary>
    public enum SupportedPropertiesType
    {
        ProviderEnabled
    }

    /// <summary>The commands a provider may carry out; 139 carries out none.</summary>
    public enum SupportedCommandsType
    {
    }

    /// <summary>The input of a command.</summary>
    public interface ICommandInputParameter
    {
    }

    public interface IChangeReporterProviderProperties
    {
        /// <summary>False when the provider has no such property of type T.</summary>
        bool TryGetPropertyValue<T>(SupportedPropertiesType property, out T value);

        /// <summary>False when the provider has no such command taking T.</summary>
        bool TryExecuteCommand<T>(SupportedCommandsType type, T parameters) where T : ICommandInputParameter;
    }

    /// <summary>A provider that keeps a second scheduled task for a managed object.</summary>
    public interface IChangeReporterProviderAdditionalTask
    {
        void ScheduleAdditionalTask(IChangeReporterProviderClientProxy clientProxy);

        void DeleteAdditionalTask(IChangeReporterProviderClientProxy clientProxy);
    }
}

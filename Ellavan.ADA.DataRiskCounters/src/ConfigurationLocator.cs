/// <summary>
/// Finds the counter values for one report definition (kind, customer id and parameters);
/// ReportDataProvider answers from the reporting database, ReportBase asks it.
/// </summary>
internal abstract class ConfigurationLocator
{
    internal abstract NamedGroup FindConfiguration(ContainerDefinition definition);
}

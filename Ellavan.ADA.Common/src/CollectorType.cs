/// <summary>
/// Names the settings group for each collector kind.
/// </summary>
internal enum CollectorType
{
    AdCollectorSettings,
    EventCollectorCollectorSettings,
    ExchCollectorSettings,
    GpCollectorSettings,
    // Settings histories of the attribute lists (VersionSettingsHistory).
    ActiveDirectoryAttributesXml,
    ActiveDirectorySchemaExtendedAttributesXml
}

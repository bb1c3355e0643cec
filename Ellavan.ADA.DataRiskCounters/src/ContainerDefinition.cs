/*
 * Holds a SensitiveDataReportType, a description and a collection of NamedValue2 entries, all
 * exposed through get and set methods.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

internal sealed class ContainerDefinition
{
    private SensitiveDataReportType m_TaskNames;
    private string m_Description;
    private readonly ICollection<NamedValue2> m_Entries = new Collection<NamedValue2>();
    public ContainerDefinition()
    {
    }

    public SensitiveDataReportType GetTaskNames()
    {
        return m_TaskNames;
    }

    public void SetTaskNames(SensitiveDataReportType taskNames)
    {
        m_TaskNames = taskNames;
    }

    public string GetDescription()
    {
        return m_Description;
    }

    public void SetDescription(string description)
    {
        m_Description = description;
    }

    /// <summary>
    /// Returns the live collection created with the object, never null, so callers add entries to
    /// it directly.
    /// </summary>
    public ICollection<NamedValue2> GetEntries()
    {
        return m_Entries;
    }

}

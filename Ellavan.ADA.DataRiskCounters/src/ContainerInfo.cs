/// <summary>
/// Mutable holder for a name and long start and end values; nothing here checks that start is not
/// after end, and unset values stay null and zero.
/// </summary>
internal sealed class ContainerInfo
{
    private string m_Name;
    private long m_Start;
    private long m_End;

    public string GetName()
    {
        return m_Name;
    }

    public void SetName(string name)
    {
        m_Name = name;
    }

    public long GetStart()
    {
        return m_Start;
    }

    public void SetStart(long start)
    {
        m_Start = start;
    }

    public long GetEnd()
    {
        return m_End;
    }

    public void SetEnd(long end)
    {
        m_End = end;
    }
}

/*
 * Two small mutable holders: an on/off flag that starts enabled, and a record pairing a Guid with
 * a validity window. Values pass only through get and set methods, which store whatever they
 * receive without comparing the two bounds.
 */
using System;

internal sealed class SwitchState
{
    private bool clause = true;
    public SwitchState()
    {
    }
    public bool GetEnabled()
    {
        return clause;
    }
    public void SetEnabled(bool clause)
    {
        this.clause = clause;
    }
}
public sealed class TimedRecord
{
    public TimedRecord()
    {
    }
    private Guid guid;
    /// <summary>
    /// With these defaults, a record whose bounds are never set spans the whole DateTime range,
    /// from MinValue to MaxValue.
    /// </summary>
    private DateTime date = DateTime.MinValue;
    private DateTime before = DateTime.MaxValue;
    public Guid GetRecordId()
    {
        return guid;
    }
    public void SetRecordId(Guid guid)
    {
        this.guid = guid;
    }
    public DateTime GetValidFrom()
    {
        return date;
    }
    public void SetValidFrom(DateTime date)
    {
        this.date = date;
    }
    public DateTime GetValidUntil()
    {
        return before;
    }
    public void SetValidUntil(DateTime before)
    {
        this.before = before;
    }
}

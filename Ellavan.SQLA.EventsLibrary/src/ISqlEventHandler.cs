/*
 * Handles SQL events one at a time, with a Flush method.
 */
using Ellavan.SQLA.EventsLibrary.Common;

internal interface ISqlEventHandler
{
    void HandleEvent(SqlEvent sqlEvent);

    void Flush();
}

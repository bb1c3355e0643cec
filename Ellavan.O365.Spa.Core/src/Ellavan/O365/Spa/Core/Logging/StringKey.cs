// Written from its caller (AicLogEventFactory): the keys of the message-table strings whose events
// get this machine's name inserted (EventWriterSpecialInsertionStringDecorator). The message table
// is not in the tree; the numbers here are placeholders that match none of the events this
// assembly writes.
namespace Ellavan.O365.Spa.Core.Logging
{
    public enum StringKey
    {
        AppRootFolder = 1,
        ApplicationMode = 2
    }
}

/// <summary>
/// Contract that writes one message string.
/// </summary>
internal interface IMessageWriter
{
    void WriteMessage(string message);
}

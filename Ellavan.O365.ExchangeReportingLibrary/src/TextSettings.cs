// Lost from the tree; written from its callers (ReportingAgent's workflow factory): six text
// slots that the agent fills and the workflow factory reads by position. A slot never set reads
// as null.
internal sealed class TextSettings
{
    private readonly string[] values = new string[6];

    public string GetFirstValue() { return values[0]; }
    public string GetSecondValue() { return values[1]; }
    public string GetThirdValue() { return values[2]; }
    public string GetFourthValue() { return values[3]; }
    public string GetFifthValue() { return values[4]; }
    public string GetSixthValue() { return values[5]; }

    public void SetFirstValue(string value) { values[0] = value; }
    public void SetSecondValue(string value) { values[1] = value; }
    public void SetThirdValue(string value) { values[2] = value; }
    public void SetFourthValue(string value) { values[3] = value; }
    public void SetFifthValue(string value) { values[4] = value; }
    public void SetSixthValue(string value) { values[5] = value; }
}

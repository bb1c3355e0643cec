// Part of sessioninterfaces, missing from the tree and written from its caller (027 QuickReportUserControl):
// how a session's report is asked for, by the sessions' times or by their numbers (AsISSNUM, where the
// report then takes the same period as the pickers). The sessions in the tree are all asked for by their
// times. An extension property (C# 14), so that the sessions' interface (IChangeReporterSession) stays as
// its many implementers have it.
namespace sessioninterfaces
{
    public enum ProviderParameterStyle
    {
        AsTime,
        AsISSNUM
    }

    public static class ChangeReporterSessionParameterStyle
    {
        extension(IChangeReporterSession session)
        {
            public ProviderParameterStyle ParameterStyle
            {
                get { return ProviderParameterStyle.AsTime; }
            }
        }
    }
}

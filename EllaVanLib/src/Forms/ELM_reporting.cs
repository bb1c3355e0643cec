// Part of EllaVanLib, missing from the tree and written from its callers (004 EventManager): the
// switch that report creation runs quietly (no windows, for scheduled reports).
namespace EllaVanLib
{
    public static class ELM_reporting
    {
        public static bool Quiet_mode_Reporting;
    }
}

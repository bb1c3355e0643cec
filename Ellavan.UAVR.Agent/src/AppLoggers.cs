/// <summary>
/// The static constructor builds three shared loggers, naming the error and audit loggers after
/// type names and the trace logger after the certificate helper's full type name, then runs the
/// agent log configurator once.
/// </summary>
public static class AppLoggers
{
    public static readonly UAVR.Common.ILogger ErrorLogger;
    public static readonly UAVR.Common.ILogger AuditLogger;
    public static readonly UAVR.Common.ILogger TraceLogger;

    static AppLoggers()
    {
        ErrorLogger = new UAVR.Common.CommonLogger($"{nameof(SessionManager)}");
        AuditLogger = new UAVR.Common.CommonLogger($"{nameof(Service)}");
        var certificateLoggerProvider = typeof(UAVR.Common.Helpers.CertificateHelper);
        TraceLogger = new UAVR.Common.CommonLogger($"{certificateLoggerProvider}");

        new UAVR.Common.AgentLogConfigurator().Configure();
    }
}

// Part of EllaVanLib, missing from the tree and written from its callers (004 EventManager, 156):
// the SMTP server settings a mail sender is given.
namespace EllaVanLib
{
    public interface ISMTPSettings
    {
        string SmtpServer { get; }
        int SmtpPort { get; }
        bool SmtpAuth { get; }
        string SmtpUserName { get; }
        string SmtpPass { get; }
        bool SmtpUseSSL { get; }
        bool UseSSLImplicit { get; }
        string SmtpUserFrom { get; }
    }
}

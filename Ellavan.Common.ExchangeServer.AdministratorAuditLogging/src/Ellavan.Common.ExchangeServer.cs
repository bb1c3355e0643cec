using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Ellavan.Common.Powershell;

internal sealed class SecureStringConverter{
    public static System.Security.SecureString ToSecureString(string text){
        System.Security.SecureString result=new System.Security.SecureString();
        foreach (char character in text.ToCharArray()){
            result.AppendChar(character);
        }
        return result;
    }
}

[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder","17.0.0.0")]
[System.Diagnostics.DebuggerNonUserCode]
internal sealed class LocalizedStrings
{
    private static System.Resources.ResourceManager resourceManager;
    private static System.Globalization.CultureInfo culture;

    internal static System.Resources.ResourceManager GetResourceManager(){
        if(resourceManager==null){
            resourceManager=new System.Resources.ResourceManager(StringTable.am(-829283266),typeof(LocalizedStrings).Assembly);
        }
        return resourceManager;
    }

    internal static System.Globalization.CultureInfo GetCulture(){
        return culture;
    }

    internal static void SetCulture(System.Globalization.CultureInfo value){
        culture=value;
    }

    internal static string GetResourceString(){
        return GetResourceManager().GetString(StringTable.am(-829283287),culture);
    }
}

namespace Ellavan.Common.ExchangeServer.AdministratorAuditLogging
{
    public class AdminAuditLogConfigManager: System.IDisposable
    {
        private IPowershellConnection connection;
        private readonly string server;
        private readonly string user;
        private readonly string password;
        private AdminAuditLogSettings settings;

        public AdminAuditLogConfigManager(string server,string user,string password){
            this.server=server;
            this.user=user;
            this.password=password;
        }

        // The form the preflight handlers (019) call: the credential's domain goes in front of the user name.
        public AdminAuditLogConfigManager(string server,System.Net.NetworkCredential credential)
            :this(server,credential==null?null:(string.IsNullOrEmpty(credential.Domain)?credential.UserName:credential.Domain+"\\"+credential.UserName),credential?.Password){
        }

        public AdminAuditLogSettings Settings{
            get{return settings;}
        }

        private void SetSettings(AdminAuditLogSettings value){
            settings=value;
        }

        public void Load(){
            if(connection==null){
                Connect();
            }
            SetSettings(ReadSettings(connection));
        }

        public void Save(){
            if(connection==null||Settings==null){
                return;
            }
            WriteSettings(connection,Settings);
        }

        private static AdminAuditLogSettings ReadSettings(IPowershellConnection powershellConnection){
            using(IPowershellCommand command=powershellConnection.CreateCommand()){
                command.CommandText=StringTable.am(-829283044);
                ICollection<PSObject> results=command.Execute();
                if(results.Any()){
                    return AdminAuditLogSettingsReader.Read(results.First());
                }
            }
            throw new System.Exception(LocalizedStrings.GetResourceString());
        }

        private static void WriteSettings(IPowershellConnection powershellConnection,AdminAuditLogSettings value){
            using(IPowershellCommand command=powershellConnection.CreateCommand()){
                command.CommandText=StringTable.am(-829283014);
                command.Parameters.Add(new PowershellCommandParameter(StringTable.am(-829282984),value.AdminAuditLogEnabled));
                command.Parameters.Add(new PowershellCommandParameter(StringTable.am(-829282957),value.AdminAuditLogAgeLimit));
                command.Parameters.Add(new PowershellCommandParameter(StringTable.am(-829282961),value.AdminAuditLogCmdlets.ToArray()));
                command.Parameters.Add(new PowershellCommandParameter(StringTable.am(-829282934),value.AdminAuditLogExcludedCmdlets.ToArray()));
                command.Parameters.Add(new PowershellCommandParameter(StringTable.am(-829282899),value.AdminAuditLogParameters.ToArray()));
                if(value.LogLevel!=LogLevel.Undefined){
                    command.Parameters.Add(new PowershellCommandParameter(StringTable.am(-829282869),value.LogLevel.ToString()));
                }
                command.Parameters.Add(new PowershellCommandParameter(StringTable.am(-829282822),false));
                command.Parameters.Add(new PowershellCommandParameter(StringTable.am(-829282840),true));
                command.Execute();
            }
        }

        private void Connect(){
            connection=Ellavan.Common.Powershell.Exchange.ExchangeOnPremisesPowershellConnection.Create(server,user,password,900000,new string[]{StringTable.am(-829283044),StringTable.am(-829283014)});
            connection.Open();
        }

        public void Dispose(){
            System.IDisposable disposable=connection as System.IDisposable;
            if(disposable!=null){
                disposable.Dispose();
            }
        }
    }

    public class AdminAuditLogSettings
    {
        private bool adminAuditLogEnabled;
        private readonly ICollection<string> adminAuditLogCmdlets=new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        private LogLevel logLevel;
        private readonly ICollection<string> adminAuditLogExcludedCmdlets=new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        private readonly ICollection<string> adminAuditLogParameters=new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        private System.TimeSpan adminAuditLogAgeLimit;
        private string version;

        public AdminAuditLogSettings(){}

        public bool AdminAuditLogEnabled{
            get{return adminAuditLogEnabled;}
            set{adminAuditLogEnabled=value;}
        }

        public ICollection<string> AdminAuditLogCmdlets{
            get{return adminAuditLogCmdlets;}
        }

        public LogLevel LogLevel{
            get{return logLevel;}
            set{logLevel=value;}
        }

        public System.TimeSpan AdminAuditLogAgeLimit{
            get{return adminAuditLogAgeLimit;}
            set{adminAuditLogAgeLimit=value;}
        }

        public ICollection<string> AdminAuditLogExcludedCmdlets{
            get{return adminAuditLogExcludedCmdlets;}
        }

        public ICollection<string> AdminAuditLogParameters{
            get{return adminAuditLogParameters;}
        }

        public string Version{
            get{return version;}
            set{version=value;}
        }
    }

    public enum LogLevel{Undefined,None,Verbose,Disable}
}

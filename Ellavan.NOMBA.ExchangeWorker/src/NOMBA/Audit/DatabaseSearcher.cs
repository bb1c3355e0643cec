/*
 * Lists the mailbox databases on one Exchange server over a remote PowerShell connection and keeps
 * only those whose mounted-server attribute matches a fixed Logger2 value. The credential-based
 * EnumerateDatabases builds and disposes its own connection, then hands it to the connection-based
 * overload. That overload opens the connection, runs Get-MailboxDatabase and passes the returned
 * objects to Convert, which filters them into a list of identity strings. ServerInfo is a plain
 * holder for a server's name, domain and Exchange version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan;
using Ellavan.Common.Services.Security;
using Ellavan.Platform.LogActivity;
using Ellavan.Powershell;
using Ellavan.Powershell.Exchange;
using Ellavan.Powershell.PowershellHelpers;
using EllaVanLib.NOMBA;
using Ellavan.NOMBA.Settings;
using Ellavan.NOMBA.Exchange;
namespace NOMBA.Audit
{
   internal class DatabaseSearcher
   {
       /// <summary>
       /// Builds a connection from the target server's ServerName and the given credentials, with
       /// retry settings read through NombaRegistryKeys, and delegates the query to the overload
       /// below.
       /// </summary>
       public static IList<string> EnumerateDatabases(ServerInfo TargetServer, String userName, String secret)
       {
           Exchange2010ConnectionStringBuilder connectionStringBuilder = new Exchange2010ConnectionStringBuilder(true);
           connectionStringBuilder.ComputerName = TargetServer.ServerName;
           connectionStringBuilder.UserName = userName;
           connectionStringBuilder.Password = secret;
           // The retry count, fail pause and pause delta are passed to PowershellConnection as
           // read; how they are applied is decided by that class.
           int RetryCount = NombaRegistryKeys.ReadPowershellRetryCount();
           int PowershellFailPause = NombaRegistryKeys.ReadPowershellFailPause();
           int PowershellFailPauseDeltaa = NombaRegistryKeys.ReadPowershellFailPauseDelta();

           // The using block disposes the connection after the inner call returns, which is safe
           // because the inner overload materializes the result into a list first.
           using (PowershellConnection connection = new PowershellConnection(
               connectionStringBuilder.ConnectionString, userName, secret.StringToSecureString(),
               RetryCount, PowershellFailPause, PowershellFailPauseDeltaa))
           {
               return EnumerateDatabases(connection, TargetServer.ServerName);
           }
       }


       /// <summary>
       /// Opens the connection passed in but does not dispose it, so ownership stays with the
       /// caller.
       /// </summary>
       public static IList<string> EnumerateDatabases(IPowershellConnection connection, string serverName)
       {
           connection.Open(Logger2._WILD_SHEEP_HE);
           Trace.TraceInformation("Get-MailboxDatabase command for server {0}", new object[] { serverName });
           // The -ErrorAction SilentlyContinue switch suppresses non-terminating PowerShell
           // errors, so problems with a database can show up as fewer results rather than an
           // exception.
           var getDbCmd = "Get-MailboxDatabase -Server '{0}' -ErrorAction SilentlyContinue";
           // The server name is escaped with CommonHelper.EscapeString before being placed inside
           // the single-quoted -Server argument.
           getDbCmd = string.Format(getDbCmd, CommonHelper.EscapeString(serverName));

           using (var command = connection.CreateCommand())
           {
               var getDbResultCollection = command.Execute(getDbCmd);
               return Convert(getDbResultCollection).ToList();
           }
       }


       /// <summary>
       /// Keeps an entry only if its identity is non-empty and its mounted-server attribute is
       /// non-empty and equals Logger2._WINE_DESERT, ignoring case; an entry with an empty server
       /// attribute is traced as a stub and dropped. The sequence is enumerated twice, once by
       /// Count and once by the loop.
       /// </summary>
       public static IList<string> Convert(IEnumerable<System.Management.Automation.PSObject> result)
       {
           Trace.TraceInformation("Resulted {0} objects", new object[] { result.Count() });
           var names = new List<string>();
           foreach (var databasePsObject in result)
           {
               string databaseName = databasePsObject.GetAttribute(NombaConstants.IdentityAttr);
               if (!string.IsNullOrEmpty(databaseName))
               {
                   string serverName =
                       databasePsObject.GetAttribute(NombaConstants.ServerMounted);
                   Trace.TraceInformation("Database name: " + databaseName + ", Server: " + serverName);
                   if (!string.IsNullOrEmpty(serverName) &&
                       string.Compare(serverName, Logger2._WINE_DESERT, true) == 0)
                   {
                       names.Add(databaseName);
                   }
                   else
                       Trace.TraceInformation("Database name: " + databaseName + " skipped as stub (not mounted)");
               }
           }
           return names;
       }
   }


   /// <summary>
   /// Plain data holder with no validation; every property accepts null or any value.
   /// </summary>
   public class ServerInfo
   {
       private string _serverName;
       private string _name;
       private string _domain;
       private ExchangeServerVersion _serverVersion;

       public string ServerName
       {
           get
           {
               return _serverName;
           }
           set
           {
               _serverName = value;
           }
       }

       public string Name
       {
           get
           {
               return _name;
           }
           set
           {
               _name = value;
           }
       }

       public string Domain
       {
           get
           {
               return _domain;
           }
           set
           {
               _domain = value;
           }
       }

       public ExchangeServerVersion ServerVersion
       {
           get
           {
               return _serverVersion;
           }
           set
           {
               _serverVersion = value;
           }
       }
   }
}

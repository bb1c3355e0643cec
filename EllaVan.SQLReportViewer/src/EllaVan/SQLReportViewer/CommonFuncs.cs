/*
 * Validates reporting settings and starts report synchronization. The IsSettingsConfigured
 * overloads chain into SQL and SRS checks that first test the required values and then actually
 * connect to the SQL server and the report server, so true means both connections succeeded.
 * Failures surface as exceptions, which the throwException overloads either rethrow or turn into
 * false. CheckSQLConnectionParameters only inspects strings and reports the first missing value as
 * localized text, and RunReportSynchronizationProcess starts synch_reports.exe from this
 * assembly's folder with quoted key=value arguments.
 */
using System;
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.SQLReportViewer
{
  public class CommonFuncs
  {
    #region Settings Checking
    /// <summary>
    /// With checkDatabase set, the database name is also checked before any connection; a failed
    /// check either throws with the localized text or returns false, and the &amp;&amp; then skips
    /// the connection tests.
    /// </summary>
    public static bool IsSettingsConfigured(SQLReportingSettings settings, bool throwException, bool checkDatabase)
    {
      bool res = true;
      if (checkDatabase)
      {
        string errorText;
        res = CheckSQLConnectionParameters(settings.SQLServer, settings.DataBase, settings.User, settings.Password, settings.IsIntegratedSecurityEnabled, out errorText);
        if (!res)
        {
          if (throwException)
          {
            throw new ReportingSettingsNotConfiguredException(errorText);
          }
        }
      }

      return res && IsSettingsConfigured(settings, throwException);
    }

    /// <summary>
    /// Returns true or throws: both callees return true only after connecting, and they throw on
    /// missing values or on connection failures.
    /// </summary>
    public static bool IsSettingsConfigured(SQLReportingSettings settings)
    {
      return IsSQLSettingsConfigured(settings) 
        && IsSRSSettingsConfigured(settings);
    }

    /// <summary>
    /// Any exception from the checks, including connection errors, becomes false unless
    /// throwException is set, in which case it is rethrown unchanged.
    /// </summary>
    public static bool IsSettingsConfigured(SQLReportingSettings settings, bool throwException)
    {
      bool result = false;
      try
      {
        bool b = IsSettingsConfigured(settings);
        result = b;
      }
      catch (Exception)
      {
        if (throwException)
          throw;
        else
          result = false;
      }

      return result;
    }
    #endregion

    #region SQL Check
    public static bool IsSQLSettingsConfigured(SQLReportingSettings settings)
    {
      return IsSQLSettingsConfigured(settings.SQLServer, settings.User, settings.Password, settings.IsIntegratedSecurityEnabled);
    }

    private static bool IsSQLSettingsConfigured(string sqlServer, string user, string password, bool isWindowsAuth)
    {
      string errorText;
      if (!CheckSQLConnectionParameters(sqlServer, user, password, isWindowsAuth, out errorText))
        throw new ReportingSettingsNotConfiguredException(errorText);

      // A reachable server is part of being configured, so connection errors propagate to the
      // caller.
      EllaVanLib.DB_Utils.ConnectSQLServer(sqlServer, isWindowsAuth, user, password);

      return true;
    }

    public static bool CheckSQLConnectionParameters(string server, string user, string password, bool windowsAuth)
    {
      string errorText;
      return CheckSQLConnectionParameters(server, user, password, windowsAuth, out errorText);
    }

    /// <summary>
    /// Checks run in the order server, database, then (only without Windows authentication) user
    /// and password, and only the first missing value is reported; for example, server "srv" with
    /// an empty database gives the SqlDatabaseBlock text wrapped in the message template.
    /// </summary>
    public static bool CheckSQLConnectionParameters(string server, string database, string user, string password, bool windowsAuth, out string errorText)
    {
      errorText = string.Empty;
      bool result = true;

      if (string.IsNullOrEmpty(server))
      {
        errorText = Localization.SQLReportViewerUiStrings.ReportServerBlock;
        result = false;
      }
      else if(string.IsNullOrEmpty(database))
      {
        errorText = Localization.SQLReportViewerUiStrings.SqlDatabaseBlock;
        result = false;
      }
      else if (!windowsAuth)
      {
        if (string.IsNullOrEmpty(user))
        {
          errorText = Localization.SQLReportViewerUiStrings.SqlUserBlock;
          result = false;
        }
        else if (string.IsNullOrEmpty(password))
        {
          errorText = Localization.SQLReportViewerUiStrings.SqlPasswordBlock;
          result = false;
        }
      }

      if (!result)
        errorText = string.Format(Localization.SQLReportViewerUiStrings.SqlConnectionParametersMessageTemplate, errorText);

      return result;
    }

    public static bool CheckSQLConnectionParameters(string server, string user, string password, bool windowsAuth, out string errorText)
    {
      // Passes a fixed non-empty database name, so the database check always passes and only the
      // server and credentials are checked.
      return CheckSQLConnectionParameters(server, "db_name", user, password, windowsAuth, out errorText);
    }

    #endregion
    #region SRS Check

    public static bool CheckSRSConnectionParameters(string reportServer)
    {
      return !string.IsNullOrEmpty(reportServer);
     }    

    public static bool IsSRSSettingsConfigured(SQLReportingSettings settings)
    {
      return IsSRSSettingsConfigured(settings.SRSReportServer);
    }

    public static bool IsSRSSettingsConfigured(string reportServerUrl)
    {
      if (!CheckSRSConnectionParameters(reportServerUrl))
        throw new ReportingSettingsNotConfiguredException(LocalizedResources.LocalizedString20());

      // The client is disposed right after connecting; only the ability to connect is tested.
      using (ReportServerClient srs = new ReportServerClient())
      {
        srs.Connect(reportServerUrl);        
      }
      return true;
    }
    #endregion
    
    /// <summary>
    /// Only checks that SQLServer, DataBase and SRSReportServer are non-empty; unlike
    /// IsSettingsConfigured, it makes no connection and ignores user and password.
    /// </summary>
    public static bool IsSettingsConfiguredSRS(SQLReportingSettings SQLSettings)
    {
      if (string.IsNullOrEmpty(SQLSettings.SQLServer) || string.IsNullOrEmpty(SQLSettings.DataBase) || string.IsNullOrEmpty(SQLSettings.SRSReportServer))
        return false;
      else
        return true;
    }
   

    #region Run reports synchronization process
    public static void RunReportSynchronizationProcess(string reportServerUrl, string providerName, string installPath, int providerPriority, bool waitForExit)
    {
            
      System.IO.FileInfo fi = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);

      System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
      psi.WorkingDirectory = fi.DirectoryName;
      psi.FileName = "synch_reports.exe";

      // Fails early with the full path in the message instead of letting Process.Start fail.
      if (!System.IO.File.Exists(System.IO.Path.Combine(psi.WorkingDirectory, psi.FileName)))
      {
        throw new System.IO.FileNotFoundException("Trying to start missing file " + System.IO.Path.Combine(psi.WorkingDirectory, psi.FileName) + ". Please, verify, if this file is included in the installation package.");
      }

      string keyProviderName = "providerName";
      string keyInstallPath = "InstallPath";

      string keyReportServerUrl = "ReportServer";
      string keyProviderPriority = "priority";
      char delimiter = '=';
      // With D standing for Constants.ParametersDelimiter, providerName A, installPath C:\x,
      // report server srv and priority 2 give
      // providerName="A"DInstallPath="C:/x"DReportServer="srv"Dpriority="2".
      string parametersTemplate = "{1}{2}\"{3}\"{0}{4}{5}\"{6}\"{0}{7}{8}\"{9}\"{0}{10}{11}\"{12}\"";
      string paramenetrs = string.Format(parametersTemplate, Constants.ParametersDelimiter,
          keyProviderName, delimiter, StripQuotes(providerName),
          keyInstallPath, delimiter, StripQuotes(Escape(installPath)),
          keyReportServerUrl, delimiter, StripQuotes(reportServerUrl),
          keyProviderPriority, delimiter, providerPriority);

      psi.Arguments = paramenetrs;
      psi.CreateNoWindow = true;
      psi.UseShellExecute = true;
      psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

      System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi);
      // When waitForExit is set, the calling thread blocks until the synchronization process
      // exits; otherwise the method returns as soon as the process is started.
      if (waitForExit)
        p.WaitForExit();
    }

    /// <summary>
    /// Turns every backslash into a forward slash, so C:\x becomes C:/x; the input must not be
    /// null, since Replace is called on it.
    /// </summary>
    private static string Escape(string e)
    {
      while (true)
      {
        return e.Replace(@"\", "/");
      }
    }

    /// <summary>
    /// Removes double quotes so a value cannot end its quoted argument early; null and empty values
    /// pass through unchanged.
    /// </summary>
    private static string StripQuotes(string value)
    {
      if (string.IsNullOrEmpty(value))
        return value;
      return value.Replace("\"", string.Empty);
    }
    #endregion
  }
}

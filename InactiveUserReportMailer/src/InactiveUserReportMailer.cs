/*
 * Builds inactive-user reports and mails them over SMTP. SendBatchedReports filters and sorts a
 * user list, cuts it into chunks and passes each chunk to SendReport, which mails either an HTML
 * report or a CSV attachment. SendManagerReports mails one HTML report per folder owner, whose
 * address it looks up in LDAP. SendReport(CTaskInfo) mails a critical-error notice. Every path
 * reaches SendEmail, which picks SmtpClient or the System.Web.Mail (CDO) sender from the task's
 * SSL settings. Chunk size and the cleanup switch come from registry values, and failures go to
 * trace, to the event writer and to LastError.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using Ellavan.IUT.Library;
using Ellavan.IUT.Library.Events;
using Ellavan.IUT.Library.Factories;
using sessioninterfaces;

internal sealed class InactiveUserReportMailer
{ 
	/// <summary>
	/// Receives warning events for failed deliveries; passed on to the body builders so they can
	/// report their own problems.
	/// </summary>
	private readonly IEventWriter _eventWriter; 

    /// <summary>
    /// Text of the most recent delivery failure. It is reset to empty before each recipient
    /// attempt, so after a loop it describes only the last failed attempt, not all of them.
    /// </summary>
    public string LastError = String.Empty;
    public InactiveUserReportMailer(IEventWriter eventWriter)
      {
      _eventWriter = eventWriter; 
 }
    /// <summary>
    /// Deliver the report to all administrators, split into chunks of users
    /// </summary>
    /// <param name="taskInfo"></param>
    /// <param name="users"></param>
    public void SendBatchedReports(CTaskInfo taskInfo, ArrayList users)
    {
        Trace.TraceInformation("Processing Email - report for all users in one email");

        // Sort users by domain
        users.Sort(new SortComparer()); 

        int u;
        bool mailSent = true;

        int chunksize = this.GetProcessingChunkCount();
        bool isreportCleanup = this.GetAllowReportCleanup();  

        ArrayList users1 = new ArrayList(chunksize);

        // Build and mail DomainAdmin-specific reports
        for (u = 0; u < users.Count; u++)
        {
            // If user were unlocked or enabled (See SDK and Correlation with UF)
            // then report "View All Users" shouldn't contain this users
            if (!((ADInactUserTracker.SUserInfo) users[u]).Enabled && string.IsNullOrEmpty(((ADInactUserTracker.SUserInfo)users[u]).userOutReportInfo))
            {
                if (Globals.TraceLevel > 0)
                {
                    Trace.TraceInformation("Out report user: " + ((ADInactUserTracker.SUserInfo)users[u]).sAMAccountName);
                    Trace.TraceInformation("User: " + ((ADInactUserTracker.SUserInfo)users[u]).Enabled.ToString() + "; Out report info: " + ((ADInactUserTracker.SUserInfo)users[u]).userOutReportInfo);                    
                }
            }
            else
            {
                users1.Add(users[u]);
                // A chunk is sent as soon as it fills. For example, with chunksize 2500 and 6000
                // kept users, mail goes out at the 2500th and 5000th user, and the remaining 1000
                // are sent after the loop. GetProcessingChunkCount never returns zero or less, so
                // this modulo cannot divide by zero.
                if (users1.Count % chunksize == 0)
                {
                    // Clearing the flag records that at least one report went out, which
                    // suppresses the cleanup send below.
                    mailSent = false;

                    this.SendReport(taskInfo, users1);

                    // The list object is reused for the next chunk, so SendReport must finish with
                    // it before this call returns.
                    users1.Clear();
                }
            }

        }

        if (users1.Count > 0)
        {
            mailSent = false;
            this.SendReport(taskInfo, users1);
        }

        // Reached with mailSent still true only when no user passed the filter. When cleanup is
        // allowed, users1 is empty here, so an empty report is still mailed.
        if (isreportCleanup && mailSent)
            this.SendReport(taskInfo, users1);
    }

    private void SendReport(CTaskInfo taskInfo, ArrayList users1)
    {
        // An empty list, as in the cleanup send, never takes the CSV path. It falls through to the
        // HTML template report instead.
        if (taskInfo.IsUseCSV && users1.Count > 0)
            this.SendReportMailWithCsv(taskInfo, users1);
        else
        {
            // Get the path of the report template
            string pathReportTemplate = SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, taskInfo.templateFolder, SharedFuncs.TemplateType.Task);

            // Read appropriated report XML file
            CustomMailReportIut CMRI = new CustomMailReportIut(pathReportTemplate, Globals.MbFullVersion);

            // Setup mail message
            MailMessage Message = new MailMessage();

            Message.IsBodyHtml = true; // Seting mail HTML property

            SetMessageSubjectIfItIsEmpty(CMRI, Message);

            // Placeholders in the template subject are replaced with the managed object name and
            // the task's MP name.
            Message.Subject = Message.Subject.Replace("%ManObj%", HelperFunc.GetManagedObjectName(taskInfo));
            Message.Subject = Message.Subject.Replace("%MP_Name%", taskInfo.MPName);

            // Set mail message
            Message.Body += ReportBodyBuilder.BuildMessageBody(taskInfo, users1, CMRI,
                                                           CMRI.Header, SharedFuncs.TemplateType.Task, _eventWriter);

            // The body text is saved through NotificationHelper only when both image checks return
            // false.
            bool imageExist = !NotificationHelper.IsImageExist() && !NotificationHelper.IsLogoImage();

            if (imageExist)
            {
                NotificationHelper.SaveText(Message.Body);
            }

            this.SendReportsByMail(taskInfo, Message);
        }                        
    }

    // Send the report by mail to every administrator address of the task
    private void SendReportsByMail(CTaskInfo taskInfo, MailMessage Message)
    {
        // setup mail envelope (From + To) according to server
        foreach (string Admin in taskInfo.lstAdminAddrs)
        {
            this.LastError = string.Empty;

            // The same MailMessage is reused for every administrator, so the recipient list is
            // emptied before each address is added. Each message therefore goes to exactly one
            // administrator.
            Message.To.Clear();

            // A failure for one administrator, including a malformed address rejected by To.Add,
            // is logged and recorded. The loop then goes on to the next address.
            try
            {
                Message.To.Add(Admin);
                // sending email
                this.SendEmail(Message, taskInfo);
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("InnerException: {0};\r\nMessage: {1}",
                        ex.Message, ex.InnerException);

                _eventWriter.WriteEvent(Event.GetTargetWarningEvent(HelperFunc.GetManagedObjectName(taskInfo), string.Format("Error sending to administrator's email {0}", Admin), ex));

                NotificationHelper.SaveText(string.Format(LocalizedStrings.LocalizedText122(), Admin, LastError));
                Trace.TraceError(string.Format("Error sending email report, exception: {0}", ex)); // continue to next report
            }
                            
        }
    }

    private void SendReportMailWithCsv(CTaskInfo taskInfo, ArrayList users)
    {
        Trace.TraceInformation("Processing Email - report for all users in csv form");

        // The file name is the encoded managed-object name plus a localized suffix.
        string csvFileName = Shared_Methods.ConvertNormalToEncodedManObjName(HelperFunc.GetManagedObjectName(taskInfo)) + LocalizedStrings.LocalizedText001();

        try
        {
            CsvFile result = null;

            // The using block disposes the CSV file before DeleteGeneratedCsvFile runs below, so
            // the file handle is released first.
            using (var csvFile = new CsvFile(csvFileName))
            {
                result = csvFile;

                CsvReportBuilder csvReportBuilder = new CsvReportBuilder(result);
                Attachment data;
                string pathReportTemplate = SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, taskInfo.templateFolder, SharedFuncs.TemplateType.Task);
                CustomMailReportIut cmri = this.CreateCMRInstance(pathReportTemplate);

                // Fills the CSV builder with one row set built from the users and the task
                // template.
                ReportDirector.Construct(csvReportBuilder, users, cmri);

                data = null;
                try
                {
                    // The attachment is returned through data so that it can be disposed here even
                    // when sending throws.
                    var mail = BuildMailMessageWithOneLineInBody(taskInfo, csvReportBuilder, out data);

                    this.SendReportsByMail(taskInfo, mail);
                }
                finally
                {
                    // Disposing the attachment releases the report content it wraps before the CSV
                    // file itself is disposed.
                    if (data != null)
                        data.Dispose();
                }
            }

            this.DeleteGeneratedCsvFile(csvFileName);
        }
        catch (Exception ex)
        {
            // Any failure while building or sending the CSV report is answered with an error mail
            // to the same administrators. In that case the CSV file is not deleted.
            Trace.TraceError(string.Format("Error sending email report, exception: {0}", ex));

            SendErrorMail(taskInfo, ex);

        }
    }

    private void SendErrorMail(CTaskInfo taskInfo, Exception ex)
    {
        MailMessage mail = BuildMessageWithExceptionInfo(taskInfo, ex, this._eventWriter);
        this.SendReportsByMail(taskInfo, mail);

    }

    /// <summary>
    /// Mails a critical-error notice built only from the task settings, with no user list. It uses
    /// the same subject rules and per-administrator delivery as the HTML report.
    /// </summary>
    public void SendReport(CTaskInfo info)
    {
        Trace.TraceInformation("Processing Email Indicator Report");

        // Get the path of the report template
        string pathReportTemplate = SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, info.templateFolder, SharedFuncs.TemplateType.Task);

        // Read appropriated report XML file
        CustomMailReportIut CMRI = new CustomMailReportIut(pathReportTemplate, Globals.MbFullVersion);

        // Setup mail message
        MailMessage Message = new MailMessage {IsBodyHtml = true};

        SetMessageSubjectIfItIsEmpty(CMRI, Message);
        Message.Subject = Message.Subject.Replace("%ManObj%", HelperFunc.GetManagedObjectName(info));
        Message.Subject = Message.Subject.Replace("%MP_Name%", info.MPName);

        // Set mail message
        Message.Body += ReportBodyBuilder.BuildMessageBody(info, _eventWriter, ReportBodyBuilder.MessageKind.CriticalError);

        this.SendReportsByMail(info, Message);
    }

    private void SendEmail(MailMessage Message, CTaskInfo taskInfo)
    {
        // SmtpClient's EnableSsl negotiates TLS on an already opened connection. Implicit SSL,
        // where the connection starts encrypted, is therefore handled by the CDO-based sender.
        if (taskInfo.bUseSSL && taskInfo.bUseSSLImplicit)
        {
            SendEmailManual(taskInfo, Message);
        }
        else
        {
            SmtpClient objClient = new SmtpClient()
            {
                Host = taskInfo.strSmtpServer, 
                Port = taskInfo.nSmtpPort, 
                EnableSsl = taskInfo.bUseSSL,
            };

            NetworkCredential Credential = new NetworkCredential();

            if (taskInfo.bUseAuth)
            {
                // An account such as "CORP\\mailer" splits into Domain "CORP" and UserName
                // "mailer". A name without a backslash becomes the user name alone. A name with
                // two or more backslashes also keeps only its first part as the user name.
                string[] tmpSmtpUser = taskInfo.strUserName.Split(new char[] { '\\' });

                if (tmpSmtpUser.Length == 2)
                {
                    Credential.Domain = tmpSmtpUser[0];
                    Credential.UserName = tmpSmtpUser[1];
                }

                else
                    Credential.UserName = tmpSmtpUser[0];

                Credential.Password = taskInfo.strUserPassword;

                objClient.Credentials = Credential;
            }

            // The timeout is in milliseconds, so 100000 allows 100 seconds per send.
            objClient.Timeout = 100000;
            Message.SubjectEncoding = System.Text.Encoding.UTF8; 
            Message.BodyEncoding = System.Text.Encoding.UTF8; 

            try {
                Message.From = taskInfo.strSmtpUser.Contains("@") ?
                        new MailAddress(taskInfo.strSmtpUser) :
                        new MailAddress(string.Format("{0}@{1}", taskInfo.strSmtpUser, taskInfo.strDomainName));
                objClient.Send(Message);
            }
            catch(Exception ex) {
                this.LastError = string.Format("InnerException: {0}; \r\n Message: {1}", 
                    ex.Message, (ex.InnerException == null ? string.Empty : ex.InnerException.Message));

                // Every send failure is rethrown as InvalidOperationException carrying LastError,
                // so callers need only one catch type.
                throw new InvalidOperationException(this.LastError);
            }
        }
    }
    
    private void SendEmailManual(CTaskInfo taskInfo, MailMessage Message)
    {
        // Pass in a datatype of (System.Web.Mail.MailMessage) for the message.
        System.Web.Mail.MailMessage message = new System.Web.Mail.MailMessage();

        // Set SmtpServer
        message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", taskInfo.strSmtpServer);

        // SMTP port
        message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", taskInfo.nSmtpPort);

        // send method
        message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", 1);

        if (taskInfo.bUseAuth)
        {
            // Set login (send as) and password use authenticated SMTP server
            message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", taskInfo.strSmtpUser);
            message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", taskInfo.strUserPassword);
        }

        // SSL 
        message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", taskInfo.bUseSSLImplicit);
        message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpconnectiontimeout", 100);


        // try setting from
        try
        {
            message.From = taskInfo.strSmtpUser.Contains("@") ? new MailAddress(taskInfo.strSmtpUser).ToString() :
                                new MailAddress(string.Format("{0}@{1}", taskInfo.strSmtpUser, taskInfo.strDomainName)).ToString();
            message.Subject = Message.Subject;
            message.BodyEncoding = Message.SubjectEncoding;
            message.Body = Message.Body;
            message.BodyFormat = Message.IsBodyHtml ? System.Web.Mail.MailFormat.Html : System.Web.Mail.MailFormat.Text;
            // CDO takes a single To value here, so the message is sent once per recipient of the
            // source MailMessage.
            foreach (MailAddress ma in Message.To)
            {
                message.To = ma.Address;
                System.Web.Mail.SmtpMail.Send(message);
            }
        }
        catch (COMException ex)
        {
            this.LastError = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
            Trace.TraceInformation("Smtp COMException: {0}; \r\n Inner Exception: {1}", ex.Message, ex.InnerException);
            throw new InvalidOperationException(this.LastError);
        }
    }
    
    /// <summary>
    /// Each entry in listCustomerFolders maps a directory path (the key) to an ArrayList of users,
    /// and one report is mailed per entry. The template is loaded once and shared by all entries.
    /// </summary>
    public void SendManagerReports(CTaskInfo taskInfo, Hashtable listCustomerFolders)
    {
        Trace.TraceInformation("Processing Email FolderToReport - report for folders in %SpecialFolder% section");

        if (listCustomerFolders == null)
            Trace.TraceInformation("Customer folders collection is a null reference!");
        else
        {
            MailMessage Message;

            string to;

            // Get the path of the report template
            string pathReportTemplate = SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, taskInfo.templateFolder, SharedFuncs.TemplateType.SpecialFolder);

            // Read appropriated report XML file
            CustomMailReportIut CMRI = new CustomMailReportIut(pathReportTemplate, Globals.MbFullVersion);

            foreach (DictionaryEntry oUsers in listCustomerFolders)
            {
                try
                {
                    to = string.Empty;

                    string ldapSearch = string.Format("LDAP://{0}", oUsers.Key);
                    
                    // The first lookup reads the "mail" attribute of the entry named by the key
                    // itself. Any error there is only traced, and the code falls back to the
                    // account search below.
                    try{
                        var de = LdapFactory.GetDirectoryEntry(ldapSearch);

                        if (de.Properties.Contains("mail"))
                        {
                            to = de.Properties["mail"][0].ToString();
                        }

                        if (string.IsNullOrEmpty(to))
                            Trace.TraceError("User " + ldapSearch + " has not \"mail\" property in his account!");
                    }
                    catch
                    {
                        Trace.TraceError("User " + ldapSearch + " has not \"mail\" property in his account!");
                    }
                    

                    if (string.IsNullOrEmpty(to))
                    {
                        string[] props = { "mail", "memberOf" };

                        string key = oUsers.Key.ToString();
                        key = key.ToLower();
                        // The lowercased key is cut at its first ",cn=" so that only the leading
                        // component is kept before it is used as an account name.
                        int indexOfInvalidPart = key.IndexOf(",CN=", System.StringComparison.OrdinalIgnoreCase);
                        if (indexOfInvalidPart >= 0)
                        {
                            key = key.Remove(indexOfInvalidPart, key.Length - indexOfInvalidPart);
                        }
                        indexOfInvalidPart = key.IndexOf(",OU=", System.StringComparison.OrdinalIgnoreCase);

                        if (indexOfInvalidPart >= 0)
                        {
                            key = key.Remove(indexOfInvalidPart, 3);
                        }

                        ldapSearch = "LDAP://" + taskInfo.strDomainName;

                        var deSearch = LdapFactory.GetDirectoryEntry(ldapSearch);

                        // The derived name is escaped before it enters the sAMAccountName filter,
                        // and the whole domain subtree is searched. FindOne returns null when
                        // nothing matches, and the ?. below then leaves no address.
                        var search = new DirectorySearcher(deSearch, "(sAMAccountName=" + EscapeLdapFilterValue(key) + ")", props, SearchScope.Subtree);

                        var searchResult = search.FindOne();

                        deSearch = searchResult?.GetDirectoryEntry();
                        if (deSearch != null && deSearch.Properties.Contains("mail"))
                        {
                            to = (string)deSearch.Properties["mail"][0];                               
                        }                          

                    }

                    var userList = (ArrayList)oUsers.Value;

                    // Entries with no users send nothing and set no error.
                    if (userList.Count > 0)
                    {
                        userList.Sort(new SortComparer());

                        if (!string.IsNullOrEmpty(to))
                        {
                            #region Email body

                            Message = new MailMessage {IsBodyHtml = true};

                            SetMessageSubjectIfItIsEmpty(CMRI, Message);

                            Message.Subject = Message.Subject.Replace("%ManObj%", HelperFunc.GetManagedObjectName(taskInfo));
                            Message.Subject = Message.Subject.Replace("%MP_Name%", taskInfo.MPName);

                            Message.Body += ReportBodyBuilder.BuildMessageBody(taskInfo, userList, CMRI,
                                                                            CMRI.Header, SharedFuncs.TemplateType.SpecialFolder, this._eventWriter);
                            #endregion

                            #region Mail envelope

                            this.LastError = string.Empty;

                            Message.To.Clear();

                            // A delivery failure for one folder owner is logged and the loop
                            // continues with the next entry.
                            try
                            {
                                Message.To.Add(to); 
                                this.SendEmail(Message, taskInfo);

                            }
                            catch (Exception ex)
                            {
                                this.LastError = ex.Message + ex.InnerException?.ToString();

                                _eventWriter.WriteEvent(Event.GetTargetWarningEvent(HelperFunc.GetManagedObjectName(taskInfo), string.Format("Error sending email to user's specific folder {0}", to), ex));

                                Trace.WriteLine(string.Format("Error sending email user's folder report, exception: {0}", ex));
                            }
                            #endregion
                        }
                        else
                        {
                            this.LastError = "No e-mail address was found for the report recipient";
                            Trace.TraceWarning("No e-mail address was found for {0}, report is not sent", oUsers.Key);
                        }
                    }
                }
                catch (Exception ex) {
                    this.LastError = string.Format("InnerException: {0}; \r\n Message: {1}", ex.Message,
                        (ex.InnerException == null ? string.Empty : ex.InnerException.Message));

                    _eventWriter.WriteEvent(Event.GetTargetWarningEvent(HelperFunc.GetManagedObjectName(taskInfo), string.Format("Error sending email to user's specific folder {0}", oUsers.Key), ex));

                    Trace.TraceError(string.Format("Error sending email user's folder report, exception: {0}", this.LastError));
                    break; 
                }                     
            }
        }
    }

    /// <summary>
    /// Escapes LDAP filter special characters as a backslash followed by two hex digits, so they
    /// are matched literally. For example, "a*b" becomes "a\\2ab". All other characters pass
    /// through unchanged.
    /// </summary>
    private static string EscapeLdapFilterValue(string value)
    {
        StringBuilder escaped = new StringBuilder();

        foreach (char c in value)
        {
            switch (c)
            {
                case '\\': escaped.Append("\\5c"); break;
                case '*': escaped.Append("\\2a"); break;
                case '(': escaped.Append("\\28"); break;
                case ')': escaped.Append("\\29"); break;
                case '\0': escaped.Append("\\00"); break;
                default: escaped.Append(c); break;
            }
        }

        return escaped.ToString();
    }

    private static MailMessage BuildMailMessageWithOneLineInBody(CTaskInfo taskInfo, ReportBuilder csvReportBuilder, out Attachment data)
    {
        string pathReportTemplate = SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, taskInfo.templateFolder, SharedFuncs.TemplateType.Task);
        MailMessage mail = new MailMessage();
        // The template is read here only for its subject. If that subject is empty, the localized
        // default is used.
        CustomMailReportIut cmri = new CustomMailReportIut(pathReportTemplate, true);

        // The attachment wraps the builder's report output and is handed back to the caller, which
        // must dispose it.
        data = new Attachment(csvReportBuilder.GetReport());
        mail.Attachments.Add(data);

        mail.Body = GetMessageBody(taskInfo);
        mail.IsBodyHtml = true;
        mail.Subject = string.IsNullOrEmpty(cmri.Subject) ? LocalizedStrings.LocalizedText096() : cmri.Subject;
        mail.Subject = mail.Subject.Replace("%ManObj%", HelperFunc.GetManagedObjectName(taskInfo));
        mail.Subject = mail.Subject.Replace("%MP_Name%", taskInfo.MPName); 

        return mail;
    }

    private static string GetMessageBody(CTaskInfo taskInfo)
    {
        string msg = ReportBodyBuilder.BuildCsvMessageBody(taskInfo);
        return msg;
    }

    /// <summary>
    /// Builds the fallback mail sent when CSV reporting fails. Its body carries the exception
    /// message, and its subject follows the same template-or-default and placeholder rules as the
    /// CSV mail.
    /// </summary>
    private static MailMessage BuildMessageWithExceptionInfo(CTaskInfo taskInfo, Exception ex, IEventWriter eventWriter)
    {
        string pathReportTemplate = SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, taskInfo.templateFolder, SharedFuncs.TemplateType.Task);
        MailMessage mail = new MailMessage();
        CustomMailReportIut cmri = new CustomMailReportIut(pathReportTemplate, true);

        mail.Body = GetMessageBodyError(taskInfo, ex.Message, eventWriter);
        mail.IsBodyHtml = true;
        mail.Subject = string.IsNullOrEmpty(cmri.Subject) ? LocalizedStrings.LocalizedText096() : cmri.Subject;
        mail.Subject = mail.Subject.Replace("%ManObj%", HelperFunc.GetManagedObjectName(taskInfo));
        mail.Subject = mail.Subject.Replace("%MP_Name%", taskInfo.MPName); 

        return mail;
    }

    private static string GetMessageBodyError(CTaskInfo taskInfo, string content, IEventWriter eventWriter)
    {
        string msg = ReportBodyBuilder.BuildMessageBodyError(taskInfo, content, eventWriter);
        return msg;
    }

    /// <summary>
    /// The subject is always overwritten: the template subject when it is non-empty, otherwise the
    /// localized default.
    /// </summary>
    private static void SetMessageSubjectIfItIsEmpty(CustomMailReportIut CMRI, MailMessage Message)
    {
        Message.Subject = CMRI.Subject != string.Empty ? CMRI.Subject : LocalizedStrings.LocalizedText096();
    }

    /// <summary>
    /// Defaults to true. A registry value parsing to 0 turns cleanup off and any other integer
    /// keeps it on. A missing or non-numeric value keeps the default.
    /// </summary>
    private bool GetAllowReportCleanup()
    {
        bool isreportCleanup = true;
        object reportCleanup = HelperFunc.GetRegistryValue("InactivityAllowReportCleanup");
        if (reportCleanup != null)
        {
            int reportCleanupValue;
            var parseresult = int.TryParse(reportCleanup.ToString(), out reportCleanupValue);
            if (parseresult)
            {
                isreportCleanup = (reportCleanupValue == 0 ? false : true);
            }
        }
        return isreportCleanup;
    }

    /// <summary>
    /// Defaults to 2500 users per mail. The registry value is used only when it parses as a
    /// positive integer; zero, negative or non-numeric values fall back to the default.
    /// </summary>
    private int GetProcessingChunkCount()
    {
        int chunksize = 2500;
        object chunkCountvalue = HelperFunc.GetRegistryValue("InactivityProcessingChunkCount");
        if (chunkCountvalue != null)
        {
            int chunkCount;
            var parseresult = int.TryParse(chunkCountvalue.ToString(), out chunkCount);
            if (parseresult && chunkCount > 0)
            {
                chunksize = chunkCount;
            }
        }
        return chunksize;
    }

    private CustomMailReportIut CreateCMRInstance(string pathReportTemplate)
    {
        CustomMailReportIut cmri = new CustomMailReportIut(pathReportTemplate, Globals.MbFullVersion);
        return cmri;
    }

    /// <summary>
    /// A failed delete is only traced and never thrown, so reporting continues even if the CSV file
    /// remains on disk.
    /// </summary>
    private void DeleteGeneratedCsvFile(string fileName)
    {
        Exception ex = null;

        try
        {
            string fileNameToDelete = fileName;
            File.Delete(fileNameToDelete);
            return;
        }
        catch (Exception exception)
        {
            ex = exception;
        }

        string message = string.Format("Error while deleting report file ('{0}'). Details: {1}", fileName, ex);
        Trace.TraceError(message);
    }
}

// Part of ProviderConfigFileLib, missing from the tree and written from its callers (090 ScheduleTaskAdapter,
// ECRTaskInfoMapper): a change reporter's task runs its engine with the path of a settings file
// (ADCRLib.CTaskInfo, XML) kept beside the managed object's data:
// <StoreDataPath><managed object>\TaskInfo.xml. The base mapper writes the console's settings into it;
// each provider's mapper adds its own.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ADCRLib;
using EllaVan.ChangeReporterProviderInterfaces;
using sessioninterfaces;

namespace ProviderConfigFileLib
{
    public class TaskInfoMapper
    {
        public virtual void ParseConsoleXML(CTaskInfo ti, bool settingsFileExists, IChangeReporterProviderClientProxy clientProxy)
        {
            EllaVan.ChangeReporterConfigurator.ChangeReporterSettings settings =
                ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings;
            ti.strDomainName = Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName);
            ti.strSmtpServer = settings.SMTPSettings.ServerName;
            ti.iSmtpPort = settings.SMTPSettings.Port;
            ti.strSmtpFrom = settings.SMTPSettings.FromAddress;
            ti.strSmtpUser = settings.SMTPSettings.UserName;
            ti.bUseAuth = settings.SMTPSettings.UseSmtpAuthChecked;
            ti.bUseSSL = settings.SMTPSettings.UseSSL;
            ti.strStorePath = settings.RepositorySettings.StoreDataPath;
        }

        /// <summary>The checked recipients' addresses as the settings file keeps them.</summary>
        protected ArrayList GetAdmins(List<MailAddress> mailAddresses)
        {
            ArrayList admins = new ArrayList();
            foreach (MailAddress address in mailAddresses ?? new List<MailAddress>())
                if (address.Checked)
                    admins.Add(address.Mail);
            return admins;
        }
    }

    public class TaskInfoSettingsManager
    {
        public static string SettingsFilePath(IChangeReporterProviderClientProxy clientProxy)
        {
            string store = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            return Path.Combine(store + Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName), "TaskInfo.xml");
        }

        /// <summary>
        /// Writes the managed object's settings file (what stands in it already is kept unless the
        /// mapper sets it) and returns the task's command line: the file's path in quotes.
        /// </summary>
        public string CreateTaskScheduleCommandLine(TaskInfoMapper mapper, IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
        {
            string path = SettingsFilePath(clientProxy);
            XmlSerializer serializer = new XmlSerializer(typeof(CTaskInfo));
            bool exists = File.Exists(path);
            CTaskInfo ti = null;
            if (exists)
            {
                using (StreamReader reader = new StreamReader(path))
                    ti = (CTaskInfo)serializer.Deserialize(reader);
            }
            ti = ti ?? new CTaskInfo();
            mapper.ParseConsoleXML(ti, exists, clientProxy);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (StreamWriter writer = new StreamWriter(path))
                serializer.Serialize(writer, ti);
            return "\"" + path + "\"";
        }
    }
}

/*
 * Models admin audit log search results as XML-serializable classes, with a SearchResults root
 * holding Event elements, each with attributes, cmdlet parameters, modified properties and several
 * account lists. Results are read from a file or a string with XmlSerializer, and after each load
 * every event's ObjectModified is copied into ObjectModified_orig. They can be saved back to a
 * file and deep-copied through DataContractSerializer. AALSnapshotServerManager resolves the task
 * domain's forest, asks a PowerShell connection factory for a usable server, and logs failure
 * records through the supplied error handler. AALSpecialValuesParser rewrites property values for
 * a few property names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.ActiveDirectoryServices;
namespace Ellavan.ADA.Common.Exchange2010
{
    /// <summary>
    /// Class containing results from Exchange Server Administrative Audit Log
    /// </summary>
    [Serializable]
    [XmlRoot("SearchResults")]
    public class AALResult
    {
        /// <summary>
        /// Each Event child of the root maps straight into this list, with no wrapper element. The
        /// list starts empty, so a document with no events yields zero events rather than null.
        /// </summary>
        [XmlElement("Event")]
        public List<_Event> Events = new List<_Event>();

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor.
        /// </summary>
        public AALResult()
        {
            // Default parameterless constructor
        }
        /// <summary>
        /// If the copy fails, DeepClone hands back this same instance, so callers can't count on
        /// the result being independent.
        /// </summary>
        public AALResult FullClone()
        {
            return DeepClone(this);
        }
        AALResult DeepClone(AALResult obj)
        {
            AALResult aalResultCloned = null;
            try
            {
                // The classes are marked Serializable rather than DataContract, so the serializer
                // copies fields, including XmlIgnore ones such as ObjectModified_orig and the
                // cached run date.
                DataContractSerializer cloneSerializer = new DataContractSerializer(typeof(AALResult));
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    cloneSerializer.WriteObject(memoryStream, obj);
                    // The stream must be rewound after writing, or ReadObject would start at the
                    // end and fail.
                    memoryStream.Position = 0;
                    aalResultCloned = (AALResult)cloneSerializer.ReadObject(memoryStream);
                }
            }
            catch (Exception ex)
            {
                // On failure the source reference itself is returned, and the error is only
                // traced.
                aalResultCloned = obj;
                Trace.TraceError("AALResult cloning error: " + ex.ToString());
            }
            return aalResultCloned;
        }
        /// <summary>
        ///     Reads Administrative Audit log search results from xml.
        /// </summary>
        public static AALResult GetSearchResultsFromXmlFile(string pathXml)
        {
            FileStream fs;
            AALResult aalResult;
            XmlSerializer serializer = new XmlSerializer(typeof(AALResult));
            aalResult = new AALResult();
            fs = null;
            try
            {
                // FileShare.ReadWrite lets the file be read while another handle still has it open
                // for writing.
                fs = File.Open(pathXml, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                aalResult = (AALResult)serializer.Deserialize(fs);
                // XmlSerializer never fills the XmlIgnore field ObjectModified_orig, so the
                // as-read name is kept here. FormatMO(true) later reads it even if ObjectModified
                // has been changed.
                foreach (_Event aalr in aalResult.Events)
                {
                    aalr.ObjectModified_orig = aalr.ObjectModified;
                }
            }
            catch (Exception e)
            {
                aalResult = new AALResult();
                string xmltxt = string.Empty;
                try
                {
                    // The raw text is read only so it can go into the trace message. If that read
                    // fails, a warning is traced and the empty text is used.
                    xmltxt = new StreamReader(pathXml).ReadToEnd();
                }
                catch (Exception xmlex)
                {
                    Trace.TraceWarning("Cannot read Xml file content: " + xmlex.Message);
                }
                Trace.TraceWarning("Error processing Xml document " + pathXml + Environment.NewLine + xmltxt + Environment.NewLine + e.ToString());
                // The stream is closed before the error is rethrown as AALResultException, which
                // wraps the original exception.
                if (fs != null)
                    fs.Close();
                fs = null;
                throw new AALResultException(string.Format("Error processing Xml document {0}:{1}", pathXml, e.Message), e);
            }

            if (fs != null)
                fs.Close();
            fs = null;

            return aalResult;
        }

        /// <summary>
        ///     Reads Administrative Audit log search results saved in a string.
        /// </summary>
        public static AALResult GetSearchResultsFromXmlString(string strXml)
        {
            // A null strXml throws NullReferenceException here, before the try, so it is not
            // wrapped in AALResultException.
            if (strXml.Contains("netSubnets"))
            {
                Trace.TraceInformation("--1--");
            }
            else
            {
                Trace.TraceInformation("---Before---");
            }
            AALResult aalResult;
            aalResult = new AALResult();

            StringReader strReader;
            strReader = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AALResult));

                // Any input that does not begin with a SearchResults tag carrying attributes is
                // treated as a fragment of Event elements and wrapped. This includes input that
                // starts with an XML declaration. For example, the fragment <Event Caller="a" />
                // becomes the serialized empty result's declaration and opening root tag, then the
                // fragment, then the closing root tag.
                if (!strXml.StartsWith("<SearchResults "))
                {
                    StringWriter sw = new StringWriter();
                    XmlSerializer s = new XmlSerializer(typeof(AALResult));
                    s.Serialize(sw, new AALResult());
                    string xmlstr = sw.ToString();
                    string part1split = "/>";
                    // The prefix is the serialized empty result up to its self-closing "/>", so it
                    // ends as an opening root tag. The matching closing root tag is added below.
                    int ind = xmlstr.IndexOf(part1split);
                    if (ind >= 0)
                        strXml = xmlstr.Substring(0, ind) + ">" + strXml;
                    else
                        strXml = xmlstr.Replace("<SearchResults />", ">") + strXml;
                    strXml += "</SearchResults>";
                }

                strReader = new StringReader(strXml);
                // Deserialization runs on the possibly wrapped string, so a fragment and a full
                // document yield the same shape.
                aalResult = (AALResult)serializer.Deserialize(strReader);
                foreach (_Event aalr in aalResult.Events)
                {
                    // As in the file loader, the as-read object name is kept for FormatMO(true).
                    aalr.ObjectModified_orig = aalr.ObjectModified;
                }
            }
            catch (Exception e)
            {
                aalResult = new AALResult();

                // The traced text is the string after any wrapping, not the caller's original
                // input.
                Trace.TraceWarning("Error processing Xml document " + strXml + Environment.NewLine + e.ToString());
                throw new AALResultException("Error processing Search Results Xml After:" + e.Message, e);
            }
            if (strReader != null)
                strReader.Close();
            strReader = null;

            return aalResult;
        }
        /// <summary>
        ///     Save Administrative Audit log search results as Xml.
        /// </summary>
        public static void SaveSearchResultsToXmlFile(string pathXml, AALResult aalResult)
        {
            Exception exception;
            StreamWriter file = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AALResult));
                // StreamWriter creates the file or overwrites an existing one.
                file = new StreamWriter(pathXml);
                serializer.Serialize(file, aalResult);
            }
            catch (Exception e)
            {
                exception = e;
                Trace.TraceWarning("Error saving Xml document " + pathXml + Environment.NewLine + exception.ToString());
                throw new AALResultException(string.Format("Error saving Xml document {0}:{1}", pathXml, exception.Message), exception);
            }
            // Closing flushes buffered output. Without it, the saved XML could be cut short.
            if (file != null)
                file.Close();
            file = null;
        }
        #region Nested classes
        /// <summary>
        /// One audit log entry. Plain fields map to XML attributes, and object fields map to child
        /// elements named after the field.
        /// </summary>
        [Serializable]
        [XmlRoot("Event")]
        public class _Event
        {
            /// <summary>Parameter names of admin audit log events (AALMemberUpdater).</summary>
            public static class PropNames
            {
                public const string Member = "Member";
            }

            /// <summary>
            /// MinValue marks the run date as not yet parsed.
            /// </summary>
            private DateTime runDate;
            private DateTime timeWritten;

            [XmlAttribute]
            public string Caller = String.Empty;

            [XmlAttribute]
            public string Cmdlet = String.Empty;

            [XmlAttribute]
            public string ObjectModified = String.Empty;

            /// <summary>
            /// This field is only filled by the two load methods. On events built any other way it
            /// stays empty, and FormatMO(true) then reports Other.
            /// </summary>
            [XmlIgnore]
            public string ObjectModified_orig = String.Empty;

            [XmlAttribute]
            public string OriginatingServer = String.Empty;

            [XmlAttribute("RunDate")]
            public string RunDateUTC = String.Empty;

            [XmlAttribute]
            public string Succeeded = String.Empty;

            [XmlAttribute]
            public string Error = String.Empty;

            [XmlAttribute]
            public string Identity = String.Empty;

            [XmlIgnore]
            public DateTime RunDate
            {
                // The raw text is parsed with Convert.ToDateTime under the current culture and
                // then converted to UTC. A string without an offset is treated as local time. The
                // result is cached, but a parse that yields MinValue (null text) is redone on
                // every call, and empty or malformed text throws FormatException.
                get { return runDate == DateTime.MinValue ? runDate = Convert.ToDateTime(this.RunDateUTC).ToUniversalTime() : runDate; }
            }
            
            [XmlIgnore]
            public DateTime TimeWritten
            {
                get
                {
                    // TimeWritten is plain stored state and is not serialized to XML.
                    return this.timeWritten;
                }

                set
                {
                    this.timeWritten = value;
                }
            }

            /// <summary>
            /// The parameter and property collections always exist. The six account collections
            /// below start null and are set only when the XML holds the matching element.
            /// </summary>
            public _CmdletParameters CmdletParameters = new _CmdletParameters();

            public _ModifiedProperties ModifiedProperties = new _ModifiedProperties();
            public _UserGuid UserGuid;
            public _UserNT4 UserNT4;
            public _UserCN UserCN;
            public _UserDN UserDN;
            public _UserUPN UserUPN;
            public _UserDisplayName UserDisplayName;

            /// <summary>
            /// The chosen name is lowercased, so a null name throws. The result is Canonical only
            /// when CheckCanonicalFormat accepts the name, and Other in every other case.
            /// </summary>
            public FormatModifiedObject FormatMO(bool originalMO)
            {
                FormatModifiedObject fmo = FormatModifiedObject.Other;
                string cfmO = "";
                if (originalMO)
                    cfmO = ObjectModified_orig.ToLower();
                else
                    cfmO = ObjectModified.ToLower();
                if (CheckCanonicalFormat(cfmO))
                {
                    fmo = FormatModifiedObject.Canonical;
                }
                return fmo;
            }
            /// <summary>
            /// The name is split on "/" with empty parts dropped. It is canonical only when there
            /// are at least two parts and the first contains "=". Example: "o=org/ou=admins/cn=x"
            /// gives three parts whose first has "=", so true. "example.com/Users/Bob" gives false
            /// because "example.com" has no "=". "cn=x" alone gives a single part, so false.
            /// </summary>
            public static bool CheckCanonicalFormat(string name)
            {
                bool fl = false;

                string[] names = name.Split(new string[] { @"/" }, StringSplitOptions.RemoveEmptyEntries);

                if (names.Length > 1)
                {
                    if (names[0].Contains("="))
                    {
                        fl = true;
                    }
                }

                return fl;

            }
            public string ConvertAALObjectNameToADCRPath()
            {
                string obName = ObjectModified;
                cnNamePathResolver cpr = new cnNamePathResolver();
                // An out argument must be assigned by the callee, so the value returned is
                // whatever the resolver writes. The initial ObjectModified is overwritten, and the
                // TryResolvePath result is ignored.
                cpr.TryResolvePath(this, out obName);
                return obName;
            }
            #region Collections

            /// <summary>
            ///     Class containing collection of parameters and their values used in cmdlet.
            /// </summary>
            [Serializable]
            public class _CmdletParameters
            {
                /// <summary>
                /// Each Parameter element becomes one name/value pair, in document order.
                /// </summary>
                [XmlElement("Parameter")]
                public List<_Parameter> Parameters = new List<_Parameter>();

                [Serializable]
                public class _Parameter
                {
                    [XmlAttribute]
                    public string Name = String.Empty;

                    [XmlAttribute]
                    public string Value = String.Empty;
                }
            }

            /// <summary>
            ///     Class containing old and new values of Modified Properties.
            /// </summary>
            [Serializable]
            public class _ModifiedProperties
            {
                /// <summary>
                /// Each Property element carries a property name with its old and new values.
                /// </summary>
                [XmlElement("Property")]
                public List<_Property> Properties = new List<_Property>();

                [Serializable]
                public class _Property
                {
                    [XmlAttribute]
                    public string Name = String.Empty;
                    [XmlAttribute]
                    public string OldValue = String.Empty;
                    [XmlAttribute]
                    public string NewValue = String.Empty;

                    [XmlIgnore]
                    public bool EllipsisApplied
                    {
                        get
                        {
                            // A value counts as truncated only when it is longer than the
                            // configured ValueLengthLimit and ends with "...". The settings are
                            // fetched on every call. With a limit of 10, "abcdefghijk..." (14
                            // characters) is truncated and "short..." (8 characters) is not. A
                            // null value throws.
                            Func<string, bool> isTruncatedValue = value => value.Length > Singleton<AdminAuditLogSettingsManager>.Instance.GetOrLoadSettings().ValueLengthLimit && value.EndsWith("...");
                            return isTruncatedValue(OldValue) || isTruncatedValue(NewValue);
                        }
                    }
                }
            }

            [Serializable]
            public class _UserGuid
            {
                /// <summary>
                /// Each account list holds Account elements as Name/Value pairs, and the six
                /// wrapper classes differ only in the element that contains them.
                /// </summary>
                [XmlElement("Account")]
                public List<_UserFormat> Users = new List<_UserFormat>();
            }

            [Serializable]
            public class _UserNT4
            {
                [XmlElement("Account")]
                public List<_UserFormat> Users = new List<_UserFormat>();
            }

            [Serializable]
            public class _UserCN
            {
                [XmlElement("Account")]
                public List<_UserFormat> Users = new List<_UserFormat>();
            }

            [Serializable]
            public class _UserDN
            {
                [XmlElement("Account")]
                public List<_UserFormat> Users = new List<_UserFormat>();
            }

            [Serializable]
            public class _UserUPN
            {
                [XmlElement("Account")]
                public List<_UserFormat> Users = new List<_UserFormat>();
            }

            [Serializable]
            public class _UserDisplayName
            {
                [XmlElement("Account")]
                public List<_UserFormat> Users = new List<_UserFormat>();
            }

            [Serializable]
            public class _UserFormat
            {
                [XmlAttribute]
                public string Name = String.Empty;
                [XmlAttribute]
                public string Value = String.Empty;

                /// <summary>
                /// XmlSerializer needs this constructor to create accounts while reading.
                /// </summary>
                public _UserFormat()
                {
                    //Default empty constructor
                }

                public _UserFormat(string Name, string Value)
                {
                    this.Name = Name;
                    this.Value = Value;
                }
            }

            #endregion
        }
        #endregion
    }
    /// <summary>
    /// Both methods share one flow: resolve the forest, get a valid Administrative Audit Log
    /// PowerShell connection, and report failures twice, first under one source and then with
    /// Source switched to ActiveDirectory.
    /// </summary>
    public static class AALSnapshotServerManager
    {
        /// <summary>
        /// Returns at most one entry, the connection string, when the factory returns a non-empty
        /// one. Any exception gives an empty list after logging.
        /// </summary>
        public static List<string> GetAALSnapshotServers(CTaskInfo taskInfo, IErrorHandler<ServiceRecord> errorHandler)
        {
            List<String> allServers;
            string domain;
            List<string> result = new List<string>();
            string exchangeServerConnection;
            try
            {
                // The server list is passed in empty. Failure records below are written only for
                // names the factory adds to it.
                allServers = new List<String>();
                PowerShellConnectionServerFactory powerShellConnectionServerFactory = new PowerShellConnectionServerFactory();
                // The connection is looked up for the forest of the task's domain, not for the
                // domain itself.
                domain = Singleton<DomainConfiguration>.Instance.GetForest(taskInfo.DomainName).Name; // domain's forest name
                exchangeServerConnection = powerShellConnectionServerFactory.GetValidAALPowerShellConnection(domain, taskInfo.DataProcessingAccount.UserName, taskInfo.DataProcessingAccount.Password,
                     allServers);
                if (!string.IsNullOrEmpty(exchangeServerConnection))
                {
                    result.Add(exchangeServerConnection);
                }
                // If none of Providers aren't enabled we will pass Administrative Audit Log event collection at least once.
                if (!taskInfo.ADAutoAuditEnabled && !taskInfo.EXCAutoAuditEnabledForProvider)
                {
                    foreach (string server in allServers)
                    {
                        ServiceRecord record = new ServiceRecord(server, taskInfo.DomainName, Status.Failure, ProductModule.AdministrativeLogEventCollection.ToString(), ChangeProviderType.ExchangeServers.ToString());
                        errorHandler.LogError(record);
                        record.Source = ChangeProviderType.ActiveDirectory.ToString();
                        errorHandler.LogError(record);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Administrative Audit Log Event. {0}.",ex);
                var message = string.Format(Resources.EllavanLoggingRecords.AdminAuditLogObtainServersError, ex.Message);
                // The exception message goes into the formatted record text, logged under Common
                // and then under ActiveDirectory.
                ServiceRecord record = new ServiceRecord(message, taskInfo.DomainName, Status.Failure, ProductModule.AdministrativeLogEventCollection.ToString(), ChangeProviderType.Common.ToString());
                errorHandler.LogError(record);
                record.Source = ChangeProviderType.ActiveDirectory.ToString();
                errorHandler.LogError(record);
            }
            return result;
        }
        /// <summary>
        /// Same flow as GetAALSnapshotServers, but it returns the factory's connection value
        /// directly, unfiltered, or string.Empty after an exception.
        /// </summary>
        public static string GetExchangeServer(CTaskInfo taskInfo, IErrorHandler<ServiceRecord> errorHandler)
        {
            List<String> allServers;
            string domain;
            string exchangeServerConnection = string.Empty;
            try
            {
                allServers = new List<String>();
                PowerShellConnectionServerFactory powerShellConnectionServerFactory = new PowerShellConnectionServerFactory();
                domain = Singleton<DomainConfiguration>.Instance.GetForest(taskInfo.DomainName).Name; // domain's forest name
                exchangeServerConnection = powerShellConnectionServerFactory.GetValidAALPowerShellConnection(domain, taskInfo.DataProcessingAccount.UserName, taskInfo.DataProcessingAccount.Password,
                     allServers);
                // If none of Providers aren't enabled we will pass Administrative Audit Log event collection at least once.
                if (!taskInfo.ADAutoAuditEnabled)
                {
                    if (!taskInfo.EXCAutoAuditEnabledForProvider)
                    {
                        foreach (string server in allServers)
                        {
                            ServiceRecord record = new ServiceRecord(server, taskInfo.DomainName, Status.Failure, ProductModule.AdministrativeLogEventCollection.ToString(), ChangeProviderType.ExchangeServers.ToString());
                            errorHandler.LogError(record);
                            record.Source = ChangeProviderType.ActiveDirectory.ToString();
                            errorHandler.LogError(record);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.TraceError("Administrative Audit Log Event. {0}.", exception);
                var message = string.Format(Resources.EllavanLoggingRecords.AdminAuditLogObtainServersError, exception.Message);
                ServiceRecord record = new ServiceRecord(message, taskInfo.DomainName, Status.Failure, ProductModule.AdministrativeLogEventCollection.ToString(), ChangeProviderType.Common.ToString());
                errorHandler.LogError(record);
                record.Source = ChangeProviderType.ActiveDirectory.ToString();
                errorHandler.LogError(record);
                return string.Empty;
            }
            return exchangeServerConnection;
        }
    }
    /// <summary>
    /// Rewrites logged property values for display, depending on the property name.
    /// </summary>
    public class AALSpecialValuesParser
    {
        /// <summary>
        /// The exact, case-sensitive value "DM" always becomes empty. The property names are
        /// compared without regard to case. Any exception from the helpers is traced, and the value
        /// is then returned unchanged.
        /// </summary>
        public static string ProcessValue(string propName, string value)
        {
            try
            {
                if (value == "DM")
                {
                    //dis dynamic membership    
                    return string.Empty;
                }
                //Added for msExchAssistantName attribute After column parsed in PS API
                if (string.Compare(propName, "msExchAssistantName", true) == 0)
                {
                    return ProcessDistribution(value);
                }
                //Added for MemberOf attribute After column parsed in PS API
                if (string.Compare(propName, "MemberOf", true) == 0)
                {
                    return ProcessMemberOf(value);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error in value {0}", ex.ToString());
            }
            return value;
        }
        /// <summary>
        /// Everything up to and including the first colon is dropped. Example: "1:CN=Group" becomes
        /// "CN=Group". A value without a colon is returned as is.
        /// </summary>
        static string ProcessMemberOf(string value)
        {
            if (value.Contains(":"))
            {
                return value.Substring(value.IndexOf(":") + 1);
            }
            return value;
        }
        /// <summary>
        /// When the value contains "=", it is split on "." into parts. With two parts the first
        /// part is kept, and with three the first two. With four or more, only the last part is
        /// processed. The last part is then matched against a pattern that pulls out the text
        /// before two CN levels and the names of the last two CN levels.
        /// </summary>
        static string ProcessDistribution(string value)
        {
            List<string> ret = new List<string>();
            if (value.Contains("="))
            {
                string[] s1 = value.Split('.');
                if (s1.Length == 3)
                {
                    ret.Add(string.Format("{0}", s1[0]));
                    ret.Add(string.Format("{0}", s1[1]));
                }
                if (s1.Length == 2)
                {
                    ret.Add(string.Format("{0}", s1[0]));
                }
                if (s1.Length >= 1)
                {
                    // Example: "a.b/CN=x/CN=y/CN=z" splits into "a" and "b/CN=x/CN=y/CN=z". "a" is
                    // kept and the match gives "b", "y" and "z", so the result is "a/b/y/z", with
                    // the middle CN "x" dropped. If the pattern doesn't match, the last part is
                    // kept whole.
                    Match m = Regex.Match(s1[s1.Length - 1], @"(.*)/CN=.*?/CN=([^/]+)/CN=([^/]+)");
                    if (m.Success)
                    {
                        ret.Add(String.Format("{0}", m.Groups[1].Value));
                        ret.Add(String.Format("{0}", m.Groups[2].Value));
                        ret.Add(String.Format("{0}", m.Groups[3].Value));
                    }
                    else
                    {
                        ret.Add(s1[s1.Length - 1]);
                    }
                }
            }
            else
            {
                // This pattern itself needs "CN=", so a value without "=" can never match here.
                // Such a value yields an empty list and therefore an empty string.
                Match m = Regex.Match(value, @"(.*)/CN=.*?/CN=([^/]+)/CN=([^/]+)");
                if (m.Success)
                {
                    ret.Add(String.Format("{0}", m.Groups[1].Value));
                    ret.Add(String.Format("{0}", m.Groups[2].Value));
                    ret.Add(String.Format("{0}", m.Groups[3].Value));
                }
            }
            // The kept pieces are joined with "/", and an empty list gives an empty string.
            return string.Join("/", ret.ToArray());
        }
    }
}

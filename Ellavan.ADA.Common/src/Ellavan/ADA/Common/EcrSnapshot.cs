/*
 * Enriches Exchange admin audit log events. For each event, it scans the changed properties that
 * the mapper knows about, translates the names found in their old and new values into NT4 and
 * distinguished-name forms, and attaches them to the event. It then replaces the event's
 * originating server with the fully qualified name from the forest's Exchange server list. Both
 * public entry points build one AalEventProcessor, run both steps per event and dispose it, so the
 * translators it opens live only for that call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.ADConnectors;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.EllavanResources;
using Ellavan.ADA.Common.Registry;


namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Static entry points that wrap AalEventProcessor for a single event or a whole result.
    /// </summary>
    public class EcrSnapshot
    {
        #region Public methods
        /// <summary>
        /// Converts event
        /// </summary>
        /// <param name="evt">The event</param>
        /// <param name="taskInfo">Task information</param>
        public static void UpdateAALEvent(AALResult._Event evt, CTaskInfo taskInfo)
        {
            // Disposing at the end of the block releases the processor's two name translators; the
            // empty tag and fresh OmitContainer are only stored by the constructor.
            using (var processor = new AalEventProcessor (
                string.Empty,
                taskInfo,
                new OmitContainer ()))
            {
                processor.ProcessModifiedProperties (evt, null);
                processor.FixOriginatingServer (evt);
            }
        }
        /// <summary>
        /// Updates AAL information
        /// </summary>
        /// <param name="aalResult">AAL result</param>
        /// <param name="taskInfo">Task information</param>
        public static void UpdateAALResult(AALResult aalResult, CTaskInfo taskInfo)
        {
            // One processor serves the whole batch, so the mapper tables and translators are built
            // once rather than once per event.
            using (var processor = new AalEventProcessor (string.Empty, taskInfo, new OmitContainer ()))
            {
                foreach (var e in aalResult.Events)
                {
                    processor.ProcessModifiedProperties (e, null);
                    processor.FixOriginatingServer (e);
                }
            }
        }
        #endregion

        #region AalEventProcessor class

        /// <summary>
        /// Holds per-domain lookup tables and name translators, and must be disposed after use to
        /// release the translators.
        /// </summary>
        internal sealed class AalEventProcessor : IDisposable
        {
            #region Private fields

            readonly AALToADPropertiesProcessor _propertiesProcessor;
            /// <summary>
            /// Keys are lower-case "cmdlet.property" strings; ProcessModifiedProperties only checks
            /// whether a key is present.
            /// </summary>
            Dictionary<string, int> _hashTableOfAALPropsFromADandAALMapper;
            /// <summary>
            /// Maps the same lower-case keys to a prefix string; a property counts as multi-valued
            /// when that string contains AALConst.AllowMultiValToLower.
            /// </summary>
            Dictionary<string, string> _hashTableOfAALPropsPrefixesFromADandAALMapper;

            readonly CTaskInfo _taskInfo;

            /// <summary>
            /// Translates canonical names to NT4 form for managedby values, while _ntDNTranslator
            /// translates them to distinguished names for multi-valued properties.
            /// </summary>
            NameTranslatorBindable _ntNT4Translator;
            NameTranslatorBindable _ntDNTranslator;

            #endregion

            #region Protected fields

            internal string sourceTag = string.Empty;
            internal string domainName = string.Empty;
            /// <summary>
            /// The constructor overwrites this default with its argument.
            /// </summary>
            internal OmitContainer omitContainer = new OmitContainer ();

            #endregion

            #region Constructor

            internal AalEventProcessor(string sourceTag, CTaskInfo taskInfo, OmitContainer omitContainer)
            {
                domainName = taskInfo.DomainName;
                this.sourceTag = sourceTag;
                this.omitContainer = omitContainer;

                _taskInfo = taskInfo;

                // Both tables are read once here, so a processor reflects the mapper state at the
                // moment it was built.
                _propertiesProcessor = new AALToADPropertiesProcessor (domainName);
                _hashTableOfAALPropsFromADandAALMapper = _propertiesProcessor.GetListOfAALPropsFromADAndAALMapper ();
                _hashTableOfAALPropsPrefixesFromADandAALMapper = _propertiesProcessor.GetListOfAALPropsPrefixesFromADAndAALMapper ();

                // Both translators are bound to the task's domain and are released in Dispose.
                _ntNT4Translator = NameTranslatorFactory.Instance.CreateCnToNt4NameTranslator (domainName, true);
                _ntDNTranslator = NameTranslatorFactory.Instance.CreateCnToDnNameTranslator (domainName, true);
            }
            #endregion

            #region Implementation of IDisposable

            public void Dispose()
            {
                if (_ntNT4Translator != null)
                    _ntNT4Translator.Dispose ();

                if (_ntDNTranslator != null)
                    _ntDNTranslator.Dispose ();               
            }

            #endregion

            #region Internal methods

            /// <summary>
            /// Replaces the originating server of the event with its fully qualified name
            /// </summary>
            /// <param name="e">The event</param>
            public void FixOriginatingServer(AALResult._Event e)
            {
                e.OriginatingServer = GetOriginatingServerFormeEvent(e);
            }

            /// <summary>
            /// Looks up the cleaned server name among the forest's Exchange servers by
            /// case-insensitive NetBIOS name and returns that server's FQDN. When nothing matches,
            /// an error is traced and the cleaned name is returned, so the event still ends up with
            /// the lower-cased, trimmed name rather than its original text.
            /// </summary>
            private string GetOriginatingServerFormeEvent(AALResult._Event e)
            {
                string server = TranslateExchangeServerName (e.OriginatingServer);
                string name;

                ServerCatalog serverCatalog = Singleton<ExchangeConfiguration>.Instance.GetForestExchangeServers (_taskInfo.DomainName)
                    .Find (s => String.Compare (s.NetBiosName, server, true) == 0);

                if (serverCatalog == null)
                {
                    Trace.TraceError ("In mapped Exchange servers was not found server with name {0}", server);
                }

                if (serverCatalog != null)
                {
                    name = serverCatalog.ServerFQDN;
                }
                else
                {
                    name = server;
                }

                return name;            
            }

            /// <summary>
            /// Cuts everything from the first '(' and then normalizes case and spacing. For
            /// example, "EX01 (Version 14.3)" becomes "EX01 " and then "ex01", which is the form
            /// compared against NetBiosName.
            /// </summary>
            private static string TranslateExchangeServerName(string server)
            {
                string name;

                int iRes = server.IndexOf ('(');

                if (iRes > -1)
                {
                    // remove brackets part "XYZ (version X.X.X....", it's a different that find
                    // in the configuration
                    name = server.Substring (0, iRes);
                }
                else
                {
                    name = server;
                }

				return name.ToLower().Trim();
			}

            /// <summary>
            /// Walks every modified property of the event and collects translated user names from
            /// the old and new values into the event's UserNT4 and UserDN lists. The two lists are
            /// filled by separate rules, so one property can feed both.
            /// </summary>
            public void ProcessModifiedProperties(AALResult._Event e, EcrPowerShell powerShell)
           {
                // local variables
                
                int i;
                string[] users;
                AALResult._Event._ModifiedProperties._Property property;

                // for each of the modified properties
                foreach (AALResult._Event._ModifiedProperties._Property prop in e.ModifiedProperties.Properties)
                {
                    property = prop;

                    string propName = property.Name;
                    // Only properties whose lower-case "cmdlet.property" key is in the mapper
                    // table go further; for example, cmdlet Set-Mailbox with property Alias gives
                    // "set-mailbox.alias".
                    if (!(_hashTableOfAALPropsFromADandAALMapper.ContainsKey (string.Concat (e.Cmdlet.ToLower (), ".", propName.ToLower ()))))
                        continue;

                    // Properties with both values empty carry no names to translate.
                    if (property.NewValue.Length == 0 && property.OldValue.Length == 0)
                        continue;

                    // Values that are equal after trimming are treated as unchanged, so "a "
                    // versus "a" is skipped.
                    if (property.NewValue.Trim () == property.OldValue.Trim ())
                        continue;

                    // For managedby on any cmdlet whose name contains -dynamicdistributiongroup,
                    // every name in both the old and the new value is added to UserNT4.
                    if (e.Cmdlet.ToLower ().Contains ("-dynamicdistributiongroup") && propName.ToLower () == "managedby")
                    {
                        users = AALNameTranslator.DeMultival (property.OldValue);
                        for (i = 0; i < users.Length; i++)
                        {
                            string user = users[i];

                            UpdateOrigServerVerInPropsInternal (e, user);
                        }
                        users = AALNameTranslator.DeMultival (property.NewValue);
                        for (i = 0; i < users.Length; i++)
                        {
                            string user = users[i];
                            UpdateOrigServerVerInPropsInternal (e, user);
                        }
                    }

                    // The prefix lookup uses the same lower-case key as the check above, and the
                    // indexer needs that key to be present in this table as well.
                    string alowMultiVals = e.Cmdlet + "." + propName;
                    if (_hashTableOfAALPropsPrefixesFromADandAALMapper[alowMultiVals.ToLower ()].ToLower ().Contains (AALConst.AllowMultiValToLower))
                    {
                        // Both the old and the new value are split, so names removed and names
                        // added are each recorded, here in distinguished-name form.
                        users = AALNameTranslator.DeMultival (property.OldValue);
                        for (i = 0; i < users.Length; i++)
                        {
                            string user = users[i];
                            UpdateOrigServerVerInPropsDN (e, user);
                        }
                        users = AALNameTranslator.DeMultival (property.NewValue);
                        for (i = 0; i < users.Length; i++)
                        {
                            string user = users[i];
                            UpdateOrigServerVerInPropsDN (e, user);
                        }
                    }
                }
            }

            /// <summary>
            /// Adds the NT4 translation of one canonical name to the event. It skips strings that
            /// are not in canonical format, names whose conversion fails or yields an empty result,
            /// and name/value pairs that are already present. The UserNT4 container is created on
            /// first use.
            /// </summary>
            private void UpdateOrigServerVerInPropsInternal(AALResult._Event e, string s)
            {
                if (!AALResult._Event.CheckCanonicalFormat (s))
                    return;

                AALResult._Event._UserFormat propFormat = new AALResult._Event._UserFormat ();

                propFormat.Name = s.ToLower ();

                try
                {
                    propFormat.Value = _ntNT4Translator.ConvertName (s);

                    if (propFormat.Value.Length == 0)
                    {
                        Trace.TraceError ("Mapped name value is empty, this property will be skipped when expand multivalue properties, name {0}", s);                       
                    }
                }
                catch (Exception ex)
                {
                    // A failed conversion is logged and treated like an empty result, so it does
                    // not stop the remaining names or properties.
                    propFormat.Value = string.Empty;
                    Trace.TraceError ("Failed to convert name {0}, skip the property, error {1}", s, ex.ToString ());                   
                }

                if (propFormat.Value.Length > 0)
                {
                    bool find = false;
                    if (e.UserNT4 != null)
                        find = CmpAALUserName (propFormat, e.UserNT4.Users);

                    if (!find)
                    {
                        if (e.UserNT4 == null)
                            e.UserNT4 = new AALResult._Event._UserNT4 ();

                        e.UserNT4.Users.Add (propFormat);
                    }
                }
            }
            /// <summary>
            /// Follows the same flow as the NT4 variant but uses the DN translator and the event's
            /// UserDN list.
            /// </summary>
            private void UpdateOrigServerVerInPropsDN(AALResult._Event e, string s)
            {
                if (!AALResult._Event.CheckCanonicalFormat (s))
                    return;

                AALResult._Event._UserFormat propFormat = new AALResult._Event._UserFormat ();

                propFormat.Name = s.ToLower ();

                try
                {
                    propFormat.Value = _ntDNTranslator.ConvertName (s);

                    if (propFormat.Value.Length == 0)
                    {
                        Trace.TraceError ("Mapped name value is empty, this property will be skipped when expand multivalue properties, name {0}", s);
                    }
                }
                catch (Exception ex)
                {
                    propFormat.Value = string.Empty;
                    Trace.TraceError ("Failed to convert name {0}, skip the property, error {1}", s, ex.ToString ());
                }

                if (propFormat.Value.Length > 0)
                {
                    bool find = false;
                    if (e.UserDN != null)
                        find = CmpAALUserName (propFormat, e.UserDN.Users);

                    if (!find)
                    {
                        if (e.UserDN == null)
                            e.UserDN = new AALResult._Event._UserDN ();

                        e.UserDN.Users.Add (propFormat);
                    }
                }
            }

            /// <summary>
            /// Reports whether the list already holds an entry whose name and value both match,
            /// ignoring case; an empty list gives false.
            /// </summary>
            private bool CmpAALUserName(AALResult._Event._UserFormat propFormat, List<AALResult._Event._UserFormat> users)
            {
                bool find = false;
                foreach (AALResult._Event._UserFormat user in users)
                {
                    if ((propFormat.Name.ToLower () != user.Name.ToLower ()) || (propFormat.Value.ToLower () != user.Value.ToLower ()))
                        continue;

                    find = true;
                    break;
                }

                return find;
            }

            #endregion
        }

        #endregion
    }
}

/*
 * Finishes a parsed Azure AD change before it is reported. It strips black-listed properties,
 * stamps the host domain, gives each change detail a display name and value type, and tidies
 * values and logon properties. The constructor loads a name list, an object-level black list and a
 * detail black list from files beside the executing module, and every later call reads these
 * containers. ProcessChange is the main entry point, and Supress is a separate check on the
 * change's initiator. Display names come from the name list, keyed by "ObjectType.Property", or
 * else are derived from the internal property name by CapsWordsParse.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Ellavan.Auditing.Services.Lists;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.Lists
{
    class AzureAdChangeFinalizer
    {
        private INameContainer _nameContainer;
        private IOmitContainer _blackList;
        private IOmitContainer _detailBlackList;
        private PropertyTypesProvider _propertyTypesProvider;
        private readonly string _hostDomain;
        /// <summary>
        /// A fixed culture makes the reformatted start times independent of the machine's culture
        /// settings.
        /// </summary>
        private CultureInfo _cultureInfo = CultureInfo.CreateSpecificCulture("en-US");

        public AzureAdChangeFinalizer(string hostDomain)
        {
            _hostDomain = hostDomain;
            LoadLists();
        }

        private void LoadLists()
        {
            string fileName = null;
            // Each container is assigned only after its file loads, so an exception leaves that
            // container and all later ones null; the property types provider is created after the
            // try block so it exists even then.
            try
            {
                fileName = ListsUtils.GetFilePathByExecModule("EllavanAuditAzureAdNames.lst");
                _nameContainer = PropNamesContainersLoader.LoadCompositeContainer(fileName);
                fileName = ListsUtils.GetFilePathByExecModule("EllavanAuditAzureAdBlackList.lst");
                _blackList = OmitContainersLoader.LoadCompositeContainer(fileName);
                fileName = ListsUtils.GetFilePathByExecModule("EllavanAuditAzureAdDetailBlackList.lst");
                _detailBlackList = OmitContainersLoader.LoadOmitContainer(fileName);
            }
            catch(Exception ex)
            {
                Trace.TraceWarning("Failed to load Azure AD names. " + ex.ToString());
            }
            _propertyTypesProvider = new PropertyTypesProvider();
        }

        /// <summary>
        /// True when the change's initiator is listed in the detail black list.
        /// </summary>
        public bool Supress(AzureAdChange change)
        {
            return _detailBlackList.Contains(change.Subject.Initiator);
        }

        public void ProcessChange(AzureAdChange change)
        {
            AzureAdChangeDetail prevChangeDetail = null;
            // Black-listed items are removed first so that no later step works on them.
            RemoveBlackLists(change);
            change.Subject.OriginatingServer = _hostDomain.ToLower();
            foreach (AzureAdChangeDetail detail in change.ChangeDetails)
            {
                prevChangeDetail = detail;
                NormalizePropertyType(prevChangeDetail);
                // For updates, null or empty values are dropped from both value lists before
                // naming.
                if (change.Action == ActionType.Update)
                {
                    DetectSetOrUnsetValue(prevChangeDetail);
                }
                // Only details with no display name, or whose display name is just the internal
                // name compared ignoring case, are renamed; a distinct name already set is kept.
                if (String.IsNullOrEmpty(prevChangeDetail.PropertyName) || String.Equals(prevChangeDetail.PropertyName, prevChangeDetail.PropertyNameInternal, StringComparison.OrdinalIgnoreCase))
                {
                    // Example: ObjectType "User" and internal name "accountEnabled" give the key
                    // "User.accountEnabled"; if the name list lacks that key, the name becomes
                    // "Account Enabled".
                    string objectName = GetObjectName(change.ObjectType, prevChangeDetail.PropertyNameInternal);
                    string oldPropertyName = prevChangeDetail.PropertyName;
                    prevChangeDetail.PropertyName = ConvertKnownName(objectName, prevChangeDetail.PropertyNameInternal);
                    // If no name could be found or derived, fall back to the internal name, or to
                    // the previous name when the internal name is empty too.
                    if (string.IsNullOrEmpty(prevChangeDetail.PropertyName))
                    {
                        prevChangeDetail.PropertyName = string.IsNullOrEmpty(prevChangeDetail.PropertyNameInternal) ? oldPropertyName : prevChangeDetail.PropertyNameInternal;
                    }
                    if (change.Action == ActionType.Update || change.Action == ActionType.Create)
                    {
                        NormalizeCreateReadChangeDetailPropertyTypes(prevChangeDetail);
                    }
                }
            }

            foreach (var logonProp in change.LogonInfo.Properties)
            {
                var objName = GetObjectName(change.ObjectType, logonProp.IntName);
                // Logon properties whose composed key equals AuditedObjects.USER get the
                // client-application label and keep only the last ';'-separated segment, so
                // "a;b;c" becomes "c".
                if (objName.Equals(AuditedObjects.USER))
                {
                    logonProp.DisplayName = LogonInfoAttributes.CLIENT_APPLICATION;
                    logonProp.Value = logonProp.Value.Split(new char[] { ';' }).LastOrDefault();
                }
                else logonProp.DisplayName = ConvertKnownName(objName, logonProp.IntName);
            }
            // NoChange actions keep their header and properties but lose every change detail.
            if (change.Action == ActionType.NoChange)
            {
                RemoveChangeDetails(change);
            }
        }

        /// <summary>
        ///     set value to property PropertyType from model PropertyTypesProvider
        /// </summary>
        private void NormalizePropertyType(AzureAdChangeDetail detail)
        {
            // Details whose internal name has no mapping keep their existing PropertyType.
            if (this._propertyTypesProvider != null)
            {
                DetailValueType type = default(DetailValueType);
                if (this._propertyTypesProvider.TryMapPropertyType(detail.PropertyNameInternal, out type))
                    detail.PropertyType = type;
            }
        }

        private void NormalizeCreateReadChangeDetailPropertyTypes(AzureAdChangeDetail e)
        {
            if (e.PropertyNameInternal == null) //in potentional case
            {
                return;
            }
            // Only startTime is reformatted, and ProcessChange calls this only for create and
            // update actions.
            if (e.PropertyNameInternal.Equals("startTime", StringComparison.OrdinalIgnoreCase))
            {
                e.CurrentValues.ForEach(NormalizeCreateReadChangeHelper);
                e.PreviousValues.ForEach(NormalizeCreateReadChangeHelper);
            }
        }

        private void NormalizeCreateReadChangeHelper(AzureAdValue value)
        {
            if (value == null)
                return; // for null-values

            if (string.IsNullOrEmpty(value.Value))
                return; // i.e. empty value

            DateTime dt;
            // A value that does not parse is left as it is; a parsed one is rewritten in the en-US
            // general date and time pattern.
            if (DateTimeFunctions.TryParceIso8601String(value.Value, out dt))
                value.Value = dt.ToString(_cultureInfo);
        }

        private void RemoveChangeDetails(AzureAdChange change)
        {
            change.ChangeDetails.Clear();
        }

        private void RemoveBlackLists(AzureAdChange change)
        {
            // Black-list keys have the form "ObjectType.Name", such as "User.Foo" for ObjectType
            // "User" and property "Foo", the same form used for name lookups.
            Func<string, string> key = s => change.ObjectType + "." + s;
            //remove object level black list items
            change.ChangeDetails.RemoveAll(d => _blackList.Contains(key(d.PropertyNameInternal)));
            change.ObjectProperties.RemoveAll(p => _blackList.Contains(key(p.Key)));
            if (change.LogonInfo.Properties.Count != 0)
            {
                change.LogonInfo.Properties.RemoveAll(p => _blackList.Contains(key(p.IntName)));
            }
        }

        private static void DetectSetOrUnsetValue(AzureAdChangeDetail detail)
        {
            detail.CurrentValues.RemoveAll(v => string.IsNullOrEmpty(v.Value));
            detail.PreviousValues.RemoveAll(v => string.IsNullOrEmpty(v.Value));
        }

        /// <summary>
        /// Splits a CamelCase name into words: "AccountEnabled" becomes "Account Enabled" and
        /// "userPrincipalName" becomes "user Principal Name". With firstWordToLower, each later
        /// word whose remaining letters are all lower case gets a lower-case first letter, and the
        /// words are joined by ", ", giving "user, principal, name". Any exception, including the
        /// ArgumentNullException from Regex.Matches on null, is traced and the input is returned.
        /// </summary>
        public static string CapsWordsParse(string str, bool firstWordToLower = false)
        {
            try
            {
                string result = String.Empty;
                // Each match is a capital with the lowercase letters and digits after it; single
                // capitals are joined without a space, so acronyms stay together.
                foreach (Match m in Regex.Matches(str, @"[A-Z][a-z0-9]*|[^A-Z]+"))
                {
                    // Multi-character matches end a word and get a trailing space, while single
                    // capitals are appended directly, so "UPNName" stays "UPNName".
                    if (m.Value.Length > 1)
                    {
                        result = result + m.Value + " ";
                        continue;
                    }
                    result += m.Value;
                }
                result = result.Trim();
                if (firstWordToLower)
                {
                    var strArr = result.Split(new[] { ' ' });
                    // Starting at index 1 leaves the first word's case unchanged.
                    for (int i = 1; i < strArr.Length; i++)
                    {
                        string word = strArr[i];
                        if (word.Length > 1 && word.Substring(1) == word.Substring(1).ToLower())
                            strArr[i] = word[0].ToString().ToLower() + word.Substring(1);
                    }
                    result = string.Join(", ", strArr);
                }
                // Guard: if the result differs from the input in anything but case, spaces and ",
                // " separators, the input is returned unchanged.
                if (result.ToLower().Replace(", ", String.Empty).Replace(" ", String.Empty) != str.ToLower().Replace(", ", String.Empty).Replace(" ", String.Empty))
                    result = str;
                return result;
            }
            catch(Exception e)
            {
                Trace.TraceError("Unable to parse Azure AD attribute name: " + str + Environment.NewLine + e.ToString());
                return str; // fallback
            }
        }

        private string ConvertKnownName(string objectName, string attributeName)
        {
            // Without a name container, the composed key itself becomes the display name.
            if (this._nameContainer == null)
                return objectName; // if it is still somehow uninitialized
            string knownname = this._nameContainer.ItemName(objectName);
            if (string.IsNullOrEmpty(knownname))
            {
                // Derivation needs the attribute to start with a letter; otherwise the null or
                // empty lookup result is returned and ProcessChange falls back.
                if (!string.IsNullOrEmpty(attributeName) && Char.IsLetter(attributeName.First()))
                    knownname = CapsWordsParse(char.ToUpper(attributeName.First()) + attributeName.Substring(1));
            }
            return knownname;
        }

        private static string GetObjectName(string internalObjectName, string propertyName)
        {
            return internalObjectName + "." + propertyName;
        }
    }
}

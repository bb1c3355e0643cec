/*
 * Reads and writes settings kept in a configuration node tree: recipient lists, account
 * credentials, audit-archive limits, email and report settings, and workstation collection flags.
 * Credentials are chosen by the node's credentials type, and a collector item marked to use the
 * default account reads its managed object's credentials instead. Recipients are saved by loading
 * the stored set, then merging it with the new set so that recipients already stored keep their
 * Guid keys and new ones get fresh Guids, then serializing the merged dictionary. Each child node
 * fetched from a parent is disposed in a using block once its attributes are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using static Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.Spa.Common.Core.Configurations
{
    /// <summary>
    /// Holds no state of its own; GetAccount is virtual, so a subclass can change how credentials
    /// are resolved for both GetAccount and the Account-loading Load overload.
    /// </summary>
    public class ConfigurationHelper
    {
        #region Configuration

        /// <summary>
        /// Passes IsCollectionNode, which accepts nodes whose name parses as a Guid, to
        /// NodeExtensions.Serialize along with the recipient serializer.
        /// </summary>
        public void Save(IACNode dest, IDictionary<Guid, Recipient> items)
        {
            var serializer = new RecipientSerializer();
            NodeExtensions.Serialize(dest, items, serializer.Serialize, IsCollectionNode);
        }

        /// <summary>
        /// Adds into the dictionary it is given and does not clear it, so SaveItems passes an empty
        /// one.
        /// </summary>
        public void Load(IACNode source, IDictionary<Guid, Recipient> items) 
        {
            var serializer = new RecipientSerializer();
            NodeExtensions.Deserialize(source, items, serializer.Deserialize);
        }

        /// <summary>
        /// Only the three credential fields of dest are overwritten; its other members keep their
        /// values. The values come from GetAccount, so an override there changes what is loaded
        /// here.
        /// </summary>
        public void Load(ICollectorItemNode source, Account dest)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (dest == null)
                throw new ArgumentNullException(nameof(dest));

            var credentials = GetAccount(source);

            dest.UserName = credentials.UserName;
            dest.Password = credentials.Password;
            dest.AccountType = credentials.AccountType;
        }

        /// <summary>
        /// Same merge as the overload below, with keys compared by the key type's default comparer.
        /// </summary>
        public static Dictionary<TKey, TValue> CopyItems<TKey, TValue>(HashSet<TValue> newValues, IDictionary<TKey, TValue> oldValues, Func<TValue, TKey> keyFactory)
        {
            if (newValues == null)
                throw new ArgumentNullException(nameof(newValues));
            if (oldValues == null)
                throw new ArgumentNullException(nameof(oldValues));
            if (keyFactory == null)
                throw new ArgumentNullException(nameof(keyFactory));

            return CopyItems(newValues, oldValues, keyFactory, EqualityComparer<TKey>.Default);
        }

        /// <summary>
        /// Example: old {g1: A, g2: B}, new {A2, C}, where A2 equals A under the set's comparer.
        /// The result is {g1: A2, keyFactory(C): C}; B is dropped because it is not in the new set.
        /// Stored values keep their keys, and each kept value is the instance from the new set.
        /// </summary>
        public static Dictionary<TKey, TValue> CopyItems<TKey, TValue>(HashSet<TValue> newValues, IDictionary<TKey, TValue> oldValues, Func<TValue, TKey> keyFactory, IEqualityComparer<TKey> comparer)
        {
            if (newValues == null)
                throw new ArgumentNullException(nameof(newValues));
            if (oldValues == null)
                throw new ArgumentNullException(nameof(oldValues));
            if (keyFactory == null)
                throw new ArgumentNullException(nameof(keyFactory));
            if (comparer == null)
                throw new ArgumentNullException(nameof(comparer));

            var result = new Dictionary<TKey, TValue>(comparer);

            // A copy is needed because matched values are removed below; using the set's own
            // comparer keeps the caller's idea of equality.
            var tempNewValues = new HashSet<TValue>(newValues, newValues.Comparer);
            foreach (var oldValue in oldValues)
            {
                if (tempNewValues.Contains(oldValue.Value))
                {
                    // Fetches the instance held in the set rather than reusing the old one, so
                    // fields that the comparer ignores come from the new value.
                    var actualValue = tempNewValues.First(i => tempNewValues.Comparer.Equals(i, oldValue.Value));
                    result.Add(oldValue.Key, actualValue);
                    // After this, only unmatched new values are left for the second loop. A later
                    // old entry with an equal value then finds nothing and is dropped.
                    tempNewValues.Remove(oldValue.Value);
                }
            }

            // Add throws ArgumentException if keyFactory returns a key that is already in the
            // result.
            foreach (TValue tempNewValue in tempNewValues)
                result.Add(keyFactory(tempNewValue), tempNewValue);

            return result;
        }

        /// <summary>
        /// Returns the Name attribute of the managed object's node, which is disposed before
        /// returning.
        /// </summary>
        public string GetManagedObjectName(IManagedObjectNode source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            string result;
            using (var node = source.GetNode())
            {
                string name = node.GetAttributeString(Item.Name);

                result = name;
            }

            return result;
        }

        #endregion

        #region Collector

        /// <summary>
        /// Account type: if the account-info node's DefaultAccount flag is set, the managed
        /// object's credentials are used; otherwise the user name and password come from that node,
        /// with type Custom. Application type: AppID and AppSecret, with type Application. Any
        /// other type throws ArgumentException.
        /// </summary>
        public virtual Account GetAccount(ICollectorItemNode source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            var credentialsType = source.GetCredentialsType();

            switch (credentialsType)
            {
                case CredentialsType.Account:
                    using (var accountInfoNode = source.GetAccountInfoNode())
                    {
                        var defaultInfoNode = AccountInfo.GetDefault();

                        var result = accountInfoNode.GetAttributeBool(defaultInfoNode.DefaultAccount)
                            ? GetDefaultAccount(source)
                            : GetUserAccountCore(accountInfoNode, defaultInfoNode);

                        return result;
                    }
                case CredentialsType.Application:
                    using (var appAccountInfoNode = source.GetAppAccountInfoNode())
                    {
                        var result = GetAppAccountCore(appAccountInfoNode, AppAccountInfo.GetDefault());
                        return result;
                    }
                default:
                    throw new ArgumentException(string.Format("Undefined type of accont ({0}).", credentialsType));
            }
        }

        /// <summary>
        /// Reads ActivityRecordCount from the collectors meta-information node.
        /// </summary>
        public int GetBulkActivityRecordCount(IConfigurationRootNode source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            int result;
            using (var node = source.GetCollectorsMetaInformationNode())
            {
                int intResult = node.GetAttributeInt32(Root.MetaInformation.Collectors.ActivityRecordCount);

                result = intResult;
            }

            return result;
        }

        /// <summary>
        /// All four values come from the collectors meta-information node; BulkNodeCount is the
        /// same attribute that GetBulkActivityRecordCount returns.
        /// </summary>
        public AuditArchiveConfiguration GetAuditArchiveConfiguration(IConfigurationRootNode source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            AuditArchiveConfiguration result;
            using (var node = source.GetCollectorsMetaInformationNode())
            {
                var configuration = new AuditArchiveConfiguration
                {
                    BulkNodeCount = node.GetAttributeInt32(Root.MetaInformation.Collectors.ActivityRecordCount),
                    CopyRetryCount = node.GetAttributeInt32(Root.MetaInformation.Collectors.AuditArchiveCopyRetryCount),
                    CopyRetryDelayMilliseconds = node.GetAttributeInt32(Root.MetaInformation.Collectors.AuditArchiveCopyRetryDelayMilliseconds),
                    CopyRetryDelayMultiplier = node.GetAttributeInt32(Root.MetaInformation.Collectors.AuditArchiveCopyRetryDelayMultiplier),
                };
                result = configuration;
            }

            return result;
        }

        /// <summary>
        /// Only Path is set, to the resolved short-term data path.
        /// </summary>
        public void LoadRepositoryConfiguration(IDataPathResolver source, RepositoryConfiguration dest)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (dest == null)
                throw new ArgumentNullException(nameof(dest));

            dest.Path = source.ResolveDataPath(WellKnownDataPath.ShortTerm);
        }

        /// <summary>
        /// Follows GetAccount's switch, but has no default-account branch, so it cannot loop back.
        /// It reads names from Item.AccountInfo instead of AccountInfo.GetDefault(). It has no null
        /// check, because its only caller passes a freshly built node.
        /// </summary>
        private static Account GetManagedObjectAccount(IManagedObjectNode node)
        {
            Account result;
            var credentialsType = node.GetCredentialsType();
            switch (credentialsType)
            {
                case CredentialsType.Account:
                    using (var accountInfoNode = node.GetAccountInfoNode())
                    {
                        result = GetUserAccountCore(accountInfoNode, Item.AccountInfo);
                    }
                    break;
                case CredentialsType.Application:
                    using (var appAccountInfoNode = node.GetAppAccountInfoNode())
                    {
                        result = GetAppAccountCore(appAccountInfoNode, AppAccountInfo.GetDefault());
                    }
                    break;
                default:
                    throw new ArgumentException(string.Format("Undefined type of accont ({0}).", credentialsType));
            }

            return result;
        }

        public Account GetDefaultAccount(ICollectorItemNode source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            Account result;

            // The wrapper is disposed at the end of the using block, after the credentials have
            // been copied into a new Account.
            using (var node = new ManagedObjectNode2(source.GetManagedObjectNode(), true))
            {
                result = GetManagedObjectAccount(node);
            }

            return result;
        }

        /// <summary>
        /// Credentials read this way are always marked Custom.
        /// </summary>
        protected static Account GetUserAccountCore(IACNode node, Item.CommonAccountInfo accountInfo)
        {
            var result = new Account
            {
                UserName = node.GetAttributeString(accountInfo.UserName),
                Password = node.GetAttributeString(accountInfo.Password),
                AccountType = Account.Type.Custom
            };
            return result;
        }

        /// <summary>
        /// The application ID becomes UserName and the secret becomes Password, marked Application.
        /// </summary>
        protected static Account GetAppAccountCore(IACNode node, Item.CommonAppAccountInfo appAccountInfo)
        {
            var result = new Account
            {
                UserName = node.GetAttributeString(appAccountInfo.AppID),
                Password = node.GetAttributeString(appAccountInfo.AppSecret),
                AccountType = Account.Type.Application
            };
            return result;
        }

        protected static bool IsCollectionNode(IACNode node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            return node.Name.IsGuid();
        }

        /// <summary>
        /// When the workstation node is absent and itemsRequired is false, defaultValue is
        /// returned; otherwise the Enabled attribute is read through GetAttributeBoolCore.
        /// </summary>
        public static bool CollectWorkstation(ICollectorNode source, bool itemsRequired, bool defaultValue)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            bool result;
            // The node is read whether enabled or not, so its Enabled flag can still be read; a
            // missing node is not created.
            using (var node = source.GetWorkstationNode(createIfNotExists: false))
            {
                bool temp = GetAttributeBoolCore(node, InstanceSettingsTemplate<Workstation>.GetDefault().Enabled, itemsRequired, defaultValue);
                result = temp;
            }

            return result;
        }

        /// <summary>
        /// When the node exists, reading goes to NodeExtensions.GetAttributeBool with the same
        /// itemsRequired and defaultValue; when it is null, defaultValue is returned without
        /// reading.
        /// </summary>
        public static bool GetAttributeBoolCore(IACNode node, string attribute, bool itemsRequired, bool defaultValue)
        {
            if (IsProcessingNode(node, nodeRequired: itemsRequired))
            {
                bool result = NodeExtensions.GetAttributeBool(node, attribute, itemsRequired, defaultValue);
                return result;
            }

            return defaultValue;
        }

        #endregion

        #region Common

        /// <summary>
        /// When nodeRequired is true the node must pass validation; otherwise a null node means the
        /// node is skipped rather than an error.
        /// </summary>
        /// <summary>
        /// The collector's item of the value (120: the account's item). A missing item fails
        /// validation when itemsRequired, and is null otherwise.
        /// </summary>
        public static IACNode GetItemNode(ICollectorNode collectorNode, string itemValue, bool itemsRequired)
        {
            if (collectorNode == null)
                throw new ArgumentNullException(nameof(collectorNode));

            // A null list from GetItemNodes is treated as empty, so node becomes null.
            var nodes = collectorNode.GetItemNodes(itemValue) ?? new List<IACNode>();
            IACNode node = nodes.FirstOrDefault();
            // Only the first node is returned; the rest are disposed here so that only the
            // returned node stays open, and the caller must dispose it.
            foreach (var other in nodes.Skip(1))
                other?.Dispose();
            return IsProcessingNode(node, itemsRequired) ? node : null;
        }

        /// <summary>
        /// The result is just a null test; Validate is called only when nodeRequired is true, and
        /// it runs before the null test.
        /// </summary>
        public static bool IsProcessingNode(IACNode node, bool nodeRequired)
        {
            if (nodeRequired)
                node.Validate();
            return node != null;
        }

        /// <summary>
        /// Copies eight email settings without passing defaults, so missing attributes take
        /// whatever the GetAttribute methods return by default.
        /// </summary>
        public void Load(ICommonSettingsNode source, EmailConfiguration dest)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (dest == null)
                throw new ArgumentNullException(nameof(dest));

            using (var node = source.GetEmailNotificationsNode())
            {
                dest.Port = node.GetAttributeInt32(Root.CommonSettings.EmailNotifications.PortNumber);
                dest.Sender = node.GetAttributeString(Root.CommonSettings.EmailNotifications.SenderAddress);
                dest.SmtpAuthentication = node.GetAttributeBool(Root.CommonSettings.EmailNotifications.SmtpAuthentication);
                dest.UserName = node.GetAttributeString(Root.CommonSettings.EmailNotifications.UserName);
                dest.Password = node.GetAttributeString(Root.CommonSettings.EmailNotifications.Password);
                dest.SmtpServer = node.GetAttributeString(Root.CommonSettings.EmailNotifications.SmtpServer);
                dest.UseSsl = node.GetAttributeBool(Root.CommonSettings.EmailNotifications.Ssl);
                dest.UseImplicitSsl = node.GetAttributeBool(Root.CommonSettings.EmailNotifications.ImplicitSsl);
            }
        }

        /// <summary>
        /// Example: stored {g1: a, g2: b} and source {a, c} are saved as {g1: a, new Guid: c}, so b
        /// is removed.
        /// </summary>
        public void SaveItems(IACNode dest, HashSet<Recipient> source)
        {
            var oldItems = new Dictionary<Guid, Recipient>();
            Load(dest, oldItems);

            Dictionary<Guid, Recipient> result = CopyItems(
                source,
                oldItems,
                k => Guid.NewGuid());
            Save(dest, result);
        }

        /// <summary>
        /// If the emails node is missing, dest is left unchanged. Otherwise the current values of
        /// dest act as defaults for attributes that are absent.
        /// </summary>
        public void Load(IManagedObjectNode source, ReportConfiguration dest)
        {
            if (dest == null)
                throw new ArgumentNullException(nameof(dest));
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            using (var emailsNode = source.GetEmailsNode())
            {
                if (emailsNode != null)
                {
                    using (var node = source.GetSummaryNotificationNode())
                    {
                        dest.EmailReportType = GetEmailReportType(node, dest.EmailReportType);

                        // DeliveryTime is stored in whole seconds: a default of 1h30m is passed as
                        // 5400.
                        TimeSpan defaultTimeSpanValue = dest.DeliveryTime;
                        dest.DeliveryTime = TimeSpan.FromSeconds(node.GetAttributeInt32(Item.SummaryNotification.DeliveryTime, (int)defaultTimeSpanValue.TotalSeconds));
                        // Period is stored in whole hours, and the int cast truncates the default:
                        // a 90-minute Period is passed as 1, not 1.5.
                        defaultTimeSpanValue = dest.Period;
                        dest.Period = TimeSpan.FromHours(node.GetAttributeInt32(Item.SummaryNotification.PeriodInHours, (int)defaultTimeSpanValue.TotalHours));
                    }

                    // Recipients are added into the existing dest.Recipients dictionary, which is
                    // not cleared first.
                    Load(emailsNode, dest.Recipients);
                }
            }
        }

        private static EmailReportType GetEmailReportType(IACNode node, EmailReportType defaultValue)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            // The CSV and compression flags come from the stored settings; any other flags the
            // default had are kept.
            var result = defaultValue & ~(EmailReportType.Csv | EmailReportType.Zip);

            // Example: with a default of Csv plus another flag, and stored values
            // AttachDetailsAsCsv false and CompressAttachments true, the result is the other flag
            // plus Zip.
            if (node.GetAttributeBool(Item.SummaryNotification.AttachDetailsAsCsv, (defaultValue & EmailReportType.Csv) != 0))
                result |= EmailReportType.Csv;

            if (node.GetAttributeBool(Item.SummaryNotification.CompressAttachments, (defaultValue & EmailReportType.Zip) != 0))
                result |= EmailReportType.Zip;

            return result;
        }

        #endregion
    }
}

/*
 * Serializable data model for one audited directory change. AzureAdChange carries identity fields,
 * a subject, per-property change details, free-form object properties, logon properties and an
 * origination. Most nested objects and lists are created on first read and kept in the backing
 * field, so callers fill them by adding to what the getter returns. AzureAdChangeDetail holds a
 * property's previous and current values as AzureAdValue lists, and its copy constructor copies
 * each value. AzureAdValue compares by object GUID plus case-insensitive text, with a hash code
 * that agrees, so values can be matched across the previous and current lists or used as keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml.Schema;
using System.Xml;
using System.Xml.Serialization;
namespace Ellavan.O365.AzureAdAuditDataModel
{
    /// <summary>
    /// One recorded change; the lists, LogonInfo and Subject have no null state for readers because
    /// their getters create an empty instance when the field is null.
    /// </summary>
    [Serializable]
    public class AzureAdChange : IAzureAdChange
    {
        /// <summary>
        /// Stays null until the Subject getter runs or a value is assigned.
        /// </summary>
        private Subject subject;

        private List<AzureAdChangeDetail> changeDetails;

        private List<ChangeObjectProperty> objectProperties;

        private LogonInfo logonInfo;

        private Origination origination;

        private string name;

        private ActionType action;

        private Guid objectGuid;

        private string objectPath;

        private string objectType;

        private string exchangeIdentity;

        private Guid duplicateId;

        private Guid changeId;

        private string teamGuid;

        private DelayType delayType;

        private string itemName;

        /// <summary>
        /// Created up front, unlike the other nested members, but the setter accepts null and the
        /// getter does not replace it, so TimeWrittenInfo can read back as null.
        /// </summary>
        private TimeWrittenInfo timeWrittenInfo = new TimeWrittenInfo();

        [XmlElement]
        public Subject Subject
        {
            get
            {
                // Storing the new instance means later reads return the same Subject; assigning
                // null through the setter just makes the next read produce a fresh empty Subject.
                return subject = subject ?? new Subject();
            }
            set
            {
                subject = value;
            }
        }

        public List<AzureAdChangeDetail> ChangeDetails
        {
            get
            {
                // The list is created once and cached, so items added through one read are still
                // present on the next; with no setter, callers cannot swap in another list.
                return changeDetails = changeDetails ?? new List<AzureAdChangeDetail>();
            }
        }

        public List<ChangeObjectProperty> ObjectProperties
        {
            get
            {
                return objectProperties = objectProperties ?? new List<ChangeObjectProperty>();
            }
        }

        public LogonInfo LogonInfo
        {
            get
            {
                // LogonInfo has no setter, so its contents change only through its Properties
                // list.
                return logonInfo = logonInfo ?? new LogonInfo();
            }
        }

        public Origination Origination
        {
            get
            {
                // No lazy default here: Origination is null until something assigns it.
                return origination;
            }
            set
            {
                origination = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public ActionType Action
        {
            get
            {
                return action;
            }
            set
            {
                action = value;
            }
        }

        public Guid ObjectGuid
        {
            get
            {
                return objectGuid;
            }
            set
            {
                objectGuid = value;
            }
        }

        public string ObjectPath
        {
            get
            {
                return objectPath;
            }
            set
            {
                objectPath = value;
            }
        }

        public string ObjectType
        {
            get
            {
                return objectType;
            }
            set
            {
                objectType = value;
            }
        }

        public string ExchangeIdentity
        {
            get
            {
                return exchangeIdentity;
            }
            set
            {
                exchangeIdentity = value;
            }
        }

        public Guid DuplicateId
        {
            get
            {
                return duplicateId;
            }
            set
            {
                duplicateId = value;
            }
        }

        public Guid ChangeId
        {
            get
            {
                return changeId;
            }
            set
            {
                changeId = value;
            }
        }

        public string TeamGuid
        {
            get
            {
                return teamGuid;
            }
            set
            {
                teamGuid = value;
            }
        }

        public DelayType DelayType
        {
            get
            {
                return delayType;
            }
            set
            {
                delayType = value;
            }
        }

        [XmlElement]
        public TimeWrittenInfo TimeWrittenInfo
        {
            get
            {
                return timeWrittenInfo;
            }
            set
            {
                timeWrittenInfo = value;
            }
        }

        public string ItemName
        {
            get { return itemName; }
            set { itemName = value; }
        }

        /// <summary>
        /// Name, ObjectPath and ObjectType start as empty strings rather than null; the other
        /// strings stay null.
        /// </summary>
        public AzureAdChange()
        {
            Name = string.Empty;
            ObjectPath = string.Empty;
            ObjectType = string.Empty;
            // Each new instance gets fresh random GUIDs, so two changes built this way never share
            // ids unless a caller or a deserializer sets them afterwards.
            ChangeId = Guid.NewGuid();
            // DuplicateId is drawn separately, so it starts different from ChangeId.
            DuplicateId = Guid.NewGuid();
        }
    }
    /// <summary>
    /// One changed property of a change, with its name, an internal name, a value type and the
    /// values before and after.
    /// </summary>
    [Serializable]
    public class AzureAdChangeDetail
    {
        private string propertyName;

        private string propertyNameInternal;

        private List<AzureAdValue> previousValues;

        private List<AzureAdValue> currentValues;

        private DetailValueType propertyType;

        public string PropertyName
        {
            get
            {
                return propertyName;
            }
            set
            {
                propertyName = value;
            }
        }

        public string PropertyNameInternal
        {
            get
            {
                return propertyNameInternal;
            }
            set
            {
                propertyNameInternal = value;
            }
        }

        public List<AzureAdValue> PreviousValues
        {
            get
            {
                // Created and cached on first read, so the copy constructor and callers can add
                // straight to it.
                return previousValues = previousValues ?? new List<AzureAdValue>();
            }
        }

        public List<AzureAdValue> CurrentValues
        {
            get
            {
                return currentValues = currentValues ?? new List<AzureAdValue>();
            }
        }

        public DetailValueType PropertyType
        {
            get
            {
                return propertyType;
            }
            set
            {
                propertyType = value;
            }
        }

        /// <summary>
        /// An empty detail, filled through its properties (102's builders; XmlSerializer).
        /// </summary>
        public AzureAdChangeDetail()
        {
        }

        /// <summary>
        /// Copies names and type, then builds a new AzureAdValue for every value, so editing the
        /// copy's values leaves the source's untouched. A null detail fails on the first member
        /// access. Reading detail.CurrentValues and detail.PreviousValues also creates empty lists
        /// on the source if it had none.
        /// </summary>
        public AzureAdChangeDetail(AzureAdChangeDetail detail)
        {
            PropertyNameInternal = detail.PropertyNameInternal;
            PropertyName = detail.PropertyName;
            PropertyType = detail.PropertyType;
            foreach (AzureAdValue currentValue in detail.CurrentValues)
            {
                AzureAdValue item = new AzureAdValue(currentValue);
                CurrentValues.Add(item);
            }
            // Previous values keep their order, so index positions match the source.
            foreach (AzureAdValue previousValue in detail.PreviousValues)
            {
                AzureAdValue previousCopy = new AzureAdValue(previousValue);
                PreviousValues.Add(previousCopy);
            }
        }
    }
    /// <summary>
    /// One value of a changed property, optionally tied to a directory object by GUID.
    /// </summary>
    [Serializable]
    public class AzureAdValue
    {
        private string value;

        private Guid objectGuid;

        public string Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        public Guid ObjectGuid
        {
            get
            {
                return objectGuid;
            }
            set
            {
                objectGuid = value;
            }
        }

        /// <summary>
        /// An empty value, filled through its properties (102's builders; XmlSerializer).
        /// </summary>
        public AzureAdValue()
        {
        }

        public AzureAdValue(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Field-by-field copy; a null argument throws on first access.
        /// </summary>
        public AzureAdValue(AzureAdValue value)
        {
            ObjectGuid = value.ObjectGuid;
            Value = value.Value;
        }

        /// <summary>
        /// Anything that is not an AzureAdValue, including null, is unequal; otherwise the typed
        /// overload decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            AzureAdValue azureAdValue = obj as AzureAdValue;
            if (azureAdValue == null)
            {
                return false;
            }
            return Equals(azureAdValue);
        }

        public bool Equals(AzureAdValue value)
        {
            // Casting to object keeps this check from calling any overloaded == operator.
            if ((object)value == null)
            {
                return false;
            }
            // Both parts must match: same GUID with "Admin" and "ADMIN" gives true, while the same
            // text under different GUIDs gives false. Two null Values compare equal, but null
            // against an empty string does not, since string.Compare orders null before "".
            if (ObjectGuid == value.ObjectGuid)
            {
                return string.Compare(Value, value.Value, StringComparison.OrdinalIgnoreCase) == 0;
            }
            return false;
        }

        /// <summary>
        /// Uses the same ordinal case-insensitive rule as Equals, so "Admin" and "ADMIN" hash
        /// alike; a null Value contributes 0 and the GUID hash is XORed in.
        /// </summary>
        public override int GetHashCode()
        {
            int valueHash = 0;
            if (Value != null)
            {
                valueHash = StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
            }
            return ObjectGuid.GetHashCode() ^ valueHash;
        }
    }
    /// <summary>
    /// A named property of the changed object with any number of string values.
    /// </summary>
    [Serializable]
    public class ChangeObjectProperty
    {
        private string key;

        /// <summary>
        /// Readonly and created at construction, so Values is never null and cannot be replaced,
        /// only edited.
        /// </summary>
        private readonly List<string> values = new List<string>();

        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        public List<string> Values
        {
            get
            {
                return values;
            }
        }

        public ChangeObjectProperty()
        {
        }

        public ChangeObjectProperty(string key)
        {
            Key = key;
        }
    }
    /// <summary>
    /// Holds the logon details of the change as a lazily created list of LogonProperty entries.
    /// </summary>
    [Serializable]
    public class LogonInfo
    {
        private List<LogonProperty> properties;

        public List<LogonProperty> Properties
        {
            get
            {
                return properties = properties ?? new List<LogonProperty>();
            }
        }
    }
}

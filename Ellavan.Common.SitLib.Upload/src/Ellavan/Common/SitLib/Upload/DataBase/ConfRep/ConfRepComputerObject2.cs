/*
 * Plain data holders for reporting objects that also estimate their upload size in bytes.
 * ConfRepObject2 keeps the object name and path as UTF-8 byte arrays and sums its field lengths in
 * Size. ConfRepComputerObject2 adds a computer name on top of that. ConfRepObjectPropertyValue
 * pairs a property with its current value and an optional earlier value.
 */
using System;
using System.Text;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
    /// <summary>
    /// Holds computer name + generic SRS object data
    /// </summary>
    public class ConfRepComputerObject2 : ConfRepObject2, IConfRepComputerObject
    {
        /// <summary>
        /// Counted in Size at two bytes per character; null adds nothing.
        /// </summary>
        private string computerName;

        /// <summary>
        /// An empty object whose properties the caller sets one by one.
        /// </summary>
        public ConfRepComputerObject2()
        {
        }

        /// <summary>
        /// Assigns through the properties, so the name and path are encoded to UTF-8 here.
        /// </summary>
        public ConfRepComputerObject2(SRSConfigurationReporting.ConfRepSession adSession, SRSConfigurationReporting.ConfRepItem adItem, String sObjectType, String sObjectName,
            String sObjectGUID, String sObjectPath, String sObjectSid, String sComputerName, bool hidden)
        {
            this.Session = adSession;
            this.Item = adItem;
            this.ObjectType = sObjectType;
            this.ObjectName = sObjectName;
            this.ObjectGUID = sObjectGUID;
            this.ObjectPath = sObjectPath;
            this.ObjectSid = sObjectSid;
            this.ComputerName = sComputerName;
            this.Hidden = hidden;
        }

        public String ComputerName
        {
            get { return this.computerName; }
            set { this.computerName = value; }
        }

        /// <summary>
        /// Adds two bytes per computer-name character to the base size; for example, a base of 88
        /// with "PC01" gives 88 + 8 = 96.
        /// </summary>
        public override int Size
        {
            get
            {
                if (computerName == null)
                    return base.Size;

                return base.Size + 2 * this.computerName.Length;
            }
        }
    }


    public class ConfRepObject2 : IConfRepObject2
    {

        /// <summary>
        /// Mixes units: the GUID counts two bytes per character, the name and path count their
        /// UTF-8 bytes, and the SID and type count one per character. Null fields count zero.
        /// Example: a 36-character GUID (72), name "Ä" (2 bytes), null path (0), 10-character SID
        /// (10) and type "User" (4) total 88.
        /// </summary>
        public virtual int Size
        {
            get {

                var length = 0;
                if (this.objectGuid != null)
                    length += 2 * objectGuid.Length;
                if (this.objectNameBytes != null)
                    length += objectNameBytes.Length;
                if (this.objectPathBytes != null)
                    length += objectPathBytes.Length;
                if (this.objectSid != null)
                    length += objectSid.Length;
                if (this.objectType != null)
                    length += objectType.Length;
                return length;
            }
        }
        private bool hidden;
        /// <summary>
        /// When true, indicates the object has been hidden / excluded
        /// </summary>
        public bool Hidden
        {
            get { return this.hidden; }
            set { this.hidden = value; }
        }
        private string objectGuid;

        public string ObjectGUID
        {
            get { return this.objectGuid; }
            set { this.objectGuid = value; }
        }
        /// <summary>
        /// Stored encoded; the getter decodes on every read and returns a new string each time.
        /// </summary>
        private byte[] objectNameBytes;

        public string ObjectName
        {
            get
            {
                return this.objectNameBytes == null ? null :
                    System.Text.Encoding.UTF8.GetString(this.objectNameBytes);
            }
            set
            {
                // Null stays null, while an empty string becomes an empty array that reads back as
                // "".
                if (null == value)
                    this.objectNameBytes = null;
                else
                    this.objectNameBytes = System.Text.Encoding.UTF8.GetBytes(value);
            }
        }
        private byte[] objectPathBytes;

        public string ObjectPath
        {
            get
            {
                return this.objectPathBytes == null ? null :
                    System.Text.Encoding.UTF8.GetString(this.objectPathBytes);
            }
            set
            {
                if (null == value)
                    this.objectPathBytes = null;
                else
                    this.objectPathBytes = System.Text.Encoding.UTF8.GetBytes(value);
            }
        }
        private string objectSid;

        public string ObjectSid
        {
            get { return this.objectSid; }
            set { this.objectSid = value; }
        }

        private string objectType;

        public string ObjectType
        {
            get { return this.objectType; }
            set { this.objectType = value; }
        }

        /// <summary>
        /// Typed as an interface; the ConfRepComputerObject2 constructor supplies a concrete
        /// ConfRepSession.
        /// </summary>
        private SRSConfigurationReporting.IConfRepSession session;

        public SRSConfigurationReporting.IConfRepSession Session
        {
            get { return this.session; }
            set { this.session = value; }
        }

        private SRSConfigurationReporting.IConfRepItem item;

        public SRSConfigurationReporting.IConfRepItem Item
        {
            get { return this.item; }
            set { this.item = value; }
        }
    }

    /// <summary>
    /// Holds a property reference and its value strings as given, without checks or copies.
    /// </summary>
    public class ConfRepObjectPropertyValue : IConfRepObjectPropertyValue
    {
        private SRSConfigurationReporting.IConfRepObjectProperty objectProperty;

        /// <summary>
        /// A value with no value before it.
        /// </summary>
        public ConfRepObjectPropertyValue(SRSConfigurationReporting.IConfRepObjectProperty ObjectProperty, String Value)
            : this(ObjectProperty, Value, null)
        {
        }

        /// <summary>
        /// BeforeValue is null when built through the two-argument constructor.
        /// </summary>
        public ConfRepObjectPropertyValue(SRSConfigurationReporting.IConfRepObjectProperty ObjectProperty, String Value, String BeforeValue)
        {
            this.ObjectProperty = ObjectProperty;
            this.Value = Value;
            this.BeforeValue = BeforeValue;
        }

        public SRSConfigurationReporting.IConfRepObjectProperty ObjectProperty
        {
            get { return this.objectProperty; }
            set { this.objectProperty = value; }
        }
        private string value;

        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
        private string beforeValue;

        public string BeforeValue
        {
            get { return this.beforeValue; }
            set { this.beforeValue = value; }
        }

    }


}

/*
 * Holds one reported object: its session, its item, and the strings for type, name, GUID, path and
 * SID, plus a numeric ObjectId. The full constructor stores the values it is given as they are.
 * The parameterless one fills each member with a fresh ConfRepSession, a fresh ConfRepItem or an
 * empty string, so none of them starts as null.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
    public class ConfRepObject : IConfRepObject
    {
        private long objectId;

        private IConfRepSession session;

        private IConfRepItem item;

        private string objectType;

        private string objectName;

        private string objectGUID;

        private string objectPath;

        private string objectSid;

        /// <summary>
        /// Arguments are stored without checks, so null values stay null. ObjectId is not among
        /// them and stays 0 until it is assigned.
        /// </summary>
        public ConfRepObject(
            IConfRepSession adSession,
            IConfRepItem item,
            string sObjectType,
            string sObjectName,
            string sObjectGUID,
            string sObjectPath,
            string sObjectSid)
        {
            this.Session = adSession;
            this.Item = item;
            this.ObjectType = sObjectType;
            this.ObjectName = sObjectName;
            this.ObjectGUID = sObjectGUID;
            this.ObjectPath = sObjectPath;
            this.ObjectSid = sObjectSid;
        }
        
        /// <summary>
        /// The new session and item are separate objects for each instance, so two default objects
        /// never share them.
        /// </summary>
        public ConfRepObject()
        {
            this.Session = new ConfRepSession();
            this.Item = new ConfRepItem();
            this.ObjectType = string.Empty;
            this.ObjectName = string.Empty;
            this.ObjectGUID = string.Empty;
            this.ObjectPath = string.Empty;
            this.ObjectSid = string.Empty;
        }

        /// <summary>
        /// Neither constructor sets this, so it starts at 0.
        /// </summary>
        public long ObjectId
        {
            get
            {
                return this.objectId;
            }

            set
            {
                this.objectId = value;
            }
        }

        public IConfRepSession Session
        {
            get
            {
                return this.session;
            }

            set
            {
                this.session = value;
            }
        }

        public IConfRepItem Item
        {
            get
            {
                return this.item;
            }

            set
            {
                this.item = value;
            }
        }

        public string ObjectType
        {
            get
            {
                return this.objectType;
            }

            set
            {
                this.objectType = value;
            }
        }

        public string ObjectName
        {
            get
            {
                return this.objectName;
            }

            set
            {
                this.objectName = value;
            }
        }

        public string ObjectGUID
        {
            get
            {
                return this.objectGUID;
            }

            set
            {
                this.objectGUID = value;
            }
        }

        public string ObjectPath
        {
            get
            {
                return this.objectPath;
            }

            set
            {
                this.objectPath = value;
            }
        }

        public string ObjectSid
        {
            get
            {
                return this.objectSid;
            }

            set
            {
                this.objectSid = value;
            }
        }
    }
}

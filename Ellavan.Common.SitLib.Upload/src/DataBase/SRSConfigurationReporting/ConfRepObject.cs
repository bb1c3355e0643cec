namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
    /// <summary>
    /// Object record uploaded for configuration reporting. ObjectId is never set by a constructor,
    /// so it stays 0 until assigned.
    /// </summary>
    public class ConfRepObject : IConfRepObject
    {
        /// <summary>
        /// Unique id of object in database
        /// </summary>
        private long mObjectId;
        private IConfRepSession mSession;
        private IConfRepItem mItem;
        /// <summary>
        /// ObjectType of object
        /// </summary>
        private string mObjectType;
        /// <summary>
        /// ObjectName of object
        /// </summary>
        private string mObjectName;
        /// <summary>
        /// ObjectGUID of object (optional - only for AD, not local objects)
        /// </summary>
        private string mObjectGUID;
        /// <summary>
        /// ObjectPath of object
        /// </summary>
        private string mObjectPath;
        /// <summary>
        /// ObjectSid of object
        /// </summary>
        private string mObjectSid;

        /// <summary>
        /// Stores every argument as given, with no null or format checks; ObjectGUID may be empty
        /// for local objects, which have no AD GUID.
        /// </summary>
        public ConfRepObject( IConfRepSession adSession, IConfRepItem item, string sObjectType, string sObjectName, string sObjectGUID, string sObjectPath, string sObjectSid )
        {
            Session = adSession;
            Item = item;
            ObjectType = sObjectType;
            ObjectName = sObjectName;
            ObjectGUID = sObjectGUID;
            ObjectPath = sObjectPath;
            ObjectSid = sObjectSid;
        }

        /// <summary>
        /// ctor. Allowed only for bulk object
        /// </summary>
        public ConfRepObject()
        {
            // Default session and item instances keep Session and Item non-null for bulk rows, so
            // code reading them does not hit a null reference.
            Session = new ConfRepSession();
            Item = new ConfRepItem();
            // Text fields start as empty strings rather than null, so bulk rows need no null
            // handling per column.
            ObjectType = string.Empty;
            ObjectName = string.Empty;
            ObjectGUID = string.Empty;
            ObjectPath = string.Empty;
            ObjectSid = string.Empty;
        }
        /// <summary>
        /// Unique id of object in database
        /// </summary>
        public long ObjectId { get => mObjectId; set => mObjectId=value; }
        public IConfRepSession Session { get => mSession; set => mSession=value; }
        public IConfRepItem Item { get => mItem; set => mItem=value; }
        /// <summary>
        /// ObjectType
        /// </summary>
        public string ObjectType { get => mObjectType; set => mObjectType=value; }
        /// <summary>
        /// ObjectName of object
        /// </summary>
        public string ObjectName { get => mObjectName; set => mObjectName=value; }
        /// <summary>
        /// ObjectGUID of AD object (not local object)
        /// </summary>
        public string ObjectGUID { get => mObjectGUID; set => mObjectGUID=value; }
        /// <summary>
        /// ObjectPath of object
        /// </summary>
        public string ObjectPath { get => mObjectPath; set => mObjectPath=value; }
        /// <summary>
        /// ObjectSid of object
        /// </summary>
        public string ObjectSid { get => mObjectSid; set => mObjectSid=value; }
    }
}

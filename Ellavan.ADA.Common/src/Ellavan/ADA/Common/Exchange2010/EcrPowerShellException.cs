using System;
using System.ServiceProcess;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Ellavan.ADA.Common.Exchange2010
{
    /// <summary>
    /// ErrorID is a public field and is written by the custom serialization code here.
    /// </summary>
    [Serializable()]
    public sealed class EcrPowerShellException : Exception, ISerializable              
    {
        public string ErrorID = string.Empty;

        public EcrPowerShellException(string ErrorID) : base()
        { 
            this.ErrorID = ErrorID;
        }

        public EcrPowerShellException(string ErrorID, string message) : base(message)
        {
            this.ErrorID = ErrorID;
        }

        public EcrPowerShellException(string ErrorID, string message, Exception innerException)
            : base(message, innerException)
        {
            this.ErrorID = ErrorID;
        }

        #region Serialization/Deserialization of exceptions

        // Constructor should be protected for unsealed classes, private for sealed classes.
        // (The Serializer invokes this constructor through reflection, so it can be private)
        private EcrPowerShellException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.ErrorID = info.GetString("ErrorID");
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            info.AddValue("ErrorID", this.ErrorID);
            base.GetObjectData(info, context);
        }
        #endregion
    }
}

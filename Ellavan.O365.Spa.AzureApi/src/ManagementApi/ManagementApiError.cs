/*
 * Data contract for an error body that must carry an "error" object. Its "code" and "message"
 * strings are optional, but deserialization fails when the required "error" member is missing.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.AzureApi.ManagementApi
{
    [DataContract]
    class ManagementApiError
    {
        private ErrorStruct errorValue;
        [DataMember(IsRequired = true)]
        public ErrorStruct error { get { return errorValue; } set { errorValue = value; } }

        [DataContract]
        public class ErrorStruct
        {
            private string codeValue;
            private string messageValue;
            [DataMember(IsRequired = false)]
            public string code { get { return codeValue; } set { codeValue = value; } }
            [DataMember(IsRequired = false)]
            public string message { get { return messageValue; } set { messageValue = value; } }
        }
    }
}

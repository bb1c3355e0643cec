/*
 * A User subtype that adds a CustomSid string, stored in a private field and freely settable.
 */
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.ADA.AicIntegration
{
    class AicUser : User
    {
        private string customSid;

        public string CustomSid
        {
            get => customSid;
            set => customSid = value;
        }
    }
}

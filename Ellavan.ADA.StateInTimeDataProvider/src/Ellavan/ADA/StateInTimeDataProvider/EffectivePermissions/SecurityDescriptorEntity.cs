/*
 * Plain data record for a security descriptor string with its numeric id and object type,
 * inheriting the IsNew flag from Entity.
 */
namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public class SecurityDescriptorEntity : Entity
    {
        private long id;
        private string securityDescriptor;
        private string objectType;

        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        public string SecurityDescriptor
        {
            get { return securityDescriptor; }
            set { securityDescriptor = value; }
        }

        public string ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }
    }
}

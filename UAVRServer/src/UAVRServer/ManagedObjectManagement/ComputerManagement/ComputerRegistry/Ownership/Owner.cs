/*
 * Generic pair of an owner name and a data value, held as public fields; the parameterless
 * constructor leaves both at their defaults.
 */
namespace UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry.Ownership
{
    public class Owner<TData>
    {
        #region Public Members
        public string OwnerName;

        public TData Data;
        #endregion

        #region Public Constructors
        public Owner()
        {
        }

        public Owner(string ownerName)
        {
            OwnerName = ownerName;
        }
        #endregion
    }
}

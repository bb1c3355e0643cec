/*
 * A sign-in type entity: an integer id that sign-in rows store, plus its name.
 */
namespace Ellavan.O365.AzureAd.StateInTime
{
    public class SignInTypeEntity : StateInTimeEntity
    {
        #region Properties

        public int SignInTypeId { get; set; }

        public string SignInTypeName { get; set; }

        #endregion
    }
}

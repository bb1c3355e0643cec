/*
 * Contract for version and enablement checks; each Validate method returns a bool and
 * UpdateVersionCache returns nothing.
 */
namespace Ellavan.DataClassification
{
    public interface IDataClassificationVersionValidator
    {
        bool ValidateDatabaseScheme();

        bool ValidateDatabaseVersion(int databaseVersion);

        bool ValidateProductVersion();

        bool ValidateConfigurationVersion();

        void UpdateVersionCache();

        bool ValidateIsServiceEnable();
    }
}

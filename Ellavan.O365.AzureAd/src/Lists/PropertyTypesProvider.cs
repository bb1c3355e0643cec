/*
 * Maps property names to DetailValueType values using a name container loaded from a list file
 * when the provider is built. If the load fails, a warning is traced and the container stays null.
 * While the container is null, every lookup returns false and leaves String as the out value.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.Lists;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.Lists
{
    internal class PropertyTypesProvider
    {

        private INameContainer _nameContainer;

        public PropertyTypesProvider()
        {
            InitializeContainers();
        }

        /// <summary>
        /// This method is public and can be called again to reload the list. If a reload throws
        /// before the assignment, the previous container is kept.
        /// </summary>
        public void InitializeContainers()
        {
            try
            {
                var lists = ListsUtils.GetFilePathByExecModule(Constants.DefaultExchangeLiteralListName);
                _nameContainer = PropNamesContainersLoader.LoadCompositeContainer(lists);
            }
            catch (Exception exception)
            {
                Trace.TraceWarning($"{Constants.DefaultExchangeAliasesWarningString}{exception}");
            }
        }
        public bool TryMapPropertyType(string itemName, out DetailValueType destTypeValue)
        {
            // String is the out value on every path that returns false.
            destTypeValue = DetailValueType.String;
            if (_nameContainer == null)
                return false;
            // The container returns the type as text, and only three exact strings are accepted.
            // For example, a name mapped to "DetailValueType.List" gives List and true, while any
            // other text, including null, falls to default and returns false.
            var typeStr = _nameContainer.ItemName(itemName);
            switch (typeStr)
            {
                case "DetailValueType.Numeric":
                    destTypeValue = DetailValueType.Numeric;
                    break;
                case "DetailValueType.List":
                    destTypeValue = DetailValueType.List;
                    break;
                case "DetailValueType.String":
                    destTypeValue = DetailValueType.String;
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}

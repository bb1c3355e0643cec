/*
 * Builds range command creators that fetch recipients matching given values of one property. Each
 * shortcut fixes the property name and funnels into GetCommandCreator, which pairs it with a
 * command name resolved from a fixed key. The Guid overloads first turn each Guid into its string
 * form and then reuse the string path.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    public class GetRecipientCreatorFactory
    {
        public static IRangeCommandCreator GetCreatorByPrimarySmtpAddress(uint size, IEnumerable<string> paramValues)
        {
            return GetCommandCreator("PrimarySmtpAddress", size, paramValues);
        }


        public static IRangeCommandCreator GetCreatorByExternalId(uint size, IEnumerable<Guid> paramValues)
        {
            // The Select is deferred, so each Guid is converted through ToString only when the
            // values are enumerated later.
            return GetCreatorByExternalId(size, paramValues.Select(a => a.ToString()));
        }

        public static IRangeCommandCreator GetCreatorByExternalId(uint size, IEnumerable<string> paramValues)
        {
            return GetCommandCreator("ExternalDirectoryObjectId", size, paramValues);
        }

        public static IRangeCommandCreator GetCreatorByName(uint size, IEnumerable<string> paramValues)
        {
            return GetCommandCreator("Name", size, paramValues);
        }

        public static IRangeCommandCreator GetCreatorByExchangeObjectId(uint size, IEnumerable<Guid> paramValues)
        {
            // Exchange object ids are matched on the Identity property rather than a dedicated id
            // property.
            return GetCommandCreator("Identity", size, paramValues.Select(a => a.ToString()));
        }

        public static IRangeCommandCreator GetCommandCreator(string parameter, uint size, IEnumerable<string> paramValues)
        {
            return CommandCreatorFactory.GetCommandCreatorWithEqFilter(StringResolver.ResolveString(-1021085819), parameter, size, paramValues);
        }
    }
}

/*
 * Exception carrying the name of the table group whose stored ids passed the configured limit;
 * DbSessionManager sets it to "objects" or "objectpropertyvalues".
 */
using System;

namespace Ellavan.O365.Teams.SIT.Management
{
    public class DbIdOutOfLimitException:Exception
    {
        private readonly string _entitiesName;

        public DbIdOutOfLimitException (string entitiesName)
        {
            _entitiesName = entitiesName;
        }

        public string EntitiesName { get { return _entitiesName; } }
    }
}

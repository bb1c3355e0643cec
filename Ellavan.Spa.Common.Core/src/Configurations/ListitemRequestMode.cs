using System;

namespace Ellavan.Spa.Common.Core.Configurations
{
    /// <summary>
    /// Request modes. The value 0 is Default and is the enum's default value.
    /// </summary>
    public enum ListitemRequestMode
    {
        Default = 0,
        Light = 1,
        // Named by the SharePoint Online site collector (126).
        Batches = 2
    }

    public enum ListsRequestMode
    {
        Default = 0,
        Divided = 1,
        // Named by the SharePoint Online site collector (126).
        ServerSideSortByIdSortiedLocaly = 2
    }

    public enum UsersRequestMode
	{
		Default = 0,
        Single = 1,
        SingleUserList = 2,
        // Named by the SharePoint Online site collector (126).
        ServerSideLimit = 3,
        AdvancedJunctionWebQuery = 4
	}		
}

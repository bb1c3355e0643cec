using System;

namespace Ellavan.Spa.Common.Core.Configurations
{
    /// <summary>
    /// Request modes. The value 0 is Default and is the enum's default value.
    /// </summary>
    public enum ListitemRequestMode
    {
        Default = 0,
        Light = 1
    }

    public enum ListsRequestMode
    {
        Default = 0,
        Divided = 1
    }

    public enum UsersRequestMode
	{
		Default = 0,
        Single = 1,
        SingleUserList = 2
	}		
}

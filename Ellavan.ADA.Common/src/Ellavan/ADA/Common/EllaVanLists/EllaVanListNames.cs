using System.Collections.Generic;

namespace Ellavan.ADA.Common.EllavanLists
{
	/// <summary>
	/// Maps each user list to its path relative to the install folder; the map is filled once when
	/// the type is first used.
	/// </summary>
	public static class EllaVanListNames
	{
		// filename --> objects
        public static Dictionary<UserListNames, string> ListName;

        /// <summary>The name of the omitted-users list (UiOmitUserContainer).</summary>
        public const string OmittedUsers = "OmittedUsers";

        static EllaVanListNames()
        {
            ListName = new Dictionary<UserListNames, string>();

            // domain controller group directory
            ListName.Add(UserListNames.GroupsId, @"Configuration\GroupsID.txt");

            // object / property descriptions
            ListName.Add(UserListNames.ObjectSyntax, @"Configuration\ObjectDescriptions.txt");

            // (!) omit in audit - inactive gpo 
            ListName.Add(UserListNames.OmitObjListGp, @"Configuration\ADA_OmitGPObject.txt");

            // (!) choose domain source for dirsync
            ListName.Add(UserListNames.DirSyncDcList, @"Configuration\ADA_DirSyncDCList.txt");

            // (!) domain controllers the group policy versions are read from; native GPOs left out
            ListName.Add(UserListNames.SrvDcList, @"Configuration\ADA_SrvDcList.txt");
            ListName.Add(UserListNames.OmitNativeGPO, @"Configuration\ADA_OmitNativeGPO.txt");


			// (!) path list to find AAL cmdlets
            ListName.Add(UserListNames.AalCmdletPaths, @"Configuration\ADA_AALCmdletPaths.txt");

			// (!) AAl COmputer Account list for no omit cmdlets processing
            ListName.Add(UserListNames.AalUnomitComputerAccount, @"Configuration\ADA_AALNoOmitComputerAccount.txt");

			// (!) AAL AD cmdlet list
			ListName.Add(UserListNames.AalADCmdletList, @"Configuration\ADA_AALADCmdletList.txt");

			// (!) Omit Cmdlet list in ECR
			ListName.Add(UserListNames.OmitInEcrCmdletList, @"Configuration\ADA_ECROmitCmdletList.txt");

            //! AAl Server list for Trusted hosts
            ListName.Add(UserListNames.AALServerList, @"Configuration\ADA_AALServerList.txt");
		}
	}
}

/*
 * Builds a PropContainer for one list of a domain. It encodes the domain's managed-object name,
 * asks FileFolderOperations for the folder holding the list's file, and reads that file through a
 * TxtFileReader with readCommentedRows false. Any exception is logged and the empty container made
 * first is returned, so callers never get null.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Management.Automation.Runspaces;
using System.Security.Policy;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Authorization;
using Ellavan.Auditing.Authentication;
using Ellavan.Auditing.Authorization;
using Ellavan.Auditing.Services;
using Ellavan.Common.Abstractions;
using Ellavan.Common;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.BaseLocalization;
using Ellavan.Common.Configuration;
using Ellavan.Common.Interop;
using Ellavan.Common.Localization;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class ContainerLoader
    {
        
        public static PropContainer LoadPropContainer(string domainName, UserListNames listName, EllaVanFolders nwFolder)
        {
            PropContainer PropCont = new PropContainer();
            string mo = String.Empty;
            try
            {
                mo = Registry.RegistryMethods.GetEncodedManagedObjectName(domainName);
                // The list's file name is both the name the folder lookup searches for and the
                // name joined to the folder. An empty folder leaves a bare file name, and any
                // folder kind other than OmitLists throws into the catch.
                PropCont = new PropContainer(new TxtFileReader(Path.Combine(FileFolderOperations.GetEllaVanFileFolder(eSessionProvider.espADCR, nwFolder, mo, EllaVanListNames.ListName[listName]), EllaVanListNames.ListName[listName].ToString())),false);

            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception occured while parsing config from AAL-to-AD mapping file.{0}Cannot apply settings from the file", ex.ToString());
            }
            return PropCont;
        }
        
    }
}

/*
 * Looks up a domain's functional level by reading the msDS behavior version attribute from the
 * domain's RootDSE. It converts the number to ActiveDirectoryDomainMode and keeps each recognized
 * result in a dictionary keyed by lowercased domain name. GetDomainFunctionalLevel throws when the
 * attribute is missing or holds an unrecognized value, and such failures are never cached, so the
 * next call queries the directory again. GetDomainFunctionalLevelSafe wraps it and falls back to
 * Windows2003Domain on any exception.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Collections.Generic;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;



namespace Ellavan.ADA.Common.Configurations 
{
  public class DomainLevelHelper : Singleton<DomainLevelHelper>
  {
    /// <summary>
    /// Keys are always lowercased before use, so "Corp.Com" and "corp.com" share one entry; only
    /// values that passed the switch are stored.
    /// </summary>
    Dictionary<string, ActiveDirectoryDomainMode> domainToDomainLevel;

    DomainLevelHelper()
    {
      domainToDomainLevel = new Dictionary<string, ActiveDirectoryDomainMode>();
    }

    // We use our own ActiveDirectoryDomainMode enum because of the possibility
    //  of new versions with values not contained in System.DirectoryServices.ActiveDirectory.DomainMode
    public ActiveDirectoryDomainMode GetDomainFunctionalLevel(string domainName)
    {
      // A null domainName fails here with NullReferenceException before any lookup.
      domainName = domainName.ToLower();
      if (domainToDomainLevel.ContainsKey(domainName))
      {
        return domainToDomainLevel[domainName];
      }
      using (DirectoryEntry deRoot = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(@"LDAP://" + domainName + @"/RootDSE"))
      {
        string tempLevelString = "";
        const string msDSBehaviourVersionAttributeName = MsdsConstants.msDSBehaviorVersion;
        uint ownLevel = 0;
        Trace.TraceInformation("msDSBehaviourVersionAttributeName is " + msDSBehaviourVersionAttributeName);
        if (!deRoot.Properties.Contains(msDSBehaviourVersionAttributeName))
        {
          // When the attribute was not loaded with the entry, RefreshCache asks the directory for
          // just that attribute before the second Contains check.
          deRoot.RefreshCache(new string[] {msDSBehaviourVersionAttributeName});
        }
        if (deRoot.Properties.Contains(msDSBehaviourVersionAttributeName))
        {
          Trace.TraceInformation("Domain functional level in integer format is {0}", deRoot.Properties[msDSBehaviourVersionAttributeName][0].ToString());
          tempLevelString = deRoot.Properties[msDSBehaviourVersionAttributeName][0].ToString();
          // Parse throws FormatException or OverflowException for non-numeric or out-of-range
          // text, and that exception reaches the caller.
          ownLevel = UInt32.Parse(tempLevelString);
          switch (ownLevel)
          {
            case ((uint) ActiveDirectoryDomainMode.Windows2000MixedDomain):
            case ((uint) ActiveDirectoryDomainMode.Windows2003InterimDomain):
            case ((uint) ActiveDirectoryDomainMode.Windows2003Domain):
            case ((uint) ActiveDirectoryDomainMode.Windows2008Domain):
            case ((uint) ActiveDirectoryDomainMode.Windows2008R2Domain):
            case ((uint) ActiveDirectoryDomainMode.Windows2012Domain):
            case ((uint) ActiveDirectoryDomainMode.Windows2012R2Domain):
            case ((uint) ActiveDirectoryDomainMode.Windows2016Domain):
              domainToDomainLevel[domainName] = (ActiveDirectoryDomainMode) ownLevel;
              break;
            // Any number outside the listed modes throws and leaves the dictionary unchanged.
            default:
              throw new ActiveDirectoryOperationException();
          }
          return domainToDomainLevel[domainName];
        }
      }
      throw new ActiveDirectoryOperationException();    // indicates pbm obtaining domainMode attribute
    }

    // Used to avoid unhandled exceptions
    public ActiveDirectoryDomainMode GetDomainFunctionalLevelSafe(string domainName)
    {
      // This default is returned whenever GetDomainFunctionalLevel throws, so a real
      // Windows2003Domain result and a failure look the same to the caller.
      ActiveDirectoryDomainMode tempLevel = ActiveDirectoryDomainMode.Windows2003Domain;
      try
      {
        tempLevel = GetDomainFunctionalLevel(domainName);
      }
      catch (Exception ex)
      {
        Trace.TraceWarning("Exception trying to get domain functional level {0} ", ex.ToString());
      }
      return tempLevel;     
    }
  }
}

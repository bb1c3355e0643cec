/*
 * Holds two lists, site content objects and sharing links, that start empty and are filled by
 * callers through the getters, which hand out the same list instances.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Collect.Collect
{
   internal class WebContent
   {
      private readonly List<SiteContentObject> _Content = new List<SiteContentObject>();
      private readonly List<SharingLink> _SharingLinks = new List<SharingLink>();

      public WebContent()
      {
      }

      public List<SiteContentObject> Content
      {
         get
         {
            return this._Content;
         }
      }

      public List<SharingLink> SharingLinks
      {
         get
         {
            return this._SharingLinks;
         }
      }

   }
}

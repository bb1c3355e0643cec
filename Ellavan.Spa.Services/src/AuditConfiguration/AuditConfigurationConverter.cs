// Written from its callers (ConfigurationService.ConvertConfiguration, AuditConfigurationHelper.GetRemovedConfiguration).
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.Spa.Services.Interfaces;
using SharePointAuditConfiguration = Ellavan.SharePoint.Audit.Services.Interfaces.AuditConfiguration;

namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>
    /// Turns the instance's audit-item tree of a farm into the audit configuration the SharePoint-side
    /// configuration service sets: one entry per site collection with its security, content
    /// operations, log retention and its webs (view audit and operations). The SharePoint side keeps
    /// no settings of web applications, lists or list items, so they are not sent. The filter decides
    /// which items take part: a web application left out takes its site collections with it; a site
    /// collection left out is still sent, without settings of its own, when one of its webs takes part.
    /// Site collections and webs come in the order of their ids, so one tree always gives the same result.
    /// </summary>
    internal class AuditConfigurationConverter
    {
        private readonly FarmAuditItem _farm;
        private readonly Func<SharePointAuditItem, bool> _isIncluded;

        public AuditConfigurationConverter(FarmAuditItem farm, Func<SharePointAuditItem, bool> isIncluded)
        {
            _farm = farm;
            _isIncluded = isIncluded ?? (_ => true);
        }

        /// <summary>The retention sent for a site collection that has none (0 or less); null leaves SharePoint's as it is.</summary>
        public int? EmptyAuditLogRetention { get; set; }

        public SharePointAuditConfiguration Convert()
        {
            var result = new SharePointAuditConfiguration();
            if (_farm == null)
                return result;
            foreach (var webApp in _farm.WebApps.Where(_ => _isIncluded(_)))
            {
                foreach (var site in webApp.Sites.OrderBy(_ => _.Id))
                {
                    var siteConfiguration = Convert(webApp, site);
                    if (siteConfiguration != null)
                        result.SiteConfigurations.Add(siteConfiguration);
                }
            }
            return result;
        }

        private SiteAuditConfiguration Convert(WebAppAuditItem webApp, SiteAuditItem site)
        {
            var siteKey = new SiteKey(site.Id, webApp.Id) { Url = site.Url };
            var webs = site.Webs.Where(_ => _isIncluded(_)).OrderBy(_ => _.Id).Select(web => Convert(siteKey, web)).ToList();
            bool siteIncluded = _isIncluded(site);
            if (!siteIncluded && webs.Count == 0)
                return null;
            var result = new SiteAuditConfiguration { Id = siteKey, WebConfigurations = webs };
            if (siteIncluded)
            {
                result.SecurityOperations = AuditOperationConverter.ConvertOperation(site.Security);
                result.Operations = ConvertOperations(site.Operations);
                result.AuditLogTrimmingRetention = site.AuditLogTrimmingRetention > 0 ? site.AuditLogTrimmingRetention : EmptyAuditLogRetention;
            }
            return result;
        }

        private static WebAuditConfiguration Convert(SiteKey siteKey, WebAuditItem web)
        {
            return new WebAuditConfiguration
            {
                Id = new WebSiteKey { SiteKey = siteKey, Id = web.Id },
                AuditView = web.AuditView != null && web.AuditView.Operation,
                Operations = ConvertOperations(web.Operations)
            };
        }

        private static List<Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation> ConvertOperations(IEnumerable<Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation> operations)
        {
            return operations.Select(AuditOperationConverter.ConvertOperation).OrderBy(_ => _).ToList();
        }
    }
}

/*
 * Builds the XML request bodies sent to the server by turning the Templates resources into
 * ready-to-send strings. Each template is parsed and re-serialized once into a static string when
 * the class is first used. Each public query method then copies one of those strings and fills its
 * brace-delimited placeholders, such as {webId}, {listId} or {rowLimit}, with plain string Replace
 * calls. URL and folder values are escaped for XML through EscapeUrl or EscapeString before
 * insertion, while IDs and numbers go in as given. No mutable state is shared, so the methods can
 * be called in any order.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Common.Logging;
using Ellavan.O365.Spa.Sit.Collect.Common;
using Ellavan.O365.Spa.Sit.Properties;
using StringLogic = Ellavan.O365.Spa.Sit.Properties.StringLogic;

namespace Ellavan.O365.Spa.Sit.Collect.RequestLibrary
{
    /// <summary>
    /// Provides methods to get requests to SPO server
    /// </summary>
    static class RequestLibrary
    {
        /// <summary>
        /// Each template is normalized once during type initialization; if a template fails in
        /// PrettifyXml, its field holds null.
        /// </summary>
        private static readonly string s_GetTenantTemplate = PrettifyXml(Templates.GetTenant);
        private static readonly string s_GetScPropertiesTemplate = PrettifyXml(Templates.GetScProperties);
        private static readonly string s_GetSitePropertyByUrlTemplate = PrettifyXml(Templates.GetSitePropertyByUrl);
        private static readonly string s_GetSiteExistTemplate = PrettifyXml(Templates.GetSiteExist);
        private static readonly string s_GetSiteTemplate = PrettifyXml(Templates.GetSite);
        private static readonly string s_GetWebTemplate = PrettifyXml(Templates.GetWeb);
        private static readonly string s_GetWebRoleAssignments = PrettifyXml(Templates.GetWebRoleAssignments);
        private static readonly string s_GetWebGroups = PrettifyXml(Templates.GetWebGroups);
        private static readonly string s_GetWebGroupsIdOnly = PrettifyXml(Templates.GetWebGroupsIdOnly);
        private static readonly string s_GetWebUsers = PrettifyXml(Templates.GetWebUsers);
        private static readonly string s_GetWebUsersIdOnly = PrettifyXml(Templates.GetWebUsersIdOnly);
        private static readonly string s_GetWebUsersFromSiteUserInfoList = PrettifyXml(Templates.GetWebUsersFromSiteUserInfoList);
        private static readonly string s_GetUserById = PrettifyXml(Templates.GetUserById);
        private static readonly string s_GetFullListsTemplate = PrettifyXml(Templates.GetFullLists);
        private static readonly string s_GetListsTemplate = PrettifyXml(Templates.GetLists);
        private static readonly string s_GetListsIDTemplate = PrettifyXml(Templates.GetListsID);
        private static readonly string s_GetListRoleAssingmentsTemplate = PrettifyXml(Templates.GetListRoleAssignments);
        private static readonly string s_GetListRootFolderTemplate = PrettifyXml(Templates.GetListRootFolder);
        private static readonly string s_GetListByID = PrettifyXml(Templates.GetListByID);
        private static readonly string s_GetListItemsTemplate = PrettifyXml(Templates.GetListItems);
        private static readonly string s_GetListItemsWithProperties = PrettifyXml(Templates.GetListItemsWithProperties);
        private static readonly string s_GetListItemsLight = PrettifyXml(Templates.GetListItemsLight);        
        private static readonly string s_GetListItemById = PrettifyXml(Templates.GetListItemById);

        private static readonly ILog s_logger = LogHelper.CollectLog;

        ///<summary>
        ///Prettifies XML to make it more human-readable
        ///</summary>
        ///<param name="xml">A string of XML to be prettified</param> 
        private static string PrettifyXml(string xml)
        {
            // XElement.Parse without load options drops whitespace-only text between elements, and
            // these writer settings add none back and omit the XML declaration, so a multi-line
            // template becomes a compact single-line request body.
            try
            {
                XElement element = XElement.Parse(xml);

                var settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                settings.Indent = false;
                settings.NewLineOnAttributes = false;

                var builder = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(builder, settings))
                {
                    element.Save(writer);
                }

                return builder.ToString();
            }
            catch (Exception ex)
            {
                // Any parse or write failure is reported with the raw template text and the
                // exception, and null is returned instead of the exception propagating.
                s_logger.Error(string.Format(StringLogic.BrokenTemplateTracerErrorIn, xml, ex));
                return null;
            }
        }

        public static string GetTenantQuery()
        {
            return s_GetTenantTemplate;
        }

        public static string GetSitePropertiesQuery(string siteId, bool onRootWeb)
        {
            // bool.ToString would produce "True" or "False", so the flag is written out as the
            // lowercase literals "true" or "false".
            return s_GetScPropertiesTemplate.Replace("{siteId}", siteId).Replace("{onRootWeb}", onRootWeb ? "true" : "false");
        }

        public static string GetSitePropertyByUrl(string url)
        {
            // The URL lands inside XML text, so characters such as &, <, > and ' are turned into
            // entities by EscapeUrl before substitution.
            return s_GetSitePropertyByUrlTemplate.Replace("{url}", EscapeUrl(url));
        }

        public static string GetSiteExistQuery(string siteId, string siteUrl)
        {
            return s_GetSiteExistTemplate.Replace("{siteId}", siteId).Replace("{siteUrl}", EscapeUrl(siteUrl));
        }

        public static string GetSiteQuery(string url, string siteId)
        {
            // The URL is escaped before insertion, while the site ID passes through GetGuid.
            return s_GetSiteTemplate.Replace("{siteUrl}", EscapeUrl(url)).Replace("{siteId}", GetGuid(siteId));
        }

        public static string GetWebQuery(string webId)
        {
            // The web ID is inserted exactly as given, without any escaping; the other single-ID
            // query methods below follow the same pattern.
            return s_GetWebTemplate.Replace("{webId}", webId);
        }

        public static string GetWebGroupsQuery(string webId)
        {
            return s_GetWebGroups.Replace("{webId}", webId);
        }

        public static string GetWebGroupsIdOnlyQuery(string webId)
        {
            return s_GetWebGroupsIdOnly.Replace("{webId}", webId);
        }

        public static string GetWebUsersQuery(string webId)
        {
            return s_GetWebUsers.Replace("{webId}", webId);
        }

        public static string GetWebUsersIdOnlyQuery(string webId)
        {
            return s_GetWebUsersIdOnly.Replace("{webId}", webId);
        }

        /// <summary>
        /// Builds a paged read of the site user list, where userCount fills {rowLimit} and the
        /// folder value follows the same rule as in GetListItemsQuery.
        /// </summary>
        public static string GetWebUsersFromSiteUserInfoList(string webId, int userCount, string folder)
        {
            var tmp = s_GetWebUsersFromSiteUserInfoList;
            tmp = tmp.Replace("{webId}", webId);
            tmp = tmp.Replace("{rowLimit}", userCount.ToString());
            // A null folder removes the {folder} placeholder entirely; for example
            // "<Folder>{folder}</Folder>" would become "<Folder></Folder>". An empty string gives
            // the same result, because EscapeString leaves it unchanged.
            if (null == folder)
            {
                tmp = tmp.Replace("{folder}", string.Empty);
            }
            else
            {
                tmp = tmp.Replace("{folder}", EscapeString(folder));
            }

            return tmp;
        }

        public static string GetWebRoleAssingmentsQuery(string webId)
        {
            return s_GetWebRoleAssignments.Replace("{webId}", webId);
        }

        public static string GetUserByIdQuery(string webId, long userId)
        {
            // The numeric user ID is written with long.ToString, so for example 42 becomes "42" in
            // place of {userId}.
            return s_GetUserById.Replace("{webId}", webId).Replace("{userId}", userId.ToString());
        }

        public static string GetFullListsQuery(string webId)
        {
            return s_GetFullListsTemplate.Replace("{webId}", webId);
        }       

        public static string GetListsQuery(string webId)
        {
            return s_GetListsTemplate.Replace("{webId}", webId);
        }

        public static string GetListsIDQuery(string webId)
        {
            return s_GetListsIDTemplate.Replace("{webId}", webId);
        }

        public static string GetListRoleAssingmentsQuery(string webId, string listId)
        {
            return s_GetListRoleAssingmentsTemplate.Replace("{webId}", webId).Replace("{listId}", listId);
        }

        public static string GetListRootFolderQuery(string webId, string listId)
        {
            return s_GetListRootFolderTemplate.Replace("{webId}", webId).Replace("{listId}", listId);
        }

        public static string GetListByIDQuery(string webId, string listId)
        {
            return s_GetListByID.Replace("{webId}", webId).Replace("{listId}", listId);
        }

        public static string GetListItemsQuery(string webId, int rowLimit, string folder, bool withPropertiesBag)
        {
            // withPropertiesBag only selects which template is used; both templates then receive
            // the same {webId}, {rowLimit} and {folder} substitutions.
            var tmp = withPropertiesBag ? s_GetListItemsWithProperties : s_GetListItemsTemplate;
            tmp = tmp.Replace("{webId}", webId);
            tmp = tmp.Replace("{rowLimit}", rowLimit.ToString());
            if (null == folder)
            {
                tmp = tmp.Replace("{folder}", string.Empty);
            }
            else
            {
                // Only & in the folder is escaped, so "Q1&Q2" is inserted as "Q1&amp;Q2".
                tmp = tmp.Replace("{folder}", EscapeString(folder));
            }

            return tmp;
        }

        /// <summary>
        /// Same substitution rules as GetListItemsQuery, but always starting from the light
        /// template.
        /// </summary>
        public static string GetListItemsLightQuery(string webId, int rowLimit, string folder)
        {
            var tmp = s_GetListItemsLight;
            tmp = tmp.Replace("{webId}", webId);
            tmp = tmp.Replace("{rowLimit}", rowLimit.ToString());
            if (null == folder)
            {
                tmp = tmp.Replace("{folder}", string.Empty);
            }
            else
            {
                tmp = tmp.Replace("{folder}", EscapeString(folder));
            }

            return tmp;
        }

        public static string GetListItemById(string webId, int itemId)
        {
            // The integer item ID replaces {listItemId}, and the web ID is inserted unescaped.
            return s_GetListItemById.Replace("{webId}", webId).Replace("{listItemId}", itemId.ToString());
        }

        /// <summary>
        /// Prepare string for using in Url
        /// </summary>
        /// <param name="url">Url to prepare</param>
        /// <returns>prepared string</returns>
        private static string EscapeString(string url)
        {
            // Only & is replaced here, so "A&B" becomes "A&amp;B"; characters such as <, > or '
            // pass through unchanged, unlike in EscapeUrl.
            var tmp = url;
            tmp = tmp.Replace("&", "&amp;");
            return tmp;
        }

        /// <summary>
        /// Makes a generic GUID of inputString in "{000...0}" format
        /// </summary>
        /// <param name="inputString">An input string to convert</param>
        /// <returns>A generic guid</returns>
        private static string GetGuid(string inputString)
        {
            return inputString;
        }

        private static string EscapeUrl(string url)
        {
            // Worked example: "a&b%20" becomes "a&amp;b%20" after the first step and
            // "a&amp;b&#37;20" after the second. Each later step touches only its own character,
            // so none of the entities inserted earlier is rewritten.
            var tmp = url;
            tmp = tmp.Replace("&", "&amp;"); // & is the first. otherwise the & of the % reference would be escaped again
            tmp = tmp.Replace("%", "&#37;");
            tmp = tmp.Replace("'", "&apos;");
            tmp = tmp.Replace("<", "&lt;");
            tmp = tmp.Replace(">", "&gt;");
            return tmp;
        }
    }
}

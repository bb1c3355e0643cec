// Part of Ellavan.AuditCoreHelpers, missing from the tree and written from its caller
// (ScopeItemsHelper.TryGetScopeItemsTypes). The product's own ids of these audited systems are not in
// the tree: SQLServer takes the SQL Server id that the other copy of ScopeItemsHelper
// (OtherVersion/) maps to its "sqlservers" scope items; the others are new ids that
// nothing else in the tree passes.
namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    internal static class PredefinedAuditedSystems
    {
        public const string Jiras = "{1322dcec-bfbc-4a6b-8681-a18b82041a1b}";
        public const string Confluence = "{3394c616-65f7-4f4e-8ceb-f0a5a473a870}";
        public const string Okta = "{9fa4ecd4-398f-4597-8372-88f6c7541c57}";
        public const string SQLServer = "{D8C709F1-5675-45B8-9CA9-79FFFFF603D6}";
        public const string Slack = "{c78c944a-6590-4c0b-846f-e331d62adbfc}";
        public const string Cisco = "{de0aa728-ed24-4cd5-a954-c878aff0f43d}";
        public const string IIS = "{bbfa9886-6007-4406-8ce4-e4c7abb5f084}";
        public const string EPO = "{48c7c335-b82b-48eb-9d30-e7584dc83d14}";
        // The ids their own parts give them (006 ActiveDirectorySettings, 017 GroupPolicySettings, 015 ExchangeSettings,
        // the Azure AD and Exchange Online collector resources, 131's Teams CollectorID); their scope items are kept as
        // "ScopeItem" nodes.
        public const string ActiveDirectory = "8C63E732-B569-4357-91A6-3F29BB5E35D2";
        public const string GroupPolicy = "E1713E21-6A4F-4ef5-B01F-28C7F4FBB40C";
        public const string Exchange = "FD9992AF-65F1-4A23-85FF-B5916C250A23";
        public const string AzureAd = "3b7fe85f-cdb0-4004-acef-c05f8036c49b";
        public const string ExchangeOnline = "599052be-ebda-469f-a842-d3d64aeb294d";
        public const string Teams = "e59614da-fbd6-4470-876e-7a54425adaa8";
    }
}

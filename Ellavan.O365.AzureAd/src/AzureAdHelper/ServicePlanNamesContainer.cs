/*
 * Maps string ids to display names through two lookup tables, one for service plans and one for
 * SKUs, and returns a caller-supplied fallback when an id is not listed. Both public lookups first
 * call EnsureInitialized, which fills each table under a single lock the first time that table is
 * found empty, so callers need no setup step and may call the two lookups in any order. The tables
 * are process-wide static state shared by every caller, and nothing in this class changes them
 * after they are filled. Lookups are exact string matches, so an id that differs from a key only
 * in letter case or formatting gets the fallback name.
 */
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.AzureAdHelper
{
    /// <summary>
    /// Static and internal, so the tables exist once per process and are reachable only from this
    /// assembly.
    /// </summary>
    internal static class ServicePlanNamesContainer
    {
        /// <summary>
        /// Guards the filling of both tables; the lookups read the dictionaries after
        /// EnsureInitialized has returned, by which point that call has finished any filling it had
        /// to do.
        /// </summary>
        private static readonly object _dictionaryLock = new object();
        /// <summary>
        /// Service-plan id to name; keys must be unique, while values repeat freely, with many ids
        /// sharing one name.
        /// </summary>
        private static readonly Dictionary<string, string> _servicePlanNames = new Dictionary<string, string>();
        /// <summary>
        /// SKU id to name, kept apart from the service-plan table, so an id can be present in one
        /// table and absent from the other.
        /// </summary>
        private static readonly Dictionary<string, string> _skuNames = new Dictionary<string, string>();

        /// <summary>
        /// Returns the SKU name for id, or defaultName when id is not a key. Example: an id written
        /// in upper case, where the stored key is lower case, does not match and returns
        /// defaultName. A null id makes ContainsKey throw ArgumentNullException, so callers must
        /// pass a non-null id; defaultName may be null and is then returned as null.
        /// </summary>
        public static string GetSkuName(string id, string defaultName)
        {
            // Must run before the lookup; without it the first call in a process would see an
            // empty table and return defaultName for every id.
            EnsureInitialized();
            // The match uses the dictionary's default string comparer, which is ordinal and
            // case-sensitive.
            if (_skuNames.ContainsKey(id))
            {
                return _skuNames[id];
            }

            // Returned unchanged, whatever the caller passed, including null or an empty string.
            return defaultName;
        }

        /// <summary>
        /// Same contract as GetSkuName, but against the service-plan table only; an id listed just
        /// in the SKU table returns defaultName here.
        /// </summary>
        public static string GetServicePlanName(string id, string defaultName)
        {
            // Same ordering rule as in GetSkuName: the table must be filled before it is read.
            EnsureInitialized();
            if (_servicePlanNames.ContainsKey(id))
            {
                return _servicePlanNames[id];
            }

            // Fallback returned as given when id is not a service-plan key.
            return defaultName;
        }

        /// <summary>
        /// Fills each table once per process. The lock is taken on every lookup, even after both
        /// tables are full, which keeps the empty check and the filling together: two threads
        /// arriving at once cannot both see Count == 0 and both add, where the second Add would
        /// throw on a repeated key.
        /// </summary>
        private static void EnsureInitialized()
        {
            // One lock covers both tables, so a thread filling the SKU table also holds back
            // lookups that need the service-plan table.
            lock (_dictionaryLock)
            {
                // The empty-table test is the only "already filled" flag; each table is checked on
                // its own, so the SKU table is still filled when the service-plan table already
                // has entries.
                if (_servicePlanNames.Count == 0)
                {
                    // Dictionary.Add throws ArgumentException on a key already present, so every
                    // key in this list must appear once. If an Add throws, the exception reaches
                    // the caller of the lookup with the table partly filled, and since Count is
                    // then nonzero, later calls do not add the remaining entries.
                    _servicePlanNames.Add("29007dd3-36c0-4cc2-935d-f5bca2c3d9fb", "MICROSOFT TO-DO");
                    _servicePlanNames.Add("au01-mediaindexing-10850005", "AZURE MEDIA SERVICES");
                    _servicePlanNames.Add("f279a18c-00b0-474c-81bf-30b0cc159765", "ECPP-MULTIGEO CAPACITY ADD-ON");
                    _servicePlanNames.Add("9aaf7827-d63c-4b61-89c3-182f06f82e5c", "EXCHANGE ONLINE ADVANCED THREAT PROTECTION(LOC)");
                    _servicePlanNames.Add("506e9525-b4a9-48d1-82fc-c75f8a710e08", "PRIVATE_TEAMS_EDU_AND_M365");
                    _servicePlanNames.Add("f0f4b84b-346b-4c90-928b-f53b070b805a", "REMOTE MONITORING SERVICE");
                    _servicePlanNames.Add("f1b0d146-8b7c-4da4-bcfb-6fb8c7a720c0", "M365 WEBLABS EDU FAC");
                    _servicePlanNames.Add("opendns-cf-cisco-meraki-rate", "CISCO MERAKI CLOUD-DELIVERED FIREWALL");
                    _servicePlanNames.Add("9e9d4452-6c49-4942-8f11-3fda0fc1ca17", "FINANCIAL SERVICES RISK MANAGER");
                    // Values need not be unique: these consecutive ids all map to the same name,
                    // and a lookup by any of them returns it.
                    _servicePlanNames.Add("8d3abbb1-df06-43c4-8876-c03485efdfd0", "DEPIENDA_EXAMPLE_SKU");
                    _servicePlanNames.Add("a166d5f7-2d61-46c7-8351-f805bd32daea", "DEPIENDA_EXAMPLE_SKU");
                    _servicePlanNames.Add("baf9c117-b643-43a9-8798-5d3462d385d3", "DEPIENDA_EXAMPLE_SKU");
                    _servicePlanNames.Add("3fdc324d-fe82-4952-bc4c-8b62492713b7", "DEPIENDA_EXAMPLE_SKU");
                    _servicePlanNames.Add("89f66bd1-1c2f-42b3-805e-6f4a163e940a", "DEPIENDA_EXAMPLE_SKU");
                    _servicePlanNames.Add("14ab5db5-e6c4-4b20-b4bc-13e36fd2227f", "MICROSOFT POWER AUTOMATE PLAN 2");
                    _servicePlanNames.Add("1227a0aa-2097-4491-8008-ab7d411546f9", "MICROSOFT 365 E3");
                    // Keys are plain strings, not parsed GUIDs: this key is the preceding GUID
                    // plus a _COMMERCIAL suffix. It is a separate entry with its own name and
                    // matches only when the caller passes the suffixed string.
                    _servicePlanNames.Add("1227a0aa-2097-4491-8008-ab7d411546f9_COMMERCIAL", "MICROSOFT 365 E3_GCCHIGH");
                    _servicePlanNames.Add("314d6cf0-bd5e-40a5-a170-93ede0933529", "DYNAMICS 365 HUMAN RESOURCES PROFESSIONAL");
                    _servicePlanNames.Add("38ffd1b5-042f-4e5f-85d1-3e636856e2f2", "MICROSOFT 365 E5 DEVELOPER");
                    _servicePlanNames.Add("51b15d35-448a-4d6a-ac02-d990f55412bb", "MICROSOFT 365 E5 DEVELOPER");
                    _servicePlanNames.Add("785bc8f5-8540-42cc-ab7b-2d0c3ec08d8d", "MICROSOFT 365 E5 DEVELOPER");
                    _servicePlanNames.Add("85df63c4-51ed-4c29-8666-3969668ec485", "MICROSOFT 365 E5 DEVELOPER");
                    _servicePlanNames.Add("94a196f1-52e0-4fba-bb46-e3e3337f35b9", "DYNAMICS 365 PLAN1");
                    _servicePlanNames.Add("ee102b7b-f359-46f5-8d50-5cbc7ee15f5a", "MICROSOFT 365 E5 DEVELOPER");
                    _servicePlanNames.Add("f4b3881c-9423-427a-8175-2e0dbe3145a0", "DYNAMICS 365 MARKETING TEAM MEMBER");
                    _servicePlanNames.Add("f90299f1-62c4-498b-b7e3-75c6682fbd1c", "DYNAMICS 365 COMMERCE - TEAM MEMBER");
                    _servicePlanNames.Add("5880225c-0c06-4c67-b7c4-2a1f0c20f9e5", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("0ec3f692-38d4-4b7b-9c8d-3ec2cbabfcaa", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("414b9a51-d100-4e87-8c87-029da7f99d8b", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("c6d00d91-b658-4d7a-8765-54e33d2d58a9", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("5b631cfc-b971-43e4-aa75-ed5cdc7f8fda", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("e1f648ab-596f-402b-8ea0-efe5850aaa84", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("eb36d8c9-6c99-48de-9442-e7d7bd6a1ac4", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("ee592a23-ebcf-4c92-8ebf-e548588a62eb", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("050f2d8b-d3ca-418b-b2f2-af52bb206fbf", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("038fc4d7-05cf-446c-80b1-955bc95e7bd9", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("69dd232d-b59e-47fc-97cb-8ea13254e7f0", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("6f17eac8-5eef-444e-bd92-7c251b814fbf", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("73b62642-ed03-4fbb-8068-6a0aa97e59ad", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("713578d3-193f-4e5a-8f95-1e77eeb13970", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("7a80d1b2-ff17-4ed6-802f-42e878257cb4", "POWER BI PREMIUM GEN 2");
                    _servicePlanNames.Add("add3a323-8464-450b-a98c-8852412b6211", "DYNAMICS 365 COMMERCE - TEAM MEMBER");
                    _servicePlanNames.Add("0c21030a-7e30-4159-a58b-e6e1b82b0261", "DYNAMICS 365 COMMERCE - TEAM MEMBER");
                    _servicePlanNames.Add("41e6dbd9-0c0b-4492-a29e-17d5918b7b2b", "RIGHTSMANAGEMENT_ADHOC");
                    _servicePlanNames.Add("8c3069c0-ccdb-44be-ab77-986202a33959", "RIGHTSMANAGEMENT_ADHOC");
                    _servicePlanNames.Add("1e293d8f-5b44-4cd4-9f4f-a44f3113de80", "RIGHTSMANAGEMENT_ADHOC");
                    _servicePlanNames.Add("0996b551-dc15-40e3-ac59-c355b9a67b44", "DYNAMICS 365 CUSTOMER ENGAGEMENT PLAN ENTERPRISE EDITION");
                    _servicePlanNames.Add("84216cbf-8410-4db2-8858-af50e9754793", "DYNAMICS 365 CUSTOMER VOICE STORAGE ADD-ON");
                    _servicePlanNames.Add("eee4658d-a70f-403c-96c4-511e67ac9f6a", "AZURE ACTIVE DIRECTORY PREMIUM P1");
                    _servicePlanNames.Add("b3f02c04-8f1e-48db-9211-8ac3473ded76", "SKYPE FOR BUSINESS ONLINE (PLAN 1)");
                    _servicePlanNames.Add("0bf765e1-b6cc-43a8-87b2-bf1a73ffef79", "SKYPE FOR BUSINESS ONLINE (PLAN 1)");
                    _servicePlanNames.Add("bc10938a-e0df-44ee-9d5b-f1e125a456e0", "SKYPE FOR BUSINESS ONLINE (PLAN 1)");
                    _servicePlanNames.Add("6e28479d-0505-412e-a6ff-dbec88c878a1", "SKYPE FOR BUSINESS ONLINE (PLAN 1) FUSION R3");
                    _servicePlanNames.Add("8c3069c0-ccdb-44be-ab77-986202a33404", "MICROSOFT REACTIVE SECURITY WITH PREMIERE SUPPORT");
                    // Same suffix pattern as above: the bare GUID and the suffixed string resolve
                    // to different names.
                    _servicePlanNames.Add("8c3069c0-ccdb-44be-ab77-986202a33404_COMMERCIAL", "MICROSOFT REACTIVE SECURITY WITH PREMIERE SUPPORT_GCCHIGH");
                    _servicePlanNames.Add("741c322e-a974-4cb2-829a-71a57237d8a3", "DYNAMICS 365 GOVERNMENT E2");
                    _servicePlanNames.Add("b087c534-dfdd-483a-aa45-2cc9e8b624ff", "DYNAMICS 365 GOVERNMENT ESSENTIALS");
                    _servicePlanNames.Add("b2ed6cf5-eb73-4399-9e8c-92a55ca1a7a8", "DYNAMICS 365 GOVERNMENT E2");
                    _servicePlanNames.Add("55683d4d-a35e-4e2b-9fe7-4d29e3237196", "DYNAMICS 365 GOVERNMENT E2");
                    _servicePlanNames.Add("2ce4c9ec-7921-491f-ab66-4f7b1c9ccc08", "DYNAMICS 365 GOVERNMENT E2");
                    _servicePlanNames.Add("cfa3c0cc-4fa3-4dae-8a8f-f14656a6af21", "DYNAMICS 365 GOVERNMENT E2");
                    _servicePlanNames.Add("926bf649-8865-4085-bac2-2993d28403b2", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("06a4f28c-32af-47f5-aa30-8744769bebbf", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("a0c0c65f-f1ff-4c4f-9595-46146674100d", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("8998f87f-d94d-49ca-a581-afb376ad6a21", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("9c482fc0-fcee-4706-9618-cddd50146762", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("c8c8bbef-f83c-42ea-9f33-7e2d4abf6023", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("feace69d-e6de-4bcd-9680-4a68f219ed71", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("980cfadc-ca63-43fa-98e9-ad4564fa2211", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("9ccf5e16-5db7-4c9e-a965-3b778115128c", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("b0e03364-e812-4c62-9e01-7baf254b9fd5", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("729f7cc2-a6af-4a09-94da-298c60ef410d", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("d8e7e03c-7d9e-4a0f-8b97-755b63040df3", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("4f14cea8-2742-49f6-aef0-5f5b9d628f4f", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("571d4c51-406c-49a8-a472-e81b6e92fff2", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("056ecaad-a781-4efd-860a-ab2697f3619d", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("7f778051-90e1-4134-8ad9-cb4ddf4e573b", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("1137ba00-0d42-4ebb-ba79-e11ecf27eaa3", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("093e8d14-a334-43d9-93b9-ab2e7e09fd89", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("c3afc6ad-eab9-46dd-86c2-95f6c897bf04", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    // This id is also a key in the SKU table, with the same name; each table keeps
                    // its own entry, so removing one leaves the other lookup unchanged.
                    _servicePlanNames.Add("60579ab6-07c6-4f67-95f1-b5dcc459f861", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("97af3a7b-a8c2-40a0-8517-e2f555e87e79", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("3c03c996-bc21-46a2-89d2-d9f387d95d4b", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("c66154ac-0ca9-43ee-9779-762c57ccc623", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("e0bdf8c0-b832-4948-bf05-aae420a81a88", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("1899c31e-1021-4f9b-8c99-79996aa11d56", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("8ccfcf3b-0a8d-477c-ab16-bb0246fa0be5", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("3ae8424b-1fbb-4c06-958a-5f24aef27c23", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("ff2fb917-ddd0-45ab-91bf-4d9d6791a93c", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("8b86e2e9-fc0c-4c5f-8e7a-21a6e045f0e3", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("e6447eee-8c4f-46b9-8f68-088b29a0ecf3", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("82fb12c3-1f47-4b03-9b8c-2313f43c0a9b", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("0f1d50c0-2b11-4f92-9b0d-0a41ba92e3f0", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _servicePlanNames.Add("f796c80a-6fff-4996-a92b-4f06e91c133c", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                }

                // Filled under the same lock as the service-plan table, and checked on its own, so
                // this block runs even when the block above was skipped.
                if (_skuNames.Count == 0)
                {
                    // The uniqueness rule of the service-plan list applies here too: a repeated
                    // key makes Add throw, with the same partial-fill result.
                    _skuNames.Add("e86a6cd6-0d17-49d8-8451-09b9f9f30120", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("873e8ab2-549e-4f1e-a598-8af21a2053ad", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("97dca236-c0fb-40b3-85bd-9dfdded98bec", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("537d7548-db5d-4100-9a84-b8c7cf10ec8e", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("84529b84-5d17-4e45-bab9-4680cb44f5fd", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("82bf57f9-b6cd-41d4-8c12-274fdcd814d2", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("086e0ad3-69c4-4fbd-bb8d-1ee3ae9fb032", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("26d9ae8b-3cc2-4f8b-ab39-026991ee2447", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("ac90ebb9-477a-4af6-80a3-9ed42a9982ab", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("7497e52b-6c6e-4444-a15f-4ac54b216fcd", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    // Shares its key and name with an entry in the service-plan table, so either
                    // lookup resolves this id to the same text.
                    _skuNames.Add("60579ab6-07c6-4f67-95f1-b5dcc459f861", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("c7cb0a8e-0567-4f11-97ba-ef0e307f4d13", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("c928cdb2-98aa-4282-9328-760231c65125", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("9aba37be-f6c4-4623-82d9-ab3c93e3c685", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("f057df62-a7f4-4bca-8b20-eadcc5ccd93d", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("d8955ffb-bd25-44e2-8244-afa63645412c", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("007a0525-f8cd-4b91-ad2a-33c57aa5fbe3", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("754feafc-67c7-4ab6-9e8f-ecd183f28bc1", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("ee3f1ab6-7698-4384-ac82-1534b9a43a8e", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("bb27b763-7b06-48e2-be38-8fdaaca145bd", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("c687730b-b5ff-469c-bbb3-c1227222c041", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("780a5e13-de41-45ae-b68c-04d4a611e4d3", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("f7ace947-0f37-4920-8041-364479b7351e", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("36285661-5a7f-473b-9377-5139d3bc40f5", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("27559c31-52cb-407b-ba7b-9492d414c096", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("98eb03f4-ff0a-4cb4-91ee-34426bc57e3e", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("4fe2a2f6-005a-4ffa-9732-07a5f3f1840f", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("93c65a57-c965-4913-9fa5-026e476b0385", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("ab3c97ed-2161-4129-8306-e325165dc299", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("4ad51808-0172-4576-9202-48043240e861", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("4f9730be-dfd5-4058-8ecd-b25b7140be5c", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("dd8fb849-b264-45e2-852d-d49c3189f061", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("88faf6bd-431b-445d-9fa6-312d9e16159e", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("0cd56aa5-5ecc-4cf9-8b3e-df87c3dd1145", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("3127f5a8-64bc-4980-9f1e-b613d08ec75b", "DYNAMICS 365 GOVERNMENT E2 TRIAL");
                    _skuNames.Add("da321b0b-7304-4f9d-982e-f411ad580503", "MICROSOFT 365 F1");
                    _skuNames.Add("f94e104b-389b-4541-910e-d99e185c3ebf", "POWER BI PRO");
                    // Suffixed key, as in the service-plan table: GetSkuName with the bare GUID
                    // returns the entry just above, and only the suffixed string returns this one.
                    _skuNames.Add("f94e104b-389b-4541-910e-d99e185c3ebf_COMMERCIAL", "POWER BI PRO_GCCHIGH");
                    _skuNames.Add("7e46cbf2-1962-4b6e-b470-12f2761eab5b", "POWERAPPS PER APP BASELINE ACCESS");
                    _skuNames.Add("ec582374-ef73-4bec-869d-9ea5fe5951bf", "RIGHTSMANAGEMENT");
                    _skuNames.Add("184efa21-98c3-4e5d-95ab-d07053a96e67", "MICROSOFT DEFENDER FOR IDENTITY");
                    _skuNames.Add("183c1bf7-9330-4d29-ae28-a6c7fdcc0277", "POWERAPPS PER APP BASELINE ACCESS");
                    _skuNames.Add("d1151edb-9729-4118-b2f1-ad830ffec001", "POWERAPPS PER APP BASELINE ACCESS");
                    _skuNames.Add("639dec6c-c24c-46f0-8ceb-b874d94d8130", "POWERAPPS PER APP BASELINE ACCESS");
                    _skuNames.Add("921fee68-6f9d-4cbf-9d13-e20f8a0aa6cb", "POWERAPPS PER APP BASELINE ACCESS");
                    _skuNames.Add("ca4d051b-f2c1-4006-85e2-a44a8909c7f8", "POWERAPPS PER APP BASELINE ACCESS");
                    _skuNames.Add("eb8b73d5-d0ca-4125-86e4-e05a30489f9c", "POWER BI PRO IW");
                    _skuNames.Add("3c4c1954-433c-4705-9f81-71be1f079b74", "POWER BI PRO IW");
                    _skuNames.Add("9bc2e550-26ea-4deb-8216-bf2b04ddca70", "POWER BI PRO IW");
                    _skuNames.Add("696f054f-8924-439d-893d-8f2599ccfc33", "POWER BI PRO IW");
                    _skuNames.Add("89aec59b-ebe7-421c-be35-18851b4c40e8", "POWER BI PRO IW");
                    _skuNames.Add("f12aff39-bbe5-4126-a143-1e7a4c62299c", "POWER BI PRO IW");
                    _skuNames.Add("fe4f26db-7506-41f1-8c7a-1e7c127ea169", "POWER BI PRO IW");
                    _skuNames.Add("bcd553b0-23a7-47e6-8f77-2c006de20196", "POWER BI PRO IW");
                    _skuNames.Add("130c967c-7922-44f1-a5a5-11bb16cb86e4", "POWER BI PRO IW");
                    _skuNames.Add("1c83446c-3393-48ef-976b-4bda6e8f8c2e", "POWER BI PRO IW");
                    _skuNames.Add("27afd3c8-e82c-4c78-9b01-0708f14d2b09", "POWER BI PRO IW");
                    _skuNames.Add("224c9b66-91bf-4a4b-a88d-144395a2dd7f", "POWER BI PRO IW");
                    _skuNames.Add("2bc710da-2744-4ee7-8bd7-2d8a6316694a", "POWER BI PRO IW");
                    // Last SKU entry. Because each table is filled once per process and never
                    // refreshed, an entry added to either list takes effect only in a process that
                    // starts after the change.
                    _skuNames.Add("f7a9c7e8-70b0-4851-b8a6-47b6ccd82ebf", "POWER BI PRO IW");
                }
            }
        }
    }
}

/*
 * Translates identifiers into display text through two fixed in-memory lookup tables, one keyed by
 * GUID and one keyed by string code. The static constructor fills both tables once, before any
 * member can run. Callers resolve a code through the GetValue overloads, which rely on the two
 * TryGetValue methods. The overload that takes both a code and a GUID tries the string table first
 * and then the GUID table. When both miss, it writes a trace warning and returns a fallback chosen
 * by the caller. No shown code changes either table after construction, so lookups share only
 * read-only state and need no particular call order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.O365.AzureAd.Snapshot;

/// <summary>
/// Holds no instance state: every member is static, so callers use the type name directly and every
/// call reads the same two tables. The tables are independent of each other. A string that is a key
/// in the code table and also a value in the GUID table is never linked between them, and no method
/// moves a result from one table into a lookup on the other.
/// </summary>
public class SkuNamesParser
{
  /// <summary>
  /// Maps a GUID to its replacement text. Keys compare by the GUID's 128-bit value, so the letter
  /// case of the hex digits in the source literals does not matter once they are parsed. Several
  /// GUIDs carry identical text, so a value cannot be turned back into a unique id. The field is
  /// readonly, so only the static constructor can assign it, and it assigns it only after the table
  /// is fully populated.
  /// </summary>
  private static readonly Dictionary<Guid, string> skuNamesById;
  /// <summary>
  /// Maps a string code to its replacement text. The dictionary is created without a comparer, so
  /// keys match by exact ordinal text: case, spaces, underscores and parentheses must all agree. A
  /// code looked up in lower case misses a key written in upper case. Many entries map a code to
  /// itself, so the lookup succeeds while leaving the text unchanged.
  /// </summary>
  private static readonly Dictionary<string, string> skuNamesByName;
  /// <summary>
  /// Resolves a code using only the string table and returns the code itself when no entry exists.
  /// A miss is therefore silent, and the caller cannot tell it apart from an entry that maps a code
  /// to itself. Example: a code absent from the table comes back unchanged, while a listed code
  /// comes back as its mapped text.
  /// </summary>
  public static string GetValue(string name)
  {
    // Passing name as both the key and the fallback is what makes unknown codes echo back. A null
    // name reaches the dictionary, which throws ArgumentNullException rather than returning null.
    return GetValue(name, name);
  }

  /// <summary>
  /// Resolves a code through the string table alone and returns defaultValue on a miss. Unlike the
  /// overload that also takes a GUID, this path writes no trace warning, so misses here leave no
  /// record. defaultValue is returned exactly as given, including null, so a caller passing null
  /// must handle a null result.
  /// </summary>
  public static string GetValue(string name, string defaultValue)
  {
    // Delegates to TryGetValue so that the lookup rule lives in one place. A null name throws
    // inside the dictionary before any fallback is considered.
    if (TryGetValue(name, out var value))
    {
      // The found text is returned as stored, even when it is identical to the code or differs
      // from it only in spacing or punctuation.
      return value;
    }

    // Reached only on a miss. The fallback is neither validated nor traced, so an empty or null
    // fallback passes straight through to the caller.
    return defaultValue;
  }

  /// <summary>
  /// Reports whether the string table holds the code and hands back its text through value. Success
  /// depends only on whether the key is present, not on the content of the stored value. On a miss,
  /// value is set to null, the default for string, so callers must check the return before using
  /// value.
  /// </summary>
  public static bool TryGetValue(string name, out string value)
  {
    // Dictionary.TryGetValue performs a single hashed lookup with the default ordinal string
    // comparer. A null key throws ArgumentNullException instead of returning false.
    return skuNamesByName.TryGetValue(name, out value);
  }

  /// <summary>
  /// Resolves by code first and GUID second, with the code as the final fallback. For any non-null
  /// name the caller therefore gets text back even when neither table has an entry. Misses on both
  /// keys are traced by the three-argument overload this call forwards to.
  /// </summary>
  public static string GetValue(string name, Guid id)
  {
    // The name is passed again as defaultValue, so when both lookups miss the result is the
    // original code text.
    return GetValue(name, id, name);
  }

  /// <summary>
  /// Resolves in three steps: the string table, then the GUID table, then a traced fallback.
  /// Example: for a code missing from the string table and a GUID present in the GUID table, the
  /// first test fails, the second returns the GUID's text, and no warning is written. When both are
  /// unknown, one warning naming the code and the GUID is traced and defaultValue is returned. When
  /// the code is known, the GUID is never consulted, even if it would map to different text.
  /// </summary>
  public static string GetValue(string name, Guid id, string defaultValue)
  {
    // The code takes precedence over the GUID: a match here returns at once, so the GUID table can
    // only supply text for codes the string table lacks. Entries that map a code to itself count
    // as matches, so such a code also stops resolution at this point.
    if (TryGetValue(name, out var value))
    {
      // Returning here skips both the GUID lookup and the warning, so a code found in the string
      // table is never reported, whatever GUID comes with it.
      return value;
    }

    // The same out variable is reused: the failed string lookup left it null, and this call
    // overwrites it. Any GUID can be passed, since Guid is a struct and cannot be null, so this
    // step never throws on its argument.
    if (TryGetValue(id, out value))
    {
      // Text from the GUID table is returned without being checked against the code, so the code
      // and the GUID are not required to describe the same entry.
      return value;
    }

    // Runs only when both lookups miss, and it is the only place in this class that reports a
    // miss. Trace.TraceWarning formats the message with the two arguments and passes it to the
    // configured trace listeners. The call is compiled only when the TRACE symbol is defined; in
    // builds without it nothing is written, but the fallback is still returned. The GUID is
    // converted with ToString, which gives the hyphenated 32-digit form. A null name never gets
    // this far, because the first lookup would already have thrown.
    Trace.TraceWarning("Skus translation file does not contains translation for item with name '{0}' and id '{1}'", new object[2] { name, id.ToString() });
    // Returns the caller's fallback unchanged, which may be null.
    return defaultValue;
  }

  /// <summary>
  /// GUID counterpart of the string TryGetValue. It returns true with the stored text when the id
  /// is a key, and false with value set to null otherwise. Unlike the string form, it cannot throw
  /// for a missing key argument, because Guid is a value type.
  /// </summary>
  public static bool TryGetValue(Guid id, out string value)
  {
    // A single hashed lookup by GUID value equality, with no formatting or case handling involved.
    return skuNamesById.TryGetValue(id, out value);
  }

  /// <summary>
  /// Fills both tables before any static member of the class is used. The runtime runs it once per
  /// application domain and makes other threads wait until it finishes, so readers never see a
  /// half-built table. If any GUID literal fails to parse, or any key is added twice, the exception
  /// escapes and the runtime wraps it in TypeInitializationException. Every later use of the class
  /// in that domain then throws the same error, so one bad entry disables every lookup.
  /// </summary>
  static SkuNamesParser()
  {
    // The collection initializer calls Add once per pair, in the order listed, so a duplicate GUID
    // within it throws ArgumentException at the repeated pair. new Guid(string) parses each
    // literal at run time and throws FormatException for text that is not a valid GUID. A new
    // entry must use a GUID not already present anywhere in this constructor, including the Add
    // calls further down.
    Dictionary<Guid, string> dictionary = new Dictionary<Guid, string>
    {
      {
        new Guid("88888888-8888-8888-8888-888888888881"),
        "Basic Multi-Geo Activity Reports"
      },
      {
        new Guid("c30f3cd5-9f8d-4ac9-a0d8-b7e3f8bf6c48"),
        "ProjectO365PPE"
      },
      {
        new Guid("272c4dfc-6a44-496f-b882-b8408b92ae86"),
        "Adobe Document Cloud e-sign for O365"
      },
      {
        new Guid("2db84718-652c-47a7-860c-f10d8abbdae3"),
        "Office for the web (Education)"
      },
      {
        new Guid("4016f256-b063-4864-816e-d818aad600c9"),
        "Microsoft Azure Multi-Factor Auth"
      },
      {
        new Guid("bd09678e-b83c-4d3f-aaba-3dad4abd3a08"),
        "Office 365 P1 Plan"
      },
      {
        new Guid("7547a3fe-08ee-4ccb-b430-5077c5041653"),
        "Microsoft 365 Apps for business"
      },
      {
        new Guid("f245ecc8-75af-4f8e-b61f-27d8114de5f3"),
        "Sway"
      },
      {
        new Guid("b6cd0007-d324-46b4-aacf-7ffbcbecdf93"),
        "Microsoft Intune SMB"
      },
      {
        new Guid("7e31c0d9-9551-471d-836f-32ee72da4053"),
        "Visio Web App"
      },
      {
        new Guid("4b590615-0888-425a-a965-b3bf7789848d"),
        "UNIVERSAL PRINT"
      },
      {
        new Guid("9aaf7827-d63c-4b61-89c3-182f06f82e5c"),
        "Microsoft Stream for O365"
      },
      {
        new Guid("527f7cdd-0e86-4c47-b879-f6dd57e03921"),
        "Microsoft Stream for O365 K1"
      },
      {
        new Guid("6470687e-a428-4b7a-bef2-8a291ad947c9"),
        "Power BI (free)"
      },
      {
        new Guid("a10d5e58-74da-4312-95c8-76be4e5b75a0"),
        "Power BI Pro"
      },
      {
        new Guid("2f3eab95-ace3-49d1-b90b-15edcfe64e62"),
        "COMMON AREA PHONE STANDARD - GCC"
      },
      {
        new Guid("e42e4cc0-40c3-4489-8098-6be34ec89428"),
        "DEVELOPERPACK_E5"
      },
      {
        new Guid("4ac7d521-0382-477b-b0f8-7e0fcd229f43"),
        "POWER BI STANDARD FOR CUSTOMERHUB"
      },
      {
        new Guid("f0612879-44ea-47fb-baf0-3d76d9235576"),
        "Office 365 F3"
      },
      {
        new Guid("1b66aedf-8ca1-4f73-af76-ec76c6180f98"),
        "Microsoft Power Apps for Office 365 F3"
      },
      {
        new Guid("944e9726-f011-4353-b654-5f7d2663db76"),
        "Microsoft Power Automate for Office 365 F3"
      },
      {
        new Guid("acffdce6-c30f-4dc2-81c0-372e33c515ec"),
        "Microsoft SharePoint Embedded App"
      },
      {
        new Guid("ed01faf2-1d88-4947-ae91-45ca18703a96"),
        "COMMON AREA PHONE"
      },
      {
        new Guid("99cc638f-6b72-41e5-8764-fb694d705443"),
        "Microsoft Teams for Education"
      },
      {
        new Guid("4fa4026d-ce74-4962-a151-8e96d57ea8e4"),
        "Microsoft To Do (free)"
      },
      {
        new Guid("dcb1a3ae-b33f-4487-846a-a640262fadf4"),
        "Microsoft Power Apps for Developer"
      },
      {
        new Guid("094e7854-93fc-4d55-b2c0-3ab5369ebdc1"),
        "Office 365 A1 for students use bene"
      },
      {
        new Guid("8e0c0a52-6a6c-4d40-8370-dd62790dcd70"),
        "IDENTITY_THREAT_PROTECTION"
      },
      {
        new Guid("dab7782a-93b1-4074-8bb1-0e61318bea0b"),
        "Microsoft Information Protection Remediation Services"
      },
      {
        new Guid("1094101e-620e-48e8-8671-7d8ed287b3bd"),
        "MICROSOFT TEAMS EXPLORATORY MCE MEETING TRIAL"
      },
      {
        new Guid("02442c75-bc0f-4a58-aeeb-753a3d78b067"),
        "PROJECT ONLINE FOR TCO TRIAL"
      },
      {
        new Guid("fa769319-5f8e-4b40-bd7b-1109353c7633"),
        "Microsoft Entra P1 for Faculty"
      },
      {
        new Guid("e43b5b99-8dfb-405f-9987-dc307f34bcbd"),
        "Azure Virtual Desktop for Microsoft 365"
      },
      {
        new Guid("59e29465-773f-42c3-8ef7-fdae1e43ef1e"),
        "Power BI (Free) for Faculty"
      },
      {
        new Guid("8ecbd3ec-aa9d-433f-8c66-7ae010d16fb0"),
        "VIRTUAL_AGENT_USL"
      },
      {
        new Guid("8b09e787-74a0-4bb3-8fd3-036df826bc55"),
        "MICROSOFT 365 E3 F POC"
      },
      {
        new Guid("2219cd43-d249-4ea1-b943-8d1acc3941c9"),
        "Microsoft Teams Exploratory/Microsoft Communications Credits Trial"
      },
      {
        new Guid("f66cb5b0-47fe-4c3f-92c5-c6d5dbcad9ee"),
        "PROCESS AUTOMATION FOR CUSTOMERHUB"
      },
      {
        new Guid("e7cdac04-9f8b-4d78-8cb9-bce068a3933e"),
        "EPICUS"
      },
      {
        new Guid("4fc34154-c61b-4d8d-98ac-aa0ba22b7a34"),
        "Prepaid Legacy"
      },
      {
        new Guid("d70133e8-a685-4bd0-9094-e877fec80eaf"),
        "EXCHANGE ONLINE KIOSK USL"
      },
      {
        new Guid("9fed3688-d490-450a-ae22-466aa478fa8e"),
        "Microsoft 365 E5 Security"
      },
      {
        new Guid("53827da6-8111-430b-8c34-d797b7308b41"),
        "BUSINESS VOICE (NON-CALLING PLAN) FOR SUBSTRATE"
      },
      {
        new Guid("011afd5e-3887-4cb5-98a5-f85fd9daab2d"),
        "Microsoft Power Automate Premium"
      },
      {
        new Guid("7fdd9a3c-ccf3-4f4e-a208-2a072ba97779"),
        "Microsoft Entra ID P1 | POSEIDON"
      },
      {
        new Guid("22838c2c-671d-4ea6-9ac7-f4c29a242cb0"),
        "Office 365 E1 for GCC"
      },
      {
        new Guid("b5d909dc-70d8-4d57-91ba-eed0d510e60b"),
        "Dynamics 365 Account Planner"
      },
      {
        new Guid("467b6bdd-41c6-430c-964b-ddaeb804ef39"),
        "ROMBSSTD3"
      },
      {
        new Guid("fe06b4eb-9fed-4f79-9ae6-f4f3d7807abf"),
        "Flow Business Process"
      },
      {
        new Guid("3ea276cb-49c1-400a-8773-921ff287a993"),
        "Microsoft Power Apps Plan 3 Prod Dept"
      },
      {
        new Guid("c60251f9-035f-4508-ab3a-9ced99bdbfbc"),
        "Microsoft Dynamics 365 Operations - Activity"
      },
      {
        new Guid("4fd1f309-dd75-4136-a325-45e342f71ae2"),
        "IAG COLLABORATION TIER 1 SPARK HOLIDAY"
      },
      {
        new Guid("86c9c802-61b4-4795-bcc8-80f8d4b758ec"),
        "Microsoft Entra P1 for DevTest Entra A Sub"
      },
      {
        new Guid("eed5d36e-1f39-422f-8d5f-2364e62acab0"),
        "Power Apps (Free) for Faculty"
      },
      {
        new Guid("d4b6aa03-4fa8-478d-8c3f-49efa5d0cabf"),
        "DYN365 FINANCE AND OPERATIONS DEVICE"
      },
      {
        new Guid("060e16ed-0d8f-4aa6-a3e5-df47e12d33ae"),
        "Dynamics 365 Marketing Contact"
      },
      {
        new Guid("5e3e9d5d-0027-4ce6-af0f-e68f33202c41"),
        "Yammer Enterprise for GCC"
      },
      {
        new Guid("440eaaa8-b3e0-484b-a8be-62870b9ba70a"),
        "PHONE SYSTEM PUERTO RICO USL"
      },
      {
        new Guid("1c7d8fb5-7cf2-424b-808c-5e6e7d475010"),
        ""
      },
      {
        new Guid("42a3ec34-28ba-46b6-992f-db53a675ac5b"),
        "Project Plan 5"
      },
      {
        new Guid("87bbbc60-4754-4998-8c88-227dca264858"),
        ""
      },
      {
        new Guid("5ee52dda-47ff-4e44-9e6f-3eef30823336"),
        "PowerApps Developer"
      },
      {
        new Guid("f309080c-6585-4e1f-ac67-749c09993877"),
        ""
      },
      {
        new Guid("81d2e397-100b-4d17-8507-19dbdbe48e91"),
        ""
      },
      {
        new Guid("a23b959c-7ce8-4e57-9140-b90eb88a9e97"),
        ""
      },
      {
        new Guid("3776489e-be14-4391-8eb4-7f0c82a4dc70"),
        "Dynamics 365 Business Central Premium for Government"
      },
      {
        new Guid("7679cc68-239d-4cf6-981c-dbbe11c5c3bb"),
        ""
      },
      {
        new Guid("9ff459ef-cab9-4382-9318-309f60bf981a"),
        "Dynamics 365 Field Service for GCC"
      },
      {
        new Guid("7c8a3303-75cb-43fb-8526-b7b0aacd1576"),
        "Microsoft Project Online Desktop Client"
      },
      {
        new Guid("be3ff0d0-c2e1-4dab-81e7-01b476982a0a"),
        ""
      },
      {
        new Guid("8410adf0-8e4f-41b5-84ed-a8a52438bfad"),
        "End-User Measurement & Context"
      },
      {
        new Guid("e81c3c84-5fc4-4e0e-bc22-8beaddb6dfa6"),
        ""
      },
      {
        new Guid("f1a17ef2-4dda-4509-921b-dfdfa4a38cf7"),
        "Windows 10/11 Enterprise"
      },
      {
        new Guid("a1273f19-c960-4f7e-9da3-231bd1997ab3"),
        ""
      },
      {
        new Guid("f87a067c-85d2-4247-903e-c18a4b0fe9bb"),
        ""
      },
      {
        new Guid("fafdbe3d-0c40-434a-843b-2141929ce232"),
        ""
      },
      {
        new Guid("2b5f53b3-8877-4ade-9a16-bb908cceba7a"),
        ""
      },
      {
        new Guid("d08e4a86-e619-4c8a-8124-9bc6138bdd51"),
        ""
      },
      {
        new Guid("bcb70ba2-661b-4196-86f2-81b68f54d23e"),
        ""
      },
      {
        new Guid("51a364d6-930e-4f73-8bd7-dbaf44f308aa"),
        "Project Plan 1 (for Project Roadmap Users)"
      },
      {
        new Guid("f99d29cd-5ec3-43af-bb3d-3201491b4472"),
        ""
      },
      {
        new Guid("80bca26b-c020-4a34-aa4c-52f9f15b172d"),
        ""
      },
      {
        new Guid("f2a82dc4-6ea0-4e98-888b-7b7058cafb52"),
        ""
      },
      {
        new Guid("3e135839-3e7b-4061-88f8-16bbb065cb02"),
        ""
      },
      {
        new Guid("24b4c59c-7b02-47ae-9023-074b2cf3831e"),
        ""
      },
      {
        new Guid("440c8ed6-ba06-473b-b822-eec8c899c01a"),
        ""
      },
      {
        new Guid("2e1f3c3b-0cf3-436f-9f73-c14447e34d96"),
        ""
      },
      {
        new Guid("5a10155d-f5c1-411a-a8ec-e99aae125390"),
        "Microsoft_Teams_Audio_Conferencing_select_dial_out"
      },
      {
        new Guid("a12ff8c0-e00d-455e-a5b1-fe709928cc16"),
        ""
      },
      {
        new Guid("5bc7c46c-af96-45c7-9e85-8752dbfefbdd"),
        "GNA SYNC MIDDL EAST 1"
      },
      {
        new Guid("2f7fbb6d-77ce-4579-8604-7cd198871118"),
        ""
      },
      {
        new Guid("c5ff96fa-24a8-48aa-be2f-d60b40c9e7ac"),
        ""
      },
      {
        new Guid("7ff65299-09bb-4f3d-a79c-e7840bec4980"),
        ""
      },
      {
        new Guid("c42b9cae-ea4f-4ab7-9717-81576235ccac"),
        ""
      },
      {
        new Guid("571d4d0f-984a-440b-8230-3dadb3cdbb11"),
        ""
      },
      {
        new Guid("c15cf6ad-26f7-4da9-85ca-8c8cf4d09307"),
        ""
      },
      {
        new Guid("53818b1b-4a27-454b-8896-0dba576410e6"),
        "Project Online Professional"
      },
      {
        new Guid("c52ea49f-fe5d-4e95-93ba-1de91d380f89"),
        ""
      },
      {
        new Guid("0d9a03f9-c68d-45cb-bb7e-0267df265c80"),
        ""
      },
      {
        new Guid("45bc2c81-6072-436a-9b0b-3b12b1b655a5"),
        "Power BI Premium for GCC dept"
      },
      {
        new Guid("0875d5b3-b1e1-4c14-a45f-6d81fe3172d4"),
        ""
      },
      {
        new Guid("e5f398d4-9a25-4b31-8c67-76c3bfa02516"),
        ""
      },
      {
        new Guid("427bb440-349b-4f00-b2ed-7afb5d2bb3d7"),
        "Dynamics 365 Marketing Additional Application"
      },
      {
        new Guid("1da7dbaf-7160-412c-be68-70d2559e9e02"),
        ""
      },
      {
        new Guid("f29a8291-ed9d-4dd6-ae29-07f5d3050d6d"),
        ""
      },
      {
        new Guid("22ec2a92-db37-464e-b9f9-8e9cb17a05a4"),
        ""
      },
      {
        new Guid("27e67cc8-0171-43de-82fb-20a1b0b2ceaf"),
        ""
      },
      {
        new Guid("ab423d19-0df6-497b-86e6-5134cf410a51"),
        "IAG COLLABORATION TIER 1 SPARK KENYA"
      },
      {
        new Guid("eb476ce1-ff59-4fea-bbc6-828787c5155d"),
        "Windows 10/11 Enterprise E3 USL"
      },
      {
        new Guid("1645020d-3de0-4e77-9336-8b58cc1f68ae"),
        ""
      },
      {
        new Guid("cb5c8813-c2ee-4657-9d4e-27bdc7c08caa"),
        ""
      },
      {
        new Guid("2dc0cff6-5e94-4606-8e44-c59a928fae83"),
        ""
      },
      {
        new Guid("e734d053-2738-4bf5-9309-20ff458107fc"),
        ""
      },
      {
        new Guid("bb2b7ae9-2e69-49a2-be2f-07606ea148c9"),
        ""
      },
      {
        new Guid("58935287-79ab-4af6-8bb2-0f82f0a1159b"),
        ""
      },
      {
        new Guid("a748daf9-166c-46b1-ae1f-5ea532e221aa"),
        ""
      },
      {
        new Guid("24bf4808-b9e9-456a-be1a-a896a4bed150"),
        ""
      },
      {
        new Guid("cda87dd8-17ec-41d4-854f-f1741e0e11e1"),
        ""
      },
      {
        new Guid("d7ba1ceb-c74a-4360-8602-d1d662628396"),
        ""
      },
      {
        new Guid("4bcf512f-f832-4eb8-bff8-8f6bc6dffe0c"),
        ""
      },
      {
        new Guid("681e0bdc-a9d1-4ad3-8474-06f58820a0f4"),
        ""
      },
      {
        new Guid("6a6c6a5e-061a-468d-9e9f-8aa363f2bac2"),
        ""
      },
      {
        new Guid("2b9c7fea-f19f-4f17-9730-d2e45d53cf93"),
        ""
      },
      {
        new Guid("e580eb2b-3509-4ec5-adce-cfb5aa513fa3"),
        ""
      },
      {
        new Guid("430fce96-5c6c-4df1-a4eb-7c32a0abf27b"),
        ""
      },
      {
        new Guid("c29b9ac5-f5ec-4af9-8e17-32573093c3c6"),
        ""
      },
      {
        new Guid("9e700747-8b1d-45e5-ab8c-b47bb446bc78"),
        ""
      },
      {
        new Guid("51b083ba-89f3-46bf-965d-cf68aa9127ad"),
        ""
      },
      {
        new Guid("332141dc-653b-4128-b68a-1f1d18eaf6e7"),
        ""
      },
      {
        new Guid("de0e1c15-c10c-42b9-899a-c82d09502d76"),
        ""
      },
      {
        new Guid("d4cb04f3-1487-4925-889c-9e05b8206def"),
        ""
      },
      {
        new Guid("a3fe312c-978d-4f27-8e9d-9ccf16aa7d15"),
        ""
      },
      {
        new Guid("1eacd935-7b1e-4339-a0aa-fe60e785a065"),
        ""
      },
      {
        new Guid("b22fb83b-5330-4080-b2be-9d3f8e0d4c97"),
        ""
      },
      {
        new Guid("f874b529-9858-47f6-94f3-f907b2a72c20"),
        ""
      },
      {
        new Guid("0feaeb32-d00e-4d66-bd5a-43b5b83db82c"),
        ""
      },
      {
        new Guid("827c8b9b-3ca0-438f-bbeb-6bb045752dbd"),
        ""
      },
      {
        new Guid("9a8e9d29-6e29-4fa8-b958-717038828b95"),
        ""
      },
      {
        new Guid("3d71737f-d597-4ace-8db1-519edbef0b24"),
        ""
      },
      {
        new Guid("08fa78db-3eae-4ca9-9f13-857fd184e86a"),
        ""
      },
      {
        new Guid("73fc0d87-94d5-47f2-b6cc-9a715b62ef81"),
        ""
      },
      {
        new Guid("619b043b-dfaa-4bdd-8045-dc688417c3dd"),
        ""
      },
      {
        new Guid("6400a2a4-a5fe-4675-bec4-0a1f6b1f60ff"),
        ""
      },
      {
        new Guid("6cbe9854-3453-4996-9942-31ca010132a4"),
        ""
      },
      {
        new Guid("5e1df08d-cb03-4cd8-8767-91b96c6b42ef"),
        ""
      },
      {
        new Guid("18239785-2d19-4206-ae7d-62f48e82881f"),
        ""
      },
      {
        new Guid("b54575ac-191c-4d1e-9363-c493c74fb62a"),
        ""
      },
      {
        new Guid("bcbde000-d1ed-4ca8-a0db-09886e8c05c6"),
        ""
      },
      {
        new Guid("e5566ecd-80fa-4482-9038-6ed811c22c77"),
        ""
      },
      {
        new Guid("d06ff0f3-bc32-4d41-a537-d7f507d1d15f"),
        ""
      },
      {
        new Guid("355243b1-6343-4a35-9a07-1c68bed219c3"),
        ""
      },
      {
        new Guid("ee02fd1b-340e-4a4b-b355-4a514e4c8943"),
        "WINDOWS STORE FOR BUSINESS"
      },
      {
        new Guid("ad9a5645-6dba-463b-8aea-40a5deffff1b"),
        ""
      },
      {
        new Guid("f234e5d1-fa86-4f57-9fdf-e78789440941"),
        ""
      },
      {
        new Guid("d2da9851-1634-4777-8d6b-b1394ace0865"),
        ""
      },
      {
        new Guid("0445e33f-cab1-4cee-b89d-99e883935336"),
        ""
      },
      {
        new Guid("66d46ded-bde3-4fe7-96d0-4f0c0461cbd4"),
        ""
      },
      {
        new Guid("ba5ae7d2-de6c-4c8e-824b-59d72aa8545b"),
        ""
      },
      {
        new Guid("bfc482a7-9e15-4e27-996f-ca999885c889"),
        ""
      },
      {
        new Guid("c9289f33-2b02-4d91-b169-56098f12007b"),
        ""
      },
      {
        new Guid("4b5e4391-e865-4a86-9a0b-597f9013fd18"),
        ""
      },
      {
        new Guid("44de578a-4a52-4a4e-8876-304712becbac"),
        ""
      },
      {
        new Guid("6fb05f31-d35e-4989-802e-7ed0830c328f"),
        ""
      },
      {
        new Guid("72054ee9-d769-4d84-b3ac-d485e2bc6ae3"),
        ""
      },
      {
        new Guid("e639e36d-72b0-4f84-b8b2-3475e09a44bd"),
        ""
      },
      {
        new Guid("f8ce2c0d-022e-412d-bbb2-47018eced5ca"),
        ""
      },
      {
        new Guid("7ef188b6-f20d-497d-a1e2-c24cb4f23a50"),
        ""
      },
      {
        new Guid("39dc6fe2-24e1-4a29-8771-5cb86898f22c"),
        ""
      },
      {
        new Guid("786281b8-fa29-4fb8-9d6e-70f34b084298"),
        ""
      },
      {
        new Guid("4fb214cb-a430-4a91-9c91-4d6ea70fabb2"),
        ""
      },
      {
        new Guid("e12b8fb1-b2bd-4d9b-abd2-bec0929acf40"),
        ""
      },
      {
        new Guid("8df76d11-b84b-4f14-9118-505c00aa1c72"),
        ""
      },
      {
        new Guid("c873fb08-b3e4-4332-84d5-53c0a8b8fe06"),
        ""
      },
      {
        new Guid("506e4de7-2a8d-48c8-9a27-7403b91ba7a7"),
        ""
      },
      {
        new Guid("1699ecba-3aaa-4634-a1fc-6b0a8b1871e2"),
        ""
      },
      {
        new Guid("11f16f4e-2103-45f6-88f6-9734099b3050"),
        ""
      },
      {
        new Guid("5bd1eeaa-b4e4-52b4-dfa7-61193488cbbe"),
        ""
      },
      {
        new Guid("f96571ac-3151-424e-b49f-0932a5c51f5f"),
        ""
      },
      {
        new Guid("af7ae0de-8750-5fd2-cb01-5aa0929b1b51"),
        ""
      },
      {
        new Guid("b3d4ce7c-e108-4cbd-89e2-03545d3662d4"),
        ""
      },
      {
        new Guid("7b9864bc-659c-45fe-a743-3ae456f74a86"),
        ""
      },
      {
        new Guid("1d3a9ad4-bf7a-4c2c-a50a-3ce102ebb4a0"),
        ""
      },
      {
        new Guid("5e590887-470e-4069-9b11-695eec9de18e"),
        ""
      },
      {
        new Guid("da8366c7-75d9-4bf0-86b4-ced7b42d5073"),
        ""
      },
      {
        new Guid("5b43574c-e333-5cfb-39fc-66a6f61dc4f7"),
        ""
      },
      {
        new Guid("e70388d1-d761-4d06-8034-28e69054e431"),
        ""
      },
      {
        new Guid("6fb90a6a-df07-4b5c-83a7-d60d84bab902"),
        ""
      },
      {
        new Guid("ba16d0fd-97b6-4487-b1a9-668c645c82f7"),
        ""
      },
      {
        new Guid("c50a7edd-782b-421e-964b-2097730b536a"),
        ""
      },
      {
        new Guid("56b6e34d-e21b-43a3-be59-6b3b7335bbbc"),
        ""
      },
      {
        new Guid("821b7f5f-e183-45c9-97d6-250c3f29b727"),
        ""
      },
      {
        new Guid("3b22c6ce-6b6c-47fa-b20a-ff8d10c9e231"),
        ""
      },
      {
        new Guid("48b4ce0f-3181-44eb-871d-1046ce62de10"),
        ""
      },
      {
        new Guid("023cdd09-3d5d-4efd-a796-5366642e3015"),
        ""
      },
      {
        new Guid("6c11f841-8a69-4f1c-86e9-7a0e49478d93"),
        ""
      },
      {
        new Guid("d9a0ae38-e8f3-4001-b391-c2de273f6d44"),
        ""
      },
      {
        new Guid("37b6f519-e9ab-5e2a-a758-b91e233a10db"),
        ""
      },
      {
        new Guid("7dd7ddb6-3b70-466f-ab18-51c24fddc3ce"),
        ""
      },
      {
        new Guid("2a464e31-842f-4ab6-9c5d-49aefcb453c8"),
        ""
      },
      {
        new Guid("1b45bec5-5198-4f09-9773-202a2fd7268e"),
        ""
      },
      {
        new Guid("7ed553d5-8ae1-4f21-9327-976861d4c2f9"),
        ""
      },
      {
        new Guid("8f73d050-3c8d-44cd-a6f4-9800eb33d72c"),
        ""
      },
      {
        new Guid("5dd125e3-8fde-412f-9b7d-37fac7bb4db0"),
        ""
      },
      {
        new Guid("77e93b5e-ab2c-4f4b-85c9-4c15f32f958b"),
        ""
      },
      {
        new Guid("134125d5-5d1b-43d3-90b8-5bf3f41d108b"),
        ""
      },
      {
        new Guid("b87abfb8-2cec-430f-baff-c8197a8b1627"),
        ""
      },
      {
        new Guid("c09a7b71-8533-4000-a601-34a0945b6ab4"),
        ""
      },
      {
        new Guid("9c1d73b2-28e9-47e9-9435-c0caf295de29"),
        ""
      },
      {
        new Guid("a63d0d14-1e22-4cc7-9b3e-b3aab2e94a42"),
        ""
      },
      {
        new Guid("a285ac9c-d19b-4257-930a-011eb06726af"),
        ""
      },
      {
        new Guid("5abb2a20-eea7-488b-a5ba-19c2ad541011"),
        ""
      },
      {
        new Guid("fb71dc69-8c30-4502-aa69-a57fb398a35d"),
        ""
      },
      {
        new Guid("ceb51f2e-e568-45e9-a53a-f54b3d313a1b"),
        ""
      },
      {
        new Guid("3282f1dd-13cd-4c6d-abce-2bc3348a72ee"),
        ""
      },
      {
        new Guid("d849b687-9cf4-48b4-94b2-b9f2ce769827"),
        ""
      },
      {
        new Guid("09b1b408-595b-436f-b38e-cf2630d1e3ac"),
        ""
      },
      {
        new Guid("f35511ba-59fb-4d88-875c-85237792b73b"),
        ""
      },
      {
        new Guid("75c20813-22ac-4ebf-8f56-fae723a74a47"),
        ""
      },
      {
        new Guid("578650dc-60b3-410a-bd0c-b03ec7d852bd"),
        ""
      },
      {
        new Guid("f2c73872-6abd-4bbf-979c-915e0e8f1c1f"),
        ""
      },
      {
        new Guid("531bc0cb-c7c7-4e88-b10f-3023d2561334"),
        ""
      },
      {
        new Guid("8c0c0b87-587d-465b-ae3f-dd994c878feb"),
        ""
      },
      {
        new Guid("c43f593d-59e1-4839-8a32-ecf364c59dd2"),
        ""
      },
      {
        new Guid("632d7b19-be46-4164-997a-f3616242f4be"),
        ""
      },
      {
        new Guid("c72ddc16-74d2-4c51-b303-89378b70b525"),
        ""
      },
      {
        new Guid("8af14427-dade-49c7-90d2-f5a148ae1ee8"),
        ""
      },
      {
        new Guid("f0d38b51-5bf7-495d-8190-b414683cb20d"),
        ""
      },
      {
        new Guid("a54d7b6d-7b10-4ec2-803c-5db8fee093c8"),
        ""
      },
      {
        new Guid("9f6ceb72-d113-484a-96de-a9e6f09ec440"),
        ""
      },
      {
        new Guid("95b1f4b8-f72d-402f-80e0-2eff9447c324"),
        ""
      },
      {
        new Guid("61a6be6d-cd05-49c8-bdf3-6291e7b68b0b"),
        ""
      },
      {
        new Guid("8bd816c2-6003-4368-85a6-b012fa6d869b"),
        ""
      },
      {
        new Guid("7e1dc027-7aef-d159-471c-a4b9daf8fedc"),
        ""
      },
      {
        new Guid("40ad64c8-c3a2-4b2e-ba9a-1e694d390005"),
        ""
      },
      {
        new Guid("f10cd796-72f6-4ff9-8c4a-694a62f02f22"),
        ""
      },
      {
        new Guid("d49ef626-daa6-4cfe-8e8c-c02989c6e56a"),
        ""
      },
      {
        new Guid("cd7fc28a-e799-12f4-bb46-dfef783cb564"),
        ""
      }
    };
    // Built in a local variable like the GUID table and published to its field only at the end.
    // Keys are matched exactly, so codes that differ only in case or separators, such as spaces
    // versus underscores, are distinct keys. Values need not differ from keys: an entry that maps
    // a code to itself still makes the lookup succeed and stops the GUID fallback. A key repeated
    // in this initializer would throw ArgumentException and fail type initialization.
    Dictionary<string, string> namesByCode = new Dictionary<string, string>
    {
      { "PROJECTWORKMANAGEMENT", "Microsoft Fabric (Free)" },
      { "PROJECTWORKMANAGEMENT_GOV", "Microsoft Fabric (Free)" },
      { "PHONESYSTEM_USGOV_GCCHIGH_FACTY", "PHONE SYSTEM for GCCH for Faculty" },
      { "BI_AZURE_P1_GOV", "Power BI Pro for Government (Plan 1)" },
      { "Power_BI_Pro_CE", "Power BI Pro faculty" },
      { "PHONESYSTEM_VIRTUALUSER_GOV_GCCHIGH", "PHONE_SYSTEM_VIRTUAL_USER_FOR_GCCHIGH" },
      { "OFFICE 365 E3 - PPE_(POC_FOR_GCC_HIGH)", "OFFICE_365_E3_(POC_FOR_GCCHIGH)" },
      { "BI_AZURE_P1_GOV_WITHOUT_PBIF", "Power BI Pro for Government (Plan 1) without PBIF" },
      { "Power_BI_Pro_for_GCC_(CE_dept)", "Power BI Pro for GCC (CE dept)" },
      { "DYN365_CUSTOMER_HUB_Independent_Publisher", "Dynamics_365_for_CustomerHub_-_IP" },
      { "VISIOCLIENT_GOV", "VISIO PLAN 2 FOR GOVERNMENT" },
      { "Power_Apps_Plan_2_Trial_GCC_dept", "Power Apps Plan 2 Trial GCC dept" },
      { "Microsoft_Dynamics_CRM_Online_-_CE_dept", "Microsoft Dynamics CRM Online - CE dept" },
      { "OFFICE_365_E3_GCC_dept", "OFFICE 365 E3 GCC dept" },
      { "ENTERPRISEPREMIUM_GOV", "OFFICE 365 E5 (GCC)" },
      { "RIGHTSMANAGEMENT_ENTERPRISE_GOV", "Azure Information Protection for GCC" },
      { "Flow_P1_dept_GCC_(ECRM)", "Power_Automate__P1_dept_GCC_(ECRM)" },
      { "PROJECTONLINE_PLAN_1_GOV", "PROJECT ONLINE WITH PROJECT FOR OFFICE 365 FOR GOVERNMENT" },
      { "ENTERPRISEPACK_GOV_AE", "ENTERPRISEPACK_GOV_AE" },
      { "SHAREPOINTPARTNER", "SHAREPOINTPARTNER" },
      { "PROJECTESSENTIALS_GOV", "PROJECTESSENTIALS_GOV" },
      { "BPOS_S_TODO_3", "BPOS_S_TODO_3" },
      { "AADPREMIUM_USGOV", "AADPREMIUM_USGOV" },
      { "ENTERPRISEPACK_USGOV_DOD", "ENTERPRISEPACK_USGOV_DOD" },
      { "MDATP_XPLAT", "MDATP_XPLAT" },
      { "O365_BUSINESS_ESSENTIALS", "O365_BUSINESS_ESSENTIALS" },
      { "SPE_F5_SECCOMP", "MICROSOFT 365 E5 F COMPLNCE" },
      { "KAIZALA_STANDALONE", "KAIZALA_STANDALONE" },
      { "MIP_S_CLP1", "MIP_S_CLP1" },
      { "POWERAPPS_VIRAL", "POWERAPPS_VIRAL" },
      { "EXCHANGE_S_STANDARD", "EXCHANGE_S_STANDARD" },
      { "Windows_10_Enterprise_CSP", "Windows_10_Enterprise_CSP" },
      { "SQLSERVERENTERPRISE_PPU", "SQLSERVERENTERPRISE_PPU" },
      { "INTUNE_O365", "INTUNE_O365" },
      { "VISIOCLIENT", "VISIOCLIENT" },
      { "INTUNE_SMB", "INTUNE_SMB" },
      { "TEAMS_EXPLORATORY", "TEAMS_EXPLORATORY" },
      { "TEAMS_GOV", "TEAMS_GOV" },
      { "VISIO_PLAN1_DEPT", "VISIO_PLAN1_DEPT" },
      { "Power_Apps_Plan_2_Trial_GCC_community", "Power Apps Plan 2 Trial GCC community" },
      { "PowerApps_Plan_1_faculty", "PowerApps_Plan_1_faculty" },
      { "DYN365_ENTERPRISE_P1_IW", "DYN365_ENTERPRISE_P1_IW" },
      { "EXCHANGE_S_ENTERPRISE_GOV", "EXCHANGE_S_ENTERPRISE_GOV" },
      { "SHAREPOINTENTERPRISE_GOV", "SHAREPOINTENTERPRISE_GOV" },
      { "EXCHANGESTANDARD_GOV", "EXCHANGESTANDARD_GOV" },
      { "AAD_SMB", "AAD_SMB" },
      { "DYN365FORHCMONTASKS", "DYN365FORHCMONTASKS" },
      { "WorkplaceAnalytics_GCC_(CE_dept)", "WorkplaceAnalytics_GCC_(CE_dept)" },
      { "ENTERPRISEPACK_GOV", "ENTERPRISEPACK_GOV" },
      { "PROJECTONLINE_PLAN_2", "PROJECTONLINE_PLAN_2" },
      { "RIGHTSMANAGEMENT", "RIGHTSMANAGEMENT" },
      { "Power_BI_Premium_P1_for_GCC_(dept)", "Power_BI_Premium_P1_for_GCC_(dept)" },
      { "Microsoft_Flow_P2_dept_GCC_(ECRM)", "Microsoft_Flow_P2_dept_GCC_(ECRM)" },
      { "DYN365_ENTERPRISE_SALES_CUSTOMERSERVICE", "DYN365_ENTERPRISE_SALES_CUSTOMERSERVICE" },
      { "Microsoft_Dynamics_CRM_Online_for_GCC_(CE_dept)", "Microsoft_Dynamics_CRM_Online_for_GCC_(CE_dept)" },
      { "OFFICE 365 E3 - PPE", "OFFICE 365 E3 - PPE" },
      { "CUSTOMER_KEY", "CUSTOMER_KEY" },
      { "RIGHTSMANAGEMENT_ADHOC_GOV", "RIGHTSMANAGEMENT_ADHOC_GOV" },
      { "Power_BI_Premium_P1_for_GCC_(CE_dept)", "Power_BI_Premium_P1_for_GCC_(CE_dept)" },
      { "CRM_ONLINE_PORTAL_GOV", "CRM_ONLINE_PORTAL_GOV" },
      { "RightsManagement_Faculty", "RightsManagement_Faculty" },
      { "PROJECT_PLAN_3_DEPT", "MICROSOFT PROJECT PLAN 1 DEPT" },
      { "UNIVERSAL_PRINT_01", "UNIVERSAL_PRINT_01" },
      { "O365_SELECT_DEV", "O365_SELECT_DEV" },
      { "PROJECT_CLIENT_SUBSCRIPTION_GOV", "PROJECT_CLIENT_SUBSCRIPTION_GOV" },
      { "Windows_10_Enterprise_GCC_Commercial", "Windows_10_Enterprise_GCC_Commercial" },
      { "POWER_BI_INDIVIDUAL_USER_GOV", "POWER_BI_INDIVIDUAL_USER_GOV" }
    };
    // These calls keep adding to the same GUID dictionary after its initializer. Add throws
    // ArgumentException if the GUID is already present, whether it came from the initializer above
    // or from an earlier call here. One uniqueness rule for GUID keys therefore covers the whole
    // constructor.
    dictionary.Add(new Guid("02e2f5d2-4df0-4e81-907d-b2f839c6ed60"), "International Dialing Plan Standard for Customers – Commercial only");
    // Each Add parses its GUID literal at run time, in the order written. The first failure,
    // whether a parse error or a repeated key, stops the constructor, and no later entry is added.
    dictionary.Add(new Guid("657f76ab-d11e-46d2-9c1f-197c6173215d"), "Dynamics_365_AI_for_Market_Insights_vTrial");
    // The same text is also stored for other GUIDs in this constructor. Values may repeat freely
    // because only keys must be unique, which is also why no reverse lookup from text to id is
    // possible.
    dictionary.Add(new Guid("f73aa5aa-5682-4b6e-a719-290a2a896be1"), "Microsoft_Teams_Audio_Conferencing_select_dial_out");
    dictionary.Add(new Guid("efcc906b-17ba-45b6-b2c8-19a99b84f27b"), "Microsoft_Teams_Audio_Conferencing_select_dial_out_(GCC)");
    dictionary.Add(new Guid("85aaa8cb-af2c-4cec-8697-b5fbd4bac7f8"), "Microsoft 365 Customer Lockbox");
    dictionary.Add(new Guid("0c266dff-15dd-4b49-8397-2bb16070ed52"), "Microsoft 365 Phone System");
    dictionary.Add(new Guid("0fa120f6-fce1-4b4b-95cb-d4f0aa458140"), "Dynamics_365_Field_Service_Trial_GCC");
    dictionary.Add(new Guid("d5818986-972d-46e1-9cd6-30abe9b024b9"), "Microsoft MyAnalytics (Full)");
    dictionary.Add(new Guid("82cb0d3a-7059-4aff-9629-033b7d5ca807"), "Microsoft Dynamics CRM Professional");
    dictionary.Add(new Guid("ccac73c2-3e56-480b-a57e-4a11d56d8df8"), "Microsoft Power Apps Plan 2 for GCC Development");
    dictionary.Add(new Guid("b05e124f-c7cc-45a0-a6aa-8cf78c946968"), "Microsoft Planner");
    dictionary.Add(new Guid("34750c1d-6928-418f-98a0-90ee838e29ba"), "Dynamics 365 P1 Prod LCS Max Trial");
    dictionary.Add(new Guid("b383616b-9aaf-4b14-9144-062ee089a50f"), "Sample_Directory_Service_Product_0");
    dictionary.Add(new Guid("1b5b6c3f-6674-43aa-8e50-94a7ffc32adb"), "Dynamics 365 Sample Service Usage 2016 - OLT");
    dictionary.Add(new Guid("73eaa1df-4726-460e-b667-4e9687db848d"), "Dynamics 365 for Sales Device");
    dictionary.Add(new Guid("5f282d59-5953-4b1f-9a98-3fb9f0fe2b09"), "Power BI Azure SSO Faculty");
    dictionary.Add(new Guid("6284b315-25c1-4b76-b27a-3b8ee71f04b5"), "MICROSOFT FLOW FOR RESELLERS OLE");
    dictionary.Add(new Guid("8e6a9774-ce0f-413b-bdd7-299429e4f648"), "Dynamics 365 Resource Scheduling Optimization - Activity");
    dictionary.Add(new Guid("66ff3f27-1fc3-45cd-920d-f6b5c7b502ff"), "Microsoft 365 E5 without Audio Conferencing");
    dictionary.Add(new Guid("75e749e2-ec11-423c-abbf-7c68bcae163f"), "Dynamics 365 for Operations SKU");
    dictionary.Add(new Guid("31da7b9e-0478-4dda-9a65-d9dfe957dd65"), "Dynamics 365 Power Platform P1 Trial");
    dictionary.Add(new Guid("68332c5f-ee61-4978-8993-e055c1133bcd"), "Dynamics_365_Marketing_Contact");
    dictionary.Add(new Guid("76846ca2-c7f0-4960-bced-b0341a173b8b"), "AAD_P1_Demo");
    dictionary.Add(new Guid("cf087f6d-7f91-44be-89a1-fb7c9201282f"), "Adobe Acrobat PDF and CreatePDF for Office 365 ( 2with more users ) V2");
    dictionary.Add(new Guid("749cb771-372c-4b38-b171-d46de02946bf"), "Microsoft 365 Copilot LMT Sandbox Dept 1");
    dictionary.Add(new Guid("f54af7ff-91f5-479a-a169-2a60328efb36"), "Plan E3");
    dictionary.Add(new Guid("607bae72-7abc-41a4-9397-ffc9be84e139"), "Power Apps for Dyn 365");
    dictionary.Add(new Guid("b9876f3e-0748-4cc4-ac92-eca9679f3303"), "DYN365_ENTERPRISE_CUSTOMER_SERVICE");
    dictionary.Add(new Guid("09a33798-4914-4089-9db7-d268eab759f6"), "DYN365_FINANCE");
    dictionary.Add(new Guid("3814cb3b-3896-4d52-ab2d-ede5c9f28ee1"), "Microsoft Sales Insights");
    dictionary.Add(new Guid("ceb611f3-fc15-4f7c-883a-a0b4e88baa24"), "Marketing Content Production");
    dictionary.Add(new Guid("52e13d59-09a3-466a-a3f0-62b13965a595"), "E5 Dev Test GCC USGovDoD dept");
    dictionary.Add(new Guid("73828041-ad64-4f6d-9306-6114830c141e"), "Dynamics 365 Reference Plan");
    dictionary.Add(new Guid("9907e74b-35ea-4d84-9cf0-bf52b4d138a0"), "Unified Service Desk");
    dictionary.Add(new Guid("70234035-a0fb-46be-8dea-57c0a7ad27a6"), "POWERAPPS_DEV");
    dictionary.Add(new Guid("77451abd-d535-4f0e-946e-09c9f724a886"), "Power Apps Portals Login Capacity Add-On Tier 2");
    dictionary.Add(new Guid("452f5320-4469-41bf-9701-b45bd3f54392"), "Microsoft Dynamics 365 Operations - Device");
    dictionary.Add(new Guid("7032ba51-529d-42bb-b468-c415821a9d03"), "POWER_AUTOMATE_PER_FLOW_PLAN");
    dictionary.Add(new Guid("413f69a5-d386-4239-8504-d7c775519f90"), "Microsoft 365 Backup Storage - Add-On");
    // Text is stored exactly as written, including non-ASCII punctuation. This entry and a later
    // one differ only in the dash character, so an ordinal comparison of the returned strings
    // treats them as different.
    dictionary.Add(new Guid("449c713b-bcdf-4bbe-aae4-33ebdb14e6c1"), "Microsoft 365 Phone System – Virtual User for GCC High");
    dictionary.Add(new Guid("48020e80-1f54-4e7a-812b-774e63c9ed8b"), "Dynamics 365 Business Central – Team Member");
    dictionary.Add(new Guid("cb46ffa9-53ff-445d-bcf4-3365e525afe2"), "@50queries直接900queries Semantic search UI");
    dictionary.Add(new Guid("02c9cf9d-7687-4eef-a75b-7b4867e233cf"), "Dynamics 365 Intelligent Order Management");
    dictionary.Add(new Guid("ba6041bc-6770-4354-942b-030d08058b09"), "Dynamics 365 Customer Insights - Device");
    dictionary.Add(new Guid("97f67c44-ec19-4d90-bcdb-c70e68055dc5"), "PROJECT ONLINE WITH PROJECT FOR OFFICE 365 GOV D");
    dictionary.Add(new Guid("952cbd8d-c50d-4c86-a5b8-12a9ea8d34ea"), "RIGHTSMANAGEMENT_ADHOC_GOV_DEPT");
    // This text differs from a key in the string table only by using spaces instead of
    // underscores. That table matches ordinally, so passing this result back through the string
    // lookup would miss that key.
    dictionary.Add(new Guid("4a82b400-a79f-41a4-b4e4-e75cc724a0ce"), "EXCHANGE S STANDARD");
    dictionary.Add(new Guid("bfe3f25f-16b9-400a-a07c-cb78c1b45210"), "Dynamics_365_AI_for_Market_Insights_GCC_community");
    dictionary.Add(new Guid("053aaadd-1fe8-4d48-b22b-e51d23ebfa53"), "Power BI Premium Gov Per User USL");
    dictionary.Add(new Guid("92ef6bcd-15d9-4b9c-a794-a4ee2cf53aab"), "Dynamics 365 Subscription Plans + Lifecycle Services");
    dictionary.Add(new Guid("60da304a-ff4e-4eaa-826a-278e0ffd1a5f"), "Adobe Acrobat Reader DC - (Free) faculty");
    dictionary.Add(new Guid("03f07671-f1a8-4f9b-8d94-0ee5d40c49ac"), "EMS_E5_LPV_pilot");
    dictionary.Add(new Guid("929ba062-73ad-42da-aa99-27f057460aec"), "Microsoft Entra P1 for Sales Dept Sub");
    dictionary.Add(new Guid("a1ace008-72de-42de-a7e7-cd86349f9082"), "Data Log for Dynamics 365 Finance");
    dictionary.Add(new Guid("94b5e26b-6dad-4406-80c7-3eea07874bd8"), "Azure Traffic Controller");
    dictionary.Add(new Guid("0125e423-78e5-4e3f-9424-9d7f2f752730"), "Power BI Insights");
    dictionary.Add(new Guid("5da5b0f7-bb66-4fa4-afc9-b92986e0074f"), "EXCHANGEARCHIVE_ADDON_GOV_PPE");
    dictionary.Add(new Guid("8a855359-5da1-42ad-9b61-e5ac1cf7e17d"), "Dynamics 365 Finance Identity - (License Addon)");
    dictionary.Add(new Guid("3be9ba19-e784-42af-8f3c-56cfa1759835"), "Microsoft MyAnalytics for GCC (CE dept)");
    dictionary.Add(new Guid("343e9822-bc1b-4723-8dd3-c11347b9f0c2"), "Azure Stack Hub Move Cores 1 Migration");
    dictionary.Add(new Guid("bdb42fb6-cbba-4995-a637-7542c20e575f"), "Microsoft Power Apps for Admin (Small Business)");
    dictionary.Add(new Guid("0b8ac3e9-41cb-43fd-a1cd-e4c43bdd4768"), "YAMMERENTERPRISE_GOV_PPE");
    dictionary.Add(new Guid("e849a442-b760-4177-8772-44f42c2618e0"), "Microsoft Cloud for Sustainability");
    dictionary.Add(new Guid("a7f81203-c45a-46d9-82d4-d1c240fec5fa"), "Dynamics 365 Field Service - Device");
    dictionary.Add(new Guid("8fb5753c-9d42-4063-b715-ecdc18ef2799"), "Microsoft 365 E5 without Audio Conf-Service");
    dictionary.Add(new Guid("53f930aa-ff2b-49fc-8421-7169e0ecac2e"), "Microsoft Dynamics CRM Anywhere");
    dictionary.Add(new Guid("0c4ee729-7b48-458a-9e6a-70100da096d9"), "Exchange Enterprise CAL with Services GCC");
    dictionary.Add(new Guid("29632bf3-e65c-46ef-973c-c27d84d5a84f"), "Microsoft 365 E3 (for Government GCC Moderate Service Provider Use)");
    dictionary.Add(new Guid("048ece2c-f27b-4c45-bd15-d8308027de13"), "Exchange Plan 2G");
    dictionary.Add(new Guid("db351274-67ff-4cad-9c3d-ff49e664e447"), "Dynamics 365 AI for Sales Device");
    dictionary.Add(new Guid("d5a09b59-1dde-4203-b54b-28b23ce6834a"), "U 4 BUS PRO EXPL");
    dictionary.Add(new Guid("dfb36dc8-e826-43bf-8a97-2b47a0e41d40"), "Dynamics 365 Remote Assist from HoloLens Viral");
    dictionary.Add(new Guid("fd4170c0-98e5-4316-8e2d-c91a5b1238e3"), "Microsoft Entra ID P2 for Faculty");
    dictionary.Add(new Guid("e4c84eb0-4a4a-44eb-b837-c11ad110966f"), "Dynamics 365 Remote Assist and Dynamics 365 Guides User");
    dictionary.Add(new Guid("085d7566-b5b5-4288-8030-f32c32dcfecf"), "DYNMCRM_PORTAL");
    dictionary.Add(new Guid("21c798c7-bf87-477c-8557-d5c0ea6728ba"), "Dynamics 365 Product Insights Trial");
    dictionary.Add(new Guid("f6d1d80b-243a-442c-91bc-b5409f7bea98"), "Dynamics 365 Commerce Trial");
    dictionary.Add(new Guid("a82fbf69-b487-492d-a344-73ebecb8214c"), "DYN365 FINANCE CLOUD PPE");
    dictionary.Add(new Guid("ff1870d5-dc32-4f4d-97ae-c87dce6cc625"), "Microsoft 365 Business Basic for Government (GCC)");
    dictionary.Add(new Guid("d814a273-a1bd-4177-8ee9-ea1a423bbdf2"), "Microsoft Power Platform - vTrial");
    dictionary.Add(new Guid("69244161-960a-4c39-af1f-5ffd602afd47"), "Microsoft Loop");
    dictionary.Add(new Guid("64e9ab97-7cef-4a0b-b791-a97b0783c11c"), "Dynamics 365 Customer Insights");
    dictionary.Add(new Guid("0561214a-3ec0-8888-4013-8472a3ddc3cc"), "Microsoft Dynamics CRM Online SMB");
    dictionary.Add(new Guid("35b2b808-15e0-4fe2-ad49-53f899212e30"), "Microsoft Power Apps Standard E1 Plan 2 VTrial");
    dictionary.Add(new Guid("9404836a-915e-45a1-9b0e-c6881da369c4"), "Dynamics 365 Finance for Talent Employee Development");
    dictionary.Add(new Guid("16cbfddf-497f-47b6-8bac-f1741057340f"), "A2O_DEV_SUB_VTRIAL");
    dictionary.Add(new Guid("7c784e40-7eb3-4fb7-b167-32ad92570bc2"), "Azure Event Grid");
    dictionary.Add(new Guid("2521a630-a8c4-4227-8a9f-b411afb7f108"), "EXCHANGE_INTERNET");
    dictionary.Add(new Guid("fa1fc146-1e9e-4284-9688-66a4dc2faa71"), "Dynamics 365 for Fulfillment");
    dictionary.Add(new Guid("a2ce7407-8936-4221-ad31-40b84c6d3fd6"), "PowerApps_Trial_dept");
    dictionary.Add(new Guid("8b4de9e8-cca5-49df-911f-1e289eb193fb"), "Microsoft Entra ID P1");
    dictionary.Add(new Guid("ead21eff-14bf-498f-8f12-dc26387c5abe"), "Dynamics 365 Talent: Onboard Trial");
    dictionary.Add(new Guid("c785b06a-d82f-47da-aaec-16f2387b373b"), "Power Automate per flow Plan faculty");
    dictionary.Add(new Guid("8b4a3a24-5eb8-4af1-830c-7ee298249d09"), "NORTH_AMERICA_TELEHOUSING_WS_US_NO_NOTICE_CCALLING_USL");
    dictionary.Add(new Guid("1e615b80-2df8-4610-b3ff-95b73e32c660"), "DYN365_ENTERPRISE_CUSTOMER_SERVICE_VIRAL");
    dictionary.Add(new Guid("c303df9b-3b93-4f02-a5a5-c0efb793ce84"), "Microsoft Power Apps Plan 2 (Qualified Offer)");
    dictionary.Add(new Guid("f260028a-c624-44af-baab-1c512e9da475"), "Dynamics 365 Database Deployment for Operations");
    dictionary.Add(new Guid("09282db8-25aa-4428-8f12-ff7c17d0aaac"), "Dynamics 365 Intelligent Order Management - OVL Commit Discount");
    dictionary.Add(new Guid("d736def0-1fde-43f0-a5be-e3f8b2de6e41"), "Dynamics 365 Customer Insights Viral");
    dictionary.Add(new Guid("7c1bd8a4-ed1a-4567-ac59-9e59b42018af"), "Dynamics 365 Force Management Trial");
    // Values may contain characters such as ampersands and parentheses. No escaping or trimming
    // happens here or in GetValue, so any encoding needed for display is left to the caller.
    dictionary.Add(new Guid("d56f3deb-50d8-465a-bedb-f079817ccac1"), "Business Central_OLL_Pages&Action_Execution_Time_(10x Capacity)");
    dictionary.Add(new Guid("e95bec33-7c88-4a70-8e19-b10bd9d0c014"), "Microsoft Entra ID P1 for Faculty");
    dictionary.Add(new Guid("0b1321a3-b1d6-4da9-b454-4b366419506e"), "DYN365_FINANCIALS_BUSINESS_SKU");
    dictionary.Add(new Guid("94763226-9b3c-4e75-a931-5c89701abe66"), "Microsoft 365 E5 (EEA (no Teams))");
    dictionary.Add(new Guid("f876c7b7-f7ad-4649-9455-0087befdc837"), "Dyn 365 Supply Chain MGMT Trial");
    dictionary.Add(new Guid("5015eb50-361b-4002-8fbf-c006a7313d3c"), "Dynamics 365 Commerce Scale Unit");
    dictionary.Add(new Guid("2c5e0678-3a00-4172-ac86-f0c67219ce65"), "Dynamics 365 for Operations Devices");
    dictionary.Add(new Guid("34f629a9-49b1-412c-95b3-04e1ba8fa240"), "Sustainability Manager for Supplier Collaboration Event Planner");
    dictionary.Add(new Guid("b935fbc6-3c3f-495c-98f8-61eedfc96198"), "Dyn 365 Supply Chain Management Trial >180 days");
    dictionary.Add(new Guid("4dbf31d6-7094-45a8-8f7f-7d7e0176d177"), "MICROSOFT_DYNAMICS_CRM_ONLINE_-_CE_DEPT");
    dictionary.Add(new Guid("73e74079-f139-48cb-ab95-b88c0b6da534"), "AAD Premium P1 Community Edtion");
    dictionary.Add(new Guid("251383dd-88cb-4d29-b32f-491f7951e0ee"), "EXCHANGEARCHIVE_ADDON_GOV_DOD");
    dictionary.Add(new Guid("f000e770-0f3f-448d-bd3b-9eac947ebd94"), "Dynamics 365 Customer Insights Standard");
    dictionary.Add(new Guid("905414bb-6e33-483d-8657-e9407023e89d"), "Azure DevOps");
    dictionary.Add(new Guid("2ee081c4-03d2-4aac-a76b-4442751de9f3"), "Microsoft 365 E5 for Faculty");
    dictionary.Add(new Guid("2815cf94-3214-4953-832c-2c71343b5892"), "Microsoft 365 E5 without Audio Conf-Comm Credit");
    dictionary.Add(new Guid("3c53fd40-9a6e-440a-acf8-88a0ed16e3f1"), "Microsoft Power Apps Plan 1 Dev Sub");
    dictionary.Add(new Guid("6c6042f5-6f01-4d67-b8c1-eb99d36eed3e"), "PowerAppsforDynamicsGov_PPE");
    dictionary.Add(new Guid("03f8eabe-b41d-4678-8393-c0bcd575789a"), "MFA_PREMIUM_P1");
    dictionary.Add(new Guid("5e8e3bfc-2bb9-4c08-b99b-4dbe8d960d06"), "Microsoft 365 E5 (EEA) (No Teams)");
    dictionary.Add(new Guid("ab219245-e3c0-480d-a945-3fccf781e375"), "Graph Connectors Search with Index");
    dictionary.Add(new Guid("bd5f4481-bc94-43bf-8033-418a3dcde96d"), "Microsoft 365 Copilot LMT Sandbox");
    dictionary.Add(new Guid("384e78bc-13b4-4b74-85ce-71be1db4bfa9"), "Microsoft Power Apps Standard E1 Plan 2 for GCC Development");
    dictionary.Add(new Guid("be2048bb-d07f-4f09-909e-292b422a73c6"), "Adobe Acrobat Sign for Office 365 SMB and Education");
    dictionary.Add(new Guid("b6d20146-c9d9-4753-a152-b169c262e09d"), "Microsoft 365 E5 for Faculty (no Audio Conferencing)");
    dictionary.Add(new Guid("e0c3dd6a-9578-465c-8be9-b36ee19e8d18"), "Microsoft Entra P1 for Faculty");
    dictionary.Add(new Guid("538f1808-46b0-4968-90f3-346b2a64ac85"), "Microsoft Power Automate per flow Plan dept GCC (ECRM)");
    dictionary.Add(new Guid("95e464bf-5be8-4afe-aef8-3950adf50c8a"), "TEAMS_SESSION_INITIATION");
    dictionary.Add(new Guid("00b897bd-f889-44a6-9e39-c4dd8c84b081"), "Dynamics 365 Hiring Free");
    dictionary.Add(new Guid("3b2e0e87-c711-4800-94e8-a2374ce0fddf"), "Microsoft Dynamics CRM Online Collaboration");
    dictionary.Add(new Guid("c6cfabcf-3857-4cb8-9961-6c5448c71d19"), "Microsoft 365 Copilot (Dept)");
    dictionary.Add(new Guid("038fc4d7-a7b1-4145-8426-e160a070f980"), "WD3_PBI_PRO_EDU");
    dictionary.Add(new Guid("09d525a9-307c-4851-ab14-d6924f0d6b03"), "WorkplaceAnalytics_Faculty");
    dictionary.Add(new Guid("feb71d4c-bc9c-4f7a-9a24-9119889c28e1"), "Microsoft Managed Desktop Remote Help");
    dictionary.Add(new Guid("e775e36d-9526-4f57-8af2-cb661e360bf5"), "POWER_AUTOMATE_VIRAL");
    dictionary.Add(new Guid("6034f3f3-7112-4cd9-aab0-974d520cc093"), "Dynamics 365 Customer Service Viral Trial");
    dictionary.Add(new Guid("f2993bfb-e9b5-4bb6-a37c-174dc1aa1832"), "Dynamics 365 Field Service Device Viral");
    dictionary.Add(new Guid("f64edbac-1e46-473e-8275-0bd6a7630ced"), "Microsoft 365 Copilot LMT Prod");
    dictionary.Add(new Guid("8f822afb-ea8e-4135-95da-6e3f12525dd4"), "Dynamics 365 for Operations Activity SKU");
    dictionary.Add(new Guid("6b946ec7-77ab-4f33-a7b8-72edaa9b13ab"), "SHAREPOINTSTANDARD");
    dictionary.Add(new Guid("f9a0654b-0c75-4688-a932-a97d22c102a2"), "Microsoft Dynamics 365 P1 Trial");
    dictionary.Add(new Guid("10c19f16-f4ba-476f-938f-b47676979131"), "INC_EXP_MGMT_USERS_OLY");
    dictionary.Add(new Guid("53ae3f9b-9536-4f91-af0e-afc9b6eb46d3"), "Microsoft_Teams_Audio_Conferencing_west_us_pay_per_minute");
    dictionary.Add(new Guid("e88ba5dd-55bb-442a-880d-581a80fa3e89"), "Microsoft Vulnerability Management Server");
    dictionary.Add(new Guid("7c4fb47f-f9f8-4e12-bb47-6919e2e0ebc1"), "Project Plan 1 (for GCC)");
    dictionary.Add(new Guid("c57512db-190f-4150-863a-14b8afc638c2"), "AUTOMATIC_EMAIL_MARKETING_TRIAL");
    dictionary.Add(new Guid("1c8553b0-ea0c-4c6c-bbe9-3b600ae6f681"), "Microsoft Power Platform Pilot 1");
    dictionary.Add(new Guid("6f157a02-40c1-4e85-8798-55863910f32c"), "Azure_Stack_vCore_Promision");
    dictionary.Add(new Guid("e0783401-8bed-40aa-a847-ffd9b34c25d7"), "ENTERPRISEPACK");
    // The same text is stored again for a different GUID further down. Each GUID resolves
    // independently, and the repetition causes no conflict because uniqueness applies only to
    // keys.
    dictionary.Add(new Guid("89dc521d-d5b2-4c03-b399-da76f5eacfc5"), "PHONESYSTEM_VIRTUALUSER_GOV_DOD");
    dictionary.Add(new Guid("885bbb1f-80d4-4289-9ea5-d0408682f535"), "Microsoft Dynamics CRM Professional Suite");
    dictionary.Add(new Guid("06844d31-bf32-40c9-bc93-c329e098c072"), "ENTERPRISEPACK_GOV_SDCS");
    dictionary.Add(new Guid("4c56a7da-3146-4143-9c91-c37416378dd1"), "DYN365_FINANCE_CLOUD_TEST");
    dictionary.Add(new Guid("d4fdeb76-df2a-4ea6-8762-c775d402e869"), "Adobe Document Cloud e-sign (with Acrobat) for Office 365 BS");
    dictionary.Add(new Guid("b997f7bc-68f2-4d10-958d-28a3a028adaf"), "Dynamics_365_Sales_Premium_Viral_Trial");
    // Values have no length limit; long text joined by underscores is returned as stored, like any
    // other entry.
    dictionary.Add(new Guid("21f947de-e54a-46c0-8b73-7680c517f287"), "Dynamics_365_Customer_Engagement_Plan_with_Dynamics_365_AI_for_Sales_and_Sales_Insights");
    dictionary.Add(new Guid("1e83ffd9-23ab-45cc-882f-1d7308c9d2e2"), "Dynamics 365 Customer Service Device");
    dictionary.Add(new Guid("bc946dac-7877-4271-b2f7-99d2db13cd2c"), "Microsoft Stream");
    dictionary.Add(new Guid("173edaf3-afae-40b0-acb9-d0cf57e42f03"), "Microsoft Dynamics 365 Remote Assist HoloLens");
    dictionary.Add(new Guid("d1142cfd-872e-4e77-b6ff-d843e3f2b704"), "Microsoft Entra P1 for Community Edition");
    dictionary.Add(new Guid("182981a0-e587-43ef-aa80-96c273544ffc"), "Microsoft 365 E5 (w/o Teams)");
    dictionary.Add(new Guid("41fcdd7d-4733-4863-9cf4-c65b83ce2df4"), "Microsoft Power Virtual Agents Viral Trial");
    dictionary.Add(new Guid("695694e6-3f39-4b3d-a9b2-85b49fc33a27"), "ATA");
    dictionary.Add(new Guid("8c39312a-c6cd-40ed-b360-8e3b2ee6cb60"), "MICROSOFTBOOKINGS");
    dictionary.Add(new Guid("e8c24edf-da50-471b-bb70-a66d64c831ee"), "Power Automate per flow Sub A1 dept");
    dictionary.Add(new Guid("590d1900-bae7-425f-8b17-7fb1ec933558"), "Office 365 F5 Security & Compliance for FACULTY");
    dictionary.Add(new Guid("b87c96e0-495c-4f36-b251-56d8a1837e3c"), "Microsoft 365 E5 without Audio Conf");
    dictionary.Add(new Guid("90979de7-6b06-41a3-9f2a-fa587513795c"), "LOOP_USL");
    dictionary.Add(new Guid("3f3e2cd8-292e-459d-8fec-4127a142f68d"), "COMMON_AREA_PHONE");
    dictionary.Add(new Guid("0e623e33-5c31-4336-b75d-56f409443ff4"), "Project_Plan_3_for_Government_(GCC_Tenant)");
    dictionary.Add(new Guid("5e0245f6-298f-4b1f-9ac8-df16443d9ecb"), "Microsoft Teams Rooms Pro for EES");
    dictionary.Add(new Guid("1e7e9690-ff76-4fa9-8da7-4fdb2766ad20"), "Microsoft Entra P1 for Community Edition");
    dictionary.Add(new Guid("7f27a1ab-c759-4947-bb00-77443d416a5c"), "SHAREPOINTWAC_GOV");
    dictionary.Add(new Guid("bebb4a0b-5995-4f71-a34e-97c3bd47c107"), "Microsoft Dynamics CRM Online Basic");
    dictionary.Add(new Guid("3eccf355-025f-4c80-8165-a89915eb20d5"), "Power Apps Plan 2 Trial dept");
    dictionary.Add(new Guid("0e25c565-aa49-4424-b9cc-a26aad4191eb"), "Project Creation");
    dictionary.Add(new Guid("81f40f8b-becb-415b-8fa0-bbe08de61afa"), "INTUNE_SM");
    dictionary.Add(new Guid("e81dd7e3-b45e-46f0-a893-8238891e2276"), "Content Explorer");
    dictionary.Add(new Guid("f3c8096c-5f8a-4f31-9f21-ad962ff03be8"), "ENTERPRISEPACK_DOD");
    dictionary.Add(new Guid("9bec7e34-c9fa-40b7-a9e1-7f11c2515c5e"), "PHONESYSTEM_VIRTUALUSER_GOV_DOD");
    dictionary.Add(new Guid("8b385400-7935-474f-ae9e-bfea62cb91f3"), "Microsoft Sales");
    dictionary.Add(new Guid("c42b9360-e499-4a1f-bec7-c93c7a578bef"), "F5 SECURITY & COMPLIANCE FOR FACULTY");
    dictionary.Add(new Guid("3535a9c4-6b7b-49ea-a262-a667f076e151"), "DYN365_ENTERPRISE_CUSTOMER_SERVICE_VIRAL");
    dictionary.Add(new Guid("0491322b-91e3-45e8-96c3-157934fe9484"), "Project Plan 3 (for GCC Tenant)");
    dictionary.Add(new Guid("a47a1a1b-7a71-4112-8111-3d86a01f5860"), "Microsoft Entra P1 for GCC");
    dictionary.Add(new Guid("4c4410c1-e422-4680-8d75-8b918b81b23c"), "PROJECTESSENTIALS_GOV_GCC");
    dictionary.Add(new Guid("f4ef329b-04fd-4b87-b73e-14814a901faf"), "MYANALYTICS_P2");
    dictionary.Add(new Guid("15d69f19-c60b-4fb8-8845-949ce229277d"), "Microsoft Entra P1 for Faculty");
    dictionary.Add(new Guid("817a3fdb-50f8-4faa-99cf-07ee29abcc37"), "Microsoft Entra P1 for Sales");
    dictionary.Add(new Guid("0607d79a-3566-4298-bc48-8b53de29b77d"), "Microsoft_Cloud_App_Security");
    dictionary.Add(new Guid("d55feae5-c08b-4815-926e-8ddb360e9f11"), "Fabric and Power BI for DIY Analyst");
    dictionary.Add(new Guid("47f2085c-2568-490e-9b04-8d380484bac0"), "Dynamics 365 Finance USL");
    dictionary.Add(new Guid("4e8b310e-aebd-4227-8b0b-7d97d379ef0f"), "DYN365_ENTERPRISE_TEAM_MEMBERS");
    dictionary.Add(new Guid("ab2dd7eb-3a06-4866-b227-676d0bd00b69"), "Dynamics_365_Supply_Chain_Management_OLT");
    dictionary.Add(new Guid("929a7c78-aab4-47e3-ad50-70b28fe38011"), "Power Apps Portal subscription");
    dictionary.Add(new Guid("05e37721-6802-41ca-9ff8-745d8983b80a"), "Project Premium Contributor Subscription");
    dictionary.Add(new Guid("9157af8d-3ff7-4acb-8ce4-fc6b6b411a49"), "Project Online Professional");
    dictionary.Add(new Guid("b734065f-a031-47f3-9171-806c7619c9ca"), "Microsoft Entra Internet Access and Microsoft Entra Private Access");
    dictionary.Add(new Guid("b3235673-0c1f-447d-af42-1772706add66"), "DYNAMICS_365_HIRING_TRIAL");
    dictionary.Add(new Guid("f259420d-faae-40ef-aa49-db70eb01b63c"), "Dynamics 365 Licensing Listing SKU");
    dictionary.Add(new Guid("3ed2a63e-4eba-4c35-b742-1f3336d109a5"), "ECAL_SERVICES");
    dictionary.Add(new Guid("0e201c69-0d4c-4eb5-9110-e7ddbf7447b7"), "Power BI Free Faculty");
    dictionary.Add(new Guid("ad416ccf-7e54-4c43-829b-4d62feb53c19"), "Microsoft Dynamics CRM Online Basic USL");
    dictionary.Add(new Guid("0161c6be-2e3d-419c-b4eb-a62f017f02ab"), "Microsoft AzureUle Storage API");
    dictionary.Add(new Guid("ba59c1b9-19a0-480e-9aa3-72d7d0a1de8e"), "Power Platform Common Data Service Database Capacity");
    dictionary.Add(new Guid("adb2f5d4-de3f-45df-bbd8-e155e15f5c5b"), "Microsoft_Teams_Audio_Conferencing_select_dial_out_(DoD)");
    // This text is also a key in the string table, but the tables stay independent. A lookup by
    // this GUID returns the text, and nothing passes that text on to the string table.
    dictionary.Add(new Guid("decd2e46-7674-4b3a-848a-484f29f2d240"), "AAD_SMB");
    dictionary.Add(new Guid("4e85c961-7026-42d3-acea-8ed6c037357e"), "INTUNE_EDU");
    dictionary.Add(new Guid("44a94f84-c492-49fc-8795-2991f889671e"), "BUSINESS VOICE FOR SUBSTRATE");
    dictionary.Add(new Guid("e2323379-e7de-445e-966b-9247c442b2a0"), "PBI_FAC_STAFF_AD_FON_ENHANCED");
    dictionary.Add(new Guid("93919d5a-ad64-444f-8f18-d961069dd2e1"), "EXCHANGE_ANALYTICS_GOV");
    dictionary.Add(new Guid("c8575e29-1d23-4cb3-9ece-03921ebc8d73"), "OFFICE_BASIC");
    dictionary.Add(new Guid("86813abe-fbeb-460b-b3c6-dbad54ed4fa6"), "CRM_ONLINE_PORTAL_GOV_PPE");
    dictionary.Add(new Guid("74127dd2-7beb-4407-a77b-68df3e0851bf"), "Microsoft_Teams_Audio_Conferencing_select_dial_out_(GCC)");
    dictionary.Add(new Guid("e1c22122-1e09-454e-aa27-937bc11ab294"), "DYN365_FINANCE_FOR_TALENT_EMPLOYEE_DEV");
    dictionary.Add(new Guid("9e5e7b9e-f656-486c-8d87-8cc4e750e06c"), "Microsoft_Teams_Audio_Conferencing_select_dial_out");
    dictionary.Add(new Guid("0b5c3eb6-2dd5-4aeb-8926-209432b482fa"), "DYN365_MODULE_BASED_SKU");
    dictionary.Add(new Guid("465202e6-9730-4e0c-86d5-568f815dc448"), "SHAREPOINT_(Syner_Co_Maint_Plan_P1)");
    dictionary.Add(new Guid("25aa7f12-0812-4484-9364-8e58fba0f648"), "ENTERPRISEPACK_USGOV_DOD");
    dictionary.Add(new Guid("f5e6314b-f28c-4e3e-8914-9b13730f8e93"), "DYN365_ENTERPRISE_P1");
    dictionary.Add(new Guid("4be95e4b-dcc6-47fc-a197-4a96a9d09320"), "AZURE_WEBSITES_PAYG");
    dictionary.Add(new Guid("d5434855-082c-4a5b-950a-8dd61bd7d5f4"), "DYN365_CORE_USER_SKU");
    dictionary.Add(new Guid("573d83d9-e6b5-46ef-bbf9-186ce961421d"), "PROJECT_PLAN_3_GOV_DEPT");
    dictionary.Add(new Guid("d9b83cf9-f0e2-4b46-8f12-1e7a3f6b4c9e"), "Microsoft_Teams_Audio_Conferencing_select_dial_out_(ITAR-DoD)");
    dictionary.Add(new Guid("137c2977-17b1-41f8-8b6e-333725060e09"), "Microsoft Employee Ambassadors");
    dictionary.Add(new Guid("99363a0a-4bd9-42cb-8b5b-265852f14c5c"), "Microsoft Dynamics CRM Online Additional Storage");
    dictionary.Add(new Guid("c84e289d-82c3-4af9-ae1e-5ec2ae5f7372"), "CRM_ONLINE_PORTAL_GOV_DEPT");
    dictionary.Add(new Guid("aa8a687e-a571-4712-8b37-fcce56875a3c"), "EXCHANGESTANDARD_GOV_PPE");
    dictionary.Add(new Guid("1662c11e-5565-4b24-854d-004f43699136"), "MYANALYTICS_P2");
    dictionary.Add(new Guid("5f37af05-f5a0-5793-0802-51b4fa834a71"), "Dyn 365 Human Resources Trial");
    dictionary.Add(new Guid("bb70d85a-2bd4-4850-ac30-7ff3baa710d3"), "Viva Goals");
    dictionary.Add(new Guid("1b05e4e0-39df-45ce-9e8c-8e72249f0a81"), "Viva Suite Storage");
    dictionary.Add(new Guid("df26d50b-bd88-44c8-948a-5fba996c4247"), "Microsoft_Stream_Trial");
    dictionary.Add(new Guid("f26d241b-0e6d-5dd3-0150-1b14d3691433"), "Dyn 365 Supply Chain Management Trial");
    dictionary.Add(new Guid("1ef34ef9-d2a0-5a4b-045d-048e75cb3b73"), "Dyn 365 Human Resources Trial >180 days");
    dictionary.Add(new Guid("acf040c6-e739-4df3-8cfe-95b31e62a3eb"), "Microsoft Power Automate per flow");
    // Counterpart of the earlier entry that uses a different dash. The two GUIDs remain distinct
    // keys even though their text reads almost the same.
    dictionary.Add(new Guid("8f503a5b-8358-4d67-9251-4bd1c07afd23"), "Microsoft 365 Phone System - Virtual User for GCC High");
    dictionary.Add(new Guid("8ff94861-7e37-43f3-8c91-3a378fcc9006"), "");
    dictionary.Add(new Guid("247861f5-08fe-4003-917c-6b5eca85fa25"), "Microsoft_Entra_ID_P2");
    dictionary.Add(new Guid("4e30e6f8-b265-4bb9-a41f-bb4845a5ff77"), "Power Apps Plan 2 Trial");
    dictionary.Add(new Guid("964f155d-5620-4cca-94c8-42a38420ca37"), "Dynamics_365_Collaboration_Room_Device");
    dictionary.Add(new Guid("353c233e-f4c5-4efd-86ca-a7f9007c9b8e"), "PROJECT_PLAN_3_GOV_CE dept");
    dictionary.Add(new Guid("f9bf04b6-bb5c-4f5f-a132-c31984fde47c"), "Microsoft Entra P1 for Faculty");
    dictionary.Add(new Guid("751b70fe-b2a4-4d6b-b991-4e24fc6b56c2"), "Dynamics 365 Human Resources");
    dictionary.Add(new Guid("2915b69d-cfa7-427c-86a6-2b4cc6951d1d"), "Containers_vCore_promision");
    dictionary.Add(new Guid("efccb6f7-5641-4e0e-bd10-b4976e1bf68e"), "Microsoft Entra P1");
    dictionary.Add(new Guid("1fc08a02-8b3e-44f0-8f00-707c7187a98f"), "Azure Batch");
    dictionary.Add(new Guid("17de1e48-c488-40b0-8e39-ade2d51b9110"), "PROJECTPROFESSIONAL_PPE");
    dictionary.Add(new Guid("f991cecc-3f91-4ddf-a43d-6c97f8b2399f"), "Data Analytics Gallery Viral");
    dictionary.Add(new Guid("67a17c8b-d9d6-402a-928b-4a393b2b3017"), "Microsoft_Entra_Core_Suite_Faculty");
    dictionary.Add(new Guid("714e0903-3eb5-498c-9fa2-a0da209e65e1"), "COPILOT LMT Test Tenant");
    dictionary.Add(new Guid("24ad73c1-df35-4fac-8ab5-ed81dcb0fe1d"), "Dynamics 365 Hybrid Connection for DevTest");
    dictionary.Add(new Guid("eec65935-eeba-4642-9458-34a3f56d69e7"), "Azure Logic Apps");
    dictionary.Add(new Guid("439fddc4-e7f6-4785-81c1-5c6ace25d129"), "Dynamics 365 Customer Service for Operations Devices");
    dictionary.Add(new Guid("da792a18-33ee-452f-898f-29b3e7848eb4"), "Azure Arc enabled servers");
    dictionary.Add(new Guid("0432a995-e7cb-47aa-ab36-bc4e5cc094cb"), "Dynamics 365 Talent - Onboard");
    dictionary.Add(new Guid("2ec5c64c-3010-4966-a565-e8c62af5cc10"), "AZURE_VMWARE_SERVICES_ON_AZURE");
    dictionary.Add(new Guid("742b96c7-41b9-4192-8be4-4961b1ab1d6b"), "DYN365_CUSTOMER_SERVICE_APPLICATION_IW");
    dictionary.Add(new Guid("286a805b-3607-488e-8e7b-e8e9b00388ce"), "Dynamics 365 Remote Assist and Dynamics 365 Guides User QC");
    dictionary.Add(new Guid("ad466554-f7d6-41df-88ce-7a7c4ba62ecf"), "COMMON AREA PHONE STANDARD - GCC");
    dictionary.Add(new Guid("34c72b66-215c-440f-86d3-37b10b2da23c"), "PROCESSMINING");
    dictionary.Add(new Guid("44a36516-bbc2-455f-a1c4-4fc6979f43fa"), "DYN365_ENTERPRISE_PLAN1");
    dictionary.Add(new Guid("3b555118-da6a-4418-894f-7df1e2096870"), "Power_BI_Premium_P1_for_GCC_(dept)");
    dictionary.Add(new Guid("c87b1c29-2cde-4c6c-9a51-80b84c93163a"), "Dynamics 365 Customer Service for Operation Device QC");
    dictionary.Add(new Guid("e2113354-9729-4cac-b230-7c1349dec94f"), "EXCHANGE_ANALYTICS_GOV_PPE");
    dictionary.Add(new Guid("71d06476-bff8-4312-81de-c2d221b79c3d"), "Microsoft Power Apps Plan 2 vTrial for Makers");
    dictionary.Add(new Guid("901f9dd5-9618-46a0-86b5-9a1d85faf166"), "CPS Essentials");
    dictionary.Add(new Guid("5acf9665-76bc-a975-d7c4-0479f4f7e52a"), "Microsoft Entra ID P1");
    dictionary.Add(new Guid("851a1e50-c677-4a96-9709-7960b6358fff"), "AAD_PREMIUM_P2");
    dictionary.Add(new Guid("7d023338-5f96-4429-aa39-cc710d96a103"), "Microsoft Intune SMB");
    dictionary.Add(new Guid("10f80e3b-f91c-41d7-8dc2-6180c415ace2"), "Viva Insights Advanced Insights");
    // This text also appears under an earlier GUID, so a lookup by either id returns the same
    // output.
    dictionary.Add(new Guid("c56e7201-e538-45b9-bee3-635d17940f22"), "Project Creation");
    dictionary.Add(new Guid("ad9b3016-58ea-4d5f-a59a-caa50b19f1c6"), "Microsoft 365 E5 Purview (No Teams)");
    dictionary.Add(new Guid("74eacc5d-51fa-4998-9748-9742d0b4e6f0"), "Microsoft_Intune_Suite");
    dictionary.Add(new Guid("a55147eb-a04e-4a2c-b85e-fd6738cf2396"), "Power Automate per user with attended RPA plan");
    dictionary.Add(new Guid("5bfe124c-bbdc-4494-8835-f1297d457d79"), "RIGHTS_MGMT_NFR_STUDENT");
    dictionary.Add(new Guid("1ff3a9b8-ec7d-496b-b016-14e58b2ad851"), "Power_Apps_Plan_2_Trial_GCC_dept");
    dictionary.Add(new Guid("157e8ed9-6fe1-41f6-a9f7-49fd4774b0e3"), "DYN365_FINANCE_CORE_SELECT");
    dictionary.Add(new Guid("0333de9a-0844-416d-9e8e-01aa8b5d1f98"), "EMS_E3_LocalCredentials");
    dictionary.Add(new Guid("966cbf93-9672-4aae-9fb7-70982d2bce9c"), "PROJECT_PROFESSIONAL_FACULTY");
    dictionary.Add(new Guid("c9618942-5853-434f-ad64-9488c2aa49eb"), "DYNCDS_RL_1");
    dictionary.Add(new Guid("5e0b1c39-92b2-4e0f-94e3-e159ddfc66d9"), "Microsoft Purview eDiscovery Premium");
    dictionary.Add(new Guid("eb7185eb-49b6-481a-91fa-faf2d07f2eaf"), "Customer Lockbox");
    dictionary.Add(new Guid("72c6a069-7421-4749-8d50-a79e9ef85dfc"), "AAD_TODO_PRO");
    dictionary.Add(new Guid("dfb8719e-a991-4e85-818a-342273008b36"), "PowerPageLoginCapacityAddOnTier1");
    dictionary.Add(new Guid("d4698af8-a9a6-46f0-a232-0d1196205759"), "Content Explorer");
    dictionary.Add(new Guid("4d41fa89-3e8b-45dc-ac9d-73cc70e57863"), "Microsoft 365 E5 without Audio Conferencing for Customer Experience");
    dictionary.Add(new Guid("d73fdce2-f819-400b-8131-32cf7318be32"), "PROJECT_P1");
    dictionary.Add(new Guid("339b7366-3721-4c30-a43a-7c992d97e90b"), "Microsoft Entra P1");
    dictionary.Add(new Guid("63041b9f-7fb5-4023-ae1e-660d0fdce01f"), "Dynamics_365_Sales_Team_Members_Viral_Trial");
    dictionary.Add(new Guid("47a96ff7-c3ab-44b8-8cbf-9dc1e97d9bd0"), "24dd02af-e7e0-4b61-a37c-8bf811ce4f2b");
    dictionary.Add(new Guid("83d1ba8f-3218-4336-9d21-9fee6e9bb58e"), "Power Apps Portal subscription");
    dictionary.Add(new Guid("0528a652-1664-48ca-b525-bbb6d118e9be"), "");
    dictionary.Add(new Guid("1c1c130f-92ab-43cd-b390-dcfae2b739e1"), "INTUNE_EDU");
    dictionary.Add(new Guid("5223e8f4-82ab-48a3-8f82-5d7744d576a1"), "");
    dictionary.Add(new Guid("730d634b-eae0-44d8-b2d6-d380090ae8cc"), "");
    dictionary.Add(new Guid("9bc1873f-4350-4820-85c5-148328356bc9"), "Dynamics_365_Hiring_Free_to_p1_Trial");
    dictionary.Add(new Guid("34efb66a-3d32-45ad-b31d-ef48f5c4ec80"), "Microsoft_365_Copilot");
    dictionary.Add(new Guid("f5ac7d6c-b2a3-4d16-97bc-b290bce36a2e"), "");
    dictionary.Add(new Guid("6be2fb9f-db6a-4d25-822d-c48a300efa70"), "");
    dictionary.Add(new Guid("fb5905c8-8af2-4ce1-9c8b-40c9239f17ae"), "");
    dictionary.Add(new Guid("b13b350f-9382-4f27-9ed7-78e0c67a0e49"), "");
    dictionary.Add(new Guid("d32c97c3-51fd-4271-9ded-c226a39c695b"), "POWER BI PRO FOR CUSTOMERHUB");
    dictionary.Add(new Guid("6ce14ec6-cf68-4637-a557-65e2646b79b2"), "");
    dictionary.Add(new Guid("bc373473-2295-4a56-9de2-5d127a79bfbb"), "");
    dictionary.Add(new Guid("c232c878-d45f-4fce-8504-1ad2bb32dab3"), "");
    dictionary.Add(new Guid("532eb97c-1651-409d-b854-ae9213b04abb"), "");
    dictionary.Add(new Guid("e2f66e35-984c-4fcb-a8ae-9e43237a163d"), "");
    dictionary.Add(new Guid("b7ba129a-df55-4397-b0c9-67232d1c30e1"), "");
    dictionary.Add(new Guid("a32caaa0-4b76-4ed5-95ac-9e9c12617fc8"), "");
    dictionary.Add(new Guid("9f640231-d72c-4991-a245-7680c51fb0d1"), "");
    dictionary.Add(new Guid("43de0ff5-c92c-492b-9116-175376d08c38"), "");
    dictionary.Add(new Guid("b7d52a20-ee79-4510-8152-e920c8a529d0"), "");
    dictionary.Add(new Guid("3e8cb79e-099e-4145-9c91-45f7a5cd786c"), "");
    dictionary.Add(new Guid("5e961acc-b170-4040-8cd1-df426c9b3e65"), "");
    dictionary.Add(new Guid("d6215236-1e1c-488e-87ac-5c621d0ed47d"), "");
    dictionary.Add(new Guid("e212cbc7-0961-4c40-9825-01117710dcb1"), "");
    dictionary.Add(new Guid("ba8eb8f9-9e03-4c11-8e9e-7d02a98dc51d"), "");
    dictionary.Add(new Guid("78802145-1c1b-4228-8e13-ff4a4b8147f2"), "");
    dictionary.Add(new Guid("7c00fc3d-d6b6-4375-9f4e-e79791e748e6"), "");
    dictionary.Add(new Guid("80873036-3b58-432d-8a6a-51096f541aed"), "");
    dictionary.Add(new Guid("3b8da80c-6cee-456f-80a5-7d4a70723ba7"), "");
    dictionary.Add(new Guid("d6dd7fd4-35bf-40ef-8c48-217100500946"), "");
    dictionary.Add(new Guid("c1c7bed2-e801-463a-9558-40ce7cc50acb"), "");
    dictionary.Add(new Guid("b4485cb2-8693-4f51-adf0-1cbad3ac470d"), "");
    dictionary.Add(new Guid("c7bb77eb-1ea7-41fe-a99d-7eb74ec737ef"), "");
    dictionary.Add(new Guid("b5d555bf-df69-4975-a18a-662c57bc4cdc"), "");
    dictionary.Add(new Guid("67d05e41-9b70-4705-a7c0-f081fe74a9ec"), "");
    dictionary.Add(new Guid("4c6e99d8-52c4-491e-b112-8d4939529ec7"), "");
    dictionary.Add(new Guid("1dd7df15-1fd3-4d5b-9420-cfc8bb8a80e8"), "");
    dictionary.Add(new Guid("ffff418c-4e0a-4fe5-9cf6-191f2a611360"), "");
    dictionary.Add(new Guid("a7838c1e-4057-47d9-9772-811cfe1e9445"), "");
    dictionary.Add(new Guid("eb97f7ca-987e-454e-b734-fa2fc82569f1"), "");
    // Repeats the text of a GUID entry in the initializer above. Identical text under two GUIDs is
    // allowed, and each GUID resolves to it on its own.
    dictionary.Add(new Guid("b2aa9856-fc46-4455-9c9a-75b8b4a7510e"), "WINDOWS STORE FOR BUSINESS");
    dictionary.Add(new Guid("7bb34c67-8f9a-42eb-8be9-87a31c6691fb"), "");
    dictionary.Add(new Guid("0ae4737e-81f5-48e6-8faf-918439be9750"), "");
    dictionary.Add(new Guid("fa8bbe59-46a3-4d01-baf1-d2f4bbe97044"), "");
    dictionary.Add(new Guid("c467fa3e-e470-4e79-abaa-78214d330ec5"), "");
    dictionary.Add(new Guid("2fb5c93c-5465-43d9-9796-74ff173e6256"), "");
    dictionary.Add(new Guid("19f2fb18-6d0b-444b-8dd9-1c2f218aeea0"), "");
    dictionary.Add(new Guid("ade10a9d-5a02-4c1b-a9d1-24363af9d43d"), "");
    dictionary.Add(new Guid("00292c9b-625b-406d-a5e6-5224da423e7d"), "");
    // This text, and the entries that repeat it below, each need their own GUID key. The order of
    // these Add calls does not affect lookups; it only decides which call would fail first if a
    // key were repeated.
    dictionary.Add(new Guid("cd60dc2a-e46e-44eb-8760-3c8efc043125"), "Microsoft_Teams_Enterprise_New");
    // Several consecutive GUIDs here resolve to the same text, so a caller that receives this text
    // cannot tell which id produced it.
    dictionary.Add(new Guid("892c77a0-d9b5-40f8-b274-e83507656f3a"), "Microsoft_Teams_Audio_Conferencing_select_dial_out");
    dictionary.Add(new Guid("7347c536-f1c3-4a5a-be32-2268d129d547"), "Microsoft_Teams_Audio_Conferencing_select_dial_out");
    dictionary.Add(new Guid("f50f5f61-9f49-4c07-ba8e-b3314adeb55b"), "Microsoft_Teams_Enterprise_New");
    dictionary.Add(new Guid("3c4c2470-a28b-484e-9f2d-662b8df5f105"), "Microsoft_Teams_Enterprise_New");
    // Assigns the GUID table to its readonly field only after every Add has succeeded. If
    // construction throws, the field is never assigned, and the failed type initialization blocks
    // all later access.
    skuNamesById = dictionary;
    // The string table is assigned last. After this line no shown code modifies either table,
    // which lets concurrent callers read both without locking, since Dictionary supports many
    // readers at once as long as no writer is active.
    skuNamesByName = namesByCode;
  }
}

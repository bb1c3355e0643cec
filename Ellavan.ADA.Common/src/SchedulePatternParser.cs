/*
 * Checks a hex schedule pattern against five supported key names, turns it into per-weekday range
 * text through a shared PatternBuilder, and caches results per key. TryBuildPattern validates the
 * key and the text, stores the inputs on the parser and calls BuildPattern. BuildPattern
 * configures the builder for one of three variants and then either reads the cache or runs
 * ComputeOutput. ComputeOutput swaps character pairs, slices and masks each day, fills 24 hour
 * slots and encodes runs of equal values into labelled on and off ranges. The builder is one
 * static instance whose fields each configure call rewrites, so configuring and computing must
 * stay paired.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

internal sealed partial class SchedulePatternParser
{
    /// <summary>
    /// Inputs of the current call, stored only after TryBuildPattern's checks pass. The configure
    /// methods read them from here rather than from parameters, and ConfigureAlternate and
    /// ConfigureMapped may shorten patternText in place. BuildPattern must therefore run after
    /// these are assigned, within the same call.
    /// </summary>
    private string primaryName;
    private string secondaryName;
    private string patternText;
    private string reservedText;
    /// <summary>
    /// Set to true only by the catch block in TryBuildPattern. Validation failures return false
    /// without touching it, so a value left by an earlier exception stays until a later call passes
    /// validation and ResetState clears it.
    /// </summary>
    private bool hasError;
    private string errorMessage;
    /// <summary>
    /// Receives exception.ToString(), which carries the exception type and stack trace, while
    /// errorMessage keeps only the exception's Message.
    /// </summary>
    private string errorDetails;
    /// <summary>
    /// When true, TryBuildPattern records a caught exception and then rethrows it; when false it
    /// records it and returns false. ResetState leaves this flag alone, so the setting lasts across
    /// calls.
    /// </summary>
    private bool throwOnError;
    /// <summary>
    /// Replaced by the mode argument of each call that passes validation. The configure methods
    /// then copy it into the builder, and it is folded into the cache entry key, so two calls that
    /// differ only in mode do not share a cached result.
    /// </summary>
    private ResultMode resultMode;
    /// <summary>
    /// Lower-cased names filled once by AddSupportedKeys. IsSupported lower-cases its argument
    /// before Contains, so the check ignores letter case.
    /// </summary>
    private List<string> supportedKeys;
    /// <summary>
    /// Fetched lazily from PatternBuilder.GetInstance, which returns one static object. Every
    /// parser that has built a pattern therefore points at the same builder, and each BuildPattern
    /// call overwrites whatever configuration a previous call left there.
    /// </summary>
    private PatternBuilder builder;
    private string emptyPatternMessage;
    private string pairNotSupportedMessage;
    private string nameNotSupportedMessage;
    private string noNameMessage;
    private string invalidPatternMessage;
    private string invalidCharMessage;
    /// <summary>
    /// Cache limits read by AddToCache: at most maxKeys outer keys and maxEntriesPerKey results
    /// under each key. Initialize sets them to 10 entries and 5 keys. Once a limit is reached, new
    /// results are still returned but are no longer stored.
    /// </summary>
    private int maxEntriesPerKey;
    private int maxKeys;
    /// <summary>
    /// Two-level cache: the lower-cased combined key leads to the lower-cased pattern-plus-mode
    /// entry, which holds the built output. It stays null until AddToCache first needs it, and
    /// ClearCache sets it back to null rather than emptying it.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> cache;

    /// <summary>
    /// Runs Initialize, which loads the message templates and the supported key list and sets the
    /// cache limits; no pattern work happens until TryBuildPattern.
    /// </summary>
    public SchedulePatternParser()
    {
        this.Initialize();
    }

    /// <summary>
    /// Reports the mode stored by whichever came later: the last call that passed validation, or
    /// SetResultMode.
    /// </summary>
    public ResultMode GetResultMode() { return this.resultMode; }
    /// <summary>
    /// The stored mode has no effect on its own, because TryBuildPattern overwrites it with its
    /// mode argument before BuildPattern reads it.
    /// </summary>
    public void SetResultMode(ResultMode a) { this.resultMode = a; }
    /// <summary>
    /// True only after an exception was caught; see hasError for when it is cleared.
    /// </summary>
    public bool HasError() { return this.hasError; }
    /// <summary>
    /// Holds one of three things: a validation message, an exception message, or an empty string
    /// after ResetState.
    /// </summary>
    public string GetErrorMessage() { return this.errorMessage; }

    public bool GetThrowOnError() { return this.throwOnError; }
    public void SetThrowOnError(bool a) { this.throwOnError = a; }

    /// <summary>
    /// Sets every field to its starting value. The message templates are format strings: the pair
    /// template takes two arguments, the name template one, and the invalid-character template
    /// takes the character and its position.
    /// </summary>
    private void Initialize()
    {
        this.emptyPatternMessage = ResourceStrings.GetString(-1403071431);
        this.pairNotSupportedMessage = ResourceStrings.GetString(-1403071023);
        this.nameNotSupportedMessage = ResourceStrings.GetString(-1403071080);
        this.invalidPatternMessage = ResourceStrings.GetString(-1403071161);
        this.invalidCharMessage = ResourceStrings.GetString(-1403071118);
        this.noNameMessage = ResourceStrings.GetString(-1403071197);
        this.primaryName = string.Empty;
        this.secondaryName = string.Empty;
        this.patternText = string.Empty;
        this.reservedText = string.Empty;
        this.errorMessage = string.Empty;
        this.hasError = false;
        this.throwOnError = false;
        this.errorDetails = string.Empty;
        // The list is created and filled here once and ResetState does not touch it, so the
        // supported names are fixed for the life of the parser.
        this.supportedKeys = new List<string>();
        this.AddSupportedKeys(this.supportedKeys);
        // Null marks an empty cache; AddToCache allocates the outer dictionary on first use.
        this.cache = null;
        this.maxEntriesPerKey = 10;
        this.maxKeys = 5;
    }

    /// <summary>
    /// Clears only the per-call fields. throwOnError, resultMode, the templates, supportedKeys, the
    /// cache and the shared builder all keep their values, so cached outputs from earlier calls
    /// remain usable.
    /// </summary>
    private void ResetState()
    {
        this.primaryName = string.Empty;
        this.secondaryName = string.Empty;
        this.patternText = string.Empty;
        this.reservedText = string.Empty;
        this.errorMessage = string.Empty;
        this.hasError = false;
        this.errorDetails = string.Empty;
    }

    /// <summary>
    /// Adds the five key names, lower-cased. ConfigureBuilder and GetBitLayouts compare against the
    /// same five resource strings, so a name added here without matching branches there would pass
    /// IsSupported yet leave the builder with no configuration for it.
    /// </summary>
    private void AddSupportedKeys(List<string> keys)
    {
        keys.Add(ResourceStrings.GetString(-1403070753).ToLower());
        keys.Add(ResourceStrings.GetString(-1403070743).ToLower());
        keys.Add(ResourceStrings.GetString(-1403070840).ToLower());
        keys.Add(ResourceStrings.GetString(-1403070832).ToLower());
        keys.Add(ResourceStrings.GetString(-1403070798).ToLower());
    }

    /// <summary>
    /// Runs three checks in order: the combined key, an empty pattern, then non-hex characters. It
    /// returns false at the first failure. Only when all three pass does it clear per-call state,
    /// store the inputs and build the result. result is written on success and on the non-hex
    /// failure; on the other failures it keeps whatever the caller passed in. Any exception from
    /// the build is caught below.
    /// </summary>
    public bool TryBuildPattern(string primary, string secondary, string pattern, ref string result, ResultMode mode)
    {
        try
        {
            // CombineKey joins the two names, so the joined text as a whole must match a supported
            // name, ignoring case.
            if (!this.IsSupported(this.CombineKey(primary, secondary)))
            {
                // Chooses the message template by which names are non-empty. Both gives the pair
                // template with primary and secondary, one gives the name template with that name,
                // and neither gives noNameMessage.
                if (!string.IsNullOrEmpty(primary) && !string.IsNullOrEmpty(secondary))
                {
                    this.errorMessage = string.Format(this.pairNotSupportedMessage, primary, secondary);
                }
                else if (!string.IsNullOrEmpty(primary))
                {
                    this.errorMessage = string.Format(this.nameNotSupportedMessage, primary);
                }
                else if (!string.IsNullOrEmpty(secondary))
                {
                    this.errorMessage = string.Format(this.nameNotSupportedMessage, secondary);
                }
                else
                {
                    this.errorMessage = this.noNameMessage;
                }

                this.errorMessage = string.Empty;
                return false;
            }
            // Checked after the key, so a call with an unsupported key and an empty pattern
            // reports the key. Null counts as empty here, which keeps IsHexString from enumerating
            // a null string.
            if (string.IsNullOrEmpty(pattern))
            {
                this.errorMessage = this.emptyPatternMessage;
                return false;
            }
            // Defaults for the out values; IsHexString replaces them only when it finds a non-hex
            // character.
            char invalidChar = ' ';
            int position = 0;
            // The whole text is checked before any variant strips a prefix, so the leading 40
            // characters later removed by ConfigureAlternate and ConfigureMapped must be hex
            // digits too. For "0F3G" the check stops at 'G' with position 3.
            if (!this.IsHexString(pattern, ref invalidChar, ref position))
            {
                // The message joins three parts: the generic invalid-pattern text, a resource
                // string, and the invalid-character template filled with the character and its
                // zero-based index.
                this.errorMessage = (this.invalidPatternMessage + ResourceStrings.GetString(-1403017152)) +
                    string.Format(this.invalidCharMessage, invalidChar, position);
                // On this failure the caller gets the unchanged input back in result.
                result = pattern;
                return false;
            }
            // ResetState empties the name and pattern fields, so it must run before they are
            // assigned here, not after.
            this.ResetState();
            this.primaryName = primary;
            this.secondaryName = secondary;
            this.patternText = pattern;
            // Stored before BuildPattern because the configure methods copy it into the builder
            // and the cache entry key includes it.
            this.resultMode = mode;
            // Exceptions from configuring, slicing, parsing or encoding land in the catch below,
            // which turns them into a false return unless throwOnError is set.
            result = this.BuildPattern(primary, secondary, pattern);
            return true;
        }
        catch (Exception exception)
        {
            // Records the failure in three fields; errorDetails keeps the full exception text for
            // diagnostics.
            this.hasError = true;
            this.errorMessage = exception.Message;
            this.errorDetails = exception.ToString();
            if (this.throwOnError)
            {
                // A bare throw rethrows the caught exception with its stack trace intact, after
                // the error fields have already been set.
                throw;
            }
            return false;
        }
    }

    /// <summary>
    /// The first two arguments only form the combined key, and the third only forms the cache
    /// entry. The builder reads this.patternText instead, which TryBuildPattern set to the same
    /// text. The builder is configured on every call, hit or miss, and ComputeOutput runs only on a
    /// miss.
    /// </summary>
    private string BuildPattern(string configuredNetworkName, string daysOfWeekTAG, string hoursAndDaysOfWeek)
    {
        // The instance is fetched once per parser, but it is the same static object for all
        // parsers.
        if (this.builder == null)
        {
            this.builder = PatternBuilder.GetInstance();
        }

        string output = string.Empty;
        // Runs before the cache lookup, so even a cache hit resets and reconfigures the shared
        // builder. For the alternate and mapped variants, this is also where this.patternText may
        // lose its first 40 characters. The cache entry below still uses the unshortened argument.
        this.ConfigureBuilder(this.CombineKey(configuredNetworkName, daysOfWeekTAG), this.builder);

        // The cache key pairs the combined schedule key with the raw pattern text and the result
        // mode, both lower-cased. Patterns that differ only in hex letter case share one entry.
        string cacheEntry = hoursAndDaysOfWeek + "|" + this.resultMode.ToString();
        // A miss computes the output and stores it; a hit skips ComputeOutput entirely. Lookup,
        // store and read all lower-case both keys, so they agree on the same entries.
        if (!this.IsCached(this.CombineKey(configuredNetworkName, daysOfWeekTAG), cacheEntry))
        {
            output = this.builder.ComputeOutput();

            // The store can be refused when the cache is full or the entry already exists. The
            // computed output is returned either way, so a refusal only costs a recomputation on
            // the next identical call.
            this.AddToCache(this.CombineKey(configuredNetworkName, daysOfWeekTAG), cacheEntry, output);
            return output;
        }

        // Reached only after IsCached found the entry, so an empty string here is a cached empty
        // output.
        return this.GetFromCache(this.CombineKey(configuredNetworkName, daysOfWeekTAG), cacheEntry);
    }

    /// <summary>
    /// Returns true when the outer key holds a non-null inner dictionary that contains the entry. A
    /// null cache, an absent key, a null inner dictionary or any exception all give false; a null
    /// argument reaching ToLower is one such exception.
    /// </summary>
    private bool IsCached(string a, string b)
    {
        bool found;
        try
        {
            if (this.cache != null)
            {
                if (this.cache.ContainsKey(a.ToLower()))
                {
                    Dictionary<string, string> dictionary = this.cache[a.ToLower()];
                    if (dictionary == null)
                    {
                        return false;
                    }
                    if (dictionary.ContainsKey(b.ToLower()))
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
        catch (Exception)
        {
            found = false;
        }

        return found;
    }

    /// <summary>
    /// Stores d under b inside key a and reports whether it did. A sixth outer key is refused once
    /// five exist, and an eleventh entry is refused once a key holds ten. An existing entry is
    /// never overwritten, so the first output stored for a pattern and mode is what later reads
    /// return until it is removed. Exceptions give false.
    /// </summary>
    private bool AddToCache(string a, string b, string d)
    {
        bool added;
        try
        {
            if (this.cache == null)
            {
                this.cache = new Dictionary<string, Dictionary<string, string>>();
            }

            // An existing key whose inner dictionary is null gets a fresh one holding just this
            // entry, without checking the entry limit.
            if (this.cache.ContainsKey(a.ToLower()))
            {
                if (this.cache[a.ToLower()] == null)
                {
                    this.cache[a.ToLower()] = new Dictionary<string, string>();
                    this.cache[a.ToLower()].Add(b.ToLower(), d);
                    return true;
                }

                if (this.cache[a.ToLower()].Count < this.maxEntriesPerKey)
                {
                    if (!this.cache[a.ToLower()].ContainsKey(b.ToLower()))
                    {
                        this.cache[a.ToLower()].Add(b.ToLower(), d);
                        return true;
                    }
                    return false;
                }
                return false;
            }
            // A new outer key counts against maxKeys and starts its inner dictionary with this
            // entry.
            if (this.cache.Count < this.maxKeys)
            {
                this.cache.Add(a.ToLower(), new Dictionary<string, string>());
                this.cache[a.ToLower()].Add(b.ToLower(), d);
                return true;
            }
            return false;
        }
        catch (Exception)
        {
            added = false;
        }

        return added;
    }

    /// <summary>
    /// Returns the stored output. It returns an empty string when the cache, key, inner dictionary
    /// or entry is absent, or when an exception occurs. Callers cannot tell a miss from a stored
    /// empty string except through IsCached.
    /// </summary>
    private string GetFromCache(string a, string b)
    {
        string cachedOutput;
        try
        {
            if (this.cache != null)
            {
                if (this.cache.ContainsKey(a.ToLower()))
                {
                    Dictionary<string, string> dictionary = this.cache[a.ToLower()];
                    if (dictionary == null)
                    {
                        return string.Empty;
                    }
                    if (dictionary.ContainsKey(b.ToLower()))
                    {
                        return dictionary[b.ToLower()];
                    }
                    return string.Empty;
                }
                return string.Empty;
            }
            return string.Empty;
        }
        catch (Exception)
        {
            cachedOutput = string.Empty;
        }

        return cachedOutput;
    }

    /// <summary>
    /// Drops a whole outer key with all its entries. It returns true when there was nothing to
    /// remove, so false means only that Dictionary.Remove failed or an exception was caught.
    /// </summary>
    private bool RemoveFromCache(string a)
    {
        bool removed;
        try
        {
            if (this.cache != null)
            {
                if (this.cache.ContainsKey(a.ToLower()))
                {
                    if (this.cache.Remove(a.ToLower()))
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
            return true;
        }
        catch (Exception)
        {
            removed = false;
        }

        return removed;
    }

    /// <summary>
    /// Drops one entry under a key, reading the result the same way: an absent cache, key, inner
    /// dictionary or entry all count as success.
    /// </summary>
    private bool RemoveFromCache(string a, string b)
    {
        bool removed;
        try
        {
            if (this.cache != null)
            {
                if (this.cache.ContainsKey(a.ToLower()))
                {
                    Dictionary<string, string> dictionary = this.cache[a.ToLower()];
                    if (dictionary == null)
                    {
                        return true;
                    }
                    if (dictionary.ContainsKey(b.ToLower()))
                    {
                        if (dictionary.Remove(b.ToLower()))
                        {
                            return true;
                        }
                        return false;
                    }
                    return true;
                }
                return true;
            }
            return true;
        }
        catch (Exception)
        {
            removed = false;
        }

        return removed;
    }

    /// <summary>
    /// Setting the field to null discards every key at once; the next AddToCache allocates a new
    /// dictionary.
    /// </summary>
    private void ClearCache()
    {
        this.cache = null;
    }

    /// <summary>
    /// Picks a configuration by comparing the combined key with the five supported names, ignoring
    /// case. The first two names get the standard setup, the third the alternate setup, and the
    /// last two the mapped setup. A key matching none of them leaves the builder as the previous
    /// call configured it.
    /// </summary>
    private void ConfigureBuilder(string networkName, PatternBuilder sttPosition)
    {
        if (string.Compare(networkName, ResourceStrings.GetString(-1403070753), true) == 0)
        {
            this.ConfigureStandard(sttPosition);
            return;
        }
        if (string.Compare(networkName, ResourceStrings.GetString(-1403070743), true) == 0)
        {
            this.ConfigureStandard(sttPosition);
            return;
        }
        if (string.Compare(networkName, ResourceStrings.GetString(-1403070840), true) == 0)
        {
            this.ConfigureAlternate(sttPosition);
            return;
        }
        if (string.Compare(networkName, ResourceStrings.GetString(-1403070832), true) == 0)
        {
            this.ConfigureMapped(sttPosition);
            return;
        }
        else if (string.Compare(networkName, ResourceStrings.GetString(-1403070798), true) == 0)
        {
            this.ConfigureMapped(sttPosition);
            return;
        }
    }

    /// <summary>
    /// Reset comes first because it restores every default and creates fresh dayPatterns and
    /// dayOutputs dictionaries; BuildDayPatterns adds to dayPatterns and would refuse duplicates.
    /// ApplyLength must follow Reset because it reads slotsPerDay, which Reset sets to 24.
    /// </summary>
    private void ConfigureStandard(PatternBuilder sttPosition)
    {
        sttPosition.Reset();

        // The standard variant measures the text without removing any prefix, so the full
        // validated length drives the short-pattern decision.
        this.ApplyLength(this.patternText, sttPosition);
        sttPosition.SetOffResult(ResourceStrings.GetString(-1403070894));
        sttPosition.SetOnResult(ResourceStrings.GetString(-1403070878));
        sttPosition.SetOnPrefix(ResourceStrings.GetString(-1403069625));
        sttPosition.SetOffPrefix(ResourceStrings.GetString(-1403069615));

        // Setting normalized makes ComputeOutput swap each pair of characters before slicing.
        // DiaDaSemana selects the 24 hour slots over the 96 extended ones.
        sttPosition.SetResultMode(this.resultMode);
        sttPosition.SetNormalized(true);
        sttPosition.SetScheduleKind(PatternBuilder.ScheduleKind.DiaDaSemana);
        sttPosition.SetPatternText(this.patternText);
        // A non-empty hex input sets the mask used by ExtractDayPattern and also turns on
        // hasHexInput. With alternate symbols off, encoding goes through EncodeHoursStandard.
        // Because keyMap is empty after Reset and usesKeyMap stays false, it takes that method's
        // plain branch.
        sttPosition.SetHexInput(ResourceStrings.GetString(-1403070861));
        sttPosition.SetUseAlternateSymbols(false);
        // The layouts are looked up from the stored names rather than the BuildPattern arguments;
        // both hold the same text during one call.
        sttPosition.SetBitLayouts(this.GetBitLayouts(this.CombineKey(this.primaryName, this.secondaryName)));
        // The same 24 strings as GetHourKeys, in another order. FillSlots writes character i of a
        // day into slotKeys[i], while EncodeDay reads values back in GetHourKeys order. In this
        // variant, then, the hour a character ends up under differs from its position in the day
        // text. The alternate and mapped lists match GetHourKeys order.
        sttPosition.SetSlotKeys(new string[]
        {
            ResourceStrings.GetString(-1403069689),
            ResourceStrings.GetString(-1403069584),
            ResourceStrings.GetString(-1403069572),
            ResourceStrings.GetString(-1403071249),
            ResourceStrings.GetString(-1403071272),
            ResourceStrings.GetString(-1403071291),
            ResourceStrings.GetString(-1403071282),
            ResourceStrings.GetString(-1403069637),
            ResourceStrings.GetString(-1403069660),
            ResourceStrings.GetString(-1403069679),
            ResourceStrings.GetString(-1403069670),
            ResourceStrings.GetString(-1403071310),
            ResourceStrings.GetString(-1403071297),
            ResourceStrings.GetString(-1403071320),
            ResourceStrings.GetString(-1403071339),
            ResourceStrings.GetString(-1403071330),
            ResourceStrings.GetString(-1403071349),
            ResourceStrings.GetString(-1403071241),
            ResourceStrings.GetString(-1403071261),
            ResourceStrings.GetString(-1403071366),
            ResourceStrings.GetString(-1403071386),
            ResourceStrings.GetString(-1403071405),
            ResourceStrings.GetString(-1403071396),
            ResourceStrings.GetString(-1403071415)
        });
    }

    /// <summary>
    /// When the upper-cased text starts with either of two resource prefixes, the first 40
    /// characters are removed, at most once. The shortened text is what ApplyLength measures and
    /// what the builder slices. String.Remove throws if the text has fewer than 40 characters, and
    /// TryBuildPattern's catch then handles it.
    /// </summary>
    private void ConfigureAlternate(PatternBuilder sttPosition)
    {
        if (this.patternText.ToUpper().StartsWith(ResourceStrings.GetString(-1403070974)))
        {
            this.patternText = this.patternText.Remove(0, 40);
        }
        else if (this.patternText.ToUpper().StartsWith(ResourceStrings.GetString(-1403070923)))
        {
            this.patternText = this.patternText.Remove(0, 40);
        }

        // Reset must precede every setter below, because it restores all builder fields to their
        // defaults.
        sttPosition.Reset();

        this.ApplyLength(this.patternText, sttPosition);

        sttPosition.SetOffResult(ResourceStrings.GetString(-1403070894));
        sttPosition.SetOnResult(ResourceStrings.GetString(-1403070878));
        sttPosition.SetOnPrefix(ResourceStrings.GetString(-1403069625));
        sttPosition.SetOffPrefix(ResourceStrings.GetString(-1403069615));

        sttPosition.SetResultMode(this.resultMode);
        sttPosition.SetNormalized(true);
        sttPosition.SetScheduleKind(PatternBuilder.ScheduleKind.DiaDaSemana);
        sttPosition.SetPatternText(this.patternText);
        // Alternate symbols change three later steps. ExtractDayPattern turns each 4-bit group of
        // a long pattern into one of two symbols. ComputeOutput checks an all-same week against a
        // different resource string. EncodeHours handles runs itself instead of passing them to
        // EncodeHoursStandard.
        sttPosition.SetUseAlternateSymbols(true);
        // This mask string is shared with the mapped variant and differs from the standard one.
        sttPosition.SetHexInput(ResourceStrings.GetString(-1403070492));
        sttPosition.SetBitLayouts(this.GetBitLayouts(this.CombineKey(this.primaryName, this.secondaryName)));
        // The order matches GetHourKeys, so character i of a day lands in the slot that EncodeDay
        // reads i-th.
        sttPosition.SetSlotKeys(new string[]
        {
            ResourceStrings.GetString(-1403069572),
            ResourceStrings.GetString(-1403069584),
            ResourceStrings.GetString(-1403069689),
            ResourceStrings.GetString(-1403069670),
            ResourceStrings.GetString(-1403069679),
            ResourceStrings.GetString(-1403069660),
            ResourceStrings.GetString(-1403069637),
            ResourceStrings.GetString(-1403071282),
            ResourceStrings.GetString(-1403071291),
            ResourceStrings.GetString(-1403071272),
            ResourceStrings.GetString(-1403071249),
            ResourceStrings.GetString(-1403071261),
            ResourceStrings.GetString(-1403071241),
            ResourceStrings.GetString(-1403071349),
            ResourceStrings.GetString(-1403071330),
            ResourceStrings.GetString(-1403071339),
            ResourceStrings.GetString(-1403071320),
            ResourceStrings.GetString(-1403071297),
            ResourceStrings.GetString(-1403071310),
            ResourceStrings.GetString(-1403071415),
            ResourceStrings.GetString(-1403071396),
            ResourceStrings.GetString(-1403071405),
            ResourceStrings.GetString(-1403071386),
            ResourceStrings.GetString(-1403071366)
        });
    }

    /// <summary>
    /// Shares prefix stripping and the mask with the alternate variant but keeps alternate symbols
    /// off. Encoding therefore reaches EncodeHoursStandard, where usesKeyMap selects the key-map
    /// branch. The on and off results come from different resource strings than in the other two
    /// variants.
    /// </summary>
    private void ConfigureMapped(PatternBuilder sttPosition)
    {
        if (this.patternText.ToUpper().StartsWith(ResourceStrings.GetString(-1403070974)))
        {
            this.patternText = this.patternText.Remove(0, 40);
        }
        else if (this.patternText.ToUpper().StartsWith(ResourceStrings.GetString(-1403070923)))
        {
            this.patternText = this.patternText.Remove(0, 40);
        }

        sttPosition.Reset();

        this.ApplyLength(this.patternText, sttPosition);
        sttPosition.SetOffResult(ResourceStrings.GetString(-1403070545));
        sttPosition.SetOnResult(ResourceStrings.GetString(-1403070531));
        // Prefixes are emptied because the key-map branch of EncodeHoursStandard labels each group
        // with its mapped value rather than onPrefix or offPrefix.
        sttPosition.SetOnPrefix(string.Empty);
        sttPosition.SetOffPrefix(string.Empty);

        sttPosition.SetResultMode(this.resultMode);
        sttPosition.SetNormalized(true);
        // Four entries map a character to the label written before its ranges. EncodeHoursStandard
        // uses each key's first character and compares after upper-casing. Dictionary.Add throws
        // if two keys are equal. Two of these keys are also the strings ComputeOutput tests when
        // every day holds one repeated character.
        sttPosition.SetUsesKeyMap(true);
        sttPosition.SetKeyMap(new Dictionary<string, string>());
        sttPosition.GetKeyMap().Add(ResourceStrings.GetString(-1403012102), ResourceStrings.GetString(-1403061568));
        sttPosition.GetKeyMap().Add(ResourceStrings.GetString(-1403026748), ResourceStrings.GetString(-1403070630));
        sttPosition.GetKeyMap().Add(ResourceStrings.GetString(-1403053482), ResourceStrings.GetString(-1403070618));
        sttPosition.GetKeyMap().Add(ResourceStrings.GetString(-1403071474), ResourceStrings.GetString(-1403070605));
        sttPosition.SetScheduleKind(PatternBuilder.ScheduleKind.DiaDaSemana);
        sttPosition.SetPatternText(this.patternText);
        sttPosition.SetHexInput(ResourceStrings.GetString(-1403070492));
        sttPosition.SetBitLayouts(this.GetBitLayouts(this.CombineKey(this.primaryName, this.secondaryName)));
        sttPosition.SetSlotKeys(new string[]
        {
            ResourceStrings.GetString(-1403069572),
            ResourceStrings.GetString(-1403069584),
            ResourceStrings.GetString(-1403069689),
            ResourceStrings.GetString(-1403069670),
            ResourceStrings.GetString(-1403069679),
            ResourceStrings.GetString(-1403069660),
            ResourceStrings.GetString(-1403069637),
            ResourceStrings.GetString(-1403071282),
            ResourceStrings.GetString(-1403071291),
            ResourceStrings.GetString(-1403071272),
            ResourceStrings.GetString(-1403071249),
            ResourceStrings.GetString(-1403071261),
            ResourceStrings.GetString(-1403071241),
            ResourceStrings.GetString(-1403071349),
            ResourceStrings.GetString(-1403071330),
            ResourceStrings.GetString(-1403071339),
            ResourceStrings.GetString(-1403071320),
            ResourceStrings.GetString(-1403071297),
            ResourceStrings.GetString(-1403071310),
            ResourceStrings.GetString(-1403071415),
            ResourceStrings.GetString(-1403071396),
            ResourceStrings.GetString(-1403071405),
            ResourceStrings.GetString(-1403071386),
            ResourceStrings.GetString(-1403071366)
        });
    }

    /// <summary>
    /// Written from GetBitLayouts (the layouts are not in the tree): rows of {offset, length} into
    /// the pattern text per day. A week of 168 hour bits is 42 hex digits, six for each day,
    /// Sunday first. The alternate and mapped kinds take the same layout; they differ in what
    /// ConfigureAlternate and ConfigureMapped set (slot order, hex mask, symbols).
    /// </summary>
    private Dictionary<PatternBuilder.Weekday, int[,]> GetStandardLayouts()
    {
        var layouts = new Dictionary<PatternBuilder.Weekday, int[,]>();
        for (int day = 0; day < 7; day++)
        {
            // Casting the loop index relies on Weekday numbering Sunday as 0 through Saturday as
            // 6. Wednesday, value 3, gets the row {18, 6}, meaning characters 18 to 23. Each call
            // builds a new dictionary, so callers may keep or change it.
            layouts.Add((PatternBuilder.Weekday)day, new int[,] { { day * 6, 6 } });
        }
        return layouts;
    }

    /// <summary>
    /// Returns a new dictionary equal to the standard layouts.
    /// </summary>
    private Dictionary<PatternBuilder.Weekday, int[,]> GetAlternateLayouts()
    {
        return this.GetStandardLayouts();
    }

    /// <summary>
    /// Returns a new dictionary equal to the standard layouts.
    /// </summary>
    private Dictionary<PatternBuilder.Weekday, int[,]> GetMappedLayouts()
    {
        return this.GetStandardLayouts();
    }

    /// <summary>
    /// Uses the same five names and the same case-insensitive comparison as ConfigureBuilder, and
    /// returns null for any other key. A null layout set on the builder makes BuildDayPatterns
    /// throw when it enumerates it; TryBuildPattern's support check screens keys before they get
    /// this far.
    /// </summary>
    private Dictionary<PatternBuilder.Weekday, int[,]> GetBitLayouts(string a)
    {
        if (string.Compare(a, ResourceStrings.GetString(-1403070753), true) == 0)
        {
            return this.GetStandardLayouts();
        }
        else if (string.Compare(a, ResourceStrings.GetString(-1403070743), true) == 0)
        {
            return this.GetStandardLayouts();
        }
        else if (string.Compare(a, ResourceStrings.GetString(-1403070840), true) == 0)
        {
            return this.GetAlternateLayouts();
        }
        else if (string.Compare(a, ResourceStrings.GetString(-1403070832), true) == 0)
        {
            return this.GetMappedLayouts();
        }
        else if (string.Compare(a, ResourceStrings.GetString(-1403070798), true) == 0)
        {
            return this.GetMappedLayouts();
        }
        return null;
    }

    /// <summary>
    /// Accepts only 0-9, a-f and A-F. At the first other character it stores that character in b,
    /// and its zero-based index in d, since count equals the number of characters already accepted.
    /// An empty string returns true, though TryBuildPattern rejects empty text before calling this.
    /// </summary>
    private bool IsHexString(string a, ref char b, ref int d)
    {
        int count = 0;
        foreach (char c in a)
        {
            if ((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'))
            {
                count++;
            }
            else
            {
                d = count;
                b = c;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// When both names are non-empty, joins them with a resource separator string. Otherwise it
    /// returns whichever name is non-empty, or an empty string when neither is. Only the outer
    /// whitespace of the result is trimmed: " A" and "B " give A, the separator and B with no
    /// leading or trailing blank. Blanks next to the separator stay.
    /// </summary>
    private string CombineKey(string a, string b)
    {
        string hostname = string.Empty;
        if (!string.IsNullOrEmpty(a))
        {
            hostname = a;
        }

        if (!string.IsNullOrEmpty(b))
        {
            if (!string.IsNullOrEmpty(hostname))
            {
                hostname = hostname + ResourceStrings.GetString(-1403015943);
                hostname += b;
            }
            else
            {
                hostname = b;
            }
        }

        if (!string.IsNullOrEmpty(hostname)) { return hostname.Trim(); }
        return hostname;
    }

    /// <summary>
    /// Null or empty keys are unsupported. Otherwise the lower-cased key must appear in
    /// supportedKeys, which AddSupportedKeys filled with lower-cased names.
    /// </summary>
    private bool IsSupported(string a)
    {
        if (string.IsNullOrEmpty(a))
        {
            return false;
        }

        return this.supportedKeys.Contains(a.ToLower());
    }

    /// <summary>
    /// Derives the length-related builder fields from the text, with slotsPerDay at 24. Below 168
    /// characters the pattern is short, with blockSize 168 / length and outputLength 24 *
    /// blockSize, so 42 characters gives 4 and 96. From 168 up, blockSize is length / 168 and
    /// outputLength is 24 / blockSize, so 336 gives 2 and 12. Integer division truncates, so 100
    /// characters gives blockSize 1.
    /// </summary>
    private void ApplyLength(string totalHours, PatternBuilder sttPosition)
    {
        if (!string.IsNullOrEmpty(totalHours))
        {
            sttPosition.SetPatternLength(totalHours.Length);
        }
        else
        {
            sttPosition.SetPatternLength(0);
        }

        // evenLength is true for a length of 0 and for any even length.
        sttPosition.SetEvenLength(!((sttPosition.GetPatternLength() % 2) != 0));

        if (sttPosition.GetPatternLength() < 168)
        {
            // This check avoids dividing by zero. A length of 0 keeps the blockSize of 0 that
            // Reset set, which gives an outputLength of 0.
            if (sttPosition.GetPatternLength() > 0)
            {
                sttPosition.SetBlockSize(168 / sttPosition.GetPatternLength());
            }

            sttPosition.SetShortPattern(true);
        }
        else
        {
            // Any length of 168 or more gives a blockSize of at least 1, so the division a few
            // steps below never divides by zero on this branch.
            sttPosition.SetBlockSize(sttPosition.GetPatternLength() / 168);
            sttPosition.SetShortPattern(false);
        }

        // shortPattern decides the output step here and also the final step of ExtractDayPattern,
        // where short patterns keep the raw masked bits.
        if (!sttPosition.IsShortPattern())
        {
            sttPosition.SetOutputLength(sttPosition.GetSlotsPerDay() / sttPosition.GetBlockSize());
        }
        else
        {
            sttPosition.SetOutputLength(sttPosition.GetSlotsPerDay() * sttPosition.GetBlockSize());
        }
    }

    private sealed partial class PatternBuilder
    {
        /// <summary>
        /// Created by the static constructor and handed out by GetInstance; every caller shares
        /// this one object and its mutable fields.
        /// </summary>
        private static PatternBuilder instance;
        private string patternText;
        private string hexInput;
        private string[] slotKeys;
        /// <summary>
        /// Turned on by SetHexInput for a non-empty mask and turned off only by Initialize.
        /// ExtractDayPattern applies the mask only when it is true.
        /// </summary>
        private bool hasHexInput;
        private bool evenLength;
        private bool shortPattern;
        private bool normalized;
        private bool useAlternateSymbols;
        private bool usesKeyMap;
        private int patternLength;
        private int blockSize;
        private int slotsPerDay;
        /// <summary>
        /// dayCount is the number of Weekday members, 7, and totalSlots is 7 * 24 = 168.
        /// </summary>
        private int dayCount;
        private int totalSlots;
        private int outputLength;
        private ScheduleKind scheduleKind;
        /// <summary>
        /// Per-day rows of {offset, length} into patternText, supplied by GetBitLayouts.
        /// BuildDayPatterns enumerates it, so it must not be null when ComputeOutput runs.
        /// </summary>
        private Dictionary<Weekday, int[,]> bitLayouts;
        /// <summary>
        /// Day slices produced by ExtractDayPattern. Initialize replaces it with an empty
        /// dictionary, which BuildDayPatterns needs because it adds each day with Add.
        /// </summary>
        private Dictionary<Weekday, string> dayPatterns;
        private ResultMode resultMode;
        private string onResult;
        private string offResult;
        private string onPrefix;
        /// <summary>
        /// Character-to-label map used by EncodeHoursStandard when usesKeyMap is set;
        /// ConfigureMapped replaces it with a new filled dictionary.
        /// </summary>
        private Dictionary<string, string> keyMap;
        private string offPrefix;
        /// <summary>
        /// Encoded text per day, pre-filled with empty strings for all seven days. This lets
        /// BuildDayOutputs assign by indexer and lets JoinDayOutputs skip days that produced
        /// nothing.
        /// </summary>
        private Dictionary<Weekday, string> dayOutputs;

        /// <summary>
        /// A static constructor runs once, before the type is first used, so the null check is true
        /// there and exactly one instance is made.
        /// </summary>
        static PatternBuilder()
        {
            if (instance == null)
            {
                instance = new PatternBuilder();
            }
        }

        /// <summary>
        /// Private, so the static constructor is the only creator; GetInstance exposes that single
        /// object.
        /// </summary>
        private PatternBuilder()
        {
            this.Initialize();
        }

        /// <summary>
        /// Initialize sets this to 24; ApplyLength multiplies or divides it by blockSize to get
        /// outputLength.
        /// </summary>
        public int GetSlotsPerDay() { return this.slotsPerDay; }
        public void SetSlotsPerDay(int a) { this.slotsPerDay = a; }
        public string GetOffPrefix() { return this.offPrefix; }
        public void SetOffPrefix(string a) { this.offPrefix = a; }
        public string GetOnPrefix() { return this.onPrefix; }
        public void SetOnPrefix(string a) { this.onPrefix = a; }
        public string GetOffResult() { return this.offResult; }
        public void SetOffResult(string a) { this.offResult = a; }
        public string GetOnResult() { return this.onResult; }
        public void SetOnResult(string a) { this.onResult = a; }
        public ResultMode GetResultMode() { return this.resultMode; }
        public void SetResultMode(ResultMode a) { this.resultMode = a; }
        public string GetPatternText() { return this.patternText; }
        public void SetPatternText(string a) { this.patternText = a; }
        public bool IsEvenLength() { return this.evenLength; }
        public void SetEvenLength(bool a) { this.evenLength = a; }
        public bool IsShortPattern() { return this.shortPattern; }
        public void SetShortPattern(bool a) { this.shortPattern = a; }
        public int GetPatternLength() { return this.patternLength; }
        public void SetPatternLength(int a) { this.patternLength = a; }
        public string GetHexInput() { return this.hexInput; }

        /// <summary>
        /// Setting an empty or null mask leaves hasHexInput as it was. Since only Reset clears the
        /// flag, the configure methods must call Reset before this setter.
        /// </summary>
        public void SetHexInput(string a)
        {
            this.hexInput = a;
            if (!string.IsNullOrEmpty(a))
            {
                this.hasHexInput = true;
            }
        }

        public string[] GetSlotKeys() { return this.slotKeys; }
        public void SetSlotKeys(string[] a) { this.slotKeys = a; }
        public int GetOutputLength() { return this.outputLength; }
        public void SetOutputLength(int a) { this.outputLength = a; }
        public int GetBlockSize() { return this.blockSize; }
        public void SetBlockSize(int a) { this.blockSize = a; }
        public ScheduleKind GetScheduleKind() { return this.scheduleKind; }
        public void SetScheduleKind(ScheduleKind a) { this.scheduleKind = a; }
        public bool GetUseAlternateSymbols() { return this.useAlternateSymbols; }
        public void SetUseAlternateSymbols(bool a)
        {
            this.useAlternateSymbols = a;
        }
        public bool IsNormalized() { return this.normalized; }
        public void SetNormalized(bool a)
        {
            this.normalized = a;
        }
        public bool UsesKeyMap() { return this.usesKeyMap; }
        public void SetUsesKeyMap(bool a) { this.usesKeyMap = a; }
        public Dictionary<string, string> GetKeyMap() { return this.keyMap; }
        public void SetKeyMap(Dictionary<string, string> a) { this.keyMap = a; }
        public Dictionary<Weekday, int[,]> GetBitLayouts() { return this.bitLayouts; }
        public void SetBitLayouts(Dictionary<Weekday, int[,]> a) { this.bitLayouts = a; }

        /// <summary>
        /// Restores every field, including fresh dictionaries for the layouts, day patterns, key
        /// map and day outputs. Reset calls this, so one Reset discards everything the previous
        /// configuration set.
        /// </summary>
        private void Initialize()
        {
            this.hexInput = string.Empty;
            this.hasHexInput = false;
            this.evenLength = false;
            this.shortPattern = false;
            this.normalized = false;
            this.useAlternateSymbols = false;
            this.SetUsesKeyMap(false);
            this.patternLength = 0;
            this.blockSize = 0;
            this.slotsPerDay = 24;
            this.dayCount = Enum.GetValues(typeof(Weekday)).Length;
            this.totalSlots = this.dayCount * this.slotsPerDay;
            this.patternText = string.Empty;
            this.scheduleKind = ScheduleKind.DiaDaSemana;
            this.outputLength = 0;
            this.bitLayouts = new Dictionary<Weekday, int[,]>();
            this.dayPatterns = new Dictionary<Weekday, string>();
            // Nulo is the default mode; under it the encoders return both on and off ranges.
            this.resultMode = ResultMode.Nulo;
            // Default labels; each configure method replaces onResult, offResult and both prefixes
            // after its Reset.
            this.onResult = ResourceStrings.GetString(-1403036672);
            this.offResult = ResourceStrings.GetString(-1403036655);
            this.onPrefix = ResourceStrings.GetString(-1403069625);
            this.offPrefix = ResourceStrings.GetString(-1403069615);
            this.keyMap = new Dictionary<string, string>();
            this.InitializeDayOutputs();
        }

        /// <summary>
        /// Adds Sunday through Saturday in order. JoinDayOutputs enumerates this dictionary, and
        /// days absent from dayPatterns keep their empty value.
        /// </summary>
        private void InitializeDayOutputs()
        {
            this.dayOutputs = new Dictionary<Weekday, string>();
            this.dayOutputs.Add(Weekday.Sunday, string.Empty);
            this.dayOutputs.Add(Weekday.Monday, string.Empty);
            this.dayOutputs.Add(Weekday.Tuesday, string.Empty);
            this.dayOutputs.Add(Weekday.Wednesday, string.Empty);
            this.dayOutputs.Add(Weekday.Thursday, string.Empty);
            this.dayOutputs.Add(Weekday.Friday, string.Empty);
            this.dayOutputs.Add(Weekday.Saturday, string.Empty);
        }

        /// <summary>
        /// Returns a new array of the 24 hour labels on each call. Its order fixes both the order
        /// in which EncodeDay reads slot values and the label named by index i in the range
        /// strings. Position i of an encoded day is thus described by label i.
        /// </summary>
        private string[] GetHourKeys()
        {
            return new[]
            {
                ResourceStrings.GetString(-1403069572),
                ResourceStrings.GetString(-1403069584),
                ResourceStrings.GetString(-1403069689),
                ResourceStrings.GetString(-1403069670),
                ResourceStrings.GetString(-1403069679),
                ResourceStrings.GetString(-1403069660),
                ResourceStrings.GetString(-1403069637),
                ResourceStrings.GetString(-1403071282),
                ResourceStrings.GetString(-1403071291),
                ResourceStrings.GetString(-1403071272),
                ResourceStrings.GetString(-1403071249),
                ResourceStrings.GetString(-1403071261),
                ResourceStrings.GetString(-1403071241),
                ResourceStrings.GetString(-1403071349),
                ResourceStrings.GetString(-1403071330),
                ResourceStrings.GetString(-1403071339),
                ResourceStrings.GetString(-1403071320),
                ResourceStrings.GetString(-1403071297),
                ResourceStrings.GetString(-1403071310),
                ResourceStrings.GetString(-1403071415),
                ResourceStrings.GetString(-1403071396),
                ResourceStrings.GetString(-1403071405),
                ResourceStrings.GetString(-1403071386),
                ResourceStrings.GetString(-1403071366)
            };
        }

        /// <summary>
        /// The same 24 labels in the same order, as a list.
        /// </summary>
        private List<string> GetHourKeyList()
        {
            return new List<string>
            {
                ResourceStrings.GetString(-1403069572),
                ResourceStrings.GetString(-1403069584),
                ResourceStrings.GetString(-1403069689),
                ResourceStrings.GetString(-1403069670),
                ResourceStrings.GetString(-1403069679),
                ResourceStrings.GetString(-1403069660),
                ResourceStrings.GetString(-1403069637),
                ResourceStrings.GetString(-1403071282),
                ResourceStrings.GetString(-1403071291),
                ResourceStrings.GetString(-1403071272),
                ResourceStrings.GetString(-1403071249),
                ResourceStrings.GetString(-1403071261),
                ResourceStrings.GetString(-1403071241),
                ResourceStrings.GetString(-1403071349),
                ResourceStrings.GetString(-1403071330),
                ResourceStrings.GetString(-1403071339),
                ResourceStrings.GetString(-1403071320),
                ResourceStrings.GetString(-1403071297),
                ResourceStrings.GetString(-1403071310),
                ResourceStrings.GetString(-1403071415),
                ResourceStrings.GetString(-1403071396),
                ResourceStrings.GetString(-1403071405),
                ResourceStrings.GetString(-1403071386),
                ResourceStrings.GetString(-1403071366)
            };
        }

        /// <summary>
        /// One zero entry per hour label; FillSlots overwrites the entries whose keys appear in
        /// slotKeys. The collection initializer calls Add, so duplicate labels would throw
        /// ArgumentException.
        /// </summary>
        private Dictionary<string, int> CreateHourSlots()
        {
            return new Dictionary<string, int>
            {
                { ResourceStrings.GetString(-1403069572), 0 },
                { ResourceStrings.GetString(-1403069584), 0 },
                { ResourceStrings.GetString(-1403069689), 0 },
                { ResourceStrings.GetString(-1403069670), 0 },
                { ResourceStrings.GetString(-1403069679), 0 },
                { ResourceStrings.GetString(-1403069660), 0 },
                { ResourceStrings.GetString(-1403069637), 0 },
                { ResourceStrings.GetString(-1403071282), 0 },
                { ResourceStrings.GetString(-1403071291), 0 },
                { ResourceStrings.GetString(-1403071272), 0 },
                { ResourceStrings.GetString(-1403071249), 0 },
                { ResourceStrings.GetString(-1403071261), 0 },
                { ResourceStrings.GetString(-1403071241), 0 },
                { ResourceStrings.GetString(-1403071349), 0 },
                { ResourceStrings.GetString(-1403071330), 0 },
                { ResourceStrings.GetString(-1403071339), 0 },
                { ResourceStrings.GetString(-1403071320), 0 },
                { ResourceStrings.GetString(-1403071297), 0 },
                { ResourceStrings.GetString(-1403071310), 0 },
                { ResourceStrings.GetString(-1403071415), 0 },
                { ResourceStrings.GetString(-1403071396), 0 },
                { ResourceStrings.GetString(-1403071405), 0 },
                { ResourceStrings.GetString(-1403071386), 0 },
                { ResourceStrings.GetString(-1403071366), 0 }
            };
        }

        /// <summary>
        /// 96 labels used instead of the hour labels when scheduleKind is not DiaDaSemana; all
        /// three configure methods set DiaDaSemana.
        /// </summary>
        private string[] GetExtendedKeys()
        {
            return new[]
            {
                ResourceStrings.GetString(-1403041065),
                ResourceStrings.GetString(-1403041050),
                ResourceStrings.GetString(-1403041031),
                ResourceStrings.GetString(-1403041144),
                ResourceStrings.GetString(-1403041125),
                ResourceStrings.GetString(-1403041107),
                ResourceStrings.GetString(-1403041089),
                ResourceStrings.GetString(-1403041103),
                ResourceStrings.GetString(-1403041213),
                ResourceStrings.GetString(-1403041195),
                ResourceStrings.GetString(-1403041177),
                ResourceStrings.GetString(-1403041159),
                ResourceStrings.GetString(-1403041269),
                ResourceStrings.GetString(-1403041251),
                ResourceStrings.GetString(-1403041233),
                ResourceStrings.GetString(-1403041247),
                ResourceStrings.GetString(-1403041229),
                ResourceStrings.GetString(-1403040827),
                ResourceStrings.GetString(-1403040809),
                ResourceStrings.GetString(-1403040791),
                ResourceStrings.GetString(-1403040773),
                ResourceStrings.GetString(-1403040883),
                ResourceStrings.GetString(-1403040865),
                ResourceStrings.GetString(-1403040879),
                ResourceStrings.GetString(-1403040861),
                ResourceStrings.GetString(-1403040843),
                ResourceStrings.GetString(-1403040953),
                ResourceStrings.GetString(-1403040935),
                ResourceStrings.GetString(-1403040917),
                ResourceStrings.GetString(-1403040899),
                ResourceStrings.GetString(-1403041009),
                ResourceStrings.GetString(-1403041023),
                ResourceStrings.GetString(-1403041005),
                ResourceStrings.GetString(-1403040987),
                ResourceStrings.GetString(-1403040969),
                ResourceStrings.GetString(-1403042615),
                ResourceStrings.GetString(-1403042597),
                ResourceStrings.GetString(-1403042579),
                ResourceStrings.GetString(-1403042561),
                ResourceStrings.GetString(-1403042575),
                ResourceStrings.GetString(-1403042685),
                ResourceStrings.GetString(-1403042670),
                ResourceStrings.GetString(-1403042651),
                ResourceStrings.GetString(-1403042636),
                ResourceStrings.GetString(-1403042745),
                ResourceStrings.GetString(-1403042730),
                ResourceStrings.GetString(-1403042711),
                ResourceStrings.GetString(-1403042696),
                ResourceStrings.GetString(-1403042805),
                ResourceStrings.GetString(-1403042790),
                ResourceStrings.GetString(-1403042771),
                ResourceStrings.GetString(-1403042756),
                ResourceStrings.GetString(-1403042353),
                ResourceStrings.GetString(-1403042367),
                ResourceStrings.GetString(-1403042349),
                ResourceStrings.GetString(-1403042331),
                ResourceStrings.GetString(-1403042313),
                ResourceStrings.GetString(-1403042423),
                ResourceStrings.GetString(-1403042405),
                ResourceStrings.GetString(-1403042387),
                ResourceStrings.GetString(-1403042369),
                ResourceStrings.GetString(-1403042383),
                ResourceStrings.GetString(-1403042493),
                ResourceStrings.GetString(-1403042475),
                ResourceStrings.GetString(-1403042457),
                ResourceStrings.GetString(-1403042439),
                ResourceStrings.GetString(-1403042549),
                ResourceStrings.GetString(-1403042531),
                ResourceStrings.GetString(-1403042513),
                ResourceStrings.GetString(-1403042527),
                ResourceStrings.GetString(-1403042509),
                ResourceStrings.GetString(-1403042107),
                ResourceStrings.GetString(-1403042089),
                ResourceStrings.GetString(-1403042071),
                ResourceStrings.GetString(-1403042053),
                ResourceStrings.GetString(-1403042163),
                ResourceStrings.GetString(-1403042145),
                ResourceStrings.GetString(-1403042159),
                ResourceStrings.GetString(-1403042141),
                ResourceStrings.GetString(-1403042123),
                ResourceStrings.GetString(-1403042233),
                ResourceStrings.GetString(-1403042215),
                ResourceStrings.GetString(-1403042197),
                ResourceStrings.GetString(-1403042179),
                ResourceStrings.GetString(-1403042289),
                ResourceStrings.GetString(-1403042303),
                ResourceStrings.GetString(-1403042285),
                ResourceStrings.GetString(-1403042267),
                ResourceStrings.GetString(-1403042249),
                ResourceStrings.GetString(-1403041850),
                ResourceStrings.GetString(-1403041831),
                ResourceStrings.GetString(-1403041816),
                ResourceStrings.GetString(-1403041797),
                ResourceStrings.GetString(-1403041910),
                ResourceStrings.GetString(-1403041891),
                ResourceStrings.GetString(-1403041876)
            };
        }

        /// <summary>
        /// The same 96 labels as GetExtendedKeys, as a list.
        /// </summary>
        private List<string> GetExtendedKeyList()
        {
            return new List<string>
            {
                ResourceStrings.GetString(-1403041065),
                ResourceStrings.GetString(-1403041050),
                ResourceStrings.GetString(-1403041031),
                ResourceStrings.GetString(-1403041144),
                ResourceStrings.GetString(-1403041125),
                ResourceStrings.GetString(-1403041107),
                ResourceStrings.GetString(-1403041089),
                ResourceStrings.GetString(-1403041103),
                ResourceStrings.GetString(-1403041213),
                ResourceStrings.GetString(-1403041195),
                ResourceStrings.GetString(-1403041177),
                ResourceStrings.GetString(-1403041159),
                ResourceStrings.GetString(-1403041269),
                ResourceStrings.GetString(-1403041251),
                ResourceStrings.GetString(-1403041233),
                ResourceStrings.GetString(-1403041247),
                ResourceStrings.GetString(-1403041229),
                ResourceStrings.GetString(-1403040827),
                ResourceStrings.GetString(-1403040809),
                ResourceStrings.GetString(-1403040791),
                ResourceStrings.GetString(-1403040773),
                ResourceStrings.GetString(-1403040883),
                ResourceStrings.GetString(-1403040865),
                ResourceStrings.GetString(-1403040879),
                ResourceStrings.GetString(-1403040861),
                ResourceStrings.GetString(-1403040843),
                ResourceStrings.GetString(-1403040953),
                ResourceStrings.GetString(-1403040935),
                ResourceStrings.GetString(-1403040917),
                ResourceStrings.GetString(-1403040899),
                ResourceStrings.GetString(-1403041009),
                ResourceStrings.GetString(-1403041023),
                ResourceStrings.GetString(-1403041005),
                ResourceStrings.GetString(-1403040987),
                ResourceStrings.GetString(-1403040969),
                ResourceStrings.GetString(-1403042615),
                ResourceStrings.GetString(-1403042597),
                ResourceStrings.GetString(-1403042579),
                ResourceStrings.GetString(-1403042561),
                ResourceStrings.GetString(-1403042575),
                ResourceStrings.GetString(-1403042685),
                ResourceStrings.GetString(-1403042670),
                ResourceStrings.GetString(-1403042651),
                ResourceStrings.GetString(-1403042636),
                ResourceStrings.GetString(-1403042745),
                ResourceStrings.GetString(-1403042730),
                ResourceStrings.GetString(-1403042711),
                ResourceStrings.GetString(-1403042696),
                ResourceStrings.GetString(-1403042805),
                ResourceStrings.GetString(-1403042790),
                ResourceStrings.GetString(-1403042771),
                ResourceStrings.GetString(-1403042756),
                ResourceStrings.GetString(-1403042353),
                ResourceStrings.GetString(-1403042367),
                ResourceStrings.GetString(-1403042349),
                ResourceStrings.GetString(-1403042331),
                ResourceStrings.GetString(-1403042313),
                ResourceStrings.GetString(-1403042423),
                ResourceStrings.GetString(-1403042405),
                ResourceStrings.GetString(-1403042387),
                ResourceStrings.GetString(-1403042369),
                ResourceStrings.GetString(-1403042383),
                ResourceStrings.GetString(-1403042493),
                ResourceStrings.GetString(-1403042475),
                ResourceStrings.GetString(-1403042457),
                ResourceStrings.GetString(-1403042439),
                ResourceStrings.GetString(-1403042549),
                ResourceStrings.GetString(-1403042531),
                ResourceStrings.GetString(-1403042513),
                ResourceStrings.GetString(-1403042527),
                ResourceStrings.GetString(-1403042509),
                ResourceStrings.GetString(-1403042107),
                ResourceStrings.GetString(-1403042089),
                ResourceStrings.GetString(-1403042071),
                ResourceStrings.GetString(-1403042053),
                ResourceStrings.GetString(-1403042163),
                ResourceStrings.GetString(-1403042145),
                ResourceStrings.GetString(-1403042159),
                ResourceStrings.GetString(-1403042141),
                ResourceStrings.GetString(-1403042123),
                ResourceStrings.GetString(-1403042233),
                ResourceStrings.GetString(-1403042215),
                ResourceStrings.GetString(-1403042197),
                ResourceStrings.GetString(-1403042179),
                ResourceStrings.GetString(-1403042289),
                ResourceStrings.GetString(-1403042303),
                ResourceStrings.GetString(-1403042285),
                ResourceStrings.GetString(-1403042267),
                ResourceStrings.GetString(-1403042249),
                ResourceStrings.GetString(-1403041850),
                ResourceStrings.GetString(-1403041831),
                ResourceStrings.GetString(-1403041816),
                ResourceStrings.GetString(-1403041797),
                ResourceStrings.GetString(-1403041910),
                ResourceStrings.GetString(-1403041891),
                ResourceStrings.GetString(-1403041876)
            };
        }

        /// <summary>
        /// One zero entry per extended label, filled by FillSlots and read by EncodeDay in
        /// GetExtendedKeys order.
        /// </summary>
        private Dictionary<string, int> CreateExtendedSlots()
        {
            return new Dictionary<string, int>
            {
                { ResourceStrings.GetString(-1403041065), 0 },
                { ResourceStrings.GetString(-1403041050), 0 },
                { ResourceStrings.GetString(-1403041031), 0 },
                { ResourceStrings.GetString(-1403041144), 0 },
                { ResourceStrings.GetString(-1403041125), 0 },
                { ResourceStrings.GetString(-1403041107), 0 },
                { ResourceStrings.GetString(-1403041089), 0 },
                { ResourceStrings.GetString(-1403041103), 0 },
                { ResourceStrings.GetString(-1403041213), 0 },
                { ResourceStrings.GetString(-1403041195), 0 },
                { ResourceStrings.GetString(-1403041177), 0 },
                { ResourceStrings.GetString(-1403041159), 0 },
                { ResourceStrings.GetString(-1403041269), 0 },
                { ResourceStrings.GetString(-1403041251), 0 },
                { ResourceStrings.GetString(-1403041233), 0 },
                { ResourceStrings.GetString(-1403041247), 0 },
                { ResourceStrings.GetString(-1403041229), 0 },
                { ResourceStrings.GetString(-1403040827), 0 },
                { ResourceStrings.GetString(-1403040809), 0 },
                { ResourceStrings.GetString(-1403040791), 0 },
                { ResourceStrings.GetString(-1403040773), 0 },
                { ResourceStrings.GetString(-1403040883), 0 },
                { ResourceStrings.GetString(-1403040865), 0 },
                { ResourceStrings.GetString(-1403040879), 0 },
                { ResourceStrings.GetString(-1403040861), 0 },
                { ResourceStrings.GetString(-1403040843), 0 },
                { ResourceStrings.GetString(-1403040953), 0 },
                { ResourceStrings.GetString(-1403040935), 0 },
                { ResourceStrings.GetString(-1403040917), 0 },
                { ResourceStrings.GetString(-1403040899), 0 },
                { ResourceStrings.GetString(-1403041009), 0 },
                { ResourceStrings.GetString(-1403041023), 0 },
                { ResourceStrings.GetString(-1403041005), 0 },
                { ResourceStrings.GetString(-1403040987), 0 },
                { ResourceStrings.GetString(-1403040969), 0 },
                { ResourceStrings.GetString(-1403042615), 0 },
                { ResourceStrings.GetString(-1403042597), 0 },
                { ResourceStrings.GetString(-1403042579), 0 },
                { ResourceStrings.GetString(-1403042561), 0 },
                { ResourceStrings.GetString(-1403042575), 0 },
                { ResourceStrings.GetString(-1403042685), 0 },
                { ResourceStrings.GetString(-1403042670), 0 },
                { ResourceStrings.GetString(-1403042651), 0 },
                { ResourceStrings.GetString(-1403042636), 0 },
                { ResourceStrings.GetString(-1403042745), 0 },
                { ResourceStrings.GetString(-1403042730), 0 },
                { ResourceStrings.GetString(-1403042711), 0 },
                { ResourceStrings.GetString(-1403042696), 0 },
                { ResourceStrings.GetString(-1403042805), 0 },
                { ResourceStrings.GetString(-1403042790), 0 },
                { ResourceStrings.GetString(-1403042771), 0 },
                { ResourceStrings.GetString(-1403042756), 0 },
                { ResourceStrings.GetString(-1403042353), 0 },
                { ResourceStrings.GetString(-1403042367), 0 },
                { ResourceStrings.GetString(-1403042349), 0 },
                { ResourceStrings.GetString(-1403042331), 0 },
                { ResourceStrings.GetString(-1403042313), 0 },
                { ResourceStrings.GetString(-1403042423), 0 },
                { ResourceStrings.GetString(-1403042405), 0 },
                { ResourceStrings.GetString(-1403042387), 0 },
                { ResourceStrings.GetString(-1403042369), 0 },
                { ResourceStrings.GetString(-1403042383), 0 },
                { ResourceStrings.GetString(-1403042493), 0 },
                { ResourceStrings.GetString(-1403042475), 0 },
                { ResourceStrings.GetString(-1403042457), 0 },
                { ResourceStrings.GetString(-1403042439), 0 },
                { ResourceStrings.GetString(-1403042549), 0 },
                { ResourceStrings.GetString(-1403042531), 0 },
                { ResourceStrings.GetString(-1403042513), 0 },
                { ResourceStrings.GetString(-1403042527), 0 },
                { ResourceStrings.GetString(-1403042509), 0 },
                { ResourceStrings.GetString(-1403042107), 0 },
                { ResourceStrings.GetString(-1403042089), 0 },
                { ResourceStrings.GetString(-1403042071), 0 },
                { ResourceStrings.GetString(-1403042053), 0 },
                { ResourceStrings.GetString(-1403042163), 0 },
                { ResourceStrings.GetString(-1403042145), 0 },
                { ResourceStrings.GetString(-1403042159), 0 },
                { ResourceStrings.GetString(-1403042141), 0 },
                { ResourceStrings.GetString(-1403042123), 0 },
                { ResourceStrings.GetString(-1403042233), 0 },
                { ResourceStrings.GetString(-1403042215), 0 },
                { ResourceStrings.GetString(-1403042197), 0 },
                { ResourceStrings.GetString(-1403042179), 0 },
                { ResourceStrings.GetString(-1403042289), 0 },
                { ResourceStrings.GetString(-1403042303), 0 },
                { ResourceStrings.GetString(-1403042285), 0 },
                { ResourceStrings.GetString(-1403042267), 0 },
                { ResourceStrings.GetString(-1403042249), 0 },
                { ResourceStrings.GetString(-1403041850), 0 },
                { ResourceStrings.GetString(-1403041831), 0 },
                { ResourceStrings.GetString(-1403041816), 0 },
                { ResourceStrings.GetString(-1403041797), 0 },
                { ResourceStrings.GetString(-1403041910), 0 },
                { ResourceStrings.GetString(-1403041891), 0 },
                { ResourceStrings.GetString(-1403041876), 0 }
            };
        }

        /// <summary>
        /// Returns the shared instance; callers configure it with Reset and the setters before
        /// ComputeOutput.
        /// </summary>
        public static PatternBuilder GetInstance() { return instance; }

        /// <summary>
        /// Public wrapper around Initialize, called first by every configure method.
        /// </summary>
        public void Reset()
        {
            this.Initialize();
        }

        /// <summary>
        /// Expects exactly one run after Reset and the setters. It rewrites patternText by swapping
        /// pairs and fills dayPatterns with Add. A second call without Reset would swap the text
        /// back and then throw on the duplicate day keys.
        /// </summary>
        public string ComputeOutput()
        {
            if (this.normalized)
            {
                try
                {
                    // Swaps characters two at a time: "0F3A" becomes "F0A3". An odd length keeps
                    // the last character in place, so "ABC" becomes "BAC". Any exception in the
                    // swap is swallowed and the unswapped text kept.
                    string swapped = string.Empty;
                    int i = 0;
                    while (i < this.patternText.Length)
                    {
                        string next = i + 1 >= this.patternText.Length ? string.Empty : this.patternText[i + 1].ToString();
                        char ch2 = this.patternText[i];
                        swapped = swapped + next + ch2;
                        i += 2;
                    }

                    // An empty result, which only an empty text produces, leaves patternText
                    // untouched.
                    if (!string.IsNullOrEmpty(swapped))
                    {
                        this.patternText = swapped;
                    }
                }
                catch
                {
                }
            }

            // Slices every day out of the swapped text. The check below reads Sunday's entry, so
            // AllDaysEqual throws KeyNotFoundException if the layouts lacked Sunday.
            this.BuildDayPatterns();
            // The shortcut applies only when all days match, ignoring case, and Sunday's slice is
            // one repeated character. With alternate symbols, that character decides between
            // onResult and offResult. Without them, only the two listed characters return early;
            // any other repeated character falls through to per-day encoding.
            if (this.AllDaysEqual(this.dayPatterns))
            {
                if (this.useAlternateSymbols)
                {
                    if (this.AllSameChar(this.dayPatterns[Weekday.Sunday]))
                    {
                        if (string.Compare(this.dayPatterns[Weekday.Sunday][0].ToString(), ResourceStrings.GetString(-1403026748), true) == 0)
                        {
                            return this.onResult;
                        }
                        else
                        {
                            return this.offResult;
                        }
                    }
                }
                else if (this.AllSameChar(this.dayPatterns[Weekday.Sunday]))
                {
                    char ch = this.dayPatterns[Weekday.Sunday][0];

                    if (string.Compare(ch.ToString(), ResourceStrings.GetString(-1403071474), true) == 0)
                    {
                        return this.onResult;
                    }
                    else if (string.Compare(ch.ToString(), ResourceStrings.GetString(-1403012102), true) == 0)
                    {
                        return this.offResult;
                    }
                }
            }

            this.BuildDayOutputs();
            return this.JoinDayOutputs();
        }

        /// <summary>
        /// True when every character equals the first; an empty or null string also counts as true.
        /// </summary>
        private bool AllSameChar(string a)
        {
            if (!string.IsNullOrEmpty(a))
            {
                char ch = a[0];
                foreach (char ch2 in a)
                {
                    if (ch != ch2)
                    {
                        return false;
                    }
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Starts from the first non-empty day value, then appends a resource separator plus each
        /// later non-empty value, so empty days add nothing. With Sunday empty, Monday X, Tuesday
        /// empty and Wednesday Y, the result is X, separator, Y.
        /// </summary>
        private string JoinDayOutputs()
        {
            string joined = string.Empty;
            foreach (KeyValuePair<Weekday, string> keyValuePair in this.dayOutputs)
            {
                if (string.IsNullOrEmpty(joined))
                {
                    joined = keyValuePair.Value;
                }
                else
                {
                    joined = joined + (!string.IsNullOrEmpty(keyValuePair.Value) ? ResourceStrings.GetString(-1403026281) + keyValuePair.Value : string.Empty);
                }
            }

            return joined;
        }

        /// <summary>
        /// Encodes each day present in dayPatterns the same way. It creates fresh slots chosen by
        /// scheduleKind, fills them from the day's text and runs EncodeDay. A non-empty encoding is
        /// wrapped with the enum member name and two resource strings; an empty one leaves that
        /// day's output empty. Because Weekday.ToString() goes into the output, renaming an enum
        /// member changes the produced text.
        /// </summary>
        private void BuildDayOutputs()
        {
            foreach (KeyValuePair<Weekday, string> keyValuePair in this.dayPatterns)
            {
                switch (keyValuePair.Key)
                {
                    case Weekday.Sunday:
                    {
                        Dictionary<string, int> slots;
                        if (this.scheduleKind == ScheduleKind.DiaDaSemana)
                        {
                            slots = this.CreateHourSlots();
                        }
                        else
                        {
                            slots = this.CreateExtendedSlots();
                        }

                        this.FillSlots(slots, Weekday.Sunday);
                        string value = this.EncodeDay(slots);
                        if (string.IsNullOrEmpty(value))
                        {
                            this.dayOutputs[Weekday.Sunday] = string.Empty;
                        }
                        else
                        {
                            this.dayOutputs[Weekday.Sunday] = Weekday.Sunday.ToString() + ResourceStrings.GetString(-1403019119) + value + ResourceStrings.GetString(-1403019095);
                        }

                        break;
                    }
                    case Weekday.Monday:
                    {
                        Dictionary<string, int> slots;
                        if (this.scheduleKind == ScheduleKind.DiaDaSemana)
                        {
                            slots = this.CreateHourSlots();
                        }
                        else
                        {
                            slots = this.CreateExtendedSlots();
                        }

                        this.FillSlots(slots, Weekday.Monday);
                        string value = this.EncodeDay(slots);
                        if (string.IsNullOrEmpty(value))
                        {
                            this.dayOutputs[Weekday.Monday] = string.Empty;
                        }
                        else
                        {
                            this.dayOutputs[Weekday.Monday] = Weekday.Monday.ToString() + ResourceStrings.GetString(-1403019119) + value + ResourceStrings.GetString(-1403019095);
                        }

                        break;
                    }
                    case Weekday.Tuesday:
                    {
                        Dictionary<string, int> slots;
                        if (this.scheduleKind == ScheduleKind.DiaDaSemana)
                        {
                            slots = this.CreateHourSlots();
                        }
                        else
                        {
                            slots = this.CreateExtendedSlots();
                        }

                        this.FillSlots(slots, Weekday.Tuesday);
                        string value = this.EncodeDay(slots);
                        if (string.IsNullOrEmpty(value))
                        {
                            this.dayOutputs[Weekday.Tuesday] = string.Empty;
                        }
                        else
                        {
                            this.dayOutputs[Weekday.Tuesday] = Weekday.Tuesday.ToString() + ResourceStrings.GetString(-1403019119) + value + ResourceStrings.GetString(-1403019095);
                        }

                        break;
                    }
                    case Weekday.Wednesday:
                    {
                        Dictionary<string, int> slots;
                        if (this.scheduleKind == ScheduleKind.DiaDaSemana)
                        {
                            slots = this.CreateHourSlots();
                        }
                        else
                        {
                            slots = this.CreateExtendedSlots();
                        }

                        this.FillSlots(slots, Weekday.Wednesday);
                        string value = this.EncodeDay(slots);
                        if (string.IsNullOrEmpty(value))
                        {
                            this.dayOutputs[Weekday.Wednesday] = string.Empty;
                        }
                        else
                        {
                            this.dayOutputs[Weekday.Wednesday] = Weekday.Wednesday.ToString() + ResourceStrings.GetString(-1403019119) + value + ResourceStrings.GetString(-1403019095);
                        }

                        break;
                    }
                    case Weekday.Thursday:
                    {
                        Dictionary<string, int> slots;
                        if (this.scheduleKind == ScheduleKind.DiaDaSemana)
                        {
                            slots = this.CreateHourSlots();
                        }
                        else
                        {
                            slots = this.CreateExtendedSlots();
                        }

                        this.FillSlots(slots, Weekday.Thursday);
                        string value = this.EncodeDay(slots);
                        if (string.IsNullOrEmpty(value))
                        {
                            this.dayOutputs[Weekday.Thursday] = string.Empty;
                        }
                        else
                        {
                            this.dayOutputs[Weekday.Thursday] = Weekday.Thursday.ToString() + ResourceStrings.GetString(-1403019119) + value + ResourceStrings.GetString(-1403019095);
                        }

                        break;
                    }
                    case Weekday.Friday:
                    {
                        Dictionary<string, int> slots;
                        if (this.scheduleKind == ScheduleKind.DiaDaSemana)
                        {
                            slots = this.CreateHourSlots();
                        }
                        else
                        {
                            slots = this.CreateExtendedSlots();
                        }

                        this.FillSlots(slots, Weekday.Friday);
                        string value = this.EncodeDay(slots);
                        if (string.IsNullOrEmpty(value))
                        {
                            this.dayOutputs[Weekday.Friday] = string.Empty;
                        }
                        else
                        {
                            this.dayOutputs[Weekday.Friday] = Weekday.Friday.ToString() + ResourceStrings.GetString(-1403019119) + value + ResourceStrings.GetString(-1403019095);
                        }

                        break;
                    }
                    case Weekday.Saturday:
                    {
                        Dictionary<string, int> slots;
                        if (this.scheduleKind == ScheduleKind.DiaDaSemana)
                        {
                            slots = this.CreateHourSlots();
                        }
                        else
                        {
                            slots = this.CreateExtendedSlots();
                        }

                        this.FillSlots(slots, Weekday.Saturday);
                        string value = this.EncodeDay(slots);
                        if (string.IsNullOrEmpty(value))
                        {
                            this.dayOutputs[Weekday.Saturday] = string.Empty;
                        }
                        else
                        {
                            this.dayOutputs[Weekday.Saturday] = Weekday.Saturday.ToString() + ResourceStrings.GetString(-1403019119) + value + ResourceStrings.GetString(-1403019095);
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Lists slot values in label order, using hour labels for DiaDaSemana and extended labels
        /// otherwise, and skips labels the dictionary lacks. Hour values are formatted with a
        /// resource format string and passed to EncodeHours. Extended values use plain ToString and
        /// go to EncodeExtended; a slot holding 15 thus contributes two characters.
        /// </summary>
        private string EncodeDay(Dictionary<string, int> a)
        {
            StringBuilder sb = new StringBuilder(a.Keys.Count);
            if (this.scheduleKind == ScheduleKind.DiaDaSemana)
            {
                foreach (string hourKey in this.GetHourKeys())
                {
                    if (a.ContainsKey(hourKey))
                    {
                        sb.Append(a[hourKey].ToString(ResourceStrings.GetString(-1403071482)));
                    }
                }

                return this.EncodeHours(sb.ToString());
            }
            else
            {
                foreach (string extendedKey in this.GetExtendedKeys())
                {
                    if (a.ContainsKey(extendedKey))
                    {
                        sb.Append(a[extendedKey].ToString());
                    }
                }

                return this.EncodeExtended(sb.ToString());
            }
        }

        /// <summary>
        /// Reports only whole days. All '0' gives offPrefix plus a resource suffix, and all '1'
        /// gives onPrefix plus the same suffix. Anything mixed gives an empty string. An empty
        /// input throws at a[0].
        /// </summary>
        private string EncodeExtended(string a)
        {
            char ch = a[0];

            if (this.IsUniform(ch, a) && ch == '0')
            {
                return this.offPrefix + ResourceStrings.GetString(-1403071458);
            }

            if (this.IsUniform(a[0], a) && a[0] == '1')
            {
                return this.onPrefix + ResourceStrings.GetString(-1403071458);
            }

            return string.Empty;
        }

        /// <summary>
        /// Without alternate symbols, the standard encoder handles the day. Otherwise a day of all
        /// '0' or all '1' becomes one whole-day range from label 0 to label 0, subject to the mode,
        /// and mixed days are split into runs. Characters are treated as two-valued: '0' marks off,
        /// anything else on.
        /// </summary>
        private string EncodeHours(string a)
        {
            if (!this.useAlternateSymbols)
            {
                return this.EncodeHoursStandard(a);
            }

            string offRuns;
            string onRuns;
            string[] strArray = this.GetHourKeys();
            if (this.IsUniform(a[0], a) && a[0] == '0')
            {
                // An all-off day is reported under Nulo and AssumeVazio and dropped under any
                // other mode.
                if (this.resultMode == ResultMode.Nulo)
                {
                    return this.offPrefix + ResourceStrings.GetString(-1403001622) + strArray[0] + ResourceStrings.GetString(-1403041857) + strArray[0] +
                           ResourceStrings.GetString(-1403014022);
                }
                else if (this.resultMode == ResultMode.AssumeVazio)
                {
                    return this.offPrefix + ResourceStrings.GetString(-1403001622) + strArray[0] + ResourceStrings.GetString(-1403041857) + strArray[0] +
                           ResourceStrings.GetString(-1403014022);
                }
                else
                {
                    return string.Empty;
                }
            }
            else if (this.IsUniform(a[0], a) && a[0] == '1')
            {
                // An all-on day is reported under Nulo and Assume and dropped under any other
                // mode.
                if (this.resultMode == ResultMode.Nulo)
                {
                    return this.onPrefix + ResourceStrings.GetString(-1403001622) + strArray[0] + ResourceStrings.GetString(-1403041857) + strArray[0] +
                           ResourceStrings.GetString(-1403014022);
                }
                else if (this.resultMode == ResultMode.Assume)
                {
                    return this.onPrefix + ResourceStrings.GetString(-1403001622) + strArray[0] + ResourceStrings.GetString(-1403041857) + strArray[0] +
                           ResourceStrings.GetString(-1403014022);
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                // Walks the day once. vDay holds the start label of the current run, and the stack
                // holds the run's character, of which only the top is read. When the character
                // changes, the finished run from vDay to label i is filed by the new character: a
                // new '0' files it as on, anything else as off.
                offRuns = string.Empty;
                onRuns = string.Empty;
                string vDay = strArray[0];
                Stack<char> pila2 = new Stack<char>(a.Length);

                for (int i = 0; i < a.Length; i++)
                {
                    if (pila2.Count > 0)
                    {
                        if (pila2.Peek() != a[i])
                        {
                            // When the last character starts a new run, the previous run closes at
                            // its label, and that last run closes with strArray[0], the first hour
                            // label, so the final run of a day ends at the day's wrap point
                            // instead of at a 25th label.
                            if (i == a.Length - 1)
                            {
                                string lastRun = strArray[i] + ResourceStrings.GetString(-1403041857) + strArray[0];
                                if (a[i] == '0')
                                {
                                    offRuns = string.IsNullOrEmpty(offRuns) ? lastRun : offRuns + ResourceStrings.GetString(-1403026281) + lastRun;
                                }
                                else
                                {
                                    onRuns = string.IsNullOrEmpty(onRuns) ? lastRun : onRuns + ResourceStrings.GetString(-1403026281) + lastRun;
                                }

                                // When the last character differs, the previous run also closes,
                                // at label i. It is filed by a[i], as in the other transition
                                // case; the single-character last run was already filed just
                                // above.
                                vDay = vDay + ResourceStrings.GetString(-1403041857) + strArray[i];

                                if (a[i] == '0')
                                {
                                    if (string.IsNullOrEmpty(onRuns))
                                    {
                                        onRuns = onRuns + vDay;
                                    }
                                    else
                                    {
                                        onRuns = onRuns + ResourceStrings.GetString(-1403026281) + vDay;
                                    }
                                }
                                else if (string.IsNullOrEmpty(offRuns))
                                {
                                    offRuns = offRuns + vDay;
                                }
                                else
                                {
                                    offRuns = offRuns + ResourceStrings.GetString(-1403026281) + vDay;
                                }
                            }
                            else
                            {
                                // Example with the six positions "001100" and labels L0 to L5. At
                                // i=2, the run L0 to L2 is filed as off and vDay becomes L2. At
                                // i=4, the run L2 to L4 is filed as on. At i=5, the repeated '0'
                                // closes L4 to L0 as off. The result is on L2-L4, and off L0-L2
                                // and L4-L0.
                                vDay = vDay + ResourceStrings.GetString(-1403041857) + strArray[i];
                                if (a[i] == '0')
                                {
                                    if (string.IsNullOrEmpty(onRuns))
                                    {
                                        onRuns = onRuns + vDay;
                                    }
                                    else
                                    {
                                        onRuns = onRuns + ResourceStrings.GetString(-1403026281) + vDay;
                                    }
                                }
                                else if (string.IsNullOrEmpty(offRuns))
                                {
                                    offRuns = offRuns + vDay;
                                }
                                else
                                {
                                    offRuns = offRuns + ResourceStrings.GetString(-1403026281) + vDay;
                                }

                                vDay = strArray[i];
                                pila2.Clear();
                                pila2.Push(a[i]);
                            }
                        }
                        else
                        {
                            // A repeated character extends the run. At the last position the run
                            // closes at label 0 and is filed by its own character: '0' as off,
                            // anything else as on.
                            pila2.Push(a[i]);
                            if (i == a.Length - 1)
                            {
                                vDay = vDay + ResourceStrings.GetString(-1403041857) + strArray[0];
                                if (a[i] == '0')
                                {
                                    if (string.IsNullOrEmpty(offRuns))
                                    {
                                        offRuns = offRuns + vDay;
                                    }
                                    else
                                    {
                                        offRuns = offRuns + ResourceStrings.GetString(-1403026281) + vDay;
                                    }
                                }
                                else if (string.IsNullOrEmpty(onRuns))
                                {
                                    onRuns = onRuns + vDay;
                                }
                                else
                                {
                                    onRuns = onRuns + ResourceStrings.GetString(-1403026281) + vDay;
                                }
                            }
                        }
                    }
                    else
                    {
                        pila2.Push(a[i]);
                    }
                }

                // Each side is wrapped in its prefix and a pair of resource strings only when it
                // has runs, so an empty side stays empty for the mode checks below.
                if (!string.IsNullOrEmpty(onRuns))
                {
                    onRuns = this.onPrefix + ResourceStrings.GetString(-1403001622)
                                    + onRuns + ResourceStrings.GetString(-1403014022);
                }

                if (!string.IsNullOrEmpty(offRuns))
                {
                    offRuns = this.offPrefix + ResourceStrings.GetString(-1403001622)
                                   + offRuns + ResourceStrings.GetString(-1403014022);
                }

                // Mode selection. With both sides present, Nulo returns on then off joined by a
                // resource string, Assume returns only on, and any other mode returns only off.
                // With only on runs, Nulo and Assume return them; with only off runs, Nulo and
                // AssumeVazio do. Every other combination returns an empty string.
                if (!string.IsNullOrEmpty(onRuns) && !string.IsNullOrEmpty(offRuns))
                {
                    if (this.resultMode == ResultMode.Nulo)
                    {
                        return onRuns + ResourceStrings.GetString(-1403022632) + offRuns;
                    }
                    else if (this.resultMode == ResultMode.Assume)
                    {
                        return onRuns;
                    }
                    else
                    {
                        return offRuns;
                    }
                }
                else if (!string.IsNullOrEmpty(onRuns))
                {
                    if (this.resultMode == ResultMode.Nulo || this.resultMode == ResultMode.Assume)
                    {
                        return onRuns;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else if (!string.IsNullOrEmpty(offRuns))
                {
                    if (this.resultMode == ResultMode.Nulo)
                    {
                        return offRuns;
                    }
                    else if (this.resultMode == ResultMode.AssumeVazio)
                    {
                        return offRuns;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Two branches. With usesKeyMap, each distinct character gets its own mapped label and
        /// ranges, and the result mode is never consulted. Without it, the day is treated as off
        /// for '0' and on for any other digit, with the same mode rules as EncodeHours.
        /// </summary>
        private string EncodeHoursStandard(string a)
        {
            string offRuns;
            string onRuns;
            string[] strArray = this.GetHourKeys();

            if (this.usesKeyMap)
            {
                foreach (KeyValuePair<string, string> pair in this.keyMap)
                {
                    // The first map entry in enumeration order whose key's first character fills
                    // the whole day wins, ignoring case. It yields one range from label 0 to label
                    // 0 under that entry's value.
                    if (this.IsUniform(pair.Key[0], a))
                    {
                        string uniformRange = pair.Value + ResourceStrings.GetString(-1403001622) + strArray[0] + ResourceStrings.GetString(-1403041857) +
                                      strArray[0] + ResourceStrings.GetString(-1403014022);
                        return uniformRange;
                    }
                }

                // Run lists keyed by upper-cased map key. Characters without a map key are walked
                // over, but their runs are never stored.
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                foreach (string mapKey in this.keyMap.Keys)
                {
                    dictionary.Add(mapKey.ToUpper(), string.Empty);
                }

                string vDay = strArray[0];
                Stack<char> pila = new Stack<char>(a.Length);

                for (int i = 0; i < a.Length; i++)
                {
                    if (pila.Count > 0)
                    {
                        // Unlike the other encoders, this branch files a finished run under
                        // a[i-1], the run's own character, provided that character has a map key.
                        if (pila.Peek() != a[i])
                        {
                            if (i == a.Length - 1)
                            {
                                vDay = vDay + ResourceStrings.GetString(-1403041857) + strArray[i];
                                // The previous run closes at label i, under its own character,
                                // before the last character is handled below.
                                if (dictionary.ContainsKey(a[i - 1].ToString().ToUpper()))
                                {
                                    if (string.IsNullOrEmpty(dictionary[a[i - 1].ToString().ToUpper()]))
                                    {
                                        string runKey = a[i - 1].ToString().ToUpper();
                                        dictionary[runKey] = dictionary[runKey] + vDay;
                                    }
                                    else
                                    {
                                        string runKey = a[i - 1].ToString().ToUpper();
                                        dictionary[runKey] = dictionary[runKey] + ResourceStrings.GetString(-1403026281) + vDay;
                                    }
                                }

                                // The last hour starts a run of its own, which closes with
                                // strArray[0] and is filed under a[i].
                                string lastRun = strArray[i] + ResourceStrings.GetString(-1403041857) + strArray[0];
                                if (dictionary.ContainsKey(a[i].ToString().ToUpper()))
                                {
                                    string runKey = a[i].ToString().ToUpper();
                                    dictionary[runKey] = string.IsNullOrEmpty(dictionary[runKey]) ? lastRun : dictionary[runKey] + ResourceStrings.GetString(-1403026281) + lastRun;
                                }
                            }
                            else
                            {
                                vDay = vDay + ResourceStrings.GetString(-1403041857) + strArray[i];
                                if (dictionary.ContainsKey(a[i - 1].ToString().ToUpper()))
                                {
                                    if (string.IsNullOrEmpty(dictionary[a[i - 1].ToString().ToUpper()]))
                                    {
                                        string runKey = a[i - 1].ToString().ToUpper();
                                        dictionary[runKey] = dictionary[runKey] + vDay;
                                    }
                                    else
                                    {
                                        string runKey = a[i - 1].ToString().ToUpper();
                                        dictionary[runKey] = dictionary[runKey] + ResourceStrings.GetString(-1403026281) + vDay;
                                    }
                                }

                                vDay = strArray[i];
                                pila.Clear();
                                pila.Push(a[i]);
                            }
                        }
                        else
                        {
                            // At the last position a repeated character closes its run at label 0.
                            // a[i-1] equals a[i] here, so the run is filed under its own
                            // character.
                            pila.Push(a[i]);
                            if (i == a.Length - 1)
                            {
                                vDay = vDay + ResourceStrings.GetString(-1403041857) + strArray[0];
                                if (dictionary.ContainsKey(a[i - 1].ToString().ToUpper()))
                                {
                                    if (string.IsNullOrEmpty(dictionary[a[i - 1].ToString().ToUpper()]))
                                    {
                                        string runKey = a[i - 1].ToString().ToUpper();
                                        dictionary[runKey] = dictionary[runKey] + vDay;
                                    }
                                    else
                                    {
                                        string runKey = a[i - 1].ToString().ToUpper();
                                        dictionary[runKey] = dictionary[runKey] + ResourceStrings.GetString(-1403026281) + vDay;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        pila.Push(a[i]);
                    }
                }

                // Groups are emitted in order of each character's first appearance in the day;
                // each is the mapped label around its run list, and groups are joined by a
                // resource string. Characters whose runs are empty or unmapped add nothing. If the
                // day starts with x and later holds y, x's group comes first.
                string result = string.Empty;
                List<char> list = new List<char>();
                foreach (char ch in a)
                {
                    if (!list.Contains(ch))
                    {
                        list.Add(ch);
                    }
                }

                foreach (char ch2 in list)
                {
                    if (dictionary.ContainsKey(ch2.ToString().ToUpper()))
                    {
                        if (!string.IsNullOrEmpty(dictionary[ch2.ToString().ToUpper()]))
                        {
                            if (string.IsNullOrEmpty(result))
                            {
                                result = this.keyMap[ch2.ToString().ToUpper()] + ResourceStrings.GetString(-1403001622) +
                                    dictionary[ch2.ToString().ToUpper()] + ResourceStrings.GetString(-1403014022);
                            }
                            else
                            {
                                result = result + ResourceStrings.GetString(-1403022632) + this.keyMap[ch2.ToString().ToUpper()] +
                                    ResourceStrings.GetString(-1403001622) + dictionary[ch2.ToString().ToUpper()] +
                                    ResourceStrings.GetString(-1403014022);
                            }
                        }
                    }
                }

                return result;
            }

            // Whole-day shortcut for the plain branch. All '0' is off, and one repeated digit
            // whose first character is uppercase 'F' is on. Each is written with a resource string
            // after the prefix that differs from the run output below, and with no closing string.
            // The same mode rules as in EncodeHours decide whether it is returned.
            if (this.IsUniform(a[0], a) && a[0] == '0')
            {
                if (this.resultMode == ResultMode.Nulo)
                {
                    return this.offPrefix + ResourceStrings.GetString(-1403011736) + strArray[0] + ResourceStrings.GetString(-1403041857) + strArray[0];
                }
                else if (this.resultMode == ResultMode.AssumeVazio)
                {
                    return this.offPrefix + ResourceStrings.GetString(-1403011736) + strArray[0] + ResourceStrings.GetString(-1403041857) + strArray[0];
                }
                else
                {
                    return string.Empty;
                }
            }
            else if (this.IsUniform(a[0], a) && a[0] == 'F')
            {
                if (this.resultMode == ResultMode.Nulo)
                {
                    return this.onPrefix + ResourceStrings.GetString(-1403011736) + strArray[0] + ResourceStrings.GetString(-1403041857) + strArray[0];
                }
                else if (this.resultMode == ResultMode.Assume)
                {
                    return this.onPrefix + ResourceStrings.GetString(-1403011736) + strArray[0] + ResourceStrings.GetString(-1403041857) + strArray[0];
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                // Same run walk as the alternate branch of EncodeHours, but over hex digits: any
                // digit other than '0' counts as on. A change between two different non-zero
                // digits also closes a run.
                offRuns = string.Empty;
                onRuns = string.Empty;
                string vDay = strArray[0];
                Stack<char> stack2 = new Stack<char>(a.Length);

                for (int i = 0; i < a.Length; i++)
                {
                    if (stack2.Count > 0)
                    {
                        if (stack2.Peek() != a[i])
                        {
                            if (i == a.Length - 1)
                            {
                                string lastRun = strArray[i] + ResourceStrings.GetString(-1403041857) + strArray[0];
                                if (a[i] == '0')
                                {
                                    offRuns = string.IsNullOrEmpty(offRuns) ? lastRun : offRuns + ResourceStrings.GetString(-1403026281) + lastRun;
                                }
                                else
                                {
                                    onRuns = string.IsNullOrEmpty(onRuns) ? lastRun : onRuns + ResourceStrings.GetString(-1403026281) + lastRun;
                                }

                                vDay = vDay + ResourceStrings.GetString(-1403041857) + strArray[i];

                                if (a[i] == '0')
                                {
                                    if (string.IsNullOrEmpty(onRuns))
                                    {
                                        onRuns = onRuns + vDay;
                                    }
                                    else
                                    {
                                        onRuns = onRuns + ResourceStrings.GetString(-1403026281) + vDay;
                                    }
                                }
                                else if (string.IsNullOrEmpty(offRuns))
                                {
                                    offRuns = offRuns + vDay;
                                }
                                else
                                {
                                    offRuns = offRuns + ResourceStrings.GetString(-1403026281) + vDay;
                                }
                            }
                            else
                            {
                                vDay = vDay + ResourceStrings.GetString(-1403041857) + strArray[i];
                                if (a[i] == '0')
                                {
                                    if (string.IsNullOrEmpty(onRuns))
                                    {
                                        onRuns = onRuns + vDay;
                                    }
                                    else
                                    {
                                        onRuns = onRuns + ResourceStrings.GetString(-1403026281) + vDay;
                                    }
                                }
                                else if (string.IsNullOrEmpty(offRuns))
                                {
                                    offRuns = offRuns + vDay;
                                }
                                else
                                {
                                    offRuns = offRuns + ResourceStrings.GetString(-1403026281) + vDay;
                                }

                                vDay = strArray[i];
                                stack2.Clear();
                                stack2.Push(a[i]);
                            }
                        }
                        else
                        {
                            stack2.Push(a[i]);
                            if (i == a.Length - 1)
                            {
                                vDay = vDay + ResourceStrings.GetString(-1403041857) + strArray[0];
                                if (a[i] == '0')
                                {
                                    if (string.IsNullOrEmpty(offRuns))
                                    {
                                        offRuns = offRuns + vDay;
                                    }
                                    else
                                    {
                                        offRuns = offRuns + ResourceStrings.GetString(-1403026281) + vDay;
                                    }
                                }
                                else if (string.IsNullOrEmpty(onRuns))
                                {
                                    onRuns = onRuns + vDay;
                                }
                                else
                                {
                                    onRuns = onRuns + ResourceStrings.GetString(-1403026281) + vDay;
                                }
                            }
                        }
                    }
                    else
                    {
                        stack2.Push(a[i]);
                    }
                }

                // Wrapping and mode selection follow the same rules as in EncodeHours.
                if (!string.IsNullOrEmpty(onRuns))
                {
                    onRuns = this.onPrefix + ResourceStrings.GetString(-1403001622)
                                    + onRuns + ResourceStrings.GetString(-1403014022);
                }

                if (!string.IsNullOrEmpty(offRuns))
                {
                    offRuns = this.offPrefix + ResourceStrings.GetString(-1403001622)
                                   + offRuns + ResourceStrings.GetString(-1403014022);
                }

                if (!string.IsNullOrEmpty(onRuns) && !string.IsNullOrEmpty(offRuns))
                {
                    if (this.resultMode == ResultMode.Nulo)
                    {
                        return onRuns + ResourceStrings.GetString(-1403022632) + offRuns;
                    }
                    else if (this.resultMode == ResultMode.Assume)
                    {
                        return onRuns;
                    }
                    else
                    {
                        return offRuns;
                    }
                }
                else if (!string.IsNullOrEmpty(onRuns))
                {
                    if (this.resultMode == ResultMode.Nulo || this.resultMode == ResultMode.Assume)
                    {
                        return onRuns;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else if (!string.IsNullOrEmpty(offRuns))
                {
                    if (this.resultMode == ResultMode.Nulo)
                    {
                        return offRuns;
                    }
                    else if (this.resultMode == ResultMode.AssumeVazio)
                    {
                        return offRuns;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Character i of the day pattern fills the slot named by slotKeys[i]. The day pattern must
        /// be at least as long as slotKeys (24 entries) for every key present in the dictionary, or
        /// dayPattern[i] throws. Keys missing from the dictionary are skipped without reading a character.
        /// Each character is parsed as one hex digit, so 'F' stores 15.
        /// </summary>
        private void FillSlots(Dictionary<string, int> a, Weekday b)
        {
            string dayPattern = this.dayPatterns[b];
            // Only slotKeys drives the loop, so its length, not the dictionary's, sets how many
            // characters of the day are read.
            for (int i = 0; i < this.slotKeys.Length; i++)
            {
                if (a.ContainsKey(this.slotKeys[i]))
                {
                    a[this.slotKeys[i]] = int.Parse(dayPattern[i].ToString(), NumberStyles.HexNumber);
                }
            }
        }

        /// <summary>
        /// Adds one entry per layout whose rows are not null. A day with a null layout gets no
        /// entry, so BuildDayOutputs skips it, and AllDaysEqual throws if Sunday is the day left
        /// out. Add throws on a day already present, which Reset prevents by supplying a fresh
        /// dictionary.
        /// </summary>
        private void BuildDayPatterns()
        {
            foreach (KeyValuePair<Weekday, int[,]> keyValuePair in this.bitLayouts)
            {
                switch (keyValuePair.Key)
                {
                    case Weekday.Sunday:
                    {
                        if (keyValuePair.Value != null)
                        {
                            this.dayPatterns.Add(Weekday.Sunday, this.ExtractDayPattern(keyValuePair));
                        }

                        break;
                    }
                    case Weekday.Monday:
                    {
                        if (keyValuePair.Value != null)
                        {
                            this.dayPatterns.Add(Weekday.Monday, this.ExtractDayPattern(keyValuePair));
                        }

                        break;
                    }
                    case Weekday.Tuesday:
                    {
                        if (keyValuePair.Value != null)
                        {
                            this.dayPatterns.Add(Weekday.Tuesday, this.ExtractDayPattern(keyValuePair));
                        }

                        break;
                    }
                    case Weekday.Wednesday:
                    {
                        if (keyValuePair.Value != null)
                        {
                            this.dayPatterns.Add(Weekday.Wednesday, this.ExtractDayPattern(keyValuePair));
                        }

                        break;
                    }
                    case Weekday.Thursday:
                    {
                        if (keyValuePair.Value != null)
                        {
                            this.dayPatterns.Add(Weekday.Thursday, this.ExtractDayPattern(keyValuePair));
                        }

                        break;
                    }
                    case Weekday.Friday:
                    {
                        if (keyValuePair.Value != null)
                        {
                            this.dayPatterns.Add(Weekday.Friday, this.ExtractDayPattern(keyValuePair));
                        }

                        break;
                    }
                    case Weekday.Saturday:
                    {
                        if (keyValuePair.Value != null)
                        {
                            this.dayPatterns.Add(Weekday.Saturday, this.ExtractDayPattern(keyValuePair));
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Compares every day's slice with Sunday's, ignoring case, and stops at the first
        /// difference. Sunday must be present, or the indexer throws KeyNotFoundException.
        /// </summary>
        private bool AllDaysEqual(Dictionary<Weekday, string> a)
        {
            bool allEqual = true;
            string sundayPattern = a[Weekday.Sunday];
            foreach (string dayPattern in a.Values)
            {
                if (string.Compare(sundayPattern, dayPattern, true) != 0)
                {
                    allEqual = false;
                    break;
                }
            }

            return allEqual;
        }

        /// <summary>
        /// Builds one day's text in two steps. First it concatenates the substrings named by the
        /// layout rows. Then, when a mask is set, it keeps only the masked bits of each hex digit.
        /// Short patterns return the collected bits as they are; longer ones regroup 96 to 99 bits
        /// into 24 four-bit values.
        /// </summary>
        private string ExtractDayPattern(KeyValuePair<Weekday, int[,]> a)
        {
            StringBuilder builder;
            string maskBits;
            string strBinaryChar = string.Empty;
            string hourText;
            int i;
            string maskedBits;
            int j;
            int k;
            int slot;
            int h;
            int p;
            int pos;
            int num6 = 0;

            // a.Value is an n-by-2 array, so Length / 2 is the number of rows; the standard
            // layouts have one row per day.
            for (k = 0; k < a.Value.Length / 2; k++)
            {
                num6 = a.Value[k, 0];
                int length = a.Value[k, 1];
                // Stops at the first row reaching past patternLength instead of letting Substring
                // throw. With a 30-character text, Friday's row {30, 6} would end at 36, so its
                // slice is empty, and so is Saturday's.
                if ((num6 > this.patternLength) || ((num6 + length) > this.patternLength))
                {
                    break;
                }

                strBinaryChar = strBinaryChar + this.patternText.Substring(num6, length);
            }

            // Masking needs a non-empty slice and a mask. The loop reads one slice character per
            // mask character, so the slice must be at least as long as hexInput or the index
            // throws. Slice characters beyond the mask's length are ignored.
            if (!string.IsNullOrEmpty(strBinaryChar) && this.hasHexInput)
            {
                builder = new StringBuilder();
                for (i = 0; i < this.hexInput.Length; i++)
                {
                    // The mask digit in binary without leading zeros: '8' gives "1000" and '3'
                    // gives "11". The slice digit ANDed with the mask digit is converted the same
                    // way.
                    maskBits = Convert.ToString(long.Parse(this.hexInput[i].ToString(), NumberStyles.HexNumber), 2);
                    long number1 = long.Parse(this.hexInput[i].ToString(), NumberStyles.HexNumber);
                    long number2 = long.Parse(strBinaryChar[i].ToString(), NumberStyles.HexNumber);
                    maskedBits = Convert.ToString(number1 & number2, 2);
                    // A mask digit of 0 contributes no bits at all.
                    if ((maskBits.Length != 1) || (maskBits[0] != '0'))
                    {
                        // A mask string shorter than four characters is prefixed with a resource
                        // string, up to four times, until it is at least four characters long.
                        if (maskBits.Length < 4)
                        {
                            for (h = 0; h < 4; h++)
                            {
                                if (maskBits.Length >= 4)
                                {
                                    break;
                                }

                                maskBits = ResourceStrings.GetString(-1403012102) + maskBits;
                            }
                        }

                        // When the AND result is shorter than the mask string, it is prefixed with
                        // the same resource string until its length reaches pos, the number of set
                        // mask bits. Each set bit among the first pos mask positions allows at
                        // most one prefix.
                        if (maskedBits.Length < maskBits.Length)
                        {
                            pos = 0;
                            foreach (char ch in maskBits)
                            {
                                if (ch == '1')
                                {
                                    pos++;
                                }
                            }

                            for (p = 0; p < pos; p++)
                            {
                                if (maskBits[p] == '1')
                                {
                                    if (maskedBits.Length >= pos)
                                    {
                                        break;
                                    }

                                    maskedBits = ResourceStrings.GetString(-1403012102) + maskedBits;
                                }
                            }
                        }

                        // Keeps the result bit at each position where the mask has a 1, or appends
                        // '0' where the result is too short. With mask 'F', slice digit 'A' yields
                        // 1010. With mask '8', digit 'A' yields 1 and digit '3' yields 0, since 8
                        // AND 3 is 0.
                        for (j = 0; j < maskBits.Length; j++)
                        {
                            if (maskBits[j] == '1')
                            {
                                if (j < maskedBits.Length)
                                {
                                    builder.Append(maskedBits[j]);
                                }
                                else
                                {
                                    builder.Append('0');
                                }
                            }
                        }
                    }
                }

                // Short patterns, under 168 characters, return the collected bit string as it is.
                if (this.shortPattern)
                {
                    strBinaryChar = builder.ToString();
                }
                else
                {
                    // Long patterns are regrouped only when the bit count divided by 4 is exactly
                    // 24, that is 96 to 99 bits; any other count is returned as raw bits.
                    if ((builder.Length > 0) && ((builder.Length / 4) == 24))
                    {
                        hourText = string.Empty;
                        if (this.useAlternateSymbols)
                        {
                            // With alternate symbols, each 4-bit group becomes one of two resource
                            // strings, depending on whether it equals a given resource string,
                            // ignoring case.
                            for (slot = 0; slot < 24; slot++)
                            {
                                if (string.Compare(builder.ToString(slot * 4, 4),
                                                          ResourceStrings.GetString(-1403071454), true) ==
                                    0)
                                {
                                    hourText = hourText + ResourceStrings.GetString(-1403012102);
                                }
                                else
                                {
                                    hourText = hourText + ResourceStrings.GetString(-1403026748);
                                }
                            }
                        }
                        else
                        {
                            // Otherwise each group is read as a binary number, with "1010" giving
                            // 10, and formatted with a resource format string.
                            string hourBits = string.Empty;
                            for (num6 = 0; num6 < 24; num6++)
                            {
                                hourBits = builder.ToString(num6 * 4, 4);
                                hourText = hourText + Convert.ToInt32(hourBits, 2).ToString(ResourceStrings.GetString(-1403071482));
                            }
                        }

                        // The builder's content is replaced only when at least one hour produced
                        // text.
                        if (!string.IsNullOrEmpty(hourText))
                        {
                            builder.Length = 0;
                            builder.Append(hourText);
                        }
                    }

                    strBinaryChar = builder.ToString();
                }
            }

            return strBinaryChar;
        }

        /// <summary>
        /// Returns false for null or empty text and on any exception. Otherwise it returns true
        /// when every character equals a, ignoring case, so 'f' and 'F' match.
        /// </summary>
        private bool IsUniform(char a, string b)
        {
            bool allMatch;
            try
            {
                if (string.IsNullOrEmpty(b))
                {
                    allMatch = false;
                }
                else
                {
                    string expectedChar = a.ToString().ToLower();
                    string lowerText = b.ToLower();

                    for (int i = 0; i < lowerText.Length; i++)
                    {
                        char ch = lowerText[i];
                        if (string.Compare(expectedChar, ch.ToString(), true) != 0)
                        {
                            return false;
                        }
                    }

                    allMatch = true;
                }
            }
            catch
            {
                allMatch = false;
            }

            return allMatch;
        }

        /// <summary>
        /// GetStandardLayouts uses the member values 0 to 6, Sunday first, as day indexes, and the
        /// member names appear in the output text. Reordering or renaming members therefore changes
        /// the slicing or the output. dayCount counts these members.
        /// </summary>
        public enum Weekday
        {
            Sunday,
            Monday,
            Tuesday,
            Wednesday,
            Thursday,
            Friday,
            Saturday
        }
    }
}

/*
 * Holds four title and description label pairs for the current product. Two static sets are built
 * from resource strings when the type is first initialized, so both are built whichever product is
 * running. GetForCurrentProduct returns the Teams set when ProductInfo reports Teams and the
 * default set otherwise. The label setters are private, so a set can't be replaced from outside,
 * but the ProductLabel objects are shared by all callers and have public setters.
 */
using Ellavan.O365.Spa.Core;

internal sealed class ProductLabelSet
{
    private ProductLabel _primaryLabel;
    private ProductLabel _secondaryLabel;
    private ProductLabel _tertiaryLabel;
    private ProductLabel _quaternaryLabel;

    private static readonly ProductLabelSet DefaultLabels = CreateDefaultLabels();
    private static readonly ProductLabelSet TeamsLabels = CreateTeamsLabels();

    public static ProductLabelSet GetForCurrentProduct()
    {
        // The product is checked again on every call, so the choice follows whatever
        // ProductInfo.Get returns at that moment.
        if (ProductInfo.Get().IsTeams)
        {
            return TeamsLabels;
        }

        return DefaultLabels;
    }

    /// <summary>
    /// Each label takes its description and its title from separate resource ids; ProductLabel
    /// later exposes these as the app id and the app name.
    /// </summary>
    private static ProductLabelSet CreateDefaultLabels()
    {
        var labels = new ProductLabelSet();

        var primary = new ProductLabel();
        primary.SetDescription(ResourceStrings.GetString(977381782));
        primary.SetTitle(ResourceStrings.GetString(977381827));
        labels.SetPrimaryLabel(primary);

        var secondary = new ProductLabel();
        secondary.SetDescription(ResourceStrings.GetString(977381871));
        secondary.SetTitle(ResourceStrings.GetString(977381908));
        labels.SetSecondaryLabel(secondary);

        var tertiary = new ProductLabel();
        tertiary.SetDescription(ResourceStrings.GetString(977381970));
        tertiary.SetTitle(ResourceStrings.GetString(977382015));
        labels.SetTertiaryLabel(tertiary);

        var quaternary = new ProductLabel();
        quaternary.SetDescription(ResourceStrings.GetString(977382069));
        // Uses the same title resource as the tertiary label.
        quaternary.SetTitle(ResourceStrings.GetString(977382015));
        labels.SetQuaternaryLabel(quaternary);

        return labels;
    }

    /// <summary>
    /// Built the same way as the default set, with a separate group of resource ids.
    /// </summary>
    private static ProductLabelSet CreateTeamsLabels()
    {
        var labels = new ProductLabelSet();

        var primary = new ProductLabel();
        primary.SetDescription(ResourceStrings.GetString(977382114));
        primary.SetTitle(ResourceStrings.GetString(977382159));
        labels.SetPrimaryLabel(primary);

        var secondary = new ProductLabel();
        secondary.SetDescription(ResourceStrings.GetString(977382256));
        secondary.SetTitle(ResourceStrings.GetString(977382301));
        labels.SetSecondaryLabel(secondary);

        var tertiary = new ProductLabel();
        tertiary.SetDescription(ResourceStrings.GetString(977382434));
        tertiary.SetTitle(ResourceStrings.GetString(977382479));
        labels.SetTertiaryLabel(tertiary);

        var quaternary = new ProductLabel();
        quaternary.SetDescription(ResourceStrings.GetString(977382626));
        // Uses the same title resource as the Teams tertiary label.
        quaternary.SetTitle(ResourceStrings.GetString(977382479));
        labels.SetQuaternaryLabel(quaternary);

        return labels;
    }

    /// <summary>
    /// Returns the shared instance, so any change made through its setters is seen by every caller.
    /// </summary>
    public ProductLabel GetPrimaryLabel()
    {
        return _primaryLabel;
    }

    private void SetPrimaryLabel(ProductLabel label)
    {
        _primaryLabel = label;
    }

    public ProductLabel GetSecondaryLabel()
    {
        return _secondaryLabel;
    }

    private void SetSecondaryLabel(ProductLabel label)
    {
        _secondaryLabel = label;
    }

    public ProductLabel GetTertiaryLabel()
    {
        return _tertiaryLabel;
    }

    private void SetTertiaryLabel(ProductLabel label)
    {
        _tertiaryLabel = label;
    }

    public ProductLabel GetQuaternaryLabel()
    {
        return _quaternaryLabel;
    }

    private void SetQuaternaryLabel(ProductLabel label)
    {
        _quaternaryLabel = label;
    }

    /// <summary>
    /// A mutable pair of strings; the title and description stay null until they are set.
    /// </summary>
    public sealed class ProductLabel
    {
        private string _title;
        private string _description;

        public string GetTitle()
        {
            return _title;
        }

        public void SetTitle(string title)
        {
            _title = title;
        }

        public string GetDescription()
        {
            return _description;
        }

        public void SetDescription(string description)
        {
            _description = description;
        }

        /// <summary>The app's name is the label's title (the tertiary and quaternary apps share it).</summary>
        public string GetAppName()
        {
            return GetTitle();
        }

        /// <summary>The app's id is the label's description, different for every app.</summary>
        public string GetAppId()
        {
            return GetDescription();
        }
    }
}

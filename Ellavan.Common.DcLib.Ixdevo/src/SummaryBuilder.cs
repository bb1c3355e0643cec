/*
 * Builds one summary string during type initialization from labels and keys held by other static
 * classes. Each value is written on its own line and followed by a semicolon that begins the next
 * line.
 */
using System.Text;

internal static class SummaryBuilder
{
    public static readonly string Summary;

    static SummaryBuilder()
    {
        // For two values a and b the text would be a, newline, ";b", newline, ";", where the
        // newline is Environment.NewLine. The summary therefore ends with a lone semicolon.
        var builder = new StringBuilder();
        // Reading each field first runs that class's static initializer, and an exception there
        // surfaces here as TypeInitializationException.
        builder.AppendLine(ResourceStrings.FourthMessage);
        builder.Append(';');
        builder.AppendLine(ErrorLabels.SeventhErrorLabel);
        builder.Append(';');
        builder.AppendLine(SettingKeys.ThirdSettingKey);
        builder.Append(';');
        builder.AppendLine(DocumentNameQueries.FirstQuery);
        builder.Append(';');
        builder.AppendLine(DocumentNameQueries.SecondQuery);
        builder.Append(';');
        builder.AppendLine(FieldLabels.SixthLabel);
        builder.Append(';');
        builder.AppendLine(FieldLabels.SeventhLabel);
        builder.Append(';');
        builder.AppendLine(FieldLabels.EighthLabel);
        builder.Append(';');
        builder.AppendLine(LabelCatalog.HeaderLabel);
        builder.Append(';');
        builder.AppendLine(LabelCatalog.NoteLabel);
        builder.Append(';');
        builder.AppendLine(ConfigKeys.ThirdConfigKey);
        builder.Append(';');
        builder.AppendLine(ConfigKeys.FourthConfigKey);
        builder.Append(';');
        Summary = builder.ToString();
    }
}

/*
 * Turns escaped names back into plain text, where a caret followed by four hex digits stands for
 * one character; everything else is copied through unchanged.
 */
using System;
using System.Globalization;
using System.Text;
using Ellavan.ADA.ActiveDirectory.Services;

internal sealed class CaretHexNameTranslator : INameTranslator
{
    public string ConvertName(string name)
    {
        return Unescape(name);
    }

    private static string Unescape(string name)
    {
        StringBuilder builder = new StringBuilder(name.Length);
        int index = 0;
        // The loop stops four characters before the end so that a caret always has four characters
        // to read, and the tail is copied after the loop. Example: "a^0041b" yields "aAb", and a
        // name of four characters or fewer is appended whole.
        for (; index < name.Length - 4; index++)
        {
            bool converted = false;
            if (name[index] == '^')
            {
                string hex = name.Substring(index + 1, 4);
                int code = 0;
                if (int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                {
                    try
                    {
                        // Code points that ConvertFromUtf32 rejects, such as surrogates, throw
                        // here and leave the caret copied literally.
                        builder.Append(char.ConvertFromUtf32(code));
                        converted = true;
                        index += 4;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }
                }
            }
            if (!converted)
                builder.Append(name[index]);
        }
        CollectionHelpers.AppendSubstring(builder, name, Math.Max(index, name.Length - 4));
        return builder.ToString();
    }
}

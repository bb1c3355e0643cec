/*
 * Joins path segments left to right, by default with the platform directory separator, leaving
 * exactly one separator between each pair of non-empty pieces.
 */
using System;
using System.IO;

internal static class PathCombiner
{
    public static string CombinePaths(string basePath, string[] parts)
    {
        return CombineAllWithSeparator(Path.DirectorySeparatorChar, basePath, parts);
    }

    public static string CombineWithSeparator(char separator, string left, string right)
    {
        // A null or empty side is skipped with no separator added, so ("", "b") gives "b".
        if (string.IsNullOrEmpty(left))
        {
            return right;
        }
        if (string.IsNullOrEmpty(right))
        {
            return left;
        }
        // With '/' as the separator, "a//" and "/b" trim to "a" and "b", which gives "a/b".
        return string.Concat(left.TrimEnd(separator), separator.ToString(), right.TrimStart(separator));
    }

    public static string CombineAllWithSeparator(char separator, string basePath, string[] parts)
    {
        if (parts == null)
        {
            throw new ArgumentNullException(LogStrings.Get(-1764775069));
        }
        string result = basePath;
        foreach (string part in parts)
        {
            result = CombineWithSeparator(separator, result, part);
        }
        return result;
    }
}

/*
 * Fixed version marks that readers compare against the server version. System.Version compares
 * each part as an integer, so 10.50 ranks above 10.9.
 */
using System;

internal static class SqlServerVersions
{
    public static readonly Version Version10 = new Version(10, 0);
    public static readonly Version Version10_50 = new Version(10, 50);
    public static readonly Version Version11 = new Version(11, 0);
    public static readonly Version Version12 = new Version(12, 0);
    public static readonly Version Version13 = new Version(13, 0);
    public static readonly Version Version14 = new Version(14, 0);
    public static readonly Version Version15 = new Version(15, 0);
    public static readonly Version Version16 = new Version(16, 0);
}

/*
 * Holds four read-only string fields, each a short run of digits, for shared use.
 */
using System;

internal static class StringConstants
{
    public static readonly String TextOne = "11";
    public static readonly String TextTwo = "12";
    public static readonly String TextThree = "15";
    public static readonly String TextFour = "0";
}

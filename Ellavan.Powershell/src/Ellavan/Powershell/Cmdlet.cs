/*
 * Splits a cmdlet name at the first '-' into Prefix and Type. For example, "Get-Mailbox" gives
 * Prefix "Get" and Type "Mailbox". A name without '-' makes Parse throw.
 */
using System;

namespace Ellavan.Powershell
{
    public class Cmdlet
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Prefix { get; set; }
    }

    public static class CmdletParser
    {
        public static Cmdlet Parse(string cmdlet)
        {
            var splited = cmdlet.Split('-');
            var c = new Cmdlet()
            {
                Name = cmdlet,
                Prefix = splited[0],
                Type = splited[1],

            };
            return c;
        }
    }
}

/*
 * Writes log messages to standard output, one line per call, built from a fixed prefix, a local
 * timestamp, a level marker and the message. With coloring on, Error prints in red, Warning in
 * yellow, and Debug, Info and Verbose in white; with it off, lines are written plain. The five
 * level methods share this layout and differ only in color and marker.
 */
using System;

namespace Ellavan.O365.Teams.Common.Logging
{
    public class ConsoleWriter : ILogWriter
    {
        /// <summary>
        /// Fixed at construction; decides for the writer's whole lifetime whether each line is
        /// colored.
        /// </summary>
        private bool useColoring;
        private string name;

        public ConsoleWriter(bool useColoring)
        {
            Name = Constants.ConsoleWriterName;
            this.useColoring = useColoring;
        }

        /// <summary>
        /// Starts as the constant console writer name; only code inside this assembly can change
        /// it.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }

            internal set
            {
                name = value;
            }
        }

        public void Debug(string msg)
        {
            if (useColoring)
            {
                // Setting the color, writing and resetting happen under one lock on Console.Out,
                // so another thread that takes the same lock cannot print between the color change
                // and the reset.
                lock (Console.Out)
                {
                    Console.ForegroundColor = ConsoleColor.White;

                    Console.WriteLine(Constants.Prefix + CurrentTime() + Constants.DebugStrPrefix + msg);

                    Console.ResetColor();
                }
            }
            else
            {
                // Without coloring no lock is taken, and the line goes out in whatever color the
                // console currently has.
                Console.WriteLine(Constants.Prefix + CurrentTime() + Constants.DebugStrPrefix + msg);
            }
        }

        public void Error(string msg)
        {
            if (useColoring)
            {
                lock (Console.Out)
                {
                    Console.ForegroundColor = ConsoleColor.Red;

                    Console.WriteLine(Constants.Prefix + CurrentTime() + Constants.ErrorStrPrefix + msg);

                    Console.ResetColor();
                }
            }
            else
            {
                Console.WriteLine(Constants.Prefix + CurrentTime() + Constants.ErrorStrPrefix + msg);
            }
        }

        public void Info(string msg)
        {
            if (useColoring)
            {
                lock (Console.Out)
                {
                    Console.ForegroundColor = ConsoleColor.White;

                    Console.WriteLine(Constants.Prefix + CurrentTime() + Constants.InfoStrPrefix + msg);

                    Console.ResetColor();
                }
            }
            else
            {
                Console.WriteLine(Constants.Prefix + CurrentTime() + Constants.InfoStrPrefix + msg);
            }
        }

        public void Verbose(string msg)
        {
            if (useColoring)
            {
                lock (Console.Out)
                {
                    Console.ForegroundColor = ConsoleColor.White;

                    Console.WriteLine(Constants.Prefix + CurrentTime() + Constants.VerboseStrPrefix + msg);

                    Console.ResetColor();
                }
            }
            else
            {
                Console.WriteLine(Constants.Prefix + CurrentTime() + Constants.VerboseStrPrefix + msg);
            }
        }

        public void Warning(string msg)
        {
            if (useColoring)
            {
                lock (Console.Out)
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;

                    Console.WriteLine(Constants.Prefix + CurrentTime() + Constants.WarningStrPrefix + msg);

                    Console.ResetColor();
                }
            }
            else
            {
                Console.WriteLine(Constants.Prefix + CurrentTime() + Constants.WarningStrPrefix + msg);
            }
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose() { }

        private string CurrentTime()
        {
            // "hh" is the 12-hour clock and the format has no AM/PM marker, so 13:05:09 prints as
            // "01.05.09", the same as 01:05:09.
            return DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss");
        }

    }
}

/*
 * Turns the command-line arguments into a flag that says whether the host runs as a console
 * process.
 */
namespace Ellavan.Spa.Services.SpaServiceHost
{
    class StartupOptions
    {
        private bool _isConsole;

        private StartupOptions(bool isConsole)
        {
            InitIsConsole(isConsole);
        }

        public bool IsConsole => _isConsole;

        private void InitIsConsole(bool isConsole)
        {
            _isConsole = isConsole;
        }

        public static StartupOptions Parse(string[] args)
        {
            // Only the first argument is read. bool.Parse accepts "true" or "false" in any letter
            // case and throws FormatException for anything else; with no arguments the flag is
            // false.
            if (args.Length > 0)
            {
                return new StartupOptions(bool.Parse(args[0]));
            }

            return new StartupOptions(false);
        }
    }
}

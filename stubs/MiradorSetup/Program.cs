// Stand-in for the MIRADOR installer, which is the product's own binary and is never committed.
// It is embedded when src/MiradorInstaller/Tools/Installers/MIRADOR.exe is absent, installs
// nothing, and only answers the silent install that the program asks for.
namespace MiradorSetup
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // "/quiet" is the silent install: it succeeds; anything else fails.
            return args.Length == 1 && args[0] == "/quiet" ? 0 : 1;
        }
    }
}

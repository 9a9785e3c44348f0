// Stand-in for HERO_CheckTelrevexBoards.exe, an outside Windows tool that checks (and with "\F"
// repairs) the TELREVEX USB boards' driver installation. There is no Windows driver installation
// here: it reports "no problem" (exit code 0), the code the starter reads as such.
namespace HERO_CheckTelrevexBoards
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            return 0;
        }
    }
}

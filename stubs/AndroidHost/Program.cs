// Stands in for an Android device with its user: starts the app (see Host) and reads the user's
// commands from stdin, one a line, printing what the screen shows after the start and on "screen".
//   dotnet run --project stubs/AndroidHost [-- --data <folder>] [--tablet]
// The data folder (default: "data" beside the program) keeps the app's database, settings and files,
// so a second start finds them.
using System;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int lData = Array.IndexOf(args, "--data");
            if (lData >= 0 && lData + 1 >= args.Length)
            {
                Console.Error.WriteLine("usage: AndroidHost [--data <folder>] [--tablet]");
                return 2;
            }
            // The device is a tablet, not a phone: the display the app measures is a tablet's.
            Android.Util.DisplayMetrics.Tablet = Array.IndexOf(args, "--tablet") >= 0;
            // The app's own console lines are its log (logcat on a device): they go to stderr, the screen to stdout.
            var lScreen = Console.Out;
            Console.SetOut(Console.Error);
            try
            {
                Host.Start(lData >= 0 ? args[lData + 1] : null);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("The app did not start: " + ex);
                return 1;
            }
            lScreen.WriteLine(Host.Screen());
            lScreen.WriteLine("commands: " + Host.Commands);
            for (string lLine = Console.ReadLine(); lLine != null && lLine.Trim() != "quit"; lLine = Console.ReadLine())
            {
                if (lLine.Trim().Length > 0)
                {
                    lScreen.WriteLine(Host.Execute(lLine));
                }
            }
            return 0;
        }
    }
}

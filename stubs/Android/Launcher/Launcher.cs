// Stand-in for the Android launcher (not real Android): runs the app's MainLauncher activity on the terminal phone.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Emulator;

static class Launcher
{
    const string Help = "commands: tap <text> | type <label> = <text> | scan <text> | back | ok | yes | no | answer <text> | help | quit";

    static void Main(string[] args)
    {
        // Finds the activity by reflection, taking the first type in the entry assembly marked
        // MainLauncher; on Android the launcher instead starts the activity that the manifest
        // declares for it.
        var activity = Assembly.GetEntryAssembly().GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        Console.WriteLine(Help);
        var phone = Phone.Start(activity);
        string shown = null;
        var quit = false;
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
            {
                var command = line;
                phone.Post(_ => shown = Run(phone, command) ? null : shown, null);
            }
            phone.Post(_ => quit = true, null);
        }) { IsBackground = true }.Start();
        phone.Pump(() =>
        {
            var screen = phone.Screen();
            if (screen != shown)
            {
                Console.WriteLine(new string('-', 40) + Environment.NewLine + (shown = screen));
            }
            return quit;
        }, Timeout.Infinite);
    }

    static bool Run(Phone phone, string command)
    {
        var verb = command.Split(' ')[0];
        var arg = command.Substring(verb.Length).Trim();
        try
        {
            switch (verb)
            {
                case "tap":
                    phone.Tap(arg);
                    break;
                case "type":
                    var parts = arg.Split('=', 2);
                    phone.Type(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : "");
                    break;
                case "scan":
                    phone.Scan(arg);
                    break;
                case "back":
                    phone.Back();
                    break;
                case "ok":
                case "yes":
                    phone.Answer(true);
                    break;
                case "no":
                    phone.Answer(false);
                    break;
                case "answer":
                    phone.Answer(true, arg);
                    break;
                case "":
                    return true;
                default:
                    Console.WriteLine(Help);
                    return false;
            }
        }
        catch (InvalidOperationException e)
        {
            Console.WriteLine("! " + e.Message);
            return false;
        }
        return true;
    }
}

// Plays the phone: boots the app on the Android stand-in, with the token service stand-in beside
// it, and takes one command a line from standard input, printing the screen after each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Host;

// The first argument is the app data folder, by default phone-data under the working directory.
// The second is the token service port, 5080 by default; int.Parse throws on a non-number before
// anything has started.
var files = Path.GetFullPath(args.Length > 0 ? args[0] : "phone-data");
var port = args.Length > 1 ? int.Parse(args[1]) : 5080;
var server = TokenServer.Server.Start(Path.Combine(AppContext.BaseDirectory, "data"), port);
Console.WriteLine("token service on http://127.0.0.1:" + port + "/, app data in " + files);
var phone = Phone.Boot(typeof(itoken.App).Assembly, files);
// Maps each Activity subclass in the app assembly to its short type name, so "start HomeActivity"
// finds it by that name; ToDictionary throws at start-up if two such classes share a name.
var activities = typeof(itoken.App).Assembly.GetTypes().Where(t => typeof(Android.App.Activity).IsAssignableFrom(t)).ToDictionary(t => t.Name);

for (var line = Console.ReadLine(); line != null && line != "quit"; line = Console.ReadLine())
{
    // Splits the line into the command and the rest of the line; rest stays null when the command
    // has no argument.
    var words = line.Trim().Split(' ', 2);
    var rest = words.Length > 1 ? words[1] : null;
    try
    {
        switch (words[0])
        {
            case "launch": phone.Launch(); break;
            case "start":
                var parts = rest.Split(' ');
                // Every KEY=VALUE word after the activity name becomes a string extra; a word
                // without '=' makes p[1] throw, and the catch below reports it.
                phone.Start(activities[parts[0]], parts.Skip(1).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => (object)p[1]));
                break;
            case "screen": break;
            case "tap": phone.Tap(rest); break;
            case "type": phone.Type(rest.Split(' ', 2)[0], rest.Split(' ', 2)[1]); break;
            case "done": phone.Done(rest); break;
            case "back": phone.Back(); break;
            case "home": phone.Home(); break;
            case "return": phone.Launch(); break;
            case "hold": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest))); break;
            case "camera": phone.Camera(rest); break;
            case "pick": phone.Pick(rest); break;
            case "grant": phone.AnswerPermission(true); break;
            case "deny": phone.AnswerPermission(false); break;
            case "dialog": phone.DialogButton(rest); break;
            case "network": phone.NetworkOn = rest == "on"; break;
            case "rooted": phone.Rooted = rest == "on"; break;
            // A blank line skips the pause, the wait and the screen print.
            case "": continue;
            default: Console.WriteLine("commands: launch, start ACTIVITY [KEY=VALUE ...], screen, tap ID|TEXT, type ID TEXT, done ID, back, home, return, hold SECONDS, camera FILE, pick [FILE], grant, deny, dialog BUTTON, network on|off, rooted on|off, quit"); continue;
        }
        // Pauses 300 ms and then waits on WaitIdle, so the screen printed below comes after the
        // command's effects.
        Thread.Sleep(300);
        phone.WaitIdle();
    }
    catch (Exception e)
    {
        // Prints the inner exception's message when there is one, and the loop goes on; the screen
        // is still printed after a failure.
        Console.WriteLine("! " + (e.InnerException ?? e).Message);
    }
    Console.Write(phone.Screen());
}
// Reached at end of input or on quit; blocks until the token service has stopped.
server.StopAsync().Wait();

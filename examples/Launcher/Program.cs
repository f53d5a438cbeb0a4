// Starts SytaNia on the Android host stand-in and does the host's part: it prints the screen, then reads lines
// that do what the user's fingers and the page's script do, and after each prints the screen and what changed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using AndroidHost;

static class Program
{
    /// <summary>
    /// Calls started by the "call" command, each with its method name; Show prints a result once
    /// its task completes and drops it, and lists the others as still waiting.
    /// </summary>
    private static readonly List<(string Method, Task<string> Call)> pending = new List<(string, Task<string>)>();
    /// <summary>
    /// Per label, how many records New has printed so far, so each Show prints only the records
    /// added since the previous one.
    /// </summary>
    private static readonly Dictionary<string, int> seen = new Dictionary<string, int>();

    private static void Main(string[] args)
    {
        // Starts with the first command-line argument, or null when none is given, the same as a
        // bare "start" command.
        Host.Start(args.FirstOrDefault());
        Show();
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // Blank lines and lines starting with # are skipped without printing the screen; the #
            // test looks at the untrimmed line.
            if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try { Run(line.Trim()); }
            catch (Exception e) { Console.WriteLine("! " + (e.InnerException ?? e).Message); }
            Show();
        }
    }

    private static void Run(string line)
    {
        var verb = line.Split(' ')[0];
        var rest = line.Substring(verb.Length).Trim();
        // At most two parts, so the second keeps its spaces: "type name Ann Lee" gives verb
        // "type", then words "name" and "Ann Lee".
        var words = rest.Split(' ', 2);
        switch (verb)
        {
            case "start": Host.Start(rest.Length > 0 ? rest : null); break;
            case "click": Host.Click(rest); break;
            case "type": Host.Type(words[0], words.Length > 1 ? words[1] : ""); break;
            case "select": Host.Select(words[0], words[1]); break;
            case "back": Host.Back(); break;
            case "menu": Host.Menu(rest); break;
            case "answer": Host.Answer(rest); break;
            case "key": Host.Key(Enum.Parse<Keycode>(rest)); break;
            case "broadcast":
                // Each space-separated key=value pair becomes an extra, split at its first '=':
                // "broadcast X a=1 b=c=d" gives a=1 and b=c=d.
                Host.Broadcast(words[0], words.Length < 2 ? new Dictionary<string, string>()
                    : words[1].Split(' ').Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p[1]));
                break;
            case "call":
                // Arguments after the method are separated by " | ": "call print a | b c" passes
                // "a" and "b c".
                var call = Host.CallAsync(words[0], words.Length > 1 ? words[1].Split(" | ") : new string[0]);
                pending.Add((words[0], call));
                // Waits up to three seconds; whether the result comes now or later, Show prints it
                // from pending.
                call.Wait(3000);
                break;
            case "pair": Devices.Pair(words[0], words[1]); break;
            case "network": Devices.AddNetworkDevice(words[0], words[1]); break;
            case "bluetooth": Devices.BluetoothEnabled = rest == "on"; break;
            case "install": Host.InstalledApps.Add(rest); break;
            case "camera":
                ZXing.Mobile.MobileBarcodeScanner.InFrontOfCamera = rest.Length == 0 ? null
                    : new ZXing.Result(words[0], null, null, words.Length > 1 ? Enum.Parse<ZXing.BarcodeFormat>(words[1]) : ZXing.BarcodeFormat.EAN_13);
                break;
            case "scan":
                LSPay.Droid.SimulatedTerminal.HoldBarcode(words[0], words.Length > 1 ? Enum.Parse<LSPay.Domain.ExternalAccessoryManagement.BarcodeType>(words[1]) : LSPay.Domain.ExternalAccessoryManagement.BarcodeType.EAN13);
                break;
            case "payapp":
                // Answers the most recent intent sent to the PAX terminal package, approving only
                // for the word "approve"; when none was sent, Last throws.
                var request = Host.SentIntents.Last(s => s.Intent.Package == LSPay.Droid.PaxTerminal.Package).Intent;
                Host.Deliver(LSPay.Droid.PaxApp.Answer(request, rest == "approve"));
                break;
            case "pick":
                Host.Reply(Host.SentIntents.Last(), Result.Ok, new Intent().SetData(Host.ContentUri("documents", rest)));
                break;
            case "screen": break;
            default: throw new ArgumentException("unknown command: " + verb);
        }
        Host.Idle();
    }

    // Prints the screen, then what is new since the last time.
    private static void Show()
    {
        Console.Write(Host.Screen());
        New("toast", Host.Toasts);
        New("page got", Host.Scripts);
        New("sent out", Host.SentIntents.Select(s => s.ToString()).ToList());
        foreach (var device in Devices.Paired.Concat(Devices.Networked).Concat(Devices.Terminals)) New("paper " + device.Name, device.Paper);
        foreach (var done in pending.Where(p => p.Call.IsCompleted).ToList())
        {
            Console.WriteLine(done.Method + " returned: " + (done.Call.IsFaulted ? "! " + done.Call.Exception.InnerException.Message : done.Call.Result));
            pending.Remove(done);
        }
        foreach (var waiting in pending) Console.WriteLine("(" + waiting.Method + " is waiting)");
        New("CRASH", Host.Crashes.Select(c => c.ToString()).ToList());
        Console.WriteLine();
    }

    private static void New(string what, List<string> records)
    {
        List<string> copy;
        // A snapshot taken under the list's lock; records added after it are printed by the next
        // call. With 2 seen and 5 copied, records 3 to 5 print and 5 is stored.
        lock (records) copy = records.ToList();
        seen.TryGetValue(what, out var count);
        foreach (var record in copy.Skip(count)) Console.WriteLine(what + ": " + record);
        seen[what] = copy.Count;
    }
}

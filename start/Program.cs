using System;
using System.Globalization;
using System.IO;
using UnityEngine;

// The start: builds the scene, runs the boot to the main menu, then reads one command a line on
// standard input. Time only moves inside commands, so a script replays the same way every time.
public static class Program
{
    const string Help =
        "commands (one a line):\n" +
        "  run N                  run N frames (1/60 s each)\n" +
        "  wait SECONDS           run frames for that many seconds\n" +
        "  down X Y | move X Y | up   touch at screen pixels (origin bottom left, 1080x1920)\n" +
        "  drag X1 Y1 X2 Y2 [N]   press, slide over N frames (default 10), release\n" +
        "  swipe left|right|up|down\n" +
        "  tap NAME               touch the named object where it is on screen\n" +
        "  doubletap [NAME]       two quick taps (on the object, or the screen centre)\n" +
        "  click NAME             press a UI button (a world button is tapped)\n" +
        "  back                   the back key (Escape)\n" +
        "  answer yes|no          answer the open dialog\n" +
        "  state                  print the game state\n" +
        "  help | quit\n" +
        "options: --prefs FILE (saved data, default beside the program), --fresh (start from no save), --realtime";

    public static int Main(string[] args)
    {
        string prefs = Path.Combine(AppContext.BaseDirectory, "playerprefs.txt");
        bool fresh = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--prefs" && i + 1 < args.Length)
            {
                prefs = args[++i];
            }
            else if (args[i] == "--fresh")
            {
                fresh = true;
            }
            else if (args[i] == "--realtime")
            {
                Driver.RealTime = true;
            }
            else
            {
                Console.WriteLine(Help);
                return args[i] == "--help" || args[i] == "help" ? 0 : 2;
            }
        }
        if (fresh && File.Exists(prefs))
        {
            File.Delete(prefs);
        }

        Scene.Build(prefs);
        int frames = 0;
        while (frames < 60 * 30 && !EngineHost.QuitRequested
            && (frames < 60 || GameManager.Instance == null || GameManager.Instance.GameMode != GameManager.GameModes.MainMenu))
        {
            Driver.Frames(1);
            frames++;
        }
        Driver.Seconds(1f);
        Console.WriteLine("-- booted in " + (frames + 60) + " frames; type 'help' for the commands");
        Console.WriteLine(Driver.State());

        bool interactive = !Console.IsInputRedirected;
        while (!EngineHost.QuitRequested)
        {
            if (interactive)
            {
                Console.Write("> ");
            }
            string line = Console.ReadLine();
            if (line == null)
            {
                break;
            }
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            if (!interactive)
            {
                Console.WriteLine("> " + line);
            }
            try
            {
                if (!Run(line))
                {
                    break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e is ArgumentException || e is FormatException ? e.Message : e.ToString()));
            }
        }
        if (EngineHost.QuitRequested)
        {
            Console.WriteLine("-- the game quit (Application.Quit)");
        }
        return 0;
    }

    static float N(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static bool Run(string line)
    {
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        string cmd = w[0].ToLowerInvariant();
        string rest = line.Substring(w[0].Length).Trim();
        switch (cmd)
        {
            case "quit":
            case "exit":
                return false;
            case "help":
                Console.WriteLine(Help);
                return true;
            case "state":
                Console.WriteLine(Driver.State());
                return true;
            case "run":
                Driver.Frames(w.Length > 1 ? int.Parse(w[1], CultureInfo.InvariantCulture) : 1);
                break;
            case "wait":
                Driver.Seconds(w.Length > 1 ? N(w[1]) : 1f);
                break;
            case "down":
                Need(w, 3);
                Driver.TouchDown(N(w[1]), N(w[2]));
                break;
            case "move":
                Need(w, 3);
                Driver.TouchMove(N(w[1]), N(w[2]));
                break;
            case "up":
                Driver.TouchUp();
                break;
            case "drag":
                Need(w, 5);
                Driver.Drag(N(w[1]), N(w[2]), N(w[3]), N(w[4]), w.Length > 5 ? int.Parse(w[5], CultureInfo.InvariantCulture) : 10);
                Driver.Frames(2);
                break;
            case "swipe":
                Need(w, 2);
                Driver.Swipe(w[1]);
                Driver.Frames(10);
                break;
            case "tap":
                Need(w, 2);
                Driver.Tap(rest);
                Driver.Seconds(0.5f);
                break;
            case "doubletap":
                Driver.DoubleTap(rest.Length > 0 ? rest : null);
                Driver.Frames(10);
                break;
            case "click":
                Need(w, 2);
                Driver.Click(rest);
                Driver.Seconds(0.5f);
                break;
            case "back":
                Driver.Back();
                Driver.Frames(5);
                break;
            case "answer":
                Need(w, 2);
                Driver.Answer(w[1].StartsWith("y", StringComparison.OrdinalIgnoreCase));
                Driver.Frames(2);
                break;
            default:
                throw new ArgumentException("unknown command '" + w[0] + "' (type 'help')");
        }
        Console.WriteLine(Summary());
        return true;
    }

    static void Need(string[] w, int n)
    {
        if (w.Length < n)
        {
            throw new ArgumentException("'" + w[0] + "' needs " + (n - 1) + " argument(s); type 'help'");
        }
    }

    static string Summary()
    {
        GameManager gm = GameManager.Instance;
        string s = "-- mode " + (gm != null ? gm.GameMode.ToString() : "-");
        if (Camera.main != null)
        {
            Vector3 p = Camera.main.transform.position;
            s += ", camera (" + p.x.ToString("0.0", CultureInfo.InvariantCulture) + ", " + p.y.ToString("0.0", CultureInfo.InvariantCulture) + ")";
        }
        if (NativeDialogHost.Pending != null)
        {
            s += ", dialog: " + NativeDialogHost.Pending.Replace("\n", " / ");
        }
        return s;
    }
}

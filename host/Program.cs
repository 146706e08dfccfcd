// The start: a console stand-in for the Unity player. It creates the game's start object, runs
// frames, prints what the screen shows and takes typed input, one command a line:
//   show | tap <object, spaces allowed> | send <object> <method> [<argument>] | open <view path> | key <KeyCode>
//   wait <seconds> | quit
// Options: --data <folder> (where PlayerPrefs and saved files go), --settings <file> (stand-in settings).
// A "registration" setting with a "port" starts the SDK's registration server stand-in there, a
// "plunderleague" setting with a "port" the Plunder League event server's.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HorseRacingHost");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") data = Path.GetFullPath(args[i + 1]);
            else if (args[i] == "--settings") Environment.SetEnvironmentVariable("STANDINS_SETTINGS", Path.GetFullPath(args[i + 1]));
        }
        Application.SetPersistentDataPath(data);
        var registrationPort = (int?)StandIn.StandInSettings.Section("registration")["port"];
        if (registrationPort != null) new StandIn.RegistrationServer(registrationPort.Value);
        var plunderLeaguePort = (int?)StandIn.StandInSettings.Section("plunderleague")["port"];
        if (plunderLeaguePort != null) new StandIn.PlunderLeagueServer(plunderLeaguePort.Value);
        Start();
        EngineLoop.Step();

        string line;
        while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) continue;
            try
            {
                if (!Run(parts)) break;
            }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
        }
        EngineLoop.Quit();
        PlayerPrefs.Save();
        return 0;
    }

    static void Start()
    {
        new GameObject("GameStart").AddComponent<GameStart>();
    }

    static bool Run(string[] p)
    {
        switch (p[0])
        {
            case "quit": return false;
            case "show": Show(); return true;
            case "wait": EngineLoop.Run(float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture)); return true;
            case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), p[1], true)); break;
            case "tap": Find(string.Join(" ", p.Skip(1))).SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver); break;
            case "send": Find(p[1]).SendMessage(p[2], p.Length > 3 ? Argument(p[3]) : null); break;
            case "open":
                var view = File.Exists(p[1]) ? Resources.LoadFile(p[1]) : Resources.Load<GameObject>(p[1]);
                if (view == null) throw new Exception("No view at " + p[1]);
                UnityEngine.Object.Instantiate(view).name = view.name;
                break;
            default: throw new Exception("Unknown command " + p[0]);
        }
        EngineLoop.Step();
        return true;
    }

    static GameObject Find(string name)
    {
        var go = GameObject.Find(name);
        if (go == null) throw new Exception("No active object named " + name);
        return go;
    }

    /// <summary>An object's name, a number or a word.</summary>
    static object Argument(string text)
    {
        var go = GameObject.Find(text);
        if (go != null) return go;
        if (int.TryParse(text, out int i)) return i;
        if (float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f)) return f;
        return text;
    }

    static void Show()
    {
        var sb = new StringBuilder();
        foreach (var root in EngineLoop.Roots) Print(root, 0, sb);
        Console.Write(sb.ToString());
        Console.WriteLine("--");
    }

    static void Print(GameObject go, int depth, StringBuilder sb)
    {
        if (!go.activeInHierarchy) return;
        sb.Append(' ', depth * 2).Append(go.name);
        var label = go.GetComponent<UILabel>();
        if (label != null) sb.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
        var sprite = go.GetComponent<UISprite>();
        if (sprite != null && sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName)) sb.Append(" [").Append(sprite.spriteName).Append(']');
        sb.AppendLine();
        foreach (Transform child in go.transform) Print(child.gameObject, depth + 1, sb);
    }
}

// The example host: it does the Unity engine's part for the two scenes. It builds a scene's objects
// under the names the scripts use, wires their fields, calls Start and Update each frame and carries
// out the commands read from standard input (README.md lists them), then calls OnDestroy.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Instance members of any access, so private Start, Update, OnDestroy and OnTriggerEnter are
    /// found, and private fields marked [SerializeField] get wired.
    /// </summary>
    const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// Maps each name to its object. Place overwrites an entry that has the same name. Several
    /// names can share one object, such as "sd" and the two camera targets.
    /// </summary>
    static readonly Dictionary<string, UnityEngine.Object> scene = new Dictionary<string, UnityEngine.Object>();
    static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
    /// <summary>
    /// The text last printed for each name. A name with no entry counts as "", so an empty text is
    /// never printed.
    /// </summary>
    static readonly Dictionary<string, string> texts = new Dictionary<string, string>();
    /// <summary>
    /// Game seconds, advanced only by Frame and printed as the t= stamp.
    /// </summary>
    static float time;
    /// <summary>
    /// Set by Application.quitting. It ends both the input loop and an unfinished "run".
    /// </summary>
    static bool quit;

    static int Main(string[] args)
    {
        // Makes float.Parse read "0.5", and the F2 and F4 output write '.', whatever the machine's
        // locale is. The tests parse that output with the invariant culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        if (args.Length != 1 || (args[0] != "flight" && args[0] != "chain"))
        {
            Console.Error.WriteLine("usage: example flight|chain");
            return 2;
        }
        // The handler is attached before any script runs, so a quit raised from Start, a frame or
        // a click ends the loop before the next input line is read.
        Application.quitting += () => quit = true;
        if (args[0] == "flight")
        {
            Flight();
        }
        else
        {
            Chain();
        }
        // Wiring happens after the scene is built and before Start. This lets fields find the
        // placed objects by name and gives them values before any script reads them.
        scripts.ForEach(Wire);
        Call(AnyMember, "Start");
        ReportTexts();
        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            // A bad command, such as an unparsable number or an unknown name, is reported on
            // standard error with its line, and the loop reads on. Exceptions thrown inside script
            // methods are caught earlier, in Call.
            try
            {
                Command(line.Trim());
                ReportTexts();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(line + ": " + e.Message);
            }
        }
        // Runs after a quit as well as at end of input.
        Call(AnyMember, "OnDestroy");
        return 0;
    }

    /// <summary>Craft at the origin, ring N at (0, 6, 50·N), landing and launch beyond ring 15.</summary>
    static void Flight()
    {
        Script<cartmove>("cartmove");
        // The craft is "sd", and both camera-target names point to that same object.
        scene["cam_target"] = scene["cam_target2"] = Place("sd");
        Script<cubeSDCollision>("cubeSD");
        // All fifteen rings start with this one white material. The material entries let fields
        // named mat_white and mat_green be wired by name.
        var white = new Material { name = "mat_white" };
        scene["mat_white"] = white;
        scene["mat_green"] = new Material { name = "mat_green" };
        // Ring n is at z = 50·n, so ring 15 is at z = 750, short of the landing at z = 800.
        for (int n = 1; n <= 15; n++)
        {
            Place("ring" + n, 0, 6, 50 * n).AddComponent<MeshRenderer>().material = white;
        }
        Place("cameraStart", -4, 8, 20);
        Place("CubeLanding", 0, 6, 800);
        Place("rocket", 20, 0, 820);
        Place("cameraLaunch", -20, 10, 780);
        Place("cameraLaunch2", 20, 10, 780);
        Place("cameraLaunch3", 0, 20, 760);
        Place("cameraRocket", 0, 60, 760);
        Place("scrollbar").AddComponent<Scrollbar>().value = 0f;
        Place("scrollbar_speed").AddComponent<Scrollbar>().value = 0.5f;
        Place("scrollbar_rot").AddComponent<Scrollbar>().value = 0.5f;
        Place("ToggleSound").AddComponent<Toggle>().isOn = true;
    }

    /// <summary>The drive at the origin, the second sprocket, the 90 links, the hands and the camera.</summary>
    static void Chain()
    {
        var drive = Script<NewBehaviourScript>("sprocket1");
        // SERIAL_PORT, which the tests set to their device's path, replaces the script's own port
        // name.
        drive.portName = Environment.GetEnvironmentVariable("SERIAL_PORT") ?? drive.portName;
        // Each message becomes a "t=… OnDataReceived: message" line, and the tests wait for that
        // line.
        drive.OnDataReceived += message => Print("OnDataReceived", message);
        scene["RotateTarget"] = drive.gameObject;
        Place("rp-315 - 20240416", -0.2924f);
        // 45 pairs give the 90 links, named c1_n and c2_n.
        for (int n = 1; n <= 45; n++)
        {
            Place("CHE35-U_c1_" + n);
            Place("CHE35-U_c2_" + n);
        }
        Place("cubeL", 0.3f, 0.2f);
        Place("cubeR", -0.6f, 0.2f);
        Script<CameraScript>("Main Camera").transform.position = new Vector3(0, 0.1f, -0.5f);
    }

    static GameObject Place(string name, float x = 0, float y = 0, float z = 0)
    {
        var placed = new GameObject(name);
        placed.transform.position = new Vector3(x, y, z);
        scene[name] = placed;
        return placed;
    }

    /// <summary>
    /// Adding the component to scripts is what makes it wired and called. Calls reach scripts in
    /// the order they were created.
    /// </summary>
    static T Script<T>(string name) where T : MonoBehaviour
    {
        var script = Place(name).AddComponent<T>();
        scripts.Add(script);
        return script;
    }

    /// <summary>
    /// Sets each [SerializeField] field and each public field of an engine type to the scene's
    /// object of the field's name, or to that object's component of the field's type, made when
    /// the scene has none.
    /// </summary>
    static void Wire(MonoBehaviour script)
    {
        foreach (var field in script.GetType().GetFields(AnyMember))
        {
            Type type = field.FieldType;
            // Public fields whose type comes from another assembly, such as string or float, are
            // left as the script set them.
            if (field.IsDefined(typeof(SerializeField)) || (field.IsPublic && type.Assembly == typeof(GameObject).Assembly))
            {
                // A name the scene lacks gets a new empty object at the origin. A later field of
                // that name then shares it.
                if (!scene.TryGetValue(field.Name, out var found))
                {
                    found = Place(field.Name);
                }
                // A field typed start_disp of TextMeshProUGUI, for example, gets that component on
                // object "start_disp". A GameObject or Material field gets the object itself.
                if (found is GameObject owner && typeof(Component).IsAssignableFrom(type))
                {
                    found = owner.GetComponent(type) ?? owner.AddComponent(type);
                }
                field.SetValue(script, found);
            }
        }
    }

    static void Call(BindingFlags flags, string method, params object[] arguments)
    {
        foreach (var script in scripts)
        {
            try
            {
                // Scripts without the method are skipped. A script that throws has its inner
                // exception printed, and the remaining scripts still get the call.
                script.GetType().GetMethod(method, flags)?.Invoke(script, arguments);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    static void Frame()
    {
        // A fixed 1/60 s step makes runs repeatable. Time advances before Update, so texts set in
        // this frame carry the new time.
        Time.deltaTime = 1f / 60f;
        time += Time.deltaTime;
        Call(AnyMember, "Update");
        // The key and the button edges last for exactly one Update. mouseX and acceleration stay
        // until changed.
        Input.pressed = KeyCode.None;
        Input.leftButtonDown = Input.leftButtonUp = false;
        ReportTexts();
    }

    /// <summary>Prints each UI text that differs from what was last shown, as a frame shows it.</summary>
    static void ReportTexts()
    {
        // Only GameObjects with a TextMeshProUGUI are checked. Lines come out in the dictionary's
        // enumeration order.
        foreach (var (name, found) in scene)
        {
            var ui = (found as GameObject)?.GetComponent<TextMeshProUGUI>();
            if (ui != null && ui.text != texts.GetValueOrDefault(name, ""))
            {
                texts[name] = ui.text;
                Print(name, ui.text);
            }
        }
    }

    static void Command(string line)
    {
        string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # are ignored; Main has already trimmed the line.
        if (word.Length == 0 || line.StartsWith("#"))
        {
            return;
        }
        // Taking everything after the first word keeps names with spaces, such as "Main Camera",
        // whole.
        string rest = line.Substring(word[0].Length).Trim();
        switch (word[0])
        {
            case "run":
                // "run 0.5" gives round(30) = 30 frames, and "run 11.2" gives 672. A zero or
                // negative time runs no frame.
                for (int frames = (int)Math.Round(float.Parse(rest) * 60); frames > 0 && !quit; frames--)
                {
                    Frame();
                }
                break;
            case "key":
                Input.pressed = Enum.Parse<KeyCode>(rest);
                Frame();
                break;
            case "mouse":
                // A word other than down or up clears both edges and still runs one frame.
                Input.leftButtonDown = rest == "down";
                Input.leftButtonUp = rest == "up";
                Frame();
                break;
            case "mousex":
                Input.mouseX = float.Parse(rest);
                break;
            case "click":
                // Calls the public method with no arguments on each script that has it, without
                // running a frame.
                Call(BindingFlags.Instance | BindingFlags.Public, rest);
                break;
            case "slider":
                // The name is every word between the command and the last one, so "slider
                // scrollbar_speed 0.75" sets that scrollbar to 0.75.
                Get(string.Join(" ", word[1..^1])).GetComponent<Scrollbar>().value = float.Parse(word[^1]);
                break;
            case "toggle":
                Get("ToggleSound").GetComponent<Toggle>().isOn = rest == "on";
                break;
            case "tilt":
                Input.acceleration = Vector(word);
                break;
            case "move":
                // "move cubeR 0 0.05 0" takes cubeR as the name and (0, 0.05, 0) as the position.
                Get(string.Join(" ", word[1..^3])).transform.position = Vector(word);
                break;
            case "hit":
                var other = Get(rest);
                // The object gets a Collider if it has none. No frame is run.
                Call(AnyMember, "OnTriggerEnter", other.GetComponent<Collider>() ?? other.AddComponent<Collider>());
                break;
            case "show":
                var shown = Get(rest);
                var material = shown.GetComponent<MeshRenderer>()?.material;
                // Host.Shown and Host.Part parse this exact layout. "none" means there is no
                // MeshRenderer.
                Console.WriteLine($"{rest}: position {Text(shown.transform.position)} euler {Text(shown.transform.eulerAngles)} active {shown.activeSelf} material {material?.name ?? "none"}");
                break;
            default:
                Console.Error.WriteLine("unknown command: " + line);
                break;
        }
    }

    /// <summary>
    /// An unknown name throws KeyNotFoundException, and a material entry throws
    /// InvalidCastException.
    /// </summary>
    static GameObject Get(string name) => (GameObject)scene[name];

    /// <summary>The last three words as a vector.</summary>
    static Vector3 Vector(string[] word) => new Vector3(float.Parse(word[^3]), float.Parse(word[^2]), float.Parse(word[^1]));

    static string Text(Vector3 v) => $"({v.x:F4}, {v.y:F4}, {v.z:F4})";

    static void Print(string name, string text) => Console.WriteLine($"t={time:F2} {name}: {text}");
}

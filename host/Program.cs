// The console host: it does Unity's part for the viewer. It loads the scene that the code looks
// up, runs frames, and routes the commands typed on standard input, one a line, to the viewer.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using LukeWaffel.BUI;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// Static state shared by the commands. Load must run before Run or Scene, since both read viewer
/// and infoText.
/// </summary>
public static class Host
{
    public static openButton viewer;
    public static TMP_Text infoText;

    // The scene: every object the code finds by name or is handed.
    public static openButton Load(RuntimePlatform platform)
    {
        EngineLoop.Reset();
        Application.platform = platform;
        // Touch counts as supported only on Android, so every other platform takes the viewer's
        // mouse path in Update.
        Input.touchSupported = platform == RuntimePlatform.Android;

        PostProcessVolume volume = new GameObject("PP Volume").AddComponent<PostProcessVolume>();
        volume.profile.AddSettings<Bloom>();
        volume.profile.AddSettings<AmbientOcclusion>();

        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        // The viewer finds these by name. AtomSymbol and submitAtomSymbolGo, for example, are
        // scaled into view after a grid hit.
        foreach (string name in new[] { "GridSize", "UnitSize", "DummyTextGridSize", "DummyTextUnitSize", "AtomSymbol", "submitAtomSymbolGo" })
        {
            new GameObject(name).transform.parent = canvas.transform;
        }
        UIObject<Toggle>("ShowAxisToggle", canvas);
        UIObject<Toggle>("ShowUnitCellToggle", canvas);
        // selectButtonOnClick tints this object's Image, so it needs that component.
        UIObject<Image>("SelectButton", canvas);
        infoText = UIObject<TMP_Text>("InfoText", canvas);

        GameObject viewerObject = new GameObject("Viewer");
        GameObject camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 0f, -10f);
        camera.transform.parent = viewerObject.transform;
        viewer = viewerObject.AddComponent<openButton>();
        // This is set before the first frame, so text the viewer writes from then on lands in
        // infoText.
        viewer.m_MyText = infoText;

        // Start runs in the first frame; what it queues shows in the second.
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
        return viewer;
    }

    static T UIObject<T>(string name, GameObject canvas) where T : Component, new()
    {
        GameObject go = new GameObject(name);
        go.transform.parent = canvas.transform;
        return go.AddComponent<T>();
    }

    // Runs one command and the frames after it; returns what the info text gained, or the
    // scene's listing.
    public static string Run(string line)
    {
        // A null separator splits on any whitespace, and empty entries are dropped. A blank line
        // therefore returns "" without running a frame.
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string before = infoText.text, output = "";
        // Every command that reaches the loop runs at least one frame, so Update sees the input it
        // set.
        int frames = 1;
        try
        {
            switch (words[0])
            {
                case "set":
                    // Only public fields are found. The value is the rest of the line rejoined by
                    // single spaces and converted with the invariant culture, so "0.5" parses in
                    // any locale.
                    FieldInfo field = typeof(openButton).GetField(words[1]);
                    field.SetValue(viewer, Convert.ChangeType(string.Join(" ", words.Skip(2)), field.FieldType, CultureInfo.InvariantCulture));
                    break;
                case "click":
                    Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0f);
                    Input.mouseHeld[0] = Input.mousePressed[0] = true;
                    break;
                case "drag":
                    Input.mouseHeld[0] = true;
                    Input.axes["Mouse X"] = Number(words[1]);
                    Input.axes["Mouse Y"] = Number(words[2]);
                    break;
                case "touch":
                    Input.touches.Add(new Touch { phase = Enum.Parse<TouchPhase>(words[1], true), position = new Vector2(Number(words[2]), Number(words[3])) });
                    break;
                case "key":
                    Input.heldKeys.Add(Enum.Parse<KeyCode>(words[1], true));
                    // The key stays held for all N frames and is released by Input.Clear. For
                    // example, "key W 10" gives ten zoom steps.
                    frames = words.Length > 2 ? int.Parse(words[2]) : 1;
                    break;
                case "frames":
                    frames = int.Parse(words[1]);
                    break;
                case "press":
                    // "press" is five characters. What follows, trimmed, is the button text, and
                    // it may contain spaces.
                    if (!BUI.Instance.Press(line.Trim().Substring(5).Trim())) output = "no such button\n";
                    break;
                case "scene":
                    // Scene runs no frame and leaves the input untouched.
                    return Scene();
                default:
                    // Any public, parameterless viewer method can be called by name, such as
                    // zoomIn or screenGrab.
                    MethodInfo method = typeof(openButton).GetMethod(words[0], BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes);
                    if (method == null) return "unknown command: " + words[0] + "\n";
                    method.Invoke(viewer, null);
                    break;
            }
            // Frames run inside the try, so an exception in Update is reported and the remaining
            // frames are skipped.
            for (int i = 0; i < frames; i++) EngineLoop.RunFrame();
        }
        catch (Exception e)
        {
            // Methods called through reflection wrap their exceptions, so the inner message is the
            // one shown.
            output += "error: " + (e is TargetInvocationException ? e.InnerException : e).Message + "\n";
        }
        // This runs after errors too, so no input carries over to the next command.
        Input.Clear();
        string after = infoText.text;
        // When the viewer replaced the text instead of appending to it, the whole new text is
        // returned.
        string gained = after.StartsWith(before) ? after.Substring(before.Length) : after;
        return output + (gained.Trim().Length > 0 ? gained.Trim('\n') + "\n" : "");
    }

    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    // A line per live object: path, world position and scale, and its colour, text or camera.
    public static string Scene()
    {
        StringBuilder sb = new StringBuilder();
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
            sb.Append($"{path} pos={Format(go.transform.position)} scale={Format(go.transform.lossyScale)}");
            Renderer renderer = go.GetComponent<Renderer>();
            if (renderer?.material != null) sb.Append(" color=" + (Color32)renderer.material.color);
            TextMesh textMesh = go.GetComponent<TextMesh>();
            if (textMesh != null) sb.Append(" text=\"" + textMesh.text + "\"");
            Camera camera = go.GetComponent<Camera>();
            if (camera != null) sb.Append($" fov={camera.fieldOfView:0.###} ortho={camera.orthographicSize:0.###}");
            sb.Append('\n');
        }
        return sb.ToString();
    }

    static string Format(Vector3 v) => $"({v.x:0.###}, {v.y:0.###}, {v.z:0.###})";

    public static void Main(string[] args)
    {
        // Unity's runtime gives the user's Documents and Pictures folders; .NET names them only
        // where they exist.
        foreach (string folder in new[] { "Documents", "Pictures" })
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", folder));
        }
        // "--platform NAME" picks the platform, ignoring case. Without it, LinuxPlayer is used.
        int at = Array.IndexOf(args, "--platform");
        Load(at >= 0 ? Enum.Parse<RuntimePlatform>(args[at + 1], true) : RuntimePlatform.LinuxPlayer);
        Console.WriteLine("Ready. Commands: NAME, set FIELD VALUE, click X Y, drag DX DY, touch PHASE X Y, key KEYCODE [N], frames N, press TEXT, scene");
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            Console.Write(Run(line));
        }
    }
}

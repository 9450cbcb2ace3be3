using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The Unity player's part: the first scene's object with the game's entry component, the frames paced to real
/// time, and the player's touches and typing from commands read between frames.
/// </summary>
public class HeadlessPlayer
{
    private readonly TextWriter _out;
    private readonly BlockingCollection<string> _commands = new BlockingCollection<string>();

    public HeadlessPlayer(TextWriter output)
    {
        _out = output;
    }

    /// <summary>
    /// Builds the first scene: the "Socket" object holding the Game component and the music player's object, built again
    /// whenever a scene loads.
    /// </summary>
    public void LoadFirstScene()
    {
        SceneManager.SceneLoaded = scene => BuildScene();
        BuildScene();
    }

    private static void BuildScene()
    {
        new GameObject("Socket").AddComponent<Game>();
        // The scene's music player, with the mixer and source that its inspector assigns.
        GameObject.Find("MusicAudioSource").GetComponent<RedshiftMusicPlayer>();
    }

    /// <summary>
    /// Runs frames and the commands of the input, until quit or the end of the input.
    /// </summary>
    public void Run(TextReader input)
    {
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                _commands.Add(line);
            }
            _commands.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();
        while (true)
        {
            string command;
            if (_commands.TryTake(out command))
            {
                if (!Execute(command.Trim()))
                {
                    return;
                }
            }
            else if (_commands.IsCompleted)
            {
                return;
            }
            else
            {
                Frames(EngineLoop.Step);
            }
        }
    }

    /// <summary>
    /// Runs the frames of that many seconds of game time, no faster than real time.
    /// </summary>
    public void Frames(float seconds)
    {
        DateTime start = DateTime.UtcNow;
        float begin = Time.unscaledTime;
        while (Time.unscaledTime < begin + seconds - EngineLoop.Step / 2)
        {
            EngineLoop.Frame();
            double ahead = (Time.unscaledTime - begin) - (DateTime.UtcNow - start).TotalSeconds;
            if (ahead > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
        }
    }

    /// <summary>
    /// One command: tap PATH, type PATH TEXT, wait SECONDS, show, push JSON or quit. Returns false on quit.
    /// </summary>
    public bool Execute(string command)
    {
        string[] parts = command.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            return true;
        }
        string argument = parts.Length > 1 ? parts[1] : string.Empty;
        switch (parts[0])
        {
            case "quit":
                return false;
            case "wait":
                Frames(float.Parse(argument, CultureInfo.InvariantCulture));
                break;
            case "tap":
                GameObject target = Existing(argument);
                if (target == null)
                {
                    _out.WriteLine("tap: no object at " + argument);
                }
                else
                {
                    // A finger on the scene outside the UI is lifted at the end of the frame; the game sees it up on the next.
                    bool scene = target.transform.root != UICamera.eventHandler.transform.root && target.GetComponentInParent<UIRect>() == null;
                    UICamera.Tap(target);
                    EngineLoop.Frame();
                    if (scene)
                    {
                        EngineLoop.Frame();
                    }
                }
                break;
            case "type":
                int space = argument.IndexOf(' ');
                // Paths hold spaces too ("UI Root/..."): the path ends at the first space after an existing object's path.
                while (space >= 0 && Existing(argument.Substring(0, space)) == null) space = argument.IndexOf(' ', space + 1);
                GameObject field = Existing(space < 0 ? argument : argument.Substring(0, space));
                // A field of a prefab's view (blank: its components are not written) is the input field that it stands for.
                UIInput input = field == null ? null : field.m_Blank ? field.GetComponent<UIInput>() : field.m_Components.OfType<UIInput>().FirstOrDefault();
                if (input == null)
                {
                    _out.WriteLine("type: no input field at " + argument);
                }
                else
                {
                    input.value = space < 0 ? string.Empty : argument.Substring(space + 1);
                    input.Submit();
                    EngineLoop.Frame();
                }
                break;
            case "show":
                Show();
                break;
            case "push":
                // The push service's part: a push whose additional data is the JSON, as the game's server sends it.
                OneSignal.Deliver(string.Empty, MiniJSON.Json.Deserialize(argument) as Dictionary<string, object>);
                EngineLoop.Frame();
                break;
            default:
                _out.WriteLine("unknown command: " + parts[0] + " (tap PATH, type PATH TEXT, wait SECONDS, show, push JSON, quit)");
                break;
        }
        return true;
    }

    /// <summary>
    /// The object at that path if the scene holds it; unlike GameObject.Find, nothing is made.
    /// </summary>
    public static GameObject Existing(string path)
    {
        int mark = path.LastIndexOf('#');
        int nth;
        if (mark < 0 || !int.TryParse(path.Substring(mark + 1), out nth))
        {
            mark = path.Length;
            nth = 1;
        }
        string wanted = path.Substring(0, mark);
        List<GameObject> found = EngineLoop.AllSceneObjects().Where(o => o.activeInHierarchy && PathOf(o.transform) == wanted).ToList();
        if (found.Count == 0)
        {
            found = EngineLoop.AllSceneObjects().Where(o => o.activeInHierarchy && WithoutClone(PathOf(o.transform)) == WithoutClone(wanted)).ToList();
        }
        return found.Skip(nth - 1).FirstOrDefault();
    }

    /// <summary>
    /// A path with the "(Clone)" that Unity gives copies left out, which a player may leave out too.
    /// </summary>
    private static string WithoutClone(string path)
    {
        return path.Replace("(Clone)", string.Empty);
    }

    /// <summary>
    /// Prints the active objects under "UI Root", and those of widgets that the game moved out of it: path, label text,
    /// and "[tap]" where a tap would reach a handler.
    /// </summary>
    public void Show()
    {
        StringBuilder text = new StringBuilder();
        Dictionary<Transform, bool> ui = new Dictionary<Transform, bool>();
        Dictionary<string, int> seen = new Dictionary<string, int>();
        foreach (GameObject o in EngineLoop.AllSceneObjects())
        {
            string path = PathOf(o.transform);
            Transform root = o.transform.root;
            if (!ui.ContainsKey(root))
            {
                ui[root] = root.name == "UI Root" || root.gameObject.GetComponentsInChildren<UIWidget>().Length > 0;
            }
            if (!o.activeInHierarchy || !ui[root])
            {
                continue;
            }
            seen[path] = seen.TryGetValue(path, out int before) ? before + 1 : 1;
            text.Append(path).Append(seen[path] > 1 ? "#" + seen[path] : string.Empty);
            UILabel label = o.m_Components.OfType<UILabel>().FirstOrDefault();
            if (label != null && !string.IsNullOrEmpty(label.text))
            {
                text.Append("  \"").Append(label.text.Replace("\n", "\\n")).Append('"');
            }
            if (TakesTaps(o))
            {
                text.Append("  [tap]");
            }
            text.AppendLine();
        }
        _out.Write(text.ToString());
    }

    private static bool TakesTaps(GameObject o)
    {
        Collider collider = o.m_Components.OfType<Collider>().FirstOrDefault();
        return ((collider != null && collider.enabled) || o.m_Components.Any(c => c is UIEventListener || c is UIButton)) && UICamera.Drawn(o);
    }

    private static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }
}

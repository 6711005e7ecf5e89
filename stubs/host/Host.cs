// Stands in for the engine's player/editor (plays the engine's part): registers the assets, builds the scenes that
// LoadScene names, plays Zenject's scene context, runs the frame loop near real time, turns typed lines into input,
// pumps the stand-in game server while Stage is loaded, delivers the trigger messages as the physics would, and prints
// the HUD's texts whenever they change.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Host
{
    public const float Dt = 1f / 60;

    public StandInServer Server { get; private set; }
    public string Scene { get; private set; }
    public string Ended { get; private set; }       // why the run ended (a scene that isn't built here)
    public bool ServerAnswers = true;                 // false: a game server that never answers
    public Action<string> Print = Console.WriteLine;
    public bool Trace;                                // print the packets the client sends to the server (a hit with its gun and state)

    readonly Dictionary<Component, string> _shown = new Dictionary<Component, string>();

    // A fresh engine: assets registered, the scene builder set; Start loads the first scene.
    public Host()
    {
        Builders.RegisterAssets();
        SceneManager.SceneBuilder = Load;
    }

    public void Start(string scene = "Preloader") => SceneManager.LoadScene(scene);

    void Load(string name)
    {
        Scene = name;
        Server = null;
        if (!Builders.BuildScene(name)) { Ended = name; Print($"Host> scene {name} is not built here: the run ends"); return; }
        Print($"Host> scene {name} loaded");
    }

    public void Frame()
    {
        if (Ended != null) return;
        // The stand-in game server comes up with the client's first packet (its ticks then trail the native frames).
        if (Server == null && ServerAnswers && Scene == "Stage" && FakeSocket.Inst?.incomeCmd.Count > 0) Server = new StandInServer();
        if (Server != null)
        {
            if (Trace) foreach (var p in FakeSocket.Inst.incomeCmd) if (p.cmd != eOpcode.SIM_CONTROLLED) Print($"NET> {p.cmd}{Hit(p)}");
            Server.Pump(Time.time);
        }
        Triggers();
        EngineHost.RunFrame(Dt);
        PrintHud();
    }

    // A shot's hit, as Shotgun writes it: the hit unit's guid and the unit state.
    static string Hit(NetPacket p)
    {
        if (p.cmd != eOpcode.UNIT_DAMAGE) return "";
        var unit = p.getGUID();
        var state = (eUnitState)p.getByte();
        p.ResetReader();
        return $" {unit.TypeId} {unit.Index} {state}";
    }

    // The physics' trigger messages: a character controller whose position enters or leaves a trigger box gets
    // OnTriggerEnter or OnTriggerExit with that box.
    readonly HashSet<(CharacterController, BoxCollider)> _inside = new HashSet<(CharacterController, BoxCollider)>();

    void Triggers()
    {
        var boxes = UnityEngine.Object.FindObjectsOfType<BoxCollider>().Where(b => b.isTrigger && b.enabled).ToArray();
        foreach (var cc in UnityEngine.Object.FindObjectsOfType<CharacterController>())
            foreach (var box in boxes)
            {
                var inside = box.bounds.Contains(cc.transform.position);
                if (inside ? !_inside.Add((cc, box)) : !_inside.Remove((cc, box))) continue;
                foreach (var mb in cc.GetComponents<MonoBehaviour>())
                    mb.GetType().GetMethod(inside ? "OnTriggerEnter" : "OnTriggerExit", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?.Invoke(mb, new object[] { box });
            }
    }

    readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();

    public void Run(float seconds, bool realTime = false)
    {
        for (var t = 0f; t < seconds && Ended == null; t += Dt)
        {
            Frame();
            // Near real time, so the native UDP session gets its round trips.
            if (realTime) Thread.Sleep(Math.Max(1, (int)(Time.unscaledTime * 1000 - _clock.ElapsedMilliseconds)));
        }
    }

    public void PrintHud()
    {
        var roots = Builders.Roots.Where(r => r);
        var texts = roots.SelectMany(r => r.GetComponentsInChildren<Text>(true)).Select(t => ((Component)t, t.text))
            .Concat(roots.SelectMany(r => r.GetComponentsInChildren<TMP_Text>(true)).Select(t => ((Component)t, t.text)));
        foreach (var (c, text) in texts)
        {
            if (_shown.TryGetValue(c, out var was) && was == text) continue;
            _shown[c] = text;
            Print($"HUD {Path(c.transform)}: {text?.Replace("\n", " | ")}");
        }
    }

    static string Path(Transform t)
    {
        var name = t.name;
        var p = t.parent;
        if (p == null || p.parent == null || !p.GetComponent<Button>()) return name;
        return $"{p.name}[{Sibling(p)}]/{name}";
    }

    static int Sibling(Transform t)
    {
        var i = 0;
        foreach (Transform sibling in t.parent) { if (sibling == t) break; i++; }
        return i;
    }

    // ---------------------------------------------------------------- input
    public static readonly Dictionary<string, KeyCode> Keys = new Dictionary<string, KeyCode>
    {
        ["r"] = KeyCode.R, ["g"] = KeyCode.G, ["f"] = KeyCode.F, ["e"] = KeyCode.E, ["t"] = KeyCode.T,
        ["tab"] = KeyCode.Tab, ["esc"] = KeyCode.Escape,
    };
    public static readonly Dictionary<string, (string axis, float value)> Walk = new Dictionary<string, (string, float)>
    {
        ["w"] = ("Vertical", 1), ["s"] = ("Vertical", -1), ["a"] = ("Horizontal", -1), ["d"] = ("Horizontal", 1),
    };

    // One typed line: a key press, "hold KEY N" (a key held N seconds), a walk key (held half a second), "fire" (a press on the aim panel), "aim" (the mouse onto
    // the item container in sight nearest to the player), "look DX DY" (the right button held while the mouse moves by DX, DY over half a second),
    // "click NAME" (a button or toggle, NAME[i] the i-th child of its parent, as the HUD lines print it), "wait N", "quit".
    // Returns false for quit. Each input takes about half a second of frames.
    public bool Apply(string line, bool realTime = false)
    {
        var words = line.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        var w = words[0];
        if (w == "quit") return false;
        if (w == "wait" && words.Length > 1 && float.TryParse(words[1], System.Globalization.CultureInfo.InvariantCulture, out var s)) { Run(s, realTime); return true; }
        if (w.Length == 1 && char.IsDigit(w[0])) Press(KeyCode.Alpha0 + (w[0] - '0'), realTime);
        else if (Keys.TryGetValue(w, out var key)) Press(key, realTime);
        else if (Walk.TryGetValue(w, out var walk)) { Input.SetAxis(walk.axis, walk.value); Run(0.5f, realTime); Input.SetAxis(walk.axis, 0); }
        else if (w == "hold" && words.Length > 2 && Keys.TryGetValue(words[1], out var held)
                 && float.TryParse(words[2], System.Globalization.CultureInfo.InvariantCulture, out var time))
        { Input.SetKey(held, true); Run(time, realTime); Input.SetKey(held, false); }
        else if (w == "fire") Fire(realTime);
        else if (w == "aim") Aim();
        else if (w == "look" && words.Length > 2 && float.TryParse(words[1], System.Globalization.CultureInfo.InvariantCulture, out var dx)
                 && float.TryParse(words[2], System.Globalization.CultureInfo.InvariantCulture, out var dy)) Look(dx, dy, realTime);
        else if (w == "click" && words.Length > 1) Click(line.Trim().Substring(6).Trim());
        else Print($"Host> unknown input: {line}");
        Run(0.5f, realTime);
        return true;
    }

    public void Press(KeyCode key, bool realTime = false)
    {
        Input.SetKey(key, true); Frame();
        Input.SetKey(key, false); Frame();
    }

    // The event system's delivery of a mouse press on the aim panel: pointer down with the button, held, released.
    public void Fire(bool realTime = false, float hold = 0.3f)
    {
        var aim = UnityEngine.Object.FindObjectOfType<XAimFPSInput>();
        if (aim == null) { Print("Host> no aim panel in this scene"); return; }
        var e = new PointerEventData(null) { pointerId = -1, position = new Vector2(Screen.width * 0.75f, Screen.height * 0.5f) };
        aim.OnPointerDown(e);
        Input.SetMouseButton(0, true);
        Run(hold, realTime);
        Input.SetMouseButton(0, false);
        aim.OnPointerUp(new PointerEventData(null) { pointerId = -1, position = e.position });
        Frame();
    }

    public void Aim()
    {
        var me = Player.InstRx.Value;
        var sight = !me ? Array.Empty<Vector3>() : UnityEngine.Object.FindObjectsOfType<UItemContainer>()
            .OrderBy(c => (c.transform.position - me.transform.position).sqrMagnitude)
            .Select(c => Camera.main.WorldToScreenPoint(c.transform.position)).Where(p => p.z > 0).ToArray();
        if (sight.Length == 0) { Print("Host> no item container in sight"); return; }
        Input.SetMousePosition(sight[0]);
    }

    // The mouse's turn of the view: the right button held, the mouse moving an equal step each frame.
    public void Look(float dx, float dy, bool realTime = false)
    {
        const int frames = (int)(0.5f / Dt);
        Input.SetMouseButton(1, true);
        Input.SetAxis("Mouse X", dx / frames); Input.SetAxis("Mouse Y", dy / frames);
        Run(frames * Dt, realTime);
        Input.SetAxis("Mouse X", 0); Input.SetAxis("Mouse Y", 0);
        Input.SetMouseButton(1, false);
        Frame();
    }

    public void Click(string name)
    {
        int? index = null;
        var bracket = name.IndexOf('[');
        if (bracket > 0 && int.TryParse(name.Substring(bracket + 1).TrimEnd(']'), out var i)) { index = i; name = name.Substring(0, bracket); }
        var target = UnityEngine.Object.FindObjectsOfType<Selectable>().FirstOrDefault(b => b.name.Equals(name, StringComparison.OrdinalIgnoreCase)
                                                                                        && (index == null || Sibling(b.transform) == index));
        if (!(target is IPointerClickHandler clickable)) { Print($"Host> no button {name} on screen"); return; }
        clickable.OnPointerClick(new PointerEventData(null) { pointerId = -1 });
    }

    // ---------------------------------------------------------------- the player
    static int Main(string[] args)
    {
        var host = new Host { Trace = args.Contains("--trace") };
        args = args.Where(a => a != "--trace").ToArray();
        var lines = new BlockingCollection<string>();
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();

        host.Start(args.Length > 0 ? args[0] : "Preloader");
        host.Run(3, true); // the scenes load and the client enters before typed input is taken
        while (host.Ended == null)
        {
            if (lines.TryTake(out var line)) { host.Print($"> {line}"); if (!host.Apply(line, true)) break; }
            else if (lines.IsCompleted) { host.Run(1, true); break; }
            else host.Run(Dt, true);
        }
        EngineHost.Reset(); // ends every object: the embedded server's thread stops with ServerDLL
        host.Print("Host> quit");
        return 0;
    }
}

// The host's part: plays Unity's part and no more. It builds the scene that Uistuff's fields and
// lookups name, calls Start once and Update every frame with Time.time advancing, runs posted
// continuations on the frame as Unity does, and turns typed lines into presses:
//   <public Uistuff method> [args]   set <field> <text>   wait <seconds> [frames per second]
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VisualDesignCafe.Rendering.Nature;

/// <summary>
/// Continuations that Uistuff's awaits post back land in posted and run inside Frame, on this
/// thread, as on Unity's main thread.
/// </summary>
public class Host : SynchronizationContext
{
    static GameObject scene;
    /// <summary>
    /// Left out of Screen's panels line: Game holds the behaviours, and the message holders get
    /// lines of their own.
    /// </summary>
    static readonly string[] unlisted = { "Game", "msgs", "bigmsg", "Notices", "maincamera", "GlobalVolume" };

    readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
    readonly MonoBehaviour[] behaviours;
    readonly TMP_Text big, box, notice;
    readonly GameObject notices;
    public readonly Uistuff ui;
    /// <summary>
    /// Seconds per frame; a wait line with a rate changes it for all later frames.
    /// </summary>
    public float frame = 1 / 30f;
    public bool quit;

    public Host()
    {
        // The scene is static, so each new Host, one per test, first takes the previous one out of
        // GameObject.Find.
        if (scene) UnityEngine.Object.Destroy(scene);
        scene = new GameObject("Canvas");
        GameObject game = add("Game", scene);
        // call runs these in order, so each frame World applies received lines before Mode and
        // Uistuff update.
        behaviours = new MonoBehaviour[] { game.AddComponent<World>(), game.AddComponent<Mode>(), ui = game.AddComponent<Uistuff>() };
        // DeclaredOnly keeps the inherited Component.gameObject field from being replaced.
        // GameObject fields become panels under Canvas named as the field; component fields become
        // children of Game with a new component of that type.
        foreach (FieldInfo f in typeof(Uistuff).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            if (f.FieldType == typeof(GameObject)) f.SetValue(ui, add(f.Name, scene));
            else if (f.FieldType.IsSubclassOf(typeof(Component))) f.SetValue(ui, add(f.Name, game).AddComponent(f.FieldType));
        }
        add("UI_Canvas_StarterAssetsInputs_Joysticks", scene);
        add("b_touch", scene);
        add("Esc", scene);
        notices = add("Notices", scene);
        notices.AddComponent<Image>();
        notice = add("NoticeMsg", notices).AddComponent<TMP_Text>();
        for (int i = 1; i <= 3; i++) add("num." + i, ui.votepanel).AddComponent<TMP_Text>();
        add("Text", add("b_quitkill", ui.mainmenu)).AddComponent<TMP_Text>();
        box = add("Text", ui.msgs).AddComponent<TMP_Text>();
        big = add("Text", ui.bigmsg).AddComponent<TMP_Text>();
        add("Text", ui.scorepanel).AddComponent<TMP_Text>();
        add("Input", ui.sendpanel).AddComponent<TMP_InputField>();
        ui.maincamera.AddComponent<NatureRendererCameraSettings>();

        SetSynchronizationContext(this);
        // The stub's Application.Quit only raises quitting; the flag ends Wait and the loop in
        // Main.
        Application.quitting += () => quit = true;
        call("Start");
    }

    static GameObject add(string name, GameObject parent)
    {
        var g = new GameObject(name);
        g.transform.parent = parent.transform;
        return g;
    }

    void call(string method)
    {
        // Only non-public instance methods match; a behaviour without the method is skipped.
        foreach (MonoBehaviour b in behaviours)
            b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(b, null);
    }

    public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));

    public void Frame()
    {
        // Time moves first, so continuations and Update see the new time; thirty frames at the
        // default rate add about a second.
        Time.time += frame;
        while (posted.TryDequeue(out var p)) p.Item1(p.Item2);
        call("Update");
    }

    public void Wait(float seconds)
    {
        // Zero or negative seconds run no frame; a quit stops early.
        for (float end = Time.time + seconds; Time.time < end && !quit;) Frame();
    }

    /// <summary>Runs one typed line, then a frame, and returns what the screen shows.</summary>
    public string Run(string line)
    {
        // At most three pieces, so set sendpanel the map froze keeps the map froze whole as the
        // text.
        string[] w = line.Trim().Split(' ', 3);
        string result = "";
        try
        {
            if (w[0] == "wait")
            {
                if (w.Length > 2) frame = 1 / float.Parse(w[2], CultureInfo.InvariantCulture);
                Wait(float.Parse(w[1], CultureInfo.InvariantCulture));
            }
            else if (w[0] == "set")
            {
                object field = typeof(Uistuff).GetField(w[1]).GetValue(ui);
                string text = w.Length > 2 ? w[2] : "";
                if (field is Slider s) s.value = float.Parse(text, CultureInfo.InvariantCulture);
                else if (field is TMP_Dropdown d) d.value = int.Parse(text);
                else if (field is GameObject g) g.GetComponentInChildren<TMP_InputField>().text = text;
                else ((TMP_InputField)field).text = text;
            }
            else
            {
                MethodInfo m = typeof(Uistuff).GetMethod(w[0]) ?? throw new MissingMethodException("no button " + w[0]);
                ParameterInfo[] p = m.GetParameters();
                string rest = line.Trim().Substring(w[0].Length).Trim();
                // A single string parameter gets the whole rest of the line, so ui_crashpanel
                // NullReference in Update passes NullReference in Update; otherwise each word is
                // converted to its parameter's type, and a word count that does not match gives an
                // error line.
                object[] args = p.Length == 1 && p[0].ParameterType == typeof(string)
                    ? new object[] { rest }
                    : rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                        .Select((a, i) => Convert.ChangeType(a, p[i].ParameterType, CultureInfo.InvariantCulture)).ToArray();
                object r = m.Invoke(m.IsStatic ? null : ui, args);
                if (m.ReturnType != typeof(void)) result = "returned: " + r + "\n";
            }
            // Lets posted continuations and Update act before the screen is read; skipped when the
            // command throws.
            Frame();
        }
        catch (Exception e)
        {
            // Invoke wraps what the method throws; the inner exception holds the method's own
            // message.
            result = "error: " + (e.InnerException ?? e).Message + "\n";
        }
        return result + Screen();
    }

    /// <summary>The open panels, the big message, the message box and the notice.</summary>
    public string Screen()
    {
        string panels = string.Join(" ", scene.transform.Cast<Transform>()
            .Where(t => t.gameObject.activeSelf && !unlisted.Contains(t.name)).Select(t => t.name));
        return "panels: " + panels
            + "\nbig: " + (ui.bigmsg.activeSelf ? big.text : "")
            + "\nmsgs: " + (ui.msgs.activeSelf ? box.text.Replace("\n", " | ") : "")
            + "\nnotice: " + (notices.activeSelf ? notice.text : "");
    }

    static void Main()
    {
        var host = new Host();
        Console.WriteLine(host.Screen());
        for (string line; !host.quit && (line = Console.ReadLine()) != null;)
        {
            Console.WriteLine("> " + line + "\n" + host.Run(line));
        }
        Console.WriteLine(host.quit ? "quit" : "end of input");
        // Uistuff's server thread is not a background thread.
        Environment.Exit(0);
    }
}

/*
 * Shares static state between the menus and the network: the log file, local player, menu flags
 * and one Network link. join links to the in-game server when islocal, else connects by TCP when
 * an ip is set, then sends a join line, which is dropped if nothing is linked. Each Update applies
 * received msg and vote lines, gives a notice when the link comes or goes, tunes quality by frame
 * rate when automatic, and quits after a requested delay. Warn and Bigmsg use the Uistuff that
 * Start caches.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The game's world: the log, the local player, the states the menus set, and the link to the
/// server. Update applies what the network received and what needs a frame.
/// </summary>
public class World : MonoBehaviour
{
    const int VERSION = 2;
    const int PORT_VERSION = 1;
    /// <summary>
    /// Frame rate bounds and the measuring period in seconds: 150 frames in 5 seconds is 30 fps,
    /// between 20 and 50, so quality stays.
    /// </summary>
    const float FPS_LOW = 20, FPS_HIGH = 50, FPS_PERIOD = 5;

    static readonly string logfile = Path.GetFullPath("game.log");
    static readonly object loglock = new object();
    static Uistuff ui;
    static readonly Player me = new Player();
    static string ip = "";
    /// <summary>
    /// wasconnected starts false, so the first frame with a link shows the Connected notice.
    /// </summary>
    static bool islocal, isfp, wasconnected;
    static float quit_time, fps_time;
    static int frames;

    public static Network net = new Network();
    public static int teamid;
    public static int level = 1;
    // Read by the player controller and Mode.
    public static bool look, menu, islook, touch, iscontinue;

    void Start()
    {
        ui = GetComponent<Uistuff>();
        isfp = PlayerPrefs.GetInt("isfp", 0) == 1;
    }

    /// <summary>
    /// Formats only when arguments are given, so Warn and Bigmsg can hand an already formatted line
    /// with braces in it to Log without it being read as a format.
    /// </summary>
    static string format(string fmt, object[] args) => args.Length > 0 ? string.Format(fmt, args) : fmt;

    public static void Log(string fmt, params object[] args)
    {
        // Locked because Log is also called from Network's connection thread.
        lock (loglock) File.AppendAllText(logfile, format(fmt, args) + "\n");
    }

    public static void Warn(string fmt, params object[] args)
    {
        string line = format(fmt, args);
        Log(line);
        ui.msg_line(line);
    }

    public static void Bigmsg(string fmt, params object[] args)
    {
        string line = format(fmt, args);
        Log(line);
        ui.ui_bigmsg(line, 0);
    }

    public static string getlogfile() => logfile;

    public static string log_get()
    {
        lock (loglock) return File.Exists(logfile) ? File.ReadAllText(logfile) : "";
    }

    /// <summary>Sets the log just read aside, so a new log begins.</summary>
    public static void Log_rotate()
    {
        // Overwrites an earlier .old; the next Log creates a new file.
        lock (loglock) if (File.Exists(logfile)) File.Move(logfile, logfile + ".old", true);
    }

    public static void setuseralias(string n) => me.username = n;
    public static Player get_me() => me;
    public static int get_pid() => me.pid;
    public static int get_version2() => VERSION;
    public static int port_version() => PORT_VERSION;

    public static void enable_look(bool b) => look = b;
    public static void enable_menu(bool b) => menu = b;
    public static void set_islook(bool b) => islook = b;
    public static void set_touch(bool b) => touch = b;
    public static void set_continue(bool b) => iscontinue = b;
    public static void setip(string x) => ip = x;
    public static void set_islocal(bool b) => islocal = b;

    /// <summary>Play joins the local server when local, else the server at ip when one is set, else plays offline.</summary>
    public static void set_join_server(bool b)
    {
        // Does nothing while already linked, so a second press sends no second join.
        if (b && !net.linked) join();
    }

    static void join()
    {
        if (islocal)
        {
            net.local = true;
        }
        else if (ip.Length > 0)
        {
            Uistuff.ui_setred(true);
            ui.ui_notice("Connecting to " + ip);
            net.connect(ip);
        }
        // Sent even when neither branch linked, and send then drops it; over TCP it waits in the
        // outgoing buffer until the connection thread writes it.
        net.send(string.Format("join {0} {1} {2}", me.pid, teamid, me.username));
    }

    public static void game_restart()
    {
        // close drops the link and any unsent lines before join links again as chosen.
        net.close();
        join();
        Mode.game_restart();
    }

    public static void net_close(string reason)
    {
        Log("net_close: {0}", reason);
        net.close();
    }

    public static void sendmsg(string text) => net.send("msg " + text);

    public static void net_sendvote(int a, int b, int c) => net.send(string.Format("vote {0} {1} {2}", a, b, c));

    public static void next_char()
    {
        // Wraps around: with 4 characters, 3 goes to 0.
        me.character = (me.character + 1) % Player.CHARACTERS;
        Log("next_char: {0}", me.character);
    }

    public static void camera_switch()
    {
        isfp = !isfp;
        Log("camera_switch: first person {0}", isfp);
    }

    public static bool camera_isfp() => isfp;

    public static void start_hg()
    {
        level = 2;
        Mode.game_restart();
    }

    public static void game_quit_soon()
    {
        // Quit happens on the first frame more than one second later.
        quit_time = Time.time + 1;
    }

    void Update()
    {
        foreach (string line in net.recv())
        {
            Log("net: {0}", line);
            string[] w = line.Split(' ');
            if (w[0] == "msg")
            {
                ui.msg_line(line.Substring(4));
            }
            else if (w[0] == "vote")
            {
                ui.getvotes(int.Parse(w[1]), int.Parse(w[2]), int.Parse(w[3]));
            }
        }

        ui.msg_clear();

        bool c = net.connected;
        // Acts only when the state changes, so each drop or connect gives one notice.
        if (c != wasconnected)
        {
            // Red while not connected; the first green notice after red says "Connected OK".
            wasconnected = c;
            Uistuff.ui_setred(!c);
            ui.ui_notice(c ? "Connected " + ip : "Network dropped");
            if (!c) Warn("Network dropped");
        }

        frames++;
        if (Time.time - fps_time >= FPS_PERIOD)
        {
            // fps_time starts at 0, so the first measurement comes once Time.time reaches 5 and
            // counts every frame since start.
            float fps = frames / (Time.time - fps_time);
            frames = 0;
            fps_time = Time.time;
            if (Uistuff.quality_auto && fps < FPS_LOW) ui.reduce_quality();
            if (Uistuff.quality_auto && fps > FPS_HIGH) ui.increase_quality();
        }

        if (quit_time != 0 && Time.time > quit_time)
        {
            // Cleared first so Quit is called once.
            quit_time = 0;
            Application.Quit();
        }
    }
}

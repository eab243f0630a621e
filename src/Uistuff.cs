/*
 * Drives the game's menu and HUD canvas. It switches panels on and off, queues timed banner
 * messages, scrolls a short chat box, keeps map vote counts, stores name, volume, quality and
 * server address in PlayerPrefs, and starts local or hosted TCP servers. Most button handlers
 * either call close_others and then show one panel, or end in ui_play, which requires a player
 * name and then hands input back to gameplay through World. Update polls the timers each frame: an
 * expired banner pulls the next queued one, an expired notice hides the status bar, and a pending
 * self-kill triggers a restart. Many flags are static, so every instance shares them.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Net = System.Net;

using UnityEngine.Events;

using System;
using System.Threading;

using System.Text;


using System.Net.Sockets;

using System.Collections.Generic;
using UnityEngine.EventSystems;

using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.InputSystem;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;
using VisualDesignCafe.Rendering.Nature;


#pragma warning disable CS4014

public class Uistuff : MonoBehaviour
{
    public GameObject crashpanel;
    public TMP_Text crashtext;
    public GameObject sendpanel;
    public GameObject teampanel;
    public GameObject joystick_look;
    public GameObject joystick_attack;

    public GameObject msgs;

    public GameObject playmenu;

    public GameObject mainmenu;
    public GameObject saymenu;
    public GameObject helpmenu;
    public GameObject optionsmenu;

    public GameObject scorepanel;

    public GameObject namepanel;

    public TMP_InputField tinput;
    public TMP_InputField teaminput;

    TMP_Text noticemsg;
    TMP_Text bigmsgtxt;
    TMP_Text killmsgtxt;
    TMP_Text scorepaneltxt;
    TMP_Text msgtxt;

    public TMP_Dropdown tdropdown;      //  drop down display quality settings

    public Slider slider;

    GameObject escbutton;

    /// <summary>
    /// Time.time at which the current banner expires; zero means no banner timer is running.
    /// </summary>
    float big_time;
    /// <summary>
    /// biglist and bigtime are parallel queues. Entry i of one pairs with entry i of the other:
    /// ui_bigmsg appends to both, and next_bigmsg removes index 0 from both.
    /// </summary>
    static public List<string> biglist = new List<string>();
    static public List<float> bigtime = new List<float>();
    /// <summary>
    /// True while a menu owns input. ui_pause toggles it and ui_play clears it.
    /// </summary>
    static bool ispaused = false;
    static Color original_color;

    GameObject touchmenu;
    public GameObject startmenu;
    GameObject notices = null;
    public GameObject bigmsg;

    /// <summary>
    /// While true, ui_notice keeps the status bar hidden and drops its text. ui_autohit_toggle
    /// flips it.
    /// </summary>
    static bool notice_hidden = true;
    GameObject killmsg = null;

    GameObject crosshair;
    GameObject touchtest;

    public GameObject


    votepanel,
    continuepanel;
    GameObject but1, but2, but3;
    TMP_Text num1, num2, num3;
    /// <summary>
    /// myvote marks the map this client currently votes for, votechange holds the change last sent,
    /// and total_votes sums the changes received.
    /// </summary>
    bool[] myvote = new bool[3];
    /// <summary>
    /// Each entry of votechange is -1, 0 or 1 after dovote. total_votes may go negative only if
    /// negative changes arrive through getvotes.
    /// </summary>
    int[] votechange = new int[3];
    int[] total_votes = new int[3];

    public TMP_InputField server_ip;
    public GameObject serverpanel;

    public GameObject
    GlobalVolume,
    maincamera;

    public TMP_InputField teamid;
    /// <summary>
    /// The level last applied by set_quality, used as an index into QualitySettings.names.
    /// </summary>
    static public int quality = 0;
    /// <summary>
    /// Set by use_quality when the stored "quality" key is -1. It is the only state in which
    /// increase_quality and reduce_quality act.
    /// </summary>
    static public bool quality_auto = false;    // initial setting

    /// <summary>
    /// basex is the message box's resting x, captured in Start. The box slides right from there in
    /// Update, and msg_update resets it.
    /// </summary>
    public float basex, basey;


    /// <summary>
    /// Time.time after which Update calls Mode.game_restart; zero means no restart is pending.
    /// </summary>
    static float do_restart = 0;

    /// <summary>
    /// True while the banner sits 150 units lower for a "*" message, so next_bigmsg applies the
    /// offset only once in each direction.
    /// </summary>
    static bool bigmoved = false;
    /// <summary>
    /// The chat lines shown in the message box; msg_line keeps at most five.
    /// </summary>
    static List<string> msglines = new List<string>();

    void Start()
    {

        touchmenu = GameObject.Find("UI_Canvas_StarterAssetsInputs_Joysticks");
        touchtest = GameObject.Find("b_touch");



        // GameObject.Find returns only active objects, so the vote panel is shown briefly to let
        // the num.1 to num.3 labels be found and is hidden again afterwards.
        votepanel.SetActive(true);
        but1 = GameObject.Find("num.1");
        if (but1 != null)
        {
            num1 = but1.GetComponent<TMP_Text>();
        }
        but2 = GameObject.Find("num.2");
        if (but2 != null)
        {
            num2 = but2.GetComponent<TMP_Text>();
        }
        but3 = GameObject.Find("num.3");
        if (but3 != null)
        {
            num3 = but3.GetComponent<TMP_Text>();
        }

        votepanel.SetActive(false);


        // The positions are read before the message box is hidden. basex anchors the sliding done
        // in Update and msg_update.
        msgtxt = msgs.GetComponentInChildren<TMP_Text>();
        basex = msgs.transform.localPosition.x;
        basey = bigmsg.transform.localPosition.y;

        msgs.SetActive(false);


        escbutton = GameObject.Find("Esc");

        noticemsg = GameObject.Find("NoticeMsg").GetComponent<TMP_Text>();
        notices = GameObject.Find("Notices");
        original_color = notices.GetComponent<UnityEngine.UI.Image>().color;   // stash
        bigmsgtxt = bigmsg.GetComponentInChildren<TMP_Text>();
        scorepaneltxt = scorepanel.GetComponentInChildren<TMP_Text>();
        // With ispaused still false, ui_pause(true) flips it to paused, closes the panels and
        // shows the main menu. If already paused, only the continue panel is cleared.
        ui_pause(true);

        // The default "YourName" counts as no name, both here and in ui_play.
        tinput.text = PlayerPrefs.GetString("useralias", "YourName");
        World.setuseralias(tinput.text);
        mainmenu.SetActive(true);

        optionsmenu.SetActive(false);

        scorepanel.SetActive(false);

        // A missing key means full volume (1).
        slider.value = PlayerPrefs.GetFloat("volume", 1);    //  volume setting

        AudioListener.volume = slider.value;
        ui_notice("Test notice");
        bigmsg.SetActive(false);


        // The stored level is applied before the dropdown is built, so get_quality below reflects
        // it.
        use_quality();       // user quality setting - can override to lower if fps is low
        // q is -1 for Auto Tune, so q + 1 selects the dropdown entry: entry 0 is "Auto Tune" and
        // entry k + 1 is QualitySettings.names[k]. For example, a stored level of 3 selects entry
        // 4.
        int q = quality_auto ? -1 : get_quality();   // Auto Tune shows as Auto Tune, not its tuned level

        string[] names = QualitySettings.names;

        tdropdown.options.Add(new TMP_Dropdown.OptionData("Auto Tune"));
        for (int i = 0; i < names.Length; i++)
        {
            tdropdown.options.Add(new TMP_Dropdown.OptionData(names[i]));
        }
        tdropdown.value = q + 1;    //  we start at 0 for "auto tune" so fowd one


        // An empty string means no server address has been saved.
        server_ip.text = PlayerPrefs.GetString("serverip", "");
        World.setip(server_ip.text);
        if (server_ip.text.Length > 0)
        {
            World.Warn("Connecting to {0}", server_ip.text);
        }
        ispaused = true;

        close_others();
        // Without a real name the name panel opens, and the early return skips the joystick reset
        // below.
        if (tinput.text == "YourName" || tinput.text == "")
        {
            ui_open_namepanel();
            return;
        }
        else
        {
            playmenu.SetActive(true);
        }

        ui_joystick_enable_off();
    }

    /// <summary>
    /// Hides every menu panel this component manages, so callers can then show exactly one. The
    /// banner, notice bar, chat box, touch controls and joysticks are left as they are.
    /// </summary>
    void close_others()
    {
        teampanel.SetActive(false);
        crashpanel.SetActive(false);

        sendpanel.SetActive(false);

        mainmenu.SetActive(false);
        votepanel.SetActive(false);
        continuepanel.SetActive(false);
        serverpanel.SetActive(false);

        saymenu.SetActive(false);
        helpmenu.SetActive(false);

        playmenu.SetActive(false);

        optionsmenu.SetActive(false);
        startmenu.SetActive(false);
        scorepanel.SetActive(false);
        namepanel.SetActive(false);
    }


    /// <summary>
    /// Takes the oldest queued banner, shows it, and sets big_time from its duration. A leading "*"
    /// marks a prominent banner: the star is stripped and the banner moves 150 units down, and the
    /// next plain banner moves it back. For example, the queue ["*Round 2", "Go"] shows "Round 2"
    /// lowered, then "Go" at the original height. An empty queue leaves everything unchanged.
    /// </summary>
    void next_bigmsg()
    {
        bool isbig = false;
        if (biglist.Count > 0)
        {
            bigmsgtxt.text = string.Format("{0}", biglist[0]);
            big_time = Time.time + bigtime[0];
            biglist.RemoveAt(0);
            bigtime.RemoveAt(0);
            bigmsg.SetActive(true);
            if (bigmsgtxt.text.StartsWith("*"))
            {
                bigmsgtxt.text = bigmsgtxt.text.Substring(1);
                isbig = true;
            }

            if (isbig && bigmoved == false)
            {
                bigmsg.transform.Translate(0, -150, 0);
                bigmoved = true;
            }

            if (isbig == false && bigmoved)
            {
                bigmsg.transform.Translate(0, 150, 0);
                bigmoved = false;
            }
        }
    }


    /// <summary>
    /// Time.time at which the notice bar hides; zero means no notice timer is running.
    /// </summary>
    float notice_time;
    /// <summary>
    /// isred, set through ui_setred, marks the status as an error. wasred keeps the previous value
    /// so ui_notice can tell when the status recovers.
    /// </summary>
    static bool isred = false;
    static bool wasred = false;
    /// <summary>
    /// Time.time of the last chat update. It drives the slide in Update and the 7 second timeout in
    /// msg_clear.
    /// </summary>
    static float msgtime = 0;
    void Update()
    {
        // Empty banner text marks the banner slot as free, so any queued message is pulled in on
        // this frame.
        if (bigmsgtxt.text == "")
        {
            next_bigmsg();
        }

        // do_restart is zeroed before the restart so it fires only once.
        if (do_restart != 0 && do_restart < Time.time)
        {
            World.Log("do_restart: auto restart as killed myself");
            do_restart = 0;
            Mode.game_restart();
        }

        if (notice_time != 0 && Time.time > notice_time)
        {
            noticemsg.text = "";
            notice_time = 0;
            notices.SetActive(false);
        }


        // The banner is hidden only when nothing is queued, so a waiting message replaces it
        // without the object toggling off.
        if (big_time != 0 && Time.time > big_time)
        {
            bigmsgtxt.text = "";
            big_time = 0;   // do it once
            if (biglist.Count == 0)
            {
                bigmsg.SetActive(false);
            }

            next_bigmsg();
        }

        Vector3 pps;

        // The chat box drifts right at 20 units per second since the last update. For example, 3
        // seconds after a message it sits 60 units right of basex.
        pps = msgs.transform.localPosition;
        pps.x = basex + (Time.time - msgtime) * 20;
        msgs.transform.SetLocalPositionAndRotation(pps, Quaternion.identity);
    }


    /// <summary>
    /// Hides the touch test button, then enters play through the usual name check.
    /// </summary>
    public void mobile_mode()
    {
        touchtest.SetActive(false);
        ui_play();
    }


    public void kill_myself()
    {
        // The restart is handled in Update one second after the self-hit.
        World.get_me().dohit(Player.FULL_HEALTH, Vector3.up, Vector3.right, World.get_pid(), 0);

        // Update checks this each frame, so Mode.game_restart runs on the first frame more than
        // one second after the self-hit.
        do_restart = Time.time + 1;   //  did restart immedialy but no respawn time penalty so renter network

    }


    /// <summary>
    /// true hides and locks the cursor for gameplay; false shows and frees it for menus.
    /// </summary>
    private void SetCursorState(bool dohide)
    {
        //Hide or Show the cursor based on the boolean passed in || Default = false

        Cursor.visible = (dohide) ? false : true;
        Cursor.lockState = (dohide) ? CursorLockMode.Locked : CursorLockMode.None;
    }

    /// <summary>
    /// Only records the flag; the colour is applied on the next ui_notice call.
    /// </summary>
    static public void ui_setred(bool x)
    {
        isred = x;


    }

    /// <summary>
    /// While notice_hidden is set, the text is dropped and the call only tracks the red state,
    /// logging a connected warning when the status goes from red to not red. Otherwise the text is
    /// shown for 190 seconds on a red or green bar.
    /// </summary>
    public void ui_notice(string x)
    {
        if (notice_hidden)
        {
            notices.SetActive(false);
            if (isred == false && wasred == true)  // only for ok message
            {
                World.Warn("Connected OK Version {0}-{1}", World.get_version2(), World.port_version());
            }
            wasred = isred;
            return;
        }
        noticemsg.text = x;
        notice_time = Time.time + 190;       // long a time?
        notices.SetActive(true);
        UnityEngine.UI.Image img = notices.GetComponent<UnityEngine.UI.Image>();
        if (isred == true)
        {
            img.color = Color.red;
        }
        else
        {
            img.color = Color.green;
        }
    }

    public void ui_setoptions(string name)
    {
    }


    public void ui_killmsg(string x)
    {
    }


    /// <summary>
    /// Empties the queue only; a banner already on screen stays until its time runs out.
    /// </summary>
    public void bigmsg_reset()
    {
        biglist.Clear();
        bigtime.Clear();
    }

    /// <summary>
    /// Durations of 1 second or less are replaced by a short value that shrinks as the queue grows:
    /// 0.9 s when this is the only queued entry, 0.3 s with two, and 0.1 s with three or more. For
    /// example, a third queued message with t = 0 gets 0.1 s.
    /// </summary>
    public void ui_bigmsg(string x, float t)
    {
        World.Log("bigmsg  q={0} {1}", biglist.Count, x);
        biglist.Add(x);

        if (t <= 1)
        {
            t = 0.9f;
            if (biglist.Count > 1)
                t = 0.3f;
            if (biglist.Count > 2)
                t = 0.1f;
        }
        bigtime.Add(t);

        // A banner on screen with more than a second left is cut to one second, so a new message
        // is not held back long.
        if (big_time != 0 && big_time > Time.time + 1)
        {
            big_time = Time.time + 1;
        }

    }



    public void ui_drop_network()
    {
        World.Warn("Closing Network for test");
        World.net_close("testing close network");
    }



    /// <summary>
    /// Puts the UI into menu mode without opening a panel: it marks the UI paused, drops the
    /// current banner, turns off look, turns on menu input and frees the cursor. Because Update
    /// treats empty banner text as a free slot, any still-queued banner appears on the next frame.
    /// </summary>
    public void ui_enable()
    {
        ispaused = true;
        bigmsgtxt.text = "";
        big_time = 0;
        bigmsg.SetActive(false);
        World.enable_look(false);
        World.enable_menu(true);
        SetCursorState(false);
    }


    /// <summary>
    /// Always clears the continue state first. With force set and the UI already paused, nothing
    /// else happens. Otherwise the pause state is toggled: pausing closes the panels and shows the
    /// main menu in menu mode, and unpausing goes through ui_play. ui_menu clears ispaused first,
    /// so its call always opens the main menu.
    /// </summary>
    public void ui_pause(bool force)
    {
        World.Log("ui_pause: {0} ", force);

        ui_continue();

        if (force && ispaused) return;

        ispaused = !ispaused;
        if (ispaused == true)
        {
            close_others();
        }

        if (ispaused == false)
        {
            ui_play();
        }
        else
        {
            // A value of 1 is already in the past after the first second, so the next Update
            // clears the notice text and hides the bar.
            notice_time = 1;     // so ui_notice will display after leave menu

            mainmenu.SetActive(true);

            bigmsgtxt.text = "";
            big_time = 0;
            bigmsg.SetActive(false);
            World.enable_look(false);
            World.enable_menu(true);

            SetCursorState(false);

            string q = "Quit";
            if (Mode.game_islive())
            {
                q = "Quit";
            }

            // FindDeepChild searches the whole main menu hierarchy, not just its direct children,
            // for the quit button.
            Transform tt = mainmenu.transform.FindDeepChild("b_quitkill");
            TMP_Text endlevel = null;
            if (but1 != null)
                endlevel = tt.gameObject.GetComponentInChildren<TMP_Text>();

            if (endlevel)
            {
                endlevel.text = q;
            }
        }
    }

    /// <summary>
    /// Set by show_start_now and cleared by ui_play. ui_unpause checks it to choose the start-phase
    /// path.
    /// </summary>
    static bool start_inprogress = false;
    static public bool start_now_inprogress()
    {
        return start_inprogress;
    }

    public void show_start_now()
    {
        start_inprogress = true;
        close_others();
        ui_enable();
        startmenu.SetActive(true);
    }



    /// <summary>
    /// Hides and empties the chat box only once 7 seconds have passed since the last update;
    /// earlier calls do nothing.
    /// </summary>
    public void msg_clear()
    {
        if (Time.time - msgtime > 7)
        {
            msgs.SetActive(false);
            msglines.Clear();
        }

    }

    /// <summary>
    /// The hosted server and its thread from ui_server. They are static, so every instance shares
    /// them.
    /// </summary>
    static gamelink.TcpServer svr;
    static Thread tsvr;
    /// <summary>
    /// Joins the lines with newlines, shows the box, snaps it back to basex and restarts the timer
    /// that drives the slide and the timeout.
    /// </summary>
    public void msg_update()
    {
        string s = "";
        foreach (string x in msglines)
        {
            if (s.Length > 0) s += "\n";
            s += x;
        }

        if (msgtxt != null) msgtxt.text = s;
        msgs.SetActive(true);
        msgtime = Time.time;

        Vector3 pos;
        pos = msgs.transform.localPosition;
        pos.x = basex;
        msgs.transform.SetLocalPositionAndRotation(pos, Quaternion.identity);
    }

    public void msg_line(string line)
    {

        if (msglines.Count > 4) msglines.RemoveAt(0);
        msglines.Add(line);
        msg_update();
        msgtime = Time.time;
    }




    /// <summary>
    /// Switches to menu mode and shows the given text as the only open panel.
    /// </summary>
    public void show_scores(string thescores)
    {
        close_others();
        ui_enable();
        scorepanel.SetActive(true);
        scorepaneltxt.text = thescores;
    }

    public void close_scores()
    {
        scorepanel.SetActive(false);
    }

    /// <summary>
    /// Set by ui_server and not cleared in this class, so later presses only log a warning.
    /// </summary>
    static bool server_running = false;


    /// <summary>
    /// Toggled by ui_touch. When set, ui_play takes the touch layout even on devices that are not
    /// handhelds.
    /// </summary>
    static bool touch_flag = false;    // or tilt for mobile - rejects mouse

    /// <summary>
    /// Passes 10 to Mode.set_mcounter, the same value as ui_start_now, against 80 in ui_wait_longer
    /// and the start path of ui_unpause, and also turns on tag mode.
    /// </summary>
    public void ui_tag_variant()
    {
        ui_play();

        Mode.set_mcounter(10);
        Mode.set_tag(true);
    }

    public void ui_start_now()
    {
        ui_play();

        Mode.set_mcounter(10);
    }

    public void ui_wait_longer()
    {
        ui_play();

        Mode.set_mcounter(80);
    }



    public void ui_say_start()
    {
        close_others();
        saymenu.SetActive(true);
    }

    /// <summary>
    /// Sends the text prefixed with the local player's name, in the form "name: words", then
    /// resumes play.
    /// </summary>
    public void ui_say(string words)
    {
        World.sendmsg(string.Format("{0}: {1}", World.get_me().username, words));
        saymenu.SetActive(false);
        ui_play();

    }


    /// <summary>
    /// Clearing ispaused first makes ui_pause(true) toggle into the paused state, so this always
    /// opens the main menu.
    /// </summary>
    public void ui_menu()
    {
        ispaused = false;
        ui_pause(true);
    }

    /// <summary>
    /// During the start phase it resumes with a counter of 80. Otherwise it resumes only if the UI
    /// is paused.
    /// </summary>
    public void ui_unpause()
    {
        if (start_now_inprogress())
        {
            ui_play();
            Mode.set_mcounter(80);
            return;
        }
        if (ispaused)
        {
            ui_play();
        }

    }

    /// <summary>
    /// Every ui_pause call runs this first, so pausing always sets continue to true and hides the
    /// continue panel.
    /// </summary>
    public void ui_continue()
    {
        World.Log("ui_continue event - so disable button");
        World.set_continue(true);
        continuepanel.SetActive(false);
    }


    /// <summary>
    /// Refuses a second start. Otherwise it runs server_thread on a new thread, announces the first
    /// local IPv4 address and the default port, and points this client at that address.
    /// </summary>
    public void ui_server()
    {
        if (server_running)
        {
            World.Warn("Server already running");
            return;
        }

        server_running = true;
        tsvr = new Thread(new ThreadStart(server_thread));
        tsvr.Start();
        World.Log("glink: Server started");
        World.Bigmsg("Server Started {0} {1}", GetLocalIPv4(), Network.DEFAULT_PORT);
        World.Warn("Server Started {0} {1}", GetLocalIPv4(), Network.DEFAULT_PORT);
        server_ip.text = GetLocalIPv4();
        World.setip(server_ip.text);

    }
    /// <summary>
    /// Returns the first IPv4 address in the host's DNS entry, in the order the resolver lists
    /// them, or "noipfound" if there is none.
    /// </summary>
    public string GetLocalIPv4()
    {
        foreach (var ip in Net.Dns.GetHostEntry(Net.Dns.GetHostName()).AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)     // IPv4
                return ip.ToString();
        }
        return "noipfound";
    }

    /// <summary>
    /// Runs on tsvr and keeps the created server in the static svr.
    /// </summary>
    public void server_thread()
    {
        svr = new gamelink.TcpServer(gamelink.TcpServer.getport(), false, "gamelink.log", false);

        svr.run();
    }



    /// <summary>
    /// The local server from ui_play_local; the null check there limits it to one per component.
    /// </summary>
    gamelink.TcpServer lclsvr;


    public void ui_server_menu()
    {
        close_others();

        serverpanel.SetActive(true);
        mainmenu.SetActive(false);

    }
    /// <summary>
    /// Sets the address before restarting, and saves it so Start reads it back on the next launch.
    /// </summary>
    public void ui_server_connect()
    {
        World.setip(server_ip.text);

        ui_play();
        World.game_restart();    //  so we leave in gameplay mode

        serverpanel.SetActive(false);

        PlayerPrefs.SetString("serverip", server_ip.text);
    }

    public void ui_play_network()
    {
        ui_play();

    }

    public void ui_play_friends()
    {
        close_others();
        teampanel.SetActive(true);

    }

    /// <summary>
    /// int.TryParse sets n to 0 on input that is not a number, so an empty or invalid team id joins
    /// team 0.
    /// </summary>
    public void ui_play_friends_join()
    {
        int n = 0;
        int.TryParse(teamid.text, out n);
        World.teamid = n;
        ui_play();

    }

    /// <summary>
    /// Only the first press acts. It marks the world as local, creates a server wired to
    /// World.net's getbf and sendbf delegates, detaches it, and blocks the main thread for 10 ms
    /// before entering play. Later presses do nothing.
    /// </summary>
    public void ui_play_local()
    {
        if (lclsvr == null)
        {
            World.set_islocal(true);
            int port = gamelink.TcpServer.getport();
            World.Log("lcl: Starting lcl server");
            lclsvr = new gamelink.TcpServer(port, false, "gamelink.log", true, new Func<string>(World.net.getbf), new Action<string>(World.net.sendbf));
            lclsvr.detach();
            Thread.Sleep(10);
            ui_play();
        }
    }

    public void ui_show_help()
    {
        close_others();
        ui_enable();
        helpmenu.SetActive(true);
    }

    public void ui_hide_help()
    {
        helpmenu.SetActive(false);
        ui_play();
    }

    /// <summary>
    /// Mirrors the TouchSimulation state, so touch_enable calls Enable or Disable only on a change.
    /// </summary>
    static bool isenabled = false;

    /// <summary>
    /// The common way out of every menu. A missing name or "YourName" reopens the name panel and
    /// keeps the UI paused. Otherwise it saves the alias, flags joining the server, and picks the
    /// touch or desktop layout.
    /// </summary>
    public void ui_play()
    {
        if (tinput.text.Length == 0 || tinput.text == "YourName")
        {
            World.Bigmsg("Player Name/Alias REQUIRED");
            World.Warn("Please enter a name");
            ispaused = true;
            ui_open_namepanel();
            return;
        }

        start_inprogress = false;   // are we still starting? 

        close_others();
        serverpanel.SetActive(false);

        World.Log("play pressed {0}", tinput.text);

        PlayerPrefs.SetString("useralias", tinput.text);
        World.setuseralias(tinput.text);
        World.set_join_server(true);

        // The touch branch shows the on-screen controls and turns on touch simulation but leaves
        // the cursor free. The desktop branch hides every touch and menu element, drops the banner
        // and locks the cursor.
        if (SystemInfo.deviceType == DeviceType.Handheld || touch_flag)   // necer both handheld and mouse
        {
            World.Log("touch device detected");
            touchmenu.SetActive(true);

            mainmenu.SetActive(false);
            World.enable_look(true);
            World.set_touch(true);
            World.enable_menu(false);
            votepanel.SetActive(false);
            touch_enable(true);
            if (escbutton != null)
                escbutton.SetActive(true);
            ispaused = false;
            return;

        }
        else
        {
            World.set_touch(false);
            if (escbutton != null)
                escbutton.SetActive(false);
            touchmenu.SetActive(false);

            mainmenu.SetActive(false);
            startmenu.SetActive(false);
            optionsmenu.SetActive(false);


            // As in ui_enable, Update pulls any still-queued banner into the emptied slot on the
            // next frame.
            bigmsgtxt.text = "";
            big_time = 0;
            bigmsg.SetActive(false);

            World.enable_look(true);
            World.enable_menu(false);
            touch_enable(false);
            votepanel.SetActive(false);
            SetCursorState(true);


            ispaused = false;

        }

    }


    /// <summary>
    /// The toggle takes effect on the next ui_play call.
    /// </summary>
    public void ui_touch()
    {
        touch_flag = !touch_flag;
        if (touch_flag)
        {
            World.Warn("touch enabled");
        }
        else
        {
            World.Warn("Touch disabled");
        }
    }


    /// <summary>
    /// Exceptions from TouchSimulation are logged, not rethrown. Because isenabled is assigned
    /// after the calls, a failed change leaves it unchanged, so the next call tries again.
    /// </summary>
    void touch_enable(bool t)   // immediate turn on and OFF
    {
        try
        {
            if (t != isenabled)
            {
                if (t)
                {
                    TouchSimulation.Enable();
                }
                else
                {
                    TouchSimulation.Disable();
                }
            }
            isenabled = t;
        }
        catch (System.Exception e)
        {
            World.Warn("Exception {0}", e.Message);
        }

    }


    /// <summary>
    /// Replaces all three vote arrays; getvotes(0, 0, 0) then refreshes the labels to 0.
    /// </summary>
    public void reset_voting()
    {
        myvote = new bool[3];
        votechange = new int[3];
        total_votes = new int[3];
        getvotes(0, 0, 0);
    }

    /// <summary>
    /// Returns true only when the vote panel was opened. Opening is refused while the main menu is
    /// showing, or while the UI is paused. It clears this client's picks and the totals, though not
    /// votechange. Disabling hides the panel, resumes through ui_unpause and returns false.
    /// </summary>
    public bool enable_voting(bool en)
    {

        if (mainmenu.activeSelf) return false;



        if (en)
        {
            if (ispaused) return false;

            for (int i = 0; i < 3; i++)
            {
                myvote[i] = false;
                total_votes[i] = 0;
            }

            // ispaused is false here, so ui_pause toggles into pause and shows the main menu,
            // which close_others then hides again before the vote panel is shown.
            ui_pause(true);       // so button works and waits for continue to be pressed
            close_others();

            if (votepanel)
            {
                votepanel.SetActive(en);
            }
            serverpanel.SetActive(false);
            return true;
        }
        else
        {
            if (votepanel)
            {
                votepanel.SetActive(false);
            }
            ui_unpause();
        }


        return false;
    }

    /// <summary>
    /// If the main menu is showing, it is left through ui_play first. Enabling shows the continue
    /// panel with continue set to false until ui_continue runs; disabling hides it and resumes.
    /// </summary>
    public void enable_continue(bool en)
    {
        if (mainmenu.activeSelf)
        {
            ui_play();
        }
        World.Log("uistuff: enable_continue {0}", en);

        if (en)
        {
            // ui_pause calls ui_continue, which hides this panel and sets continue to true, so the
            // panel is shown and the flag cleared only after this call.
            ui_pause(true);       // so button works and waits for continue to be pressed
            continuepanel.SetActive(en);
            World.set_continue(false);
            mainmenu.SetActive(false);
            serverpanel.SetActive(false);
        }
        else
        {
            continuepanel.SetActive(en);
            ui_unpause();
        }
    }

    /// <summary>
    /// Returns the index with the strictly highest total, so ties go to the lowest index, and 0 if
    /// no total is above zero. For example, totals {2, 3, 3} give 1.
    /// </summary>
    public int choose_map()
    {
        int j = 0;
        int l = 0;    // map 1
        for (int i = 0; i < 3; i++)
        {
            if (total_votes[i] > j)   // first map wins ties
            {
                l = i;
                j = total_votes[i];
            }
        }

        return l;
    }

    /// <summary>
    /// Voting again for the current pick sends nothing. Otherwise it sends a change of -1 for the
    /// previous pick and +1 for the new one. For example, voting for map 0 and then map 2 sends (1,
    /// 0, 0) and then (-1, 0, 1).
    /// </summary>
    void dovote(int n)
    {
        if (myvote[n]) return;

        for (int i = 0; i < 3; i++)
        {
            votechange[i] = 0;
            if (myvote[i]) votechange[i] = -1;
            myvote[i] = false;
        }
        votechange[n] = 1;

        World.net_sendvote(votechange[0], votechange[1], votechange[2]);   // votechange has the set or change value
        myvote[n] = true;

    }

    /// <summary>
    /// The arguments are changes, not totals: they add to total_votes, and the three labels are
    /// rewritten with the sums.
    /// </summary>
    public void getvotes(int m1, int m2, int m3)
    {
        World.Log("getvotes {0} {1} {2} ", m1, m2, m3);

        total_votes[0] += m1;
        total_votes[1] += m2;
        total_votes[2] += m3;

        num1.text = string.Format("{0}", total_votes[0]);
        num2.text = string.Format("{0}", total_votes[1]);
        num3.text = string.Format("{0}", total_votes[2]);
    }

    /// <summary>
    /// Casts the vote and goes straight back to play; ui_map2 and ui_map3 do the same for indexes 1
    /// and 2.
    /// </summary>
    public void ui_map1()
    {
        dovote(0);
        ui_play();
    }

    public void ui_map2()
    {
        dovote(1);
        ui_play();
    }

    public void ui_map3()
    {
        dovote(2);
        ui_play();
    }


    public void ui_nextchar()
    {
        World.next_char();

    }

    /// <summary>
    /// Saves the camera mode after switching, as 1 for first person and 0 otherwise, under "isfp".
    /// </summary>
    public void ui_view()
    {
        World.camera_switch();
        PlayerPrefs.SetInt("isfp", World.camera_isfp() ? 1 : 0);
    }


    public static int get_quality()
    {
        return quality;
    }

    /// <summary>
    /// Acts only in auto mode and only up to level 4. It writes the next level to "quality_auto",
    /// and use_quality reads it back and applies it. For example, level 2 is stored as 3 and then
    /// applied; at level 5 the call returns early.
    /// </summary>
    public void increase_quality()
    {
        if (quality > 4) return;

        if (quality_auto == false) return;
        PlayerPrefs.SetInt("quality_auto", quality + 1);

        use_quality();
        World.Warn("FPS ok increased quality: {0}", quality);
    }

    /// <summary>
    /// The mirror of increase_quality, with level 0 as the floor and the same rule of acting only
    /// in auto mode.
    /// </summary>
    public void reduce_quality()
    {
        World.Log("FPS reduce_quality q={0} AUTO={1}", quality, quality_auto);
        if (quality == 0) return;
        if (quality_auto == false) return;

        PlayerPrefs.SetInt("quality_auto", quality - 1);   // save it so its remembered until they  change it in main menu
        use_quality();
        World.Warn("FPS low reducing quality: {0}", quality);
    }

    /// <summary>
    /// Applies the Unity quality level, including the expensive changes, then sets the
    /// NatureRendererCameraSettings component: level 0 turns rendering off, levels 0 and 1 use
    /// distance 10 without shadows, level 2 uses distance 40 without shadows, and levels 3 and up
    /// turn shadows on with distance 0.
    /// </summary>
    public void set_quality(int q)
    {
        World.Log("Set Quality={0}", q);
        QualitySettings.SetQualityLevel(q, true);     // from main settings

        quality = q;    // for hint

        NatureRendererCameraSettings nr = maincamera.GetComponent<NatureRendererCameraSettings>();
        if (q == 0)
        {
            nr.Render = false;    // lowest quality has no grass so fps is better
        }
        else
        {
            nr.Render = true;
        }
        if (q < 2)
        {
            nr.RenderDistance = 10;
            nr.RenderShadows = false;
        }
        else if (q == 2)
        {
            nr.RenderShadows = false;
            nr.RenderDistance = 40;
        }

        else
        {
            nr.RenderShadows = true;
            nr.RenderDistance = 0;


        }
    }
    /// <summary>
    /// Resolves the level from PlayerPrefs and sets quality_auto to match. A manual choice is
    /// applied as it is, while -1 switches to the auto-tuned level stored under "quality_auto".
    /// </summary>
    public void use_quality()
    {
        // 5 is the default if no key - so sould be equals to QualitySettings.SetQualityLevel(5, true) in main setup  5 = ultra
        int qq = PlayerPrefs.GetInt("quality", 5);      // this is a manul selection by the user to leave auto leel    
        if (qq == -1)
        {
            // start with qulity 2 and see if fps is too high/low - ether way uestting ona manual mode and disable all all
            quality_auto = true;
            qq = PlayerPrefs.GetInt("quality_auto", 2);   //  auto adjust level
        }
        else
        {
            quality_auto = false;
        }
        World.Log("use_quality: qvalue = {0} auto={1}", qq, quality_auto);
        set_quality(qq);
    }

    /// <summary>
    /// Dropdown entry 0 maps to -1, which means Auto Tune. A changed selection is saved and the
    /// auto level reset to 2, so auto tuning starts again from 2. For example, picking Auto Tune
    /// stores -1 and 2, and use_quality then applies level 2.
    /// </summary>
    public void ui_options_back()
    {
        int qq = tdropdown.value - 1;

        close_others();
        if (PlayerPrefs.GetInt("quality", 5) != qq)
        {
            PlayerPrefs.SetInt("quality", qq);
            PlayerPrefs.SetInt("quality_auto", 2);
        }

        use_quality();


        mainmenu.SetActive(true);
        optionsmenu.SetActive(false);
    }

    public void ui_options()
    {
        close_others();
        optionsmenu.SetActive(true);
    }


    /// <summary>
    /// The input is switched to multi-line so that Enter inserts a newline instead of submitting.
    /// </summary>
    public void ui_sendpanel()
    {
        close_others();
        sendpanel.SetActive(true);
        ui_pause(true);
        sendpanel.GetComponentInChildren<TMP_InputField>().lineType = TMP_InputField.LineType.MultiLineNewline;

    }

    /// <summary>
    /// Pausing runs before close_others, so the crash panel ends up as the only panel shown even
    /// when ui_pause opened the main menu. The crash text and a copy of the log are kept for
    /// ui_send_crashlog.
    /// </summary>
    public void ui_crashpanel(string text)
    {
        ui_pause(true);
        close_others();
        crashpanel.SetActive(true);
        crashtext.text = "Screenshot to save crash info:\n" + text;
        World.Log("DeviceModel: {0}", SystemInfo.deviceModel);
        World.Log("Stack: {0}", text);
        crashlog = text;
        zlogdata = World.log_get(); // read file incvase we overwrie
    }


    /// <summary>
    /// Held from ui_crashpanel until ui_send_crashlog or ui_send_cancel; both calls clear zlogdata.
    /// </summary>
    static string crashlog = "";
    static string zlogdata = "";

    /// <summary>
    /// ui_sendlog_now is async void, so this method clears zlogdata and resumes play while the
    /// upload may still be running; the log string has already been passed as an argument.
    /// </summary>
    public void ui_send_crashlog()
    {
        ui_sendlog_now(crashlog, zlogdata);
        zlogdata = "";
        ui_play();
    }
    public void ui_send_cancel()
    {
        ui_play();
        zlogdata = "";
    }

    public void ui_send_doit()
    {
        ui_sendlog();
        ui_play();
    }


    /// <summary>
    /// Writes the device model and the user's text into the log before reading it back, so both are
    /// part of the uploaded log.
    /// </summary>
    void ui_sendlog()
    {
        TMP_InputField uinput = sendpanel.GetComponentInChildren<TMP_InputField>();

        World.Log("DeviceModel: {0}", SystemInfo.deviceModel);
        World.Log("R: {0}", uinput.text);
        string logdata = World.log_get();

        ui_sendlog_now(uinput.text, logdata);
    }

    Thread sendlogt;

    /// <summary>
    /// Callers do not wait: one banner shows before the upload is awaited and another after it
    /// completes.
    /// </summary>
    private
    async void ui_sendlog_now(String thereason, String logdata)
    {
        World.Bigmsg("Sending {0}", World.getlogfile());

        FileUploader h = new FileUploader();
        await h.sendlog(logdata);

        World.Bigmsg("Sent");
    }

    public void ui_open_namepanel()
    {
        close_others();
        namepanel.SetActive(true);
    }

    /// <summary>
    /// Applies the slider value to the global listener volume and saves it for Start to restore.
    /// </summary>
    public void ui_volume()
    {
        World.Log("Volume set to {0}", slider.value);
        AudioListener.volume = slider.value;
        PlayerPrefs.SetFloat("volume", slider.value);
    }

    public void ui_level2()
    {
        World.start_hg();
        mainmenu.SetActive(false);
        optionsmenu.SetActive(false);
        ui_play();

    }


    /// <summary>
    /// Flips notice_hidden, which decides whether ui_notice shows the status bar.
    /// </summary>
    public void ui_autohit_toggle()
    {
        notice_hidden = !notice_hidden;
        World.Warn("Status Bar {0}", (notice_hidden) ? "Hidden" : "Shown");
    }
    bool joyison = false;
    bool autohit;
    /// <summary>
    /// Flips between the two joystick states and then resumes play.
    /// </summary>
    public void ui_joystick_toggle()
    {
        if (joyison == false)
        {
            ui_joystick_enable_on();
        }
        else
        {
            ui_joystick_enable_off();
        }
        ui_play();
    }

    /// <summary>
    /// Shows both joysticks, turns on look input in World and announces the change with a banner;
    /// ui_joystick_enable_off reverses each step.
    /// </summary>
    public void ui_joystick_enable_on()
    {
        joyison = true;
        joystick_attack.SetActive(true);
        joystick_look.SetActive(true);


        World.set_islook(true);
        World.Bigmsg("Joystick Enabled");
    }
    public void ui_joystick_enable_off()
    {
        joyison = false;
        joystick_attack.SetActive(false);
        joystick_look.SetActive(false);
        World.set_islook(false);
        World.Bigmsg("Joystick Disabled");
    }
    /// <summary>
    /// In a live game, kill_myself first schedules a restart one second later; play then resumes
    /// and World is asked to quit soon.
    /// </summary>
    public void ui_quit()
    {
        if (Mode.game_islive())
        {
            kill_myself();
        }
        ui_play();
        World.game_quit_soon();
    }
}

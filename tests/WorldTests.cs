/*
 * Logging, on-screen messages, the status bar, quality auto tuning, round timing and player state
 * are checked through the same Host. Its "wait <seconds>" command advances game time and returns a
 * dump of on-screen text such as "msgs:", "big:" and "notice:" lines. Timed assertions bracket
 * each deadline with a wait just before it and one just after it. Static World, Mode and Uistuff
 * state is read directly after each command.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WorldTests
{
    [Fact]
    public void Log_LandsInLogFile()
    {
        Host h = Game.Fresh();
        // After rotation the log starts empty, so the lines below are the first in both log_get
        // and the log file.
        World.Log_rotate();
        Assert.Equal("", World.log_get());
        World.Log("log {0}", 1);
        // With no arguments the braces in {x} come through unchanged, while Log fills {0} with 1.
        World.Warn("warn {x}");
        World.Bigmsg("big");
        Assert.Equal(File.ReadAllText(World.getlogfile()), World.log_get());
        Assert.StartsWith("log 1\nwarn {x}\nbig\n", World.log_get());
    }

    [Fact]
    public void MessageBox_KeepsFiveSlidesAndHides()
    {
        Host h = Game.Fresh();
        // Six warnings leave only the newest five, joined by " | ".
        for (int i = 1; i <= 6; i++) World.Warn("line {0}", i);
        Assert.Contains("msgs: line 2 | line 3 | line 4 | line 5 | line 6\n", h.Run("wait 2"));
        // Two seconds in, the box has slid 40 to 43 units right of its base position.
        Assert.InRange(h.ui.msgs.transform.localPosition.x - h.ui.basex, 40, 43);
        Assert.Contains("msgs: line", h.Run("wait 4.5"));
        // The box still shows at 6.5 seconds and is empty by 7.5 seconds.
        Assert.Contains("msgs: \n", h.Run("wait 1"));
    }

    [Fact]
    public void BigMessages_ShowInTurn()
    {
        Host h = Game.Fresh();
        // Big messages queue, and a zero duration keeps each one up only briefly. A leading * is
        // stripped and shows the text 150 units lower. The third message, given 5, is gone after a
        // further five seconds.
        h.ui.ui_bigmsg("first", 0);
        h.ui.ui_bigmsg("*second", 0);
        h.ui.ui_bigmsg("third", 5);
        Assert.Contains("big: first\n", h.Run("wait 0.5"));
        Assert.Contains("big: second\n", h.Run("wait 0.5"));
        Assert.Equal(h.ui.basey - 150, h.ui.bigmsg.transform.localPosition.y);
        Assert.Contains("big: third\n", h.Run("wait 0.3"));
        Assert.Equal(h.ui.basey, h.ui.bigmsg.transform.localPosition.y);
        Assert.Contains("big: \n", h.Run("wait 5"));

        h.ui.ui_bigmsg("dropped", 0);
        // bigmsg_reset drops a queued message before it shows.
        h.ui.bigmsg_reset();
        Assert.Contains("big: \n", h.Run("wait 1"));
    }

    [Fact]
    public void StatusBar_ColoursAndConnectedOk()
    {
        Host h = Game.Fresh();
        Image bar = GameObject.Find("Canvas").transform.FindDeepChild("Notices").GetComponent<Image>();
        // The first toggle shows the bar, and setred chooses green or red for the next notice.
        Assert.Contains("Status Bar Shown", h.Run("ui_autohit_toggle"));
        h.Run("ui_setred False");
        Assert.Contains("notice: up\n", h.Run("ui_notice up") + "\n");
        Assert.Equal(Color.green, bar.color);
        h.Run("ui_setred True");
        h.Run("ui_notice down");
        Assert.Equal(Color.red, bar.color);
        // The notice has cleared 191 seconds later.
        Assert.EndsWith("notice: ", h.Run("wait 191"));

        Assert.Contains("Status Bar Hidden", h.Run("ui_autohit_toggle"));
        h.Run("ui_notice red");
        h.Run("ui_setred False");
        // With the bar hidden, a green notice reports Connected OK with the version.
        Assert.Contains("Connected OK Version 2-1", h.Run("ui_notice green"));
    }

    [Fact]
    public void AutoTune_FollowsFrameRate()
    {
        Host h = Game.Fresh();
        h.Run("ui_options");
        h.Run("set tdropdown 0");
        h.Run("ui_options_back");
        // h.frame sets the simulated frame time. At 0.1 s (10 fps) for 11 seconds the level drops
        // below 2, and at 0.01 s (100 fps) it rises again.
        h.frame = 0.1f;
        h.Run("wait 11");
        int low = Uistuff.get_quality();
        Assert.True(low < 2);
        h.frame = 0.01f;
        h.Run("wait 11");
        Assert.True(Uistuff.get_quality() > low);

        // Picking a fixed level turns tuning off, so slow frames keep level 2.
        h.Run("set tdropdown 3");
        h.Run("ui_options_back");
        h.frame = 0.1f;
        h.Run("wait 11");
        Assert.Equal(2, Uistuff.get_quality());
    }

    [Fact]
    public void StartNowWaitLongerAndTag()
    {
        Host h = Game.Fresh();
        h.Run("show_start_now");
        Assert.Contains("startmenu", h.Panels());
        h.Run("ui_start_now");
        Assert.DoesNotContain("startmenu", h.Panels());
        // The round goes live between 9.5 and 10.1 seconds after Start Now; Wait Longer moves this
        // to between 79.5 and 80.1 seconds.
        h.Run("wait 9.5");
        Assert.False(Mode.game_islive());
        Assert.Contains("big: Round started", h.Run("wait 0.6"));
        Assert.True(Mode.game_islive());

        h.Run("show_start_now");
        h.Run("ui_wait_longer");
        Assert.False(Mode.game_islive());
        h.Run("wait 79.5");
        Assert.False(Mode.game_islive());
        h.Run("wait 0.6");
        Assert.True(Mode.game_islive());

        h.Run("ui_tag_variant");
        Assert.Contains("big: Tag round started", h.Run("wait 10"));
    }

    [Fact]
    public void Continue_WaitsForPress()
    {
        Host h = Game.Fresh();
        // enable_continue shows the panel, and iscontinue stays false until ui_continue is
        // pressed.
        h.Run("enable_continue True");
        Assert.Contains("continuepanel", h.Panels());
        Assert.False(World.iscontinue);
        h.Run("ui_continue");
        Assert.DoesNotContain("continuepanel", h.Panels());
        Assert.True(World.iscontinue);
    }

    [Fact]
    public void KillMyselfRestartsAndQuitKillsFirst()
    {
        Host h = Game.Fresh();
        // Death sets health to 0, and a second later the player is back at full health with no
        // live round.
        Assert.Contains("big: Ann was killed", h.Run("kill_myself"));
        Assert.Equal(0, World.get_me().health);
        h.Run("wait 1");
        Assert.Equal(Player.FULL_HEALTH, World.get_me().health);
        Assert.False(Mode.game_islive());

        h.Run("ui_start_now");
        h.Run("wait 10.1");
        // In a live round, quit kills the player first and sets h.quit only about a second later.
        h.Run("ui_quit");
        Assert.Equal(0, World.get_me().health);
        Assert.False(h.quit);
        h.Run("wait 1.1");
        Assert.True(h.quit);
    }

    [Fact]
    public void ViewIsSavedAndCharacterWraps()
    {
        Host h = Game.Fresh();
        Assert.False(World.camera_isfp());
        h.Run("ui_view");
        Assert.True(World.camera_isfp());
        // The view is saved as isfp, so clearing that setting and restarting gives the
        // third-person view again.
        Assert.Equal(1, PlayerPrefs.GetInt("isfp", 0));
        PlayerPrefs.SetInt("isfp", 0);
        new Host();
        Assert.False(World.camera_isfp());

        int first = World.get_me().character;
        h.Run("ui_nextchar");
        // Characters wrap modulo Player.CHARACTERS. For example, with 4 characters and first equal
        // to 3, one press gives 0, and 4 presses in all return to 3.
        Assert.Equal((first + 1) % Player.CHARACTERS, World.get_me().character);
        for (int i = 1; i < Player.CHARACTERS; i++) h.Run("ui_nextchar");
        Assert.Equal(first, World.get_me().character);
    }

    [Fact]
    public void Level2_RestartsAndPlays()
    {
        Host h = Game.Fresh();
        h.Run("ui_pause False");
        // ui_level2 switches to level 2, closes the menu and returns look control, and its round
        // starts within 30.5 seconds.
        h.Run("ui_level2");
        Assert.Equal(2, World.level);
        Assert.DoesNotContain("mainmenu", h.Panels());
        Assert.True(World.look);
        Assert.Contains("big: Round started, level 2", h.Run("wait 30.5"));
    }

    [Fact]
    public void CrashPanel_ShowsAndLogs()
    {
        Host h = Game.Fresh();
        // The crash panel shows over the in-game controls, prefixes the message with the
        // screenshot hint, sets the menu flag and logs the text as a stack line.
        h.Run("ui_crashpanel NullReference in Update");
        Assert.Equal("panels: crashpanel joystick_look joystick_attack b_touch", h.Panels());
        Assert.Equal("Screenshot to save crash info:\nNullReference in Update", h.ui.crashtext.text);
        Assert.True(World.menu);
        Assert.Contains("Stack: NullReference in Update", World.log_get());
    }
}

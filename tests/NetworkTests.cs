/*
 * Networking is tested against the game's own server on the loopback address and
 * Network.DEFAULT_PORT. Raw TcpClient connections stand in for other players and speak the line
 * protocol directly, for example "msg <text>" for chat. Replies arrive asynchronously, so results
 * are awaited with Host.Until and the tests assert that it returns true.
 */
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    [Fact]
    public void LocalPlay_ChatThroughInGameServer()
    {
        Host h = Game.Fresh();
        h.Run("ui_play_local");
        Assert.True(World.net.local);
        h.Run("ui_say_start");
        Assert.Contains("saymenu", h.Panels());
        h.Run("ui_say hello");
        Assert.True(h.Until(() => h.Screen().Contains("Ann: hello")));

        // Counting the start line in the log before and after a second local play shows that the
        // in-game server is started only once.
        int started = Regex.Matches(World.log_get(), "Starting lcl server").Count;
        h.Run("ui_play_local");
        Assert.Equal(started, Regex.Matches(World.log_get(), "Starting lcl server").Count);
    }

    [Fact]
    public void HostServer_StartsOnce()
    {
        Host h = Game.Fresh();
        // Game.Server returns the text of starting a hosted server, and that text names the port.
        string first = Game.Server(h);
        Assert.Contains("Server Started", first);
        Assert.Contains(" " + Network.DEFAULT_PORT, first);
        Assert.Contains("Server already running", h.Run("ui_server"));
        // The TcpClient constructor throws if nothing listens on the port, so connecting is itself
        // the check.
        using var client = new TcpClient("127.0.0.1", Network.DEFAULT_PORT);
    }

    [Fact]
    public void Connect_ChatBothWaysAndDrop()
    {
        Host h = Game.Fresh();
        Game.Server(h);
        h.Run("set server_ip 127.0.0.1");
        h.Run("ui_server_connect");
        Assert.Equal("127.0.0.1", PlayerPrefs.GetString("serverip", ""));
        Assert.True(h.Until(() => h.Screen().Contains("Connected OK Version 2-1")));

        // The receive timeout makes ReadLine fail after five seconds instead of hanging if the
        // server sends nothing.
        using var friend = new TcpClient("127.0.0.1", Network.DEFAULT_PORT) { ReceiveTimeout = 5000 };
        var reader = new StreamReader(friend.GetStream());
        new StreamWriter(friend.GetStream()) { AutoFlush = true }.WriteLine("msg Bob: hi");
        Assert.True(h.Until(() => h.Screen().Contains("Bob: hi")));
        h.Run("ui_say hello");
        Assert.True(h.Until(() => h.Screen().Contains("Ann: hello")));
        // The server relays chat to every client in arrival order, the sender included, so this
        // client reads its own line first.
        Assert.Equal("msg Bob: hi", reader.ReadLine());
        Assert.Equal("msg Ann: hello", reader.ReadLine());

        // Toggling auto-hit shows the status bar so that the drop notice and its red colour can be
        // checked; the second toggle restores it.
        h.Run("ui_autohit_toggle");
        h.Run("ui_drop_network");
        Assert.Contains("Network dropped", h.Screen());
        Assert.EndsWith("notice: Network dropped", h.Screen());
        Assert.Equal(Color.red, GameObject.Find("Notices").GetComponent<UnityEngine.UI.Image>().color);
        h.Run("ui_autohit_toggle");
    }

    [Fact]
    public void PlayWithFriends_JoinsWithTeam()
    {
        Host h = Game.Fresh();
        Game.Server(h);
        PlayerPrefs.SetString("serverip", "127.0.0.1");
        // A new Host picks up the saved server address for Play With Friends.
        h = new Host();
        h.Run("ui_play_friends");
        Assert.Contains("teampanel", h.Panels());
        h.Run("set teamid 7");
        h.Run("ui_play_friends_join");
        Assert.Equal(7, World.teamid);
        Assert.DoesNotContain("teampanel", h.Panels());
        string join = "join " + World.get_pid() + " 7 Ann";
        // The test polls gamelink.log for the join line, which carries the player id, the team and
        // the name.
        Assert.True(h.Until(() => File.Exists("gamelink.log") && File.ReadAllText("gamelink.log").Contains(join)));

        // A non-numeric team falls back to team 0.
        h.Run("set teamid seven");
        h.Run("ui_play_friends_join");
        Assert.Equal(0, World.teamid);
    }

    [Fact]
    public void MapVotes_SumChanges()
    {
        Host h = Game.Fresh();
        h.Run("ui_play_local");
        TMP_Text num1 = h.ui.votepanel.transform.FindDeepChild("num.1").GetComponent<TMP_Text>();
        TMP_Text num3 = h.ui.votepanel.transform.FindDeepChild("num.3").GetComponent<TMP_Text>();
        Assert.Contains("returned: True", h.Run("enable_voting True"));
        Assert.Contains("votepanel", h.Panels());
        h.Run("ui_map1");
        // Voting for map 3 after map 1 moves the vote, and a repeat vote for map 3 adds nothing.
        Assert.True(h.Until(() => num1.text == "1"));
        h.Run("ui_map3");
        Assert.True(h.Until(() => num1.text == "0" && num3.text == "1"));
        h.Run("ui_map3");
        // After an incoming getvotes(1, 0, 0), a sleep and a game wait, the map 3 count still
        // reads 1 and choose_map is expected to give 0.
        h.ui.getvotes(1, 0, 0);
        Thread.Sleep(100);
        h.Run("wait 0.1");
        Assert.Equal("1", num3.text);
        Assert.Equal(0, h.ui.choose_map());

        h.ui.reset_voting();
        Assert.Equal("0", num1.text);
        h.Run("ui_menu");
        // Once the game is back in the menu, voting can no longer be enabled.
        Assert.Contains("returned: False", h.Run("enable_voting True"));
    }

    [Fact]
    public void Offline_ChatSendsNothing()
    {
        Host h = Game.Fresh();
        Assert.False(World.net.linked);
        // Without a link, chat typed even after eight seconds is not shown and raises no error.
        h.Run("wait 8");
        string s = h.Run("ui_say hello");
        Assert.DoesNotContain("error", s);
        h.Run("wait 1");
        Assert.DoesNotContain("hello", h.Screen());
    }
}

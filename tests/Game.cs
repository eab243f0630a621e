using System;
using System.Threading;
using UnityEngine;
using Xunit;

// Uistuff's and World's statics carry over from test to test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Game
{
    static string serverFirstPress;

    /// <summary>A fresh start with no saved prefs and no link; with a name, it plays.</summary>
    public static Host Fresh(string name = "Ann")
    {
        PlayerPrefs.DeleteAll();
        World.net_close("new scene");
        World.set_islocal(false);
        var h = new Host();
        h.ui.bigmsg_reset();
        if (name != null)
        {
            h.Run("set tinput " + name);
            h.Run("ui_play");
        }
        return h;
    }

    public static string Panels(this Host h) => h.Screen().Split('\n')[0];

    /// <summary>Runs frames in real time until done, for what arrives from other threads.</summary>
    public static bool Until(this Host h, Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++)
        {
            h.Frame();
            Thread.Sleep(10);
        }
        return done();
    }

    /// <summary>The process's one game server; returns what its first press showed.</summary>
    public static string Server(Host h) => serverFirstPress ??= h.Run("ui_server");
}

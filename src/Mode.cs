/*
 * Keeps the round clock in statics: set_mcounter makes the round not live and sets a deadline n
 * seconds of Time.time ahead, and the first Update at or past it clears the deadline, makes the
 * round live and announces it once. game_restart also clears the tag flag and refills the local
 * player's health.
 */
using UnityEngine;

/// <summary>
/// The round: a countdown, then live until the next restart.
/// </summary>
public class Mode : MonoBehaviour
{
    public const int COUNTDOWN = 30;

    static bool live;
    static bool tag;
    static float live_time;    // 0 means no countdown

    public static bool game_islive()
    {
        return live;
    }

    public static void set_mcounter(int n)
    {
        live = false;
        live_time = Time.time + n;
    }

    public static void set_tag(bool b)
    {
        tag = b;
    }

    public static void game_restart()
    {
        World.Log("Mode: game_restart level {0}", World.level);
        tag = false;
        World.get_me().health = Player.FULL_HEALTH;
        set_mcounter(COUNTDOWN);
    }

    void Update()
    {
        if (live_time != 0 && Time.time >= live_time)
        {
            live_time = 0;
            live = true;
            World.Bigmsg(tag ? "Tag round started, level {0}" : "Round started, level {0}", World.level);
        }
    }
}

/*
 * Holds the local player's name, random id (1 to 999999), character and health; dohit lowers
 * health to no less than zero, ignores hits after that, and announces the kill on reaching zero.
 */
using UnityEngine;

/// <summary>The local player.</summary>
public class Player
{
    public const int FULL_HEALTH = 10;
    public const int CHARACTERS = 4;

    public string username = "";
    public int pid = System.Random.Shared.Next(1, 1000000);
    public int health = FULL_HEALTH;
    public int character;

    public void dohit(int damage, Vector3 point, Vector3 direction, int from_pid, int weapon)
    {
        World.Log("dohit: {0} damage from {1} weapon {2}", damage, from_pid, weapon);
        if (health <= 0) return;
        health = System.Math.Max(0, health - damage);
        if (health == 0)
        {
            World.Bigmsg("{0} was killed", username);
        }
    }
}

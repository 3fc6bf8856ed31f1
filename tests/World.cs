using System.Linq;
using HarmonyLib;
using qConquestMod;
using UnityEngine;
using Xunit;

// The plug-in and the engine's objects are static, as in a game: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plug-in loaded once, as the example host loads it; each test gets its own player and floor.</summary>
static class World
{
    public static readonly AccessTools.FieldRef<ENT_Player, Vector3> Vel = AccessTools.FieldRefAccess<ENT_Player, Vector3>("vel");
    static float nextX;

    static World()
    {
        new GameObject("GameManager").AddComponent<CL_GameManager>();
        Scene.Load();
        // The sounds load one a frame.
        Run(1f);
    }

    /// <summary>A fresh player on a floor far from the other tests' scenes; the last one goes.</summary>
    public static ENT_Player Player(out Vector3 at)
    {
        if (ENT_Player.playerObject) Object.Destroy(ENT_Player.playerObject.gameObject);
        at = new Vector3(nextX += 1000f, 0f, 0f);
        Scene.Box("Floor", at - Vector3.up * 0.5f, new Vector3(400f, 1f, 400f));
        ENT_Player p = Scene.Player(at + Vector3.up);
        Run(0.1f);
        StandIn.Played.Clear();
        return p;
    }

    public static void Run(float seconds, params KeyCode[] keys)
    {
        StandIn.Keys.UnionWith(keys);
        for (int i = 0; i < Mathf.Max(1f, seconds * 60f); i++) StandIn.Frame();
        StandIn.Keys.Clear();
    }

    /// <summary>Down for one frame, up for the next.</summary>
    public static void Press(KeyCode key)
    {
        Run(0f, key);
        Run(0f);
    }

    /// <summary>Metres per second over half a second.</summary>
    public static float Speed(ENT_Player p, params KeyCode[] keys)
    {
        Vector3 from = p.transform.position;
        Run(0.5f, keys);
        return (p.transform.position - from).magnitude / 0.5f;
    }

    public static int Count(string clip) => StandIn.Played.Count(s => s.clip.name == clip);
}

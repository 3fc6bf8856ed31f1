// Example host: the part of the game and of BepInEx that the plug-in needs, on the stand-ins. It builds a small
// scene, loads the plug-in, then reads lines of "KEYS [SECONDS]" (KEYS is - or KeyCode names joined by +),
// holds those keys at 60 frames a second and prints a status line after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using qConquestMod;
using UnityEngine;

public static class Scene
{
    public static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    // Standing on a floor whose top is at position.y - 1, looking along +z.
    public static ENT_Player Player(Vector3 position)
    {
        var go = new GameObject("Player");
        go.transform.position = position;
        ENT_Player p = go.AddComponent<ENT_Player>();
        p.cCon = go.AddComponent<CharacterController>();
        var cam = new GameObject("Camera");
        cam.transform.SetParent(go.transform, false);
        cam.transform.position = position + Vector3.up * 0.8f;
        p.cam = cam.AddComponent<Camera>();
        return p;
    }

    // Two metres tall, its collider on itself or on a child Hitbox.
    public static Denizen Denizen(Vector3 position, bool throughHitbox)
    {
        Denizen d = new GameObject("Denizen").AddComponent<Denizen>();
        d.transform.position = position;
        GameObject body = d.gameObject;
        if (throughHitbox)
        {
            body = new GameObject("Hitbox");
            body.transform.SetParent(d.transform, false);
            body.AddComponent<Hitbox>().entity = d;
        }
        body.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
        return d;
    }

    // As BepInEx does: the plug-in is a component of a loader object.
    public static Plugin Load() => new GameObject("BepInEx").AddComponent<Plugin>();
}

public static class Program
{
    public static void Main()
    {
        Scene.Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(700f, 1f, 700f));
        ENT_Player player = Scene.Player(new Vector3(0f, 1f, 0f));
        new GameObject("GameManager").AddComponent<CL_GameManager>();
        new GameObject("World").AddComponent<WorldLoader>();
        Denizen[] denizens =
        {
            Scene.Denizen(new Vector3(0f, 1f, 6f), false),
            Scene.Denizen(new Vector3(1f, 1f, 9f), true),
            Scene.Denizen(new Vector3(0f, 1f, -6f), false),
            Scene.Denizen(new Vector3(4f, 1f, 299f), false),
        };
        Rigidbody crate = Scene.Box("Crate", new Vector3(-1.5f, 0.5f, 7f), Vector3.one).AddComponent<Rigidbody>();
        Scene.Box("Wall", new Vector3(0f, 5f, 300.5f), new Vector3(40f, 10f, 1f));
        Scene.Load();
        // A second of the game starting up, while the plug-in's sounds load.
        for (int i = 0; i < 60; i++) StandIn.Frame();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            var keys = parts[0] == "-" ? new HashSet<KeyCode>() : parts[0].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToHashSet();
            // A key held on the line before is let go for a frame, so that this line presses it again.
            if (keys.Overlaps(StandIn.Keys))
            {
                StandIn.Keys.Clear();
                StandIn.Frame();
            }
            StandIn.Keys.Clear();
            StandIn.Keys.UnionWith(keys);
            int frames = parts.Length > 1 ? Math.Max(1, (int)(float.Parse(parts[1], CultureInfo.InvariantCulture) * 60f)) : 1;
            StandIn.Played.Clear();
            // Speed is measured over the last tenth of a second of the line.
            Vector3 mark = player.transform.position;
            float markTime = Time.time;
            for (int i = 0; i < frames; i++)
            {
                if (frames - i == 6)
                {
                    mark = player.transform.position;
                    markTime = Time.time;
                }
                StandIn.Frame();
            }
            float speed = (player.transform.position - mark).magnitude / Math.Max(Time.time - markTime, 1e-3f);
            Console.WriteLine(FormattableString.Invariant(
                $"t={Time.time:0.00} pos={player.transform.position} speed={speed:0.0} flying={Powers.Flying} fast={Powers.FastFlying} ") +
                $"health=[{string.Join(" ", denizens.Select(d => d.health))}] crate={crate.velocity} " +
                $"sounds=[{string.Join(" ", StandIn.Played.Select(s => s.clip.name))}]");
        }
    }
}

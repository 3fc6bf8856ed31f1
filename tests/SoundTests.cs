/*
 * Checks Sounds: group and gain volumes, per-clip cooldowns, one voice line at a time, voice lines
 * on world load and on the rare timer, and voice odds after kill streaks. The tests read the list
 * of played clips, cleared for each new player. They reset the settings they change afterwards so
 * that later tests start from the defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using qConquestMod;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class SoundTests
{
    /// <summary>
    /// Counts played clips whose names are voice lines.
    /// </summary>
    static int Voices() => StandIn.Played.Count(s => Sounds.VoiceLines.Contains(s.clip.name));

    [Fact]
    public void PlayScalesByGroupVolumeAndLayersGainAboveOne()
    {
        World.Player(out _);
        Plugin.FlightVolume.Value = 0.5f;
        Sounds.Play(1f, 0f, "wind_end");
        Plugin.FlightVolume.Value = 1f;
        Sounds.Play(2.3f, 0f, "thunderclap1");
        // 1 × 0.5 flight volume gives 0.5. A gain of 2.3 is layered as plays of 1, 1 and 0.3.
        Assert.Equal(new[] { 0.5f, 1f, 1f, 0.3f }, StandIn.Played.Select(s => MathF.Round(s.volume, 3)));
    }

    [Fact]
    public void PlayCoolsDownPerFirstNameAndSkipsUnknownNames()
    {
        World.Player(out _);
        Sounds.Play(1f, 0.5f, "drag1");
        // Within drag1's 0.5 s cooldown the whole call is dropped, wind_end included, and an
        // unknown name plays nothing.
        Sounds.Play(1f, 0.5f, "drag1", "wind_end");
        Sounds.Play("no_such_clip");
        Assert.Single(StandIn.Played);
        World.Run(0.6f);
        Sounds.Play(1f, 0.5f, "drag1");
        // After 0.6 s drag1 plays again.
        Assert.Equal(2, StandIn.Played.Count);
    }

    [Fact]
    public void VoicePlaysOneLineAtATimeAndLayersTheRest()
    {
        World.Player(out _);
        World.Run(1.1f);
        Plugin.VoiceVolume.Value = 1.5f;
        Sounds.Voice("line_1");
        Sounds.Voice("line_2");
        Plugin.VoiceVolume.Value = 1f;
        // A voice volume of 1.5 plays line_1 at 1 with a layered copy at 0.5. line_2 is dropped
        // while line_1 still plays.
        Assert.Equal(new[] { ("line_1", 1f), ("line_1", 0.5f) }, StandIn.Played.Select(s => (s.clip.name, s.volume)));
        World.Run(1.1f);
        Sounds.Voice("line_2");
        // 1.1 s later line_2 is accepted.
        Assert.Equal("line_2", StandIn.Played.Last().clip.name);
    }

    [Fact]
    public void VoiceLinesFollowWorldLoadsAndTheRareTimer()
    {
        World.Player(out _);
        World.Run(1.1f);
        // Both rare-line bounds are fixed at 5 s, so the timer is not random.
        Plugin.RareLineMinSeconds.Value = Plugin.RareLineMaxSeconds.Value = 5f;
        GameObject world = new GameObject("World");
        world.AddComponent<WorldLoader>();
        World.Run(1.9f);
        Assert.Equal(0, Voices());
        World.Run(0.2f);
        Assert.Equal(1, Voices());
        World.Run(3f);
        // The load line comes between 1.9 and 2.1 s after the world appears, and one rare line
        // follows by 5.1 s.
        Assert.Equal(2, Voices());
        Object.Destroy(world);
        Plugin.RareLineMinSeconds.Value = 60f;
        Plugin.RareLineMaxSeconds.Value = 180f;
    }

    [Fact]
    public void KillStreaksMakeTheThirdKillsLineLikely()
    {
        ENT_Player p = World.Player(out Vector3 at);
        // A fixed seed makes the random voice choices repeat from run to run.
        UnityEngine.Random.InitState(1);
        // The streak only clears while a world is loaded; its intro line is let pass first.
        Plugin.RareLineMinSeconds.Value = Plugin.RareLineMaxSeconds.Value = 1000f;
        GameObject world = new GameObject("World");
        world.AddComponent<WorldLoader>();
        StandIn.Frame(4.1f);
        int third = 0, others = 0;
        for (int streak = 0; streak < 30; streak++)
        {
            for (int kill = 1; kill <= 3; kill++)
            {
                // Each kill gets a fresh denizen in its own column.
                Denizen d = Scene.Denizen(at + new Vector3(streak, 1f, 10f + kill), false);
                StandIn.Played.Clear();
                Powers.Smash(p, d.GetComponent<Collider>(), at, Vector3.forward, new HashSet<Object>(), pushProps: false);
                if (kill == 3) third += Voices(); else others += Voices();
                StandIn.Frame(1.1f);
            }
            // A 4.1 s gap between streaks lets the streak clear.
            StandIn.Frame(4.1f);
        }
        Object.Destroy(world);
        Plugin.RareLineMinSeconds.Value = 60f;
        Plugin.RareLineMaxSeconds.Value = 180f;
        // Of 30 third kills, 12 to 24 bring a voice line. The 60 earlier kills bring only 1 to 12.
        Assert.InRange(third, 12, 24);
        Assert.InRange(others, 1, 12);
    }

    [Fact]
    public void LoadingLogsAMissingFolderAndSkipsAFileThatFails()
    {
        World.Player(out _);
        // The process id keeps the temporary folder from clashing with other runs.
        string folder = Path.Combine(Path.GetTempPath(), "qConquestSounds" + Environment.ProcessId);
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(folder).FullName, "broken.wav"), "not audio");
        var log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        Sounds.Create(folder + "-missing");
        Sounds.Create(folder);
        // Then the plug-in's own folder again, as it was.
        Sounds.VoiceLines.Clear();
        Sounds.Create(Path.Combine(AppContext.BaseDirectory, "Sounds"));
        // One second of frames lets the reload finish.
        World.Run(1f);
        Console.SetOut(console);
        Directory.Delete(folder, true);
        Assert.Contains("[Error  :qConquest] Sounds folder missing", log.ToString());
        Assert.Contains("[Warning:qConquest] Could not load " + Path.Combine(folder, "broken.wav"), log.ToString());
        // Reloading the plug-in's folder loads 43 sounds, with exactly two voice lines.
        Assert.Contains("Loaded 43 sounds", log.ToString());
        Assert.Equal(new[] { "line_1", "line_2" }, Sounds.VoiceLines.OrderBy(n => n));
    }
}

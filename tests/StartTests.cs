/*
 * Checks start-up: default settings, every clip file under Sounds and Sounds/Voice playable by its
 * file name, the two loops running silently, and flight hovering in place.
 */
using System;
using System.IO;
using System.Linq;
using qConquestMod;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void LoadedPluginBindsSettingsLoadsSoundsAndPatchesMove()
    {
        ENT_Player p = World.Player(out _);
        Assert.Equal(KeyCode.F, Plugin.FlyKey.Value);
        Assert.Equal(80f, Plugin.FastFlyMaxSpeed.Value);

        string folder = Path.Combine(AppContext.BaseDirectory, "Sounds");
        string[] voice = Directory.GetFiles(Path.Combine(folder, "Voice")).Select(Path.GetFileNameWithoutExtension).ToArray();
        foreach (string name in Directory.GetFiles(folder).Select(Path.GetFileNameWithoutExtension).Concat(voice))
        {
            Sounds.Play(name);
            // Each file name must be the clip just played.
            Assert.Equal(name, StandIn.Played.Last().clip.name);
        }
        Assert.Equal(voice.OrderBy(n => n), Sounds.VoiceLines.OrderBy(n => n));
        Assert.Equal("wind_loop", Sounds.WindLoop.clip.name);
        Assert.Equal("flightCharge_loop", Sounds.FastLoop.clip.name);
        Assert.True(Sounds.WindLoop.isPlaying && Sounds.FastLoop.isPlaying);
        // At rest the wind loop plays at volume 0.
        Assert.Equal(0f, Sounds.WindLoop.volume, 3);

        // Flying, the game's move (and its gravity) is skipped: the player hovers where it rose to.
        World.Press(KeyCode.F);
        World.Run(0.5f, KeyCode.Space);
        World.Run(2f);
        float y = p.transform.position.y;
        World.Run(1f);
        Assert.True(y > 2f);
        // After rising for 0.5 s the player holds its height, with velocity zero.
        Assert.Equal(y, p.transform.position.y, 2);
        Assert.Equal(Vector3.zero, World.Vel(p));
    }
}

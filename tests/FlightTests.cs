/*
 * Checks movement: the walking boosts, normal flight on F, fast flight on G, the top speeds, the
 * wind loops, and how pause, locked input and death act on flight. World.Speed holds the given
 * keys for half a second and returns distance over time, so each reading also moves the game
 * forward.
 */
using qConquestMod;
using UnityEngine;
using Xunit;

public class FlightTests
{
    [Fact]
    public void BoostsApplyFromTheBaselineAndResetWhenDisabled()
    {
        ENT_Player p = World.Player(out _);
        World.Run(0.5f);
        // Half a second after spawning, speed and jump are both 1.5 times their baseline.
        Assert.Equal(1.5f, p.speedMult);
        Assert.Equal(1.5f, p.jumpHeight);
        Plugin.Enabled.Value = false;
        // Run(0f) still runs one frame, and that frame resets both to 1. The setting is turned
        // back on before the asserts because no frame runs after that.
        World.Run(0f);
        Plugin.Enabled.Value = true;
        Assert.Equal(1f, p.speedMult);
        Assert.Equal(1f, p.jumpHeight);
    }

    [Fact]
    public void FlightKeepsRunSpeedRampsSlowsAndLands()
    {
        ENT_Player p = World.Player(out Vector3 at);
        // A slow forward walk before takeoff.
        World.Vel(p) = new Vector3(0f, 0f, 0.2f);
        World.Press(KeyCode.F);
        Assert.True(Powers.Flying);
        // At takeoff the flight keeps roughly the walking speed, between 3 and 10 m/s, instead of
        // starting at zero.
        Assert.InRange(World.Speed(p), 3f, 10f);

        World.Run(1.5f, KeyCode.W);
        Assert.InRange(World.Speed(p, KeyCode.W), 16f, 21f);
        // Exactly one of the four move clips plays during the ramp.
        Assert.Equal(1, World.Count("basic_move_sound_1") + World.Count("basic_move_sound_2")
                        + World.Count("basic_move_sound_short_1") + World.Count("basic_move_sound_short_2"));
        World.Run(1f);
        // With W released for a second the flight coasts below 1 m/s.
        Assert.True(World.Speed(p) < 1f);

        World.Press(KeyCode.F);
        Assert.False(Powers.Flying);
        Assert.Equal(Vector3.zero, World.Vel(p));
        // Landing zeroes the velocity and gives more than 1.5 s without fall damage, after more
        // than 30 m covered.
        Assert.True(p.noFallDamageUntil > Time.time + 1.5f);
        Assert.True(p.transform.position.z > at.z + 30f);
    }

    [Fact]
    public void FastFlightTakesOffAndBoomsOncePastHalfItsTopSpeed()
    {
        ENT_Player p = World.Player(out _);
        World.Press(KeyCode.G);
        Assert.True(Powers.Flying && Powers.FastFlying);
        World.Run(4f, KeyCode.W);
        // Four seconds of W brings the speed near the 80 top of FastFlyMaxSpeed.
        Assert.InRange(World.Speed(p, KeyCode.W), 70f, 80.5f);
        // The boom plays once, not on every frame spent past half the top speed.
        Assert.Equal(1, World.Count("sonic_boom_v2"));
    }

    [Fact]
    public void WindLoopsFollowSpeedAndFadeAfterLanding()
    {
        World.Player(out _);
        World.Press(KeyCode.G);
        World.Run(2f, KeyCode.W);
        Assert.InRange(Sounds.WindLoop.volume, 0.55f, 0.6f);
        Assert.InRange(Sounds.WindLoop.pitch, 1.2f, 1.25f);
        Assert.InRange(Sounds.FastLoop.volume, 0.6f, 0.75f);
        World.Press(KeyCode.F);
        World.Run(1f);
        // A second after landing both loops are almost silent.
        Assert.True(Sounds.WindLoop.volume < 0.01f && Sounds.FastLoop.volume < 0.01f);
    }

    [Fact]
    public void PauseKeepsFlightDeathEndsItAndLockedInputStopsSteering()
    {
        ENT_Player p = World.Player(out _);
        World.Press(KeyCode.F);
        World.Run(1f, KeyCode.W);
        CL_GameManager.gMan.isPaused = true;
        World.Run(1f);
        // F pressed while paused does not end flight, and the wind loop stays silent during the
        // pause.
        World.Press(KeyCode.F);
        CL_GameManager.gMan.isPaused = false;
        Assert.True(Powers.Flying);
        Assert.True(Sounds.WindLoop.volume < 0.01f);

        CL_GameManager.gMan.lockPlayerInput = true;
        float locked = World.Speed(p, KeyCode.W);
        CL_GameManager.gMan.lockPlayerInput = false;
        // With input locked, holding W moves the player less than 0.5 m/s.
        Assert.True(locked < 0.5f);

        p.health = 0f;
        World.Run(0f);
        // A single frame at zero health ends flight.
        Assert.False(Powers.Flying);
    }

    [Fact]
    public void FlightSpeedsStayWithinTheirLimits()
    {
        ENT_Player p = World.Player(out _);
        World.Press(KeyCode.F);
        World.Run(5f, KeyCode.W);
        // Normal flight tops out near 30.
        Assert.InRange(World.Speed(p, KeyCode.W), 29f, 30.1f);

        // Pulling back in fast flight brakes down to FlySpeed and no lower.
        World.Press(KeyCode.G);
        World.Run(4f, KeyCode.S);
        // Holding S in fast flight brakes to about 10 m/s.
        Assert.InRange(World.Speed(p, KeyCode.S), 9.5f, 10.5f);
    }
}

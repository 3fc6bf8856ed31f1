/*
 * Exercises the attack powers. Each test takes a fresh player on its own floor from World.Player,
 * places denizens, boxes and props at offsets from the returned spot, then presses a power key or
 * calls Powers directly. It then reads health, knockback, rigidbody velocity and the played clips.
 * The asserts treat a health of 10 as untouched and IsDead as a landed hit. The last test checks
 * that flashes and clap rings from Effects fade, grow and remove themselves.
 */
using System.Collections.Generic;
using System.Linq;
using qConquestMod;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class AttackTests
{
    [Fact]
    public void ClapKillsDenizensAheadShovesPropsAndSparesWhatIsBehind()
    {
        ENT_Player p = World.Player(out Vector3 at);
        // Six metres ahead along +z, within the clap's front; it gets a Rigidbody too, yet the
        // asserts expect it killed with forward knockback rather than only shoved.
        Denizen ahead = Scene.Denizen(at + new Vector3(0f, 1f, 6f), false);
        ahead.gameObject.AddComponent<Rigidbody>();
        // The true variant of Scene.Denizen, 9 m ahead and 1 m aside, must die as well.
        Denizen viaHitbox = Scene.Denizen(at + new Vector3(1f, 1f, 9f), true);
        Denizen behind = Scene.Denizen(at + new Vector3(0f, 1f, -6f), false);
        // A crate with both a Rigidbody and a GameEntity is a movable prop: the clap must push it
        // forward but leave its health at 10.
        GameObject crate = Scene.Box("Crate", at + new Vector3(-1.5f, 0.5f, 7f), Vector3.one);
        Rigidbody body = crate.AddComponent<Rigidbody>();
        GameEntity prop = crate.AddComponent<GameEntity>();
        // A GameEntity with no Rigidbody, 4 m ahead: it is damaged instead and dies.
        GameEntity statue = Scene.Box("Statue", at + new Vector3(1.5f, 1f, 4f), Vector3.one).AddComponent<GameEntity>();

        World.Press(KeyCode.C);
        // Right after the press time runs at a twentieth of normal speed.
        Assert.Equal(0.05f, Time.timeScale);
        Assert.True(ahead.IsDead() && viaHitbox.IsDead() && statue.IsDead());
        Assert.True(ahead.knockback.z > 0f);
        Assert.Equal(10f, behind.health);
        Assert.Equal(10f, prop.health);
        Assert.True(body.velocity.z > 0f);
        // Three things die, but exactly one victim clip plays.
        Assert.Equal(1, World.Count("thunderclap_explode_victim"));
        World.Run(0.2f);
        // After 0.2 s the player has recoiled at least 0.1 m backwards along -z, away from the
        // clap.
        Assert.True(p.transform.position.z < at.z - 0.1f);
    }

    [Fact]
    public void ClapWaitsForItsCooldownAndHitsEachEntityOnce()
    {
        ENT_Player p = World.Player(out Vector3 at);
        World.Run(1f);
        // This clap starts the cooldown. The denizen is created only after it, so this clap cannot
        // touch it.
        World.Press(KeyCode.C);
        // Two colliders of one denizen: one shove, at most ClapForce × 10.
        Denizen twice = Scene.Denizen(at + new Vector3(0f, 1f, 3f), true);
        Scene.Box("Arm", at + new Vector3(0.5f, 1f, 3f), Vector3.one).transform.SetParent(twice.transform, true);
        // One frame pair later the cooldown is still running, so nothing is hit.
        World.Press(KeyCode.C);
        Assert.Equal(10f, twice.health);
        World.Run(1f);
        World.Press(KeyCode.C);
        Assert.True(twice.IsDead());
        // A knockback between 200 and 300 shows the arm's collider did not add a second shove.
        Assert.InRange(twice.knockback.magnitude, 200f, 300f);
    }

    [Fact]
    public void SmashDamagesOrOnlyShovesMovableProps()
    {
        ENT_Player p = World.Player(out Vector3 at);
        GameObject crate = Scene.Box("Crate", at + new Vector3(0f, 0.5f, 5f), Vector3.one);
        Rigidbody body = crate.AddComponent<Rigidbody>();
        GameEntity prop = crate.AddComponent<GameEntity>();
        var col = crate.GetComponent<Collider>();
        // With pushProps true the smash still reports a hit, but the prop keeps its 10 health.
        Assert.True(Powers.Smash(p, col, at, Vector3.forward, new HashSet<Object>(), pushProps: true));
        Assert.Equal(10f, prop.health);
        // With pushProps false the same collider is damaged and the prop dies.
        Assert.True(Powers.Smash(p, col, at, Vector3.forward, new HashSet<Object>(), pushProps: false));
        Assert.True(prop.IsDead());
        // After both smashes the crate's forward velocity is exactly 2.
        Assert.Equal(2f, body.velocity.z);
        // Smashing the player's own collider, p.cCon, reports no hit.
        Assert.False(Powers.Smash(p, p.cCon, at, Vector3.forward, new HashSet<Object>(), pushProps: false));
    }

    [Fact]
    public void LethalForIsTwiceHealthPlusOneCappedAtSixty()
    {
        GameEntity strong = new GameObject("Strong").AddComponent<GameEntity>();
        strong.health = 40f;
        Hitbox hb = new GameObject("Hitbox").AddComponent<Hitbox>();
        hb.entity = new GameObject("Weak").AddComponent<GameEntity>();
        hb.entity.health = 3f;
        // 2 × 40 + 1 = 81, capped to 60.
        Assert.Equal(60f, Powers.LethalFor(strong));
        // A Hitbox reads its entity's health: 2 × 3 + 1 = 7.
        Assert.Equal(7f, Powers.LethalFor(hb));
        // Any type with a public health field works: 2 × 4 + 1 = 9.
        Assert.Equal(9f, Powers.LethalFor(new Held { health = 4f }));
        // With no health to read the result is 21, the same as for a health of 10.
        Assert.Equal(21f, Powers.LethalFor(new object()));
    }

    /// <summary>
    /// Not a GameEntity, only a public health field, so LethalFor is shown to read health from
    /// unrelated types.
    /// </summary>
    class Held
    {
        public float health;
    }

    [Fact]
    public void FlightBreaksThroughWhatItHitsOnlyWhenBreakThroughIsOn()
    {
        ENT_Player p = World.Player(out Vector3 at);
        Denizen d = Scene.Denizen(at + new Vector3(0f, 1f, 4f), false);
        World.Press(KeyCode.F);
        // After 1.5 s of forward flight the player has gone through the denizen 4 m ahead, killing
        // it, and is more than 8 m on.
        World.Run(1.5f, KeyCode.W);
        Assert.True(d.IsDead());
        Assert.True(p.transform.position.z > at.z + 8f);

        // Landing first, then flying again with BreakThrough off, toward a new denizen 4 m ahead.
        World.Press(KeyCode.F);
        Plugin.BreakThrough.Value = false;
        Denizen wall = Scene.Denizen(p.transform.position + new Vector3(0f, 0f, 4f), false);
        World.Press(KeyCode.F);
        World.Run(1.5f, KeyCode.W);
        // Switched back on before any assert, so a failing assert cannot leave it off for later
        // tests that share the static settings.
        Plugin.BreakThrough.Value = true;
        Assert.Equal(10f, wall.health);
        // The player stops more than 0.9 m short of the denizen's centre instead of passing
        // through.
        Assert.True(p.transform.position.z < wall.transform.position.z - 0.9f);
    }

    [Fact]
    public void CrashImpactHitsWhatIsNearTheCrash()
    {
        ENT_Player p = World.Player(out Vector3 at);
        // A 40 m wide wall centred at z + 60.5 with its near face at z + 60, right across the fast
        // flight's path.
        Scene.Box("Wall", at + new Vector3(0f, 5f, 60.5f), new Vector3(40f, 10f, 1f));
        Denizen near = Scene.Denizen(at + new Vector3(3f, 1f, 59f), false);
        // Both denizens stand 1 m before the wall; the near one is 3 m to the side, the far one 15
        // m.
        Denizen far = Scene.Denizen(at + new Vector3(15f, 1f, 59f), false);
        World.Press(KeyCode.G);
        World.Run(3f, KeyCode.W);
        Assert.True(near.IsDead());
        Assert.Equal(10f, far.health);
        // The crash stops the player between 58 and 59.6 m out, short of the wall face.
        Assert.InRange(p.transform.position.z, at.z + 58f, at.z + 59.6f);
    }

    [Fact]
    public void EffectsFadeGrowAndVanish()
    {
        World.Run(1.2f);
        for (int i = 0; i < 3; i++) Effects.Flash(Vector3.zero, 6f, new Color(1f, 1f, 1f));
        // Three flashes at once leave only two Light objects.
        Assert.Equal(2, Object.FindObjectsOfType<Light>().Length);
        World.Run(0.1f);
        // Flashes of intensity 6 are down to between 2 and 4 after 0.1 s.
        Assert.InRange(Object.FindObjectsOfType<Light>()[0].intensity, 2f, 4f);
        World.Run(0.15f);
        // By 0.25 s every light has removed itself.
        Assert.Empty(Object.FindObjectsOfType<Light>());

        Effects.ClapWave(Vector3.zero, Vector3.forward, 2f, 10f);
        World.Run(0.2f);
        LineRenderer[] rings = Object.FindObjectsOfType<LineRenderer>();
        // One clap wave makes four ring LineRenderers.
        Assert.Equal(4, rings.Length);
        // Points 0 and 16 are taken as opposite ends of the ring, so half their distance is read
        // as its radius.
        float before = (rings[0].points[0] - rings[0].points[16]).magnitude / 2f;
        World.Run(0.1f);
        float after = (rings[0].points[0] - rings[0].points[16]).magnitude / 2f;
        // The radius is past 0.8 at 0.2 s, grows by 0.3 s and never exceeds the wave's size
        // argument of 2.
        Assert.True(0.8f < before && before < after && after <= 2f);
        World.Run(1f);
        Assert.Empty(Object.FindObjectsOfType<LineRenderer>());
    }
}

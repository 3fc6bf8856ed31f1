/*
 * Runs the player's powers from static state: Update handles keys, stat boosts, voice lines and
 * wind loops, and FlightTick moves the player each fixed step while flying. StartFlight,
 * StopFlight and SetFast switch flight modes and keep flyVel, holdTime, fastSpeed and boomed
 * consistent. SweepBreak, Impact and Clap query physics into shared buffers. Each then passes the
 * hits to Smash with its own HashSet, so one call damages each entity, damageable or rigidbody at
 * most once. LethalFor sizes every hit from the target's health.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace qConquestMod
{
    /// <summary>
    /// All Quadrilateral powers. Flight drives the player controller directly so it works on foot, sprinting or
    /// sliding/rolling; Clap damages and launches everything in a capsule in front of the camera.
    /// </summary>
    internal static class Powers
    {
        /// <summary>
        /// MakeInfo adds this tag to every DamageInfo it builds.
        /// </summary>
        public const string Tag = "qConquest";

        public static bool Flying { get; private set; }
        public static bool FastFlying { get; private set; }

        /// <summary>
        /// Units per second; FlightTick multiplies it by the fixed timestep before moving.
        /// </summary>
        static Vector3 flyVel;
        /// <summary>
        /// Seconds of continuous input in normal flight; zero marks input that has just begun.
        /// </summary>
        static float holdTime;
        /// <summary>
        /// Fast-mode target speed, held between FlySpeed and FastFlyMaxSpeed.
        /// </summary>
        static float fastSpeed;
        /// <summary>
        /// Set once per fast-flight activation when the sonic boom fires; only SetFast clears it.
        /// </summary>
        static bool boomed;
        static float lastWhooshTime;
        static Vector3 lastDir;
        /// <summary>
        /// Earliest Time.time at which the next drag sound may play.
        /// </summary>
        static float slideSoundTime;
        static ENT_Player lastPlayer;
        /// <summary>
        /// Jump height captured from a newly seen player, so JumpMult scales this base each frame
        /// instead of compounding.
        /// </summary>
        static float baseJump;
        static WorldLoader lastWorld;
        static float rareTimer;
        static int killStreak;
        static float killStreakTime;

        /// <summary>
        /// Read/write reference to the player's field named vel.
        /// </summary>
        static readonly AccessTools.FieldRef<ENT_Player, Vector3> velRef = AccessTools.FieldRefAccess<ENT_Player, Vector3>("vel");
        /// <summary>
        /// These buffers are shared by every query; NonAlloc calls drop hits beyond their capacity,
        /// 64 for casts and 256 for overlaps.
        /// </summary>
        static readonly RaycastHit[] castBuffer = new RaycastHit[64];
        static readonly Collider[] overlapBuffer = new Collider[256];

        public static bool Active(ENT_Player p)
            => Plugin.Enabled.Value && p != null && !p.IsDead();

        // ─────────────────────────────────────────────────────────────── frame logic

        public static void Update()
        {
            ENT_Player p = ENT_Player.playerObject;
            // Logs any power key press before the null and state checks, for diagnosis.
            if (Input.GetKeyDown(Plugin.FlyKey.Value) || Input.GetKeyDown(Plugin.FastFlyKey.Value) || Input.GetKeyDown(Plugin.ClapKey.Value))
                Plugin.Log.LogInfo($"Key pressed. player={(p != null)} enabled={Plugin.Enabled.Value} dead={(p != null && p.IsDead())} " +
                                   $"paused={(CL_GameManager.gMan != null ? CL_GameManager.gMan.isPaused.ToString() : "no gMan")} flying={Flying}");
            if (p == null) return;

            // A new player object gets its jump height recaptured and both flight flags cleared
            // directly, with no StopFlight sounds.
            if (p != lastPlayer)
            {
                lastPlayer = p;
                baseJump = p.jumpHeight;
                FastFlying = false; Flying = false;
            }

            // These run even while paused or inactive; UpdateLoops fades the wind to zero when
            // paused.
            UpdateVoice();
            UpdateLoops();

            CL_GameManager gm = CL_GameManager.gMan;
            if (!Active(p) || gm == null || gm.isPaused)
            {
                // Boosts are reverted only when the mod is disabled; while paused or dead, the
                // last applied values stay.
                if (!Plugin.Enabled.Value)
                {
                    p.SetSpeedMult(1f);
                    p.jumpHeight = baseJump;
                }
                // A dead player's flight ends without carried momentum.
                if (p.IsDead() && Flying) StopFlight(p, false);
                return;
            }

            // keep the speed/jump boosts applied after the base game resets them
            p.SetSpeedMult(Plugin.SpeedMult.Value);
            // For example, a base of 1.2 with JumpMult 1.5 gives 1.8 on every frame.
            p.jumpHeight = baseJump * Plugin.JumpMult.Value;

            if (Input.GetKeyDown(Plugin.FlyKey.Value))
            {
                if (Flying) StopFlight(p, false); else StartFlight(p);
            }

            if (Input.GetKeyDown(Plugin.FastFlyKey.Value))
            {
                // From the ground, this key starts flight in fast mode; pressing it again leaves
                // fast mode but keeps flying.
                if (!Flying) StartFlight(p);
                SetFast(!FastFlying, p);
            }

            if (Input.GetKeyDown(Plugin.ClapKey.Value))
                Clap(p);
        }

        // ─────────────────────────────────────────────────────────────── quotes

        /// <summary>Countdown to the voice line played shortly after a world loads; the rare idle line has its own timer.</summary>
        static float introTimer = -1f;

        static void UpdateVoice()
        {
            WorldLoader w = WorldLoader.instance;
            if (w != lastWorld)
            {
                lastWorld = w;
                if (w != null) introTimer = 2f; // give the spawn + cutscene a moment
                rareTimer = Random.Range(Plugin.RareLineMinSeconds.Value, Plugin.RareLineMaxSeconds.Value);
            }
            if (!Plugin.Enabled.Value || w == null) return;

            if (introTimer > 0f)
            {
                // Unscaled time, while rareTimer below counts scaled time.
                introTimer -= Time.unscaledDeltaTime;
                if (introTimer <= 0f) Sounds.RandomVoice(1f);
            }

            rareTimer -= Time.deltaTime;
            if (rareTimer <= 0f)
            {
                rareTimer = Random.Range(Plugin.RareLineMinSeconds.Value, Plugin.RareLineMaxSeconds.Value);
                Sounds.RandomVoice(1f);
            }

            // Decrements and checks together: the streak resets once 4 s of scaled time pass
            // without a kill.
            if (killStreakTime > 0f && (killStreakTime -= Time.deltaTime) <= 0f) killStreak = 0;
        }

        /// <summary>
        /// Each kill restarts the 4 s window; only exactly the third kill passes 0.6, and later
        /// kills pass 0.08 again.
        /// </summary>
        static void OnKill()
        {
            killStreak++;
            killStreakTime = 4f;
            if (killStreak == 3)
                Sounds.RandomVoice(0.6f); // third kill in a streak: a voice line is likely
            else
                Sounds.RandomVoice(0.08f); // otherwise: only an occasional one
        }

        // ─────────────────────────────────────────────────────────────── ambient loops

        static void UpdateLoops()
        {
            bool paused = CL_GameManager.gMan != null && CL_GameManager.gMan.isPaused;
            // flyVel is zeroed by StopFlight, so the loops settle to silence after landing.
            float spd = flyVel.magnitude;
            // For example, FlyMaxSpeed 40 and speed 20 give 0.5×0.6 = 0.3, before FlightVolume
            // scaling.
            float wind = Flying && !paused ? Mathf.Clamp01(spd / Plugin.FlyMaxSpeed.Value) * 0.6f : 0f;
            // Fast mode keeps a floor of 0.25, even at zero speed.
            float fastWind = FastFlying && !paused ? 0.25f + 0.5f * Mathf.Clamp01(spd / Plugin.FastFlyMaxSpeed.Value) : 0f;
            wind *= Plugin.FlightVolume.Value;
            fastWind *= Plugin.FlightVolume.Value;
            // Frame-rate-independent smoothing: at 60 fps, blend ≈ 0.15 per frame, and the
            // convergence per second is the same at any rate.
            float blend = 1f - Mathf.Exp(-10f * Time.unscaledDeltaTime);
            if (Sounds.WindLoop != null)
            {
                Sounds.WindLoop.volume = Mathf.Lerp(Sounds.WindLoop.volume, wind * Sounds.Volume, blend);
                // Pitch spans 0.85 to 1.25 as speed rises to FlyMaxSpeed.
                Sounds.WindLoop.pitch = 0.85f + 0.4f * Mathf.Clamp01(spd / Plugin.FlyMaxSpeed.Value);
            }
            if (Sounds.FastLoop != null)
            {
                Sounds.FastLoop.volume = Mathf.Lerp(Sounds.FastLoop.volume, fastWind * Sounds.Volume, blend);
                Sounds.FastLoop.pitch = 0.9f + 0.4f * Mathf.Clamp01(spd / Plugin.FastFlyMaxSpeed.Value);
            }
        }

        // ─────────────────────────────────────────────────────────────── flight

        public static void StartFlight(ENT_Player p)
        {
            if (Flying || p == null) return;
            Flying = true;
            Plugin.Log.LogInfo("Flight started");
            holdTime = 0f;
            // For example, a stored vel of 0.2 becomes a flight speed of 10.
            flyVel = velRef(p) * 50f; // inertia boost when taking off mid-run (the ref is in m/frame)
            // Dropping the hang first keeps FlightTick's hanging check from ending flight on the
            // next tick.
            if (p.IsHanging()) p.DropHang(0.1f, 1f, false, "drop", false);
            Sounds.Play("superWind_start");
            Sounds.Play(0.6f, 0f, "jump_exp");
            CL_CameraControl.Shake?.Invoke(0.08f);
        }

        public static void StopFlight(ENT_Player p, bool keepMomentum)
        {
            if (!Flying) return;
            Flying = false;
            // Fast mode is cleared first, so its end sound plays and boomed resets.
            if (FastFlying) SetFast(false, p);
            if (p != null)
            {
                // For example, a flyVel of 35 leaves a stored vel of 0.2; without momentum the
                // player stops.
                velRef(p) = keepMomentum ? flyVel / 175f : Vector3.zero;
                // Gives 2 s of fall-damage immunity after leaving flight.
                p.AddIgnoreFallDamageTime(2f);
            }
            flyVel = Vector3.zero;
            Sounds.Play("wind_end");
        }

        static void SetFast(bool on, ENT_Player p)
        {
            // Repeated calls are no-ops, so the start and end sounds play only on real
            // transitions.
            if (FastFlying == on) return;
            FastFlying = on;
            boomed = false;
            if (on)
            {
                // Fast flight starts at twice FlySpeed, or at the current speed if that is higher.
                fastSpeed = Mathf.Max(flyVel.magnitude, Plugin.FlySpeed.Value * 2f);
                Sounds.Play("fastFlight_start");
                Sounds.Play(0.8f, 0f, "supersonicStart", "superSonic_launch_1");
                CL_CameraControl.Shake?.Invoke(0.2f);
            }
            else
            {
                Sounds.Play("supersonicEnd");
            }
        }

        /// <returns>True if flight handled the move this frame (replaces ENT_Player.Move).</returns>
        public static bool FlightTick(ENT_Player p)
        {
            if (!Flying) return false;

            // Returning false after stopping hands movement back to the normal path for this tick.
            if (!Active(p)) { Plugin.Log.LogInfo("Flight stopped: not active"); StopFlight(p, false); return false; }
            if (p.IsHanging()) { Plugin.Log.LogInfo("Flight stopped: hanging"); StopFlight(p, false); return false; }

            float dt = Time.fixedDeltaTime;
            Transform look = p.cam.transform;
            Vector2 move = InputManager.GetVector("Move").vector;
            // Locked input zeroes only planar movement; the up and down keys are read separately.
            if (CL_GameManager.gMan.lockPlayerInput) move = Vector2.zero;

            float vert = (Input.GetKey(Plugin.FlyUpKey.Value) ? 1f : 0f) - (Input.GetKey(Plugin.FlyDownKey.Value) ? 1f : 0f);
            float resp = Plugin.FlyResponsiveness.Value;
            bool input;

            if (FastFlying)
            {
                // preserve momentum: push nose-forward, gently nudge the path with controls
                Vector3 dir = look.forward + look.right * (move.x * 0.6f) + Vector3.up * (vert * 0.6f);
                // Backward input brakes at 1.5× FastFlyAccel; forward adds up to 2×. With an accel
                // of 20, full forward gives 40, neutral gives 20, and back gives −30.
                float accel = Plugin.FastFlyAccel.Value * (move.y < -0.1f ? -1.5f : 1f + Mathf.Max(0f, move.y));
                fastSpeed = Mathf.Clamp(fastSpeed + accel * dt, Plugin.FlySpeed.Value, Plugin.FastFlyMaxSpeed.Value);
                // Steering uses half the normal responsiveness: with resp 8 and dt 0.02, blend ≈
                // 0.077 per tick.
                flyVel = Vector3.Lerp(flyVel, dir.normalized * fastSpeed, 1f - Mathf.Exp(-resp * 0.5f * dt));
                // Counted as input every tick, so SweepBreak can run in fast mode with no keys
                // held.
                input = true;

                // The boom fires once, when speed first exceeds half of FastFlyMaxSpeed.
                if (!boomed && flyVel.magnitude > Plugin.FastFlyMaxSpeed.Value * 0.5f)
                {
                    boomed = true;
                    Sounds.Play("sonic_boom_v2");
                    CL_CameraControl.Shake?.Invoke(0.35f);
                    // The ring faces opposite the velocity, behind the player.
                    Effects.Shockwave(p.transform.position, -flyVel.normalized, 6f, 0.4f);
                }
            }
            else
            {
                Vector3 input3 = look.forward * move.y + look.right * move.x + Vector3.up * vert;
                // Input shorter than 0.1 counts as none.
                input = input3.sqrMagnitude > 0.01f;
                if (input)
                {
                    Vector3 want = input3.normalized;
                    // A whoosh plays on fresh input or a sharp turn (dot below 0.3, about 73°), at
                    // most every 0.25 s.
                    if (holdTime == 0f || Vector3.Dot(want, lastDir) < 0.3f)
                    {
                        if (Time.time - lastWhooshTime > 0.25f)
                        {
                            lastWhooshTime = Time.time;
                            Sounds.Play(0.6f, 0f, "basic_move_sound_short_1", "basic_move_sound_short_2", "basic_move_sound_1", "basic_move_sound_2");
                        }
                    }
                    lastDir = want;
                    holdTime += dt;
                    // Speed ramps linearly with hold time: FlySpeed 10, FlyRamp 0.5 and 2 s of
                    // holding give 20, capped at FlyMaxSpeed.
                    float target = Mathf.Min(Plugin.FlySpeed.Value * (1f + holdTime * Plugin.FlyRamp.Value), Plugin.FlyMaxSpeed.Value);
                    flyVel = Vector3.Lerp(flyVel, want * target, 1f - Mathf.Exp(-resp * dt));
                }
                else
                {
                    // The stop sound plays only on releasing input while faster than half of
                    // FlySpeed.
                    if (holdTime > 0f && flyVel.magnitude > Plugin.FlySpeed.Value * 0.5f)
                    {
                        Sounds.Play(Mathf.Clamp01(flyVel.magnitude / Plugin.FlyMaxSpeed.Value) + 0.3f, 0.15f, "supersonicEnd", "wind_end");
                        CL_CameraControl.Shake?.Invoke(0.05f);
                    }
                    holdTime = 0f;
                    // Speed decays exponentially toward zero, at a rate set by FlyStopSharpness.
                    flyVel = Vector3.Lerp(flyVel, Vector3.zero, 1f - Mathf.Exp(-Plugin.FlyStopSharpness.Value * dt));
                }
            }

            // The sweep looks ahead by exactly this tick's displacement.
            if (input && Plugin.BreakThrough.Value && flyVel.sqrMagnitude > 1f)
                SweepBreak(p, flyVel * dt);

            // move through the character controller and measure the velocity it actually achieved
            Vector3 before = p.transform.position;
            float preSpeed = flyVel.magnitude;
            CollisionFlags flags = p.cCon.Move(flyVel * dt);
            // The velocity actually achieved is measured from the position change, so walls and
            // slopes reduce it.
            Vector3 actual = (p.transform.position - before) / dt;

            // An impact needs a collision, a pre-move speed above ImpactSpeed, and forward
            // progress under half of it. For example, 30 in and 10 along the path counts.
            if (flags != CollisionFlags.None && preSpeed > Plugin.ImpactSpeed.Value
                && Vector3.Dot(actual, flyVel.normalized) < preSpeed * 0.5f)
            {
                // The impact point sits 0.8 ahead along the travel direction.
                Impact(p, p.transform.position + flyVel.normalized * 0.8f, preSpeed, -flyVel.normalized);
                flyVel = actual;
                // A crash halves the fast-mode speed, but never below FlySpeed.
                if (FastFlying) fastSpeed = Mathf.Max(Plugin.FlySpeed.Value, fastSpeed * 0.5f);
            }
            else if (flags != CollisionFlags.None)
            {
                // Scraping faster than 8 plays a drag sound, at most every 0.9 s.
                if (actual.magnitude > 8f && Time.time > slideSoundTime)
                {
                    slideSoundTime = Time.time + 0.9f;
                    Sounds.Play(0.5f, 0f, "drag1");
                }
                flyVel = actual;
            }

            // The player's own velocity stays zero while flight moves the controller; StopFlight
            // writes the carried momentum later.
            velRef(p) = Vector3.zero;
            // Refreshed every tick, so landing from flight deals no fall damage.
            p.AddIgnoreFallDamageTime(0.5f);
            return true;
        }

        // ─────────────────────────────────────────────────────────────── attacks

        /// <summary>Capsule sweep ahead of the flying player that smashes what it hits; anything affected
        /// stops colliding with the player so flight passes through it.</summary>
        static void SweepBreak(ENT_Player p, Vector3 step)
        {
            CharacterController c = p.cCon;
            // The capsule ends come from the controller: height 2 and radius 0.5 put them 0.5
            // above and below the center.
            Vector3 center = p.transform.TransformPoint(c.center);
            float half = Mathf.Max(0f, c.height * 0.5f - c.radius);
            Vector3 top = center + Vector3.up * half, bottom = center - Vector3.up * half;
            // Casts 0.6 beyond this tick's step, so objects break just before contact.
            float dist = step.magnitude + 0.6f;

            // The radius is widened by 10%; the cast covers all layers and ignores triggers.
            int n = Physics.CapsuleCastNonAlloc(top, bottom, c.radius * 1.1f, step.normalized, castBuffer, dist,
                                                ~0, QueryTriggerInteraction.Ignore);

            var done = new HashSet<Object>();
            bool smashed = false;
            for (int i = 0; i < n; i++)
            {
                RaycastHit h = castBuffer[i];
                if (h.collider == null || IsPlayer(p, h.collider)) continue;
                // Unity reports a zero point for colliders already overlapping at the cast start,
                // so the collider's position is used instead.
                Vector3 at = h.point == Vector3.zero ? h.collider.transform.position : h.point;
                // The shove is at least 20 along the step, however slow the flight.
                if (Smash(p, h.collider, at, step.normalized * Mathf.Max(20f, flyVel.magnitude), done, pushProps: false))
                {
                    smashed = true;
                    // Smashed colliders stop blocking the player, so the following Move passes
                    // through them.
                    Physics.IgnoreCollision(c, h.collider, true);
                }
            }

            if (smashed)
            {
                Sounds.Play(1f, 0.1f, "weaponBreak", "freeze_break_1", "freeze_break_2", "freeze_break_3", "pickup_smash_explode", "head_smash2");
                CL_CameraControl.Shake?.Invoke(0.08f);
            }
        }

        static float lastImpactTime = -10f;
        /// <summary>Landing/intentional impact: damage everything around the crash site and shove it away.</summary>
        static void Impact(ENT_Player p, Vector3 pos, float speed, Vector3 normal)
        {
            // Impacts trigger at most once every 0.25 s.
            if (Time.time - lastImpactTime < 0.25f) return;
            lastImpactTime = Time.time;
            // For example, speed 45 with ImpactSpeed 15 gives s=3: volume clamps to 1, an extra
            // sound plays, shake is 0.36, flash range is 15, ring radius is 6.5, and hit-stop is
            // 0.09.
            float s = speed / Plugin.ImpactSpeed.Value; // ≥1

            Sounds.Play(Mathf.Clamp01(0.5f + s * 0.25f), 0f, "head_ground_smash", "head_smash", "head_smash_attack", "pickup_smash_explode");
            if (s > 2.5f) Sounds.Play("solar_flare_exp", "thunderclap2");
            CL_CameraControl.Shake?.Invoke(Mathf.Min(0.12f * s, 1.2f));
            Effects.Flash(pos, 6f + s * 3f, new Color(1f, 0.85f, 0.6f));
            Effects.Shockwave(pos, normal, 2f + s * 1.5f, 0.35f);
            if (Plugin.HitStop.Value) CL_GameManager.gMan?.FreezeForTime(Mathf.Min(0.03f * s, 0.1f), 0.05f);

            // The radius grows with √s; for s=3 that is about 1.73× ImpactRadius.
            float radius = Plugin.ImpactRadius.Value * Mathf.Sqrt(s);
            var done = new HashSet<Object>();
            // Triggers are ignored here, as in SweepBreak.
            int n = Physics.OverlapSphereNonAlloc(pos, radius, overlapBuffer, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                Collider c = overlapBuffer[i];
                if (IsPlayer(p, c)) continue;
                // This direction is zero for a collider centered exactly on the crash site.
                Vector3 away = (c.transform.position - pos).normalized;
                // The shove is capped at 80, whatever the crash speed.
                Smash(p, c, c.ClosestPoint(pos), away * Mathf.Min(speed, 80f), done, pushProps: false);
            }
        }

        static float lastClapTime = -10f;
        /// <summary>"Thunderclap": a forward capsule overlap that damages and launches everything inside it.</summary>
        public static void Clap(ENT_Player p)
        {
            // The cooldown is measured in scaled Time.time.
            if (Time.time - lastClapTime < Plugin.ClapCooldown.Value) return;
            lastClapTime = Time.time;

            Transform cam = p.cam.transform;
            Vector3 aim = cam.forward;
            float range = Plugin.ClapRange.Value;

            Vector3 top = cam.position + aim * 0.5f, bottom = cam.position + aim * range; // starts past the head
            Sounds.Play("thunderclap1", "thunderclap2", "thunderclap3");
            Sounds.Play(0.7f, 0f, "wind_attack_1", "wind_attack_2", "wind_attack_3");
            CL_CameraControl.Shake?.Invoke(0.5f);
            Effects.Flash(cam.position + aim * 2f, 15f, new Color(0.8f, 0.9f, 1f));
            Effects.ClapWave(cam.position + aim * 1.2f, aim, Plugin.ClapRadius.Value, range);
            if (Plugin.HitStop.Value) CL_GameManager.gMan?.FreezeForTime(0.05f, 0.05f);

            var done = new HashSet<Object>();
            int smashed = 0;
            // Unlike SweepBreak and Impact, this overlap includes trigger colliders.
            int n = Physics.OverlapCapsuleNonAlloc(top, bottom, Plugin.ClapRadius.Value, overlapBuffer, ~0, QueryTriggerInteraction.Collide);
            for (int i = 0; i < n; i++)
            {
                Collider c = overlapBuffer[i];
                if (IsPlayer(p, c)) continue;
                // The damage point is the collider's surface nearest the capsule start.
                Vector3 contact = c.ClosestPoint(top);
                // shove along the aim, pushed outward from the clap axis and upward, weaker further along
                float along = Mathf.Clamp01(Vector3.Dot(c.transform.position - top, aim) / range);
                Vector3 axis = top + aim * (along * range);
                // For a target exactly on the axis this is zero, and normalizing it leaves the
                // shove as aim plus up.
                Vector3 side = Vector3.ProjectOnPlane(c.transform.position - axis, aim);
                Vector3 shove = (aim + side.normalized * 0.35f + Vector3.up * 0.25f).normalized
                                * Plugin.ClapForce.Value * Mathf.Lerp(1f, 0.4f, along);
                // pushProps true means loose physics objects that are not denizens get shoved, not
                // damaged.
                if (Smash(p, c, contact, shove, done, pushProps: true)) smashed++;
            }
            if (smashed > 0) Sounds.Play(0.8f, 0f, "thunderclap_explode_victim");

            // slight recoil against the aim
            ref Vector3 v = ref velRef(p);
            // Subtracts 0.03 along the aim from the stored velocity; while flying, FlightTick
            // zeroes that field each tick.
            v -= aim * 0.03f;
        }

        /// <summary>Damage enough to finish the target in one hit: twice its health plus one, capped at 60.</summary>
        public static float LethalFor(object target)
        {
            // With no health found, the default of 10 gives 21.
            float hp = 10f;
            // A hitbox is resolved to its entity so the entity's health is used.
            if (target is Hitbox hb && hb.GetGameEntity() != null) target = hb.GetGameEntity();
            if (target is GameEntity ge) hp = ge.health;
            else if (target != null)
            {
                // For other objects, a float field named health is read by reflection.
                FieldInfo f = AccessTools.Field(target.GetType(), "health");
                if (f != null && f.FieldType == typeof(float)) hp = (float)f.GetValue(target);
            }
            // For example, hp 5 gives 11, hp 40 hits the cap of 60, and negative health clamps to
            // 1.
            return Mathf.Clamp(hp * 2f + 1f, 1f, 60f);
        }

        static Damageable.DamageInfo MakeInfo(ENT_Player p, Vector3 point, Vector3 force, float amount)
        {
            Damageable.DamageInfo info = Damageable.DamageInfo.CreateDamageInfo(amount, "Melee",
                new List<string> { "player", "impact", Tag }, p);
            info.position = point;
            info.force = force;
            // The direction is zero when force is zero.
            info.direction = force.normalized;
            info.sourceObject = p.gameObject;
            return info;
        }

        static bool IsPlayer(ENT_Player p, Collider c)
            => c.transform == p.transform || c.transform.IsChildOf(p.transform);

        /// <summary>
        /// Single-hit damage to whatever owns this collider, once per entity or damageable, then a shove of its
        /// rigidbody. When pushing props, movable things that are not denizens are only shoved, not damaged.
        /// </summary>
        /// <returns>True if anything was affected.</returns>
        public static bool Smash(ENT_Player p, Collider col, Vector3 point, Vector3 force, HashSet<Object> done, bool pushProps)
        {
            bool touched = false;
            Rigidbody body = col.attachedRigidbody;
            // Only non-kinematic rigidbodies count as movable and receive the shove.
            bool movable = body != null && !body.isKinematic;

            // work out which entity owns this collider
            GameEntity g = null;
            // The hitbox's entity is tried first, then the nearest GameEntity among the parents.
            Hitbox hb = col.GetComponent<Hitbox>();
            if (hb != null) g = hb.GetGameEntity();
            if (g == null) g = col.GetComponentInParent<GameEntity>();

            // The player itself is never damaged; when the owner is the player, only the rigidbody
            // shove below can still apply.
            if (g != null && g != p)
            {
                // Each entity is handled once per call, however many of its colliders overlap.
                if (done.Add(g))
                {
                    bool denizen = g is Denizen;
                    // Damage applies only to living targets: denizens always, and other entities
                    // unless they are shoveable props in pushProps mode.
                    if (!g.IsDead() && (denizen || !(pushProps && movable)))
                    {
                        Damageable.DamageInfo info = MakeInfo(p, point, force, LethalFor(g));
                        // Going through the hitbox when present lets it apply its own handling
                        // before the entity.
                        if (hb != null) hb.Damage(info); else g.Damage(info);
                        if (denizen)
                        {
                            // A kill is recognised from the damage result or from the entity's
                            // state afterwards.
                            if (info.hasKilled || g.IsDead())
                            {
                                Sounds.Play(0.9f, 0.1f, "headripoff_explode_head1", "head_ripoff", "necksnap2", "death_hug_crack", "slide_head_off");
                                OnKill();
                            }
                            else
                            {
                                Sounds.Play(1f, 0.1f, "hPunch_1", "hPunch_2", "bPunch_1", "bPunch_2");
                            }
                        }
                    }
                    // denizens also get knocked back
                    if (denizen) g.AddForce(force * 10f, "");
                    // Reported as affected even when no damage was dealt, such as for a dead
                    // non-denizen.
                    touched = true;
                }
            }
            else if (!(pushProps && movable))
            {
                // anything else that can take damage, except the player; deduped on its game object
                Damageable dm = col.GetComponent<Damageable>() ?? col.GetComponentInParent<Damageable>();
                // Any Damageable that is the player is excluded.
                if (dm != null && !(dm is ENT_Player))
                {
                    GameObject owner = dm.GetGameObject();
                    // Deduped on the damageable's game object, or on the collider when there is
                    // none.
                    if (done.Add(owner != null ? owner : col))
                    {
                        dm.Damage(MakeInfo(p, point, force, LethalFor(dm)));
                        touched = true;
                    }
                }
            }

            // shove any dynamic rigidbody
            if (body != null && !body.isKinematic && done.Add(body))
            {
                body.AddForceAtPosition(force, point, ForceMode.VelocityChange);
                body.AddTorque(Random.insideUnitSphere * force.magnitude * 0.5f, ForceMode.VelocityChange);
                touched = true;
            }
            return touched;
        }
    }
}

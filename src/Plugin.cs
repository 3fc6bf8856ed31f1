/*
 * Sets the mod up when the loader adds this component. Awake stores the log, binds every setting
 * to a static entry, loads the sounds from a Sounds folder beside the plug-in's assembly and then
 * applies the Harmony patches. After that, Update hands each frame to Powers.Update. MovePatch
 * lets Powers.FlightTick decide, on each call of the player's Move, whether the game's own
 * movement runs.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace qConquestMod
{
    /// <summary>The start: binds the settings, loads the sounds and patches the player's move.</summary>
    [BepInPlugin(GUID, "qConquest", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used twice: as the plug-in's id in BepInPlugin, which also names its settings file, and
        /// as the id of the Harmony instance in Awake.
        /// </summary>
        public const string GUID = "qConquestMod";

        internal static ManualLogSource Log;
        /// <summary>
        /// These stay null until Awake binds them. Each then holds the value read from the settings
        /// file, or its default when the file lacks the key.
        /// </summary>
        internal static ConfigEntry<bool> Enabled, BreakThrough, HitStop;
        internal static ConfigEntry<KeyCode> FlyKey, FastFlyKey, ClapKey, FlyUpKey, FlyDownKey;
        internal static ConfigEntry<float> Volume, FlightVolume, HitVolume, VoiceVolume, RareLineMinSeconds, RareLineMaxSeconds;
        internal static ConfigEntry<float> SpeedMult, JumpMult, FlySpeed, FlyRamp, FlyMaxSpeed, FlyResponsiveness, FlyStopSharpness;
        internal static ConfigEntry<float> FastFlyAccel, FastFlyMaxSpeed, ImpactSpeed, ImpactRadius, ClapCooldown, ClapRange, ClapRadius, ClapForce;

        void Awake()
        {
            Log = Logger;
            Enabled = Config.Bind("General", "Enabled", true, "Turns all powers on or off.");
            FlyKey = Config.Bind("Keys", "FlyKey", KeyCode.F, "Starts and stops flight.");
            FastFlyKey = Config.Bind("Keys", "FastFlyKey", KeyCode.G, "Takes off if needed and toggles fast flight.");
            ClapKey = Config.Bind("Keys", "ClapKey", KeyCode.C, "Thunderclap.");
            FlyUpKey = Config.Bind("Keys", "FlyUpKey", KeyCode.Space, "Rises while flying.");
            FlyDownKey = Config.Bind("Keys", "FlyDownKey", KeyCode.LeftControl, "Sinks while flying.");
            Volume = Config.Bind("Sound", "Volume", 1f, "Master volume; above 1 layers the clips.");
            FlightVolume = Config.Bind("Sound", "FlightVolume", 1f, "Volume of the flight sounds and wind loops.");
            HitVolume = Config.Bind("Sound", "HitVolume", 1f, "Volume of the hit sounds.");
            VoiceVolume = Config.Bind("Sound", "VoiceVolume", 1f, "Volume of the voice lines.");
            RareLineMinSeconds = Config.Bind("Sound", "RareLineMinSeconds", 60f, "Shortest wait for an idle voice line.");
            RareLineMaxSeconds = Config.Bind("Sound", "RareLineMaxSeconds", 180f, "Longest wait for an idle voice line.");
            SpeedMult = Config.Bind("Movement", "SpeedMult", 1.5f, "Run speed multiplier.");
            JumpMult = Config.Bind("Movement", "JumpMult", 1.5f, "Jump height multiplier.");
            FlySpeed = Config.Bind("Flight", "FlySpeed", 10f, "Flight speed when steering starts.");
            FlyRamp = Config.Bind("Flight", "FlyRamp", 0.5f, "Share of FlySpeed added per second of steering.");
            FlyMaxSpeed = Config.Bind("Flight", "FlyMaxSpeed", 30f, "Top flight speed.");
            FlyResponsiveness = Config.Bind("Flight", "FlyResponsiveness", 6f, "How fast flight turns toward the input.");
            FlyStopSharpness = Config.Bind("Flight", "FlyStopSharpness", 4f, "How fast flight slows without input.");
            FastFlyAccel = Config.Bind("Flight", "FastFlyAccel", 20f, "Fast flight acceleration.");
            FastFlyMaxSpeed = Config.Bind("Flight", "FastFlyMaxSpeed", 80f, "Top fast flight speed.");
            BreakThrough = Config.Bind("Flight", "BreakThrough", true, "Flight smashes through what it hits.");
            ImpactSpeed = Config.Bind("Impact", "ImpactSpeed", 15f, "Least speed of a crash impact.");
            ImpactRadius = Config.Bind("Impact", "ImpactRadius", 4f, "Reach of an impact at ImpactSpeed.");
            HitStop = Config.Bind("Impact", "HitStop", true, "Freezes the game for a moment on hits.");
            ClapCooldown = Config.Bind("Clap", "ClapCooldown", 1f, "Seconds between thunderclaps.");
            ClapRange = Config.Bind("Clap", "ClapRange", 12f, "Reach of the thunderclap.");
            ClapRadius = Config.Bind("Clap", "ClapRadius", 2.5f, "Width of the thunderclap.");
            ClapForce = Config.Bind("Clap", "ClapForce", 30f, "Push of the thunderclap.");
            // Info.Location is the path of the plug-in's own assembly file, so
            // plugins/qConquest/x.dll gives plugins/qConquest/Sounds.
            Sounds.Create(Path.Combine(Path.GetDirectoryName(Info.Location), "Sounds"));
            // PatchAll with no argument applies every [HarmonyPatch] class in this assembly,
            // MovePatch below among them. It runs last, after the settings and sounds are set.
            new Harmony(GUID).PatchAll();
        }

        /// <summary>
        /// Powers.Update is static, so this component is what calls it, once per frame while the
        /// component is enabled.
        /// </summary>
        void Update() => Powers.Update();

        /// <summary>While flying, FlightTick moves the player instead of the game, once per physics step.</summary>
        [HarmonyPatch(typeof(ENT_Player), "Move")]
        static class MovePatch
        {
            /// <summary>
            /// Harmony passes the patched player as __instance. A prefix that returns false skips
            /// the original, so the game's Move runs only when FlightTick returns false.
            /// </summary>
            static bool Prefix(ENT_Player __instance) => !Powers.FlightTick(__instance);
        }
    }
}

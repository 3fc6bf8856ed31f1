/*
 * Loads audio files from a folder at runtime into a shared name-to-clip table and plays them
 * through one hidden object that persists across scene loads. Create must run first: it builds
 * that object, a voice source and two looping sources, then starts the coroutine that fills the
 * table. Until loading finishes, Play and Voice find no clips and return silently. Play picks one
 * of the given names at random, throttles by the first name, and scales gain by global and group
 * volume. Voice plays one line at a time on its own source.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace qConquestMod;

internal class Sounds : MonoBehaviour
{
    /// <summary>
    /// Null until Create runs, so every play call returns early before that.
    /// </summary>
    private static Sounds instance;
    private readonly List<AudioSource> pool = new();
    private AudioSource voice;

    /// <summary>
    /// Keyed by file name without extension, so a later file with the same name, such as one in
    /// Voice, replaces an earlier one.
    /// </summary>
    private static readonly Dictionary<string, AudioClip> clips = new();
    /// <summary>
    /// Keyed by the first name passed to Play, so every variant in one call shares a single
    /// cooldown.
    /// </summary>
    private static readonly Dictionary<string, float> lastPlayed = new();
    private static readonly HashSet<string> FlightSounds = new()
    {
        "superWind_start","wind_end","supersonicEnd","supersonicStart",
        "superSonic_launch_1","fastFlight_start","sonic_boom_v2",
        "basic_move_sound_1","basic_move_sound_2","basic_move_sound_short_1","basic_move_sound_short_2",
        "drag1","jump_exp",
    };
    private static readonly HashSet<string> HitSounds = new()
    {
        "punch_1","punch_2","punch_3","hPunch_1","hPunch_2","bPunch_1","bPunch_2",
        "headripoff_explode_head1","head_ripoff","necksnap2","death_hug_crack",
        "slide_head_off","head_ground_smash","head_smash","head_smash2","head_smash_attack",
        "pickup_smash_explode","weaponBreak",
        "freeze_break_1","freeze_break_2","freeze_break_3",
        "thunderclap_explode_victim","thunderclap1","thunderclap2","thunderclap3",
        "solar_flare_exp",
    };
    public static readonly List<string> VoiceLines = new();

    public static AudioSource WindLoop { get; private set; }
    public static AudioSource FastLoop { get; private set; }

    public static void Create(string folder)
    {
        var go = new GameObject("qConquestSounds");
        DontDestroyOnLoad(go);
        go.hideFlags = HideFlags.HideAndDontSave;
        instance = go.AddComponent<Sounds>();
        instance.voice = instance.NewSource();
        WindLoop = instance.NewSource();
        FastLoop = instance.NewSource();
        instance.StartCoroutine(instance.LoadAll(folder));
    }

    private AudioSource NewSource()
    {
        var a = gameObject.AddComponent<AudioSource>();
        a.spatialBlend = 0f;
        a.playOnAwake = false;
        return a;
    }

    // Stream-loads every clip in the folder and its Voice subfolder at runtime.
    private IEnumerator LoadAll(string folder)
    {
        if (!Directory.Exists(folder))
        {
            Plugin.Log.LogError("Sounds folder missing: " + folder);
            yield break;
        }
        var files = new List<string>(Directory.GetFiles(folder));
        string voiceDir = Path.Combine(folder, "Voice");
        // Voice files are appended after the main folder's, so they load last.
        if (Directory.Exists(voiceDir)) files.AddRange(Directory.GetFiles(voiceDir));
        foreach (var file in files)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            AudioType type = ext == ".wav" ? AudioType.WAV : ext == ".mp3" ? AudioType.MPEG
                : ext == ".ogg" ? AudioType.OGGVORBIS : AudioType.UNKNOWN;
            if (type == AudioType.UNKNOWN) continue;
            using var req = UnityWebRequestMultimedia.GetAudioClip("file:///" + file.Replace('\\', '/'), type);
            yield return req.SendWebRequest();
            if (req.result != UnityWebRequest.Result.Success)
            {
                Plugin.Log.LogWarning("Could not load " + file + ": " + req.error);
                continue;
            }
            var clip = DownloadHandlerAudioClip.GetContent(req);
            clip.name = Path.GetFileNameWithoutExtension(file);
            clips[clip.name] = clip;
            // Only files whose directory equals voiceDir join the random voice pool.
            if (Path.GetDirectoryName(file) == voiceDir) VoiceLines.Add(clip.name);
        }
        Plugin.Log.LogInfo($"Loaded {clips.Count} sounds");
        // Both loops start at volume 0 and keep playing silently; if the clip is missing, the
        // source is left without a clip.
        SetupLoop(WindLoop, "wind_loop");
        SetupLoop(FastLoop, "flightCharge_loop");
    }

    private static void SetupLoop(AudioSource src, string name)
    {
        if (!clips.TryGetValue(name, out var clip)) return;
        src.clip = clip;
        src.loop = true;
        src.volume = 0f;
        src.Play();
    }

    public static float Volume => Plugin.Volume.Value;

    public static void Play(float volume, float cooldown, params string[] names)
    {
        if (instance == null || names.Length == 0) return;
        string key = names[0];
        // With cooldown 0.5 and a last play at time 10.2, a call at 10.6 is dropped and one at
        // 10.8 plays.
        if (cooldown > 0f && lastPlayed.TryGetValue(key, out float last) && Time.unscaledTime - last < cooldown) return;
        if (!clips.TryGetValue(names[Random.Range(0, names.Length)], out var clip)) return;
        // The timestamp is stored only after a clip is found.
        lastPlayed[key] = Time.unscaledTime;
        // Gain above 1.0 layers the clip.
        float layer = volume * Volume * GroupGain(clip.name);
        // One pitch is shared by all layers so they stay in unison.
        float pitch = Random.Range(0.95f, 1.05f);
        // A gain of 2.5 plays three one-shots at volumes 1, 1 and 0.5; a gain of 0.01 or less
        // plays nothing.
        for (; layer > 0.01f; layer -= 1f)
        {
            var s = instance.FreeSource();
            s.pitch = pitch;
            s.PlayOneShot(clip, Mathf.Min(layer, 1f));
        }
    }

    private static float GroupGain(string name)
    {
        if (FlightSounds.Contains(name)) return Plugin.FlightVolume.Value;
        if (HitSounds.Contains(name)) return Plugin.HitVolume.Value;
        return 1f;
    }
    public static void Play(params string[] names) => Play(1f, 0f, names);
    public static void RandomVoice(float chance = 1f)
    {
        // With chance 1 the call always proceeds; lower values skip it that fraction of the time.
        if (VoiceLines.Count == 0 || Random.value > chance) return;
        Voice(VoiceLines.ToArray());
    }
    public static void Voice(params string[] names) // voice channel: one at a time
    {
        // A request made while a line is still playing is dropped, not queued.
        if (instance == null || instance.voice.isPlaying || names.Length == 0) return;
        if (!clips.TryGetValue(names[Random.Range(0, names.Length)], out var clip)) return;
        float layer = Plugin.VoiceVolume.Value * Volume;
        instance.voice.clip = clip;
        // The dedicated source takes the first unit of gain, and any remainder goes to pooled
        // sources. For example, a gain of 1.8 plays at 1 here plus 0.8 on one extra source.
        instance.voice.volume = Mathf.Min(layer, 1f);
        instance.voice.Play();
        layer -= 1f;
        for (; layer > 0.01f; layer -= 1f) instance.FreeSource().PlayOneShot(clip, Mathf.Min(layer, 1f));
    }
    /// <summary>
    /// Reuses the first idle pooled source or adds a new one. Sources are never removed, and the
    /// voice and loop sources are not in the pool.
    /// </summary>
    private AudioSource FreeSource()
    {
        foreach (var s in pool)
            if (!s.isPlaying) return s;
        var n = NewSource();
        pool.Add(n);
        return n;
    }
}

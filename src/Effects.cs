/*
 * Spawns short-lived effect objects, each carrying an Effects component that runs coroutines on
 * itself. Flash makes a point light that fades over 0.2 s of unscaled time, and a static counter
 * allows at most two at once. That counter is decremented in OnDestroy. ClapWave and Shockwave
 * create a holder object whose coroutines build LineRenderer rings with one shared material. The
 * holder's timed Destroy removes the rings and stops their coroutines.
 */
using UnityEngine;

namespace qConquestMod
{
    /// <summary>Short-lived visuals: a fading point light for hits, and expanding shockwave rings.</summary>
    internal class Effects : MonoBehaviour
    {
        static Material mat;
        /// <summary>
        /// Created on first use and reused by every ring; Unity's bool check on mat rebuilds it if
        /// the material was destroyed.
        /// </summary>
        static Material Mat => mat ? mat : mat = new Material(Shader.Find("Sprites/Default") ?? Shader.Find("UI/Default"));

        /// <summary>
        /// Shared by all instances and raised only in Flash; only a component marked holdsFlash
        /// lowers it, so ring holders, which also carry Effects, leave it alone.
        /// </summary>
        static int activeFlashes;
        bool holdsFlash;
        public static void Flash(Vector3 pos, float range, Color color)
        {
            // With two flashes alive, a third request is dropped with no light.
            if (activeFlashes >= 2) return; // never stack into a punishing slideshow
            activeFlashes++;
            GameObject go = new GameObject("qConquestFlash") { transform = { position = pos } };
            Light l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.range = range;
            l.color = color;
            l.intensity = 6f;
            l.shadows = LightShadows.None;
            Effects fx = go.AddComponent<Effects>();
            fx.holdsFlash = true;
            // The fade runs on the flash's own object, so destroying that object ends the fade
            // too.
            fx.StartCoroutine(FadeLight(l));
        }

        // The slot is freed when the flash object goes, so one destroyed mid-fade frees it too.
        void OnDestroy()
        {
            if (holdsFlash) activeFlashes--;
        }

        static System.Collections.IEnumerator FadeLight(Light l)
        {
            float age = 0f;
            // Unscaled time makes the fade ignore Time.timeScale.
            while (age < 0.2f && l != null)
            {
                age += Time.unscaledDeltaTime;
                // For example, at age 0.1 the intensity is 3; once age passes 0.2, Lerp clamps it
                // to 0.
                l.intensity = Mathf.Lerp(6f, 0f, age / 0.2f);
                yield return null;
            }
            if (l != null) Destroy(l.gameObject);
        }

        /// <summary>Four staggered expanding rings travelling along the clap direction.</summary>
        public static void ClapWave(Vector3 origin, Vector3 dir, float radius, float range)
        {
            GameObject holder = new GameObject("qConquestClap");
            Effects fx = holder.AddComponent<Effects>();
            // For ring i=2 with radius 2 and range 10: r0=1.4, r1=3, travel=8, duration 0.45 s,
            // start delay 0.08 s.
            for (int i = 0; i < 4; i++)
            {
                float r0 = radius * (0.4f + i * 0.15f);
                float r1 = radius * (1f + i * 0.25f);
                float travel = range * (0.5f + i * 0.15f);
                float dur = 0.35f + i * 0.05f;
                fx.StartCoroutine(Ring(holder, origin, dir, r0, r1, travel, dur, i * 0.04f));
            }
            // The longest ring ends at 0.12 s delay plus 0.5 s, inside this 1 s lifetime.
            Destroy(holder, 1f);
        }

        public static void Shockwave(Vector3 pos, Vector3 normal, float radius, float time)
        {
            GameObject holder = new GameObject("qConquestWave");
            Effects fx = holder.AddComponent<Effects>();
            // A single ring grows in place (travel 0) from 20% to full radius, facing along
            // normal.
            fx.StartCoroutine(Ring(holder, pos, normal, radius * 0.2f, radius, 0f, time, 0f));
            Destroy(holder, time + 0.2f);
        }

        static System.Collections.IEnumerator Ring(GameObject owner, Vector3 origin, Vector3 dir, float r0, float r1, float travel, float time, float delay)
        {
            // WaitForSeconds counts scaled time, unlike FadeLight.
            if (delay > 0f) yield return new WaitForSeconds(delay);
            GameObject rg = new GameObject("ring");
            // Parenting to the owner lets the owner's timed Destroy remove the ring even
            // mid-animation.
            rg.transform.SetParent(owner.transform, false);
            LineRenderer lr = rg.AddComponent<LineRenderer>();
            lr.material = Mat;
            lr.loop = true;
            lr.useWorldSpace = true;
            lr.positionCount = 32;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            // Points are laid out in the local XY plane, so this rotation makes the ring face
            // along dir.
            Quaternion rot = Quaternion.LookRotation(dir);
            Vector3[] pts = new Vector3[32];
            float age = 0f;
            while (age < time && lr != null)
            {
                age += Time.deltaTime;
                float t = Mathf.Clamp01(age / time);
                // Quadratic ease-out: at t=0.5, ease is 0.75.
                float ease = 1f - (1f - t) * (1f - t); // fast and urgent at first
                float r = Mathf.Lerp(r0, r1, ease);
                Vector3 d = origin + dir * (travel * ease);
                for (int i = 0; i < 32; i++)
                {
                    float a = i / 32f * Mathf.PI * 2f;
                    pts[i] = d + rot * new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, 0f);
                }
                lr.SetPositions(pts);
                // Alpha falls from 0.8 to 0 as t goes from 0 to 1.
                Color c = new Color(0.9f, 0.95f, 1f, (1f - t) * 0.8f);
                lr.startColor = lr.endColor = c;
                lr.widthMultiplier = Mathf.Lerp(0.35f, 0.05f, t);
                yield return null;
            }
            if (rg != null) Destroy(rg);
        }
    }
}

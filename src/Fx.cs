/*
 * Builds visual effects at runtime from one shared additive material and a generated soft-dot
 * texture, with no asset loading. Flash, Burst, Stream, Beam and Lightning each create a
 * short-lived GameObject that removes itself, through a delayed Object.Destroy or through FxFade.
 * Trail instead attaches a TrailRenderer to an object the caller passes in. Muzzle,
 * ProjectileStyle, Explosion and MeleeHit pick colors, counts and sizes from a WeaponDef id and
 * combine those builders. The material and texture are created on first use and cached in static
 * fields.
 */
using UnityEngine;

namespace ValheimSpaceMarineMod
{
    // ============================ VFX 40k ============================
    // Всё процедурно, без ассетов: аддитивные партиклы, вспышки-Light, трейлы, молнии.

    /// <summary>Затухание света/лазера и уничтожение.</summary>
    public class FxFade : MonoBehaviour
    {
        /// <summary>
        /// Lifetime in seconds. Callers set it right after AddComponent, which is after Awake has
        /// run, and Awake does not read it.
        /// </summary>
        public float duration = 0.2f;
        /// <summary>
        /// Awake captures these from the component's current state. The Light intensity or
        /// LineRenderer width must therefore be set before FxFade is added, as Flash and Beam do.
        /// </summary>
        public float startIntensity, startWidth;
        float t;
        Light light;
        LineRenderer line;
        void Awake()
        {
            light = GetComponent<Light>();
            line = GetComponent<LineRenderer>();
            if (light != null) startIntensity = light.intensity;
            if (line != null) startWidth = line.startWidth;
        }
        void Update()
        {
            t += Time.deltaTime;
            // k falls linearly from 1 to 0; with duration 0.2 and t = 0.05, k = 0.75. The 0.01
            // floor prevents a division by zero when duration is zero.
            float k = Mathf.Clamp01(1f - t / Mathf.Max(0.01f, duration));
            if (light != null) light.intensity = startIntensity * k;
            if (line != null)
            {
                line.startWidth = startWidth * k;
                // The end width is always recomputed as half the start width, so a line set up
                // with a different ratio, as in Lightning, takes this one from the first frame.
                line.endWidth = startWidth * k * 0.5f;
            }
            if (t >= duration) Destroy(gameObject);
        }
    }

    public static class Fx
    {
        /// <summary>
        /// Shared by every effect and created once by GetMat; SoftTex caches the texture it uses
        /// the same way.
        /// </summary>
        static Material mat;
        static Texture2D soft;

        static Material GetMat()
        {
            if (mat != null) return mat;
            Shader sh = null;
            // Names are tried in order and the first shader that Shader.Find resolves is used, so
            // the additive particle shaders win over the later unlit fallbacks.
            string[] names = { "Legacy Shaders/Particles/Additive", "Particles/Additive", "Mobile/Particles/Additive",
                               "Particles/Standard Unlit", "Sprites/Default", "Unlit/Color", "Hidden/Internal-Colored" };
            foreach (string n in names) { sh = Shader.Find(n); if (sh != null) break; }
            // With no shader found this returns null, and each builder that needs the material
            // returns without creating anything.
            if (sh == null) return null;
            mat = new Material(sh);
            mat.mainTexture = SoftTex();
            if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
            // 3000 is Unity's Transparent queue, so effects draw after opaque geometry.
            mat.renderQueue = 3000;
            return mat;
        }

        static Texture2D SoftTex()
        {
            if (soft != null) return soft;
            // Builds a 32×32 radial alpha mask, white in color, that gives the particles and lines
            // their soft round look.
            int N = 32;
            soft = new Texture2D(N, N, TextureFormat.RGBA32, false);
            for (int y = 0; y < N; y++)
                for (int x = 0; x < N; x++)
                {
                    // Pixel centers map to the range -1..1. For x = y = 16, dx = dy = 16.5/32·2−1
                    // = 0.03125.
                    float dx = (x + 0.5f) / N * 2f - 1f, dy = (y + 0.5f) / N * 2f - 1f;
                    // The distance from the center becomes alpha: about 0.044 gives about 0.956,
                    // and corner pixels past radius 1 clamp to 0.
                    float a = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                    // Squaring makes the edge softer, so the center pixel ends near 0.91.
                    a *= a;
                    soft.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            // Apply uploads the SetPixel changes to the GPU; the texture would not show them
            // without it.
            soft.Apply();
            return soft;
        }

        // ---------- локальная вспышка света ----------
        public static void Flash(Vector3 pos, Color c, float range, float intensity, float time)
        {
            try
            {
                var go = new GameObject("WHFlash");
                go.transform.position = pos;
                var l = go.AddComponent<Light>();
                l.type = LightType.Point;
                l.color = c;
                l.range = range;
                l.intensity = intensity;
                l.shadows = LightShadows.None;
                // The light fades to zero over time and then its object is destroyed.
                go.AddComponent<FxFade>().duration = time;
            }
            catch { }
        }

        // ---------- импульс частиц ----------
        public static void Burst(Vector3 pos, Vector3 dir, Color c, int count, float speed,
                                 float size, float life, float angle, float gravity)
        {
            try
            {
                Material m = GetMat();
                if (m == null) return;
                var go = new GameObject("WHBurst");
                // The object stays inactive while it is set up, so playOnAwake does not start with
                // default settings. SetActive(true) below starts it fully configured.
                go.SetActive(false);
                go.transform.position = pos;
                // A near-zero dir skips LookRotation, and the cone keeps the identity rotation,
                // pointing along world +Z.
                if (dir.sqrMagnitude > 0.001f)
                    go.transform.rotation = Quaternion.LookRotation(dir);
                var ps = go.AddComponent<ParticleSystem>();
                var main = ps.main;
                main.duration = 0.5f;
                main.loop = false;
                main.playOnAwake = true;
                // Each particle gets a random value in these ranges. For life 0.5, lifetimes fall
                // between 0.3 and 0.5 seconds.
                main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.6f, life);
                main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.4f, speed);
                main.startSize = new ParticleSystem.MinMaxCurve(size * 0.5f, size);
                main.startColor = c;
                main.gravityModifier = gravity;
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                // Leaves room for twice the burst; count 10 gives 20, and count 2 is raised to the
                // floor of 8.
                main.maxParticles = Mathf.Max(8, count * 2);
                var em = ps.emission;
                em.enabled = true;
                em.rateOverTime = 0f;
                // All particles are emitted in one burst at time 0, with no continuous emission;
                // count is narrowed to short.
                em.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)count) });
                var sh = ps.shape;
                sh.enabled = true;
                sh.shapeType = ParticleSystemShapeType.Cone;
                sh.angle = angle;
                sh.radius = 0.05f;
                var col = ps.colorOverLifetime;
                col.enabled = true;
                var g = new Gradient();
                // Particles shift from white to orange while their alpha fades from 1 to 0.
                g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(new Color(1f, 0.6f, 0.4f), 1f) },
                          new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
                col.color = g;
                var so = ps.sizeOverLifetime;
                so.enabled = true;
                // Size shrinks linearly to 10% of its start value over each particle's life.
                so.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 1f, 1, 0.1f));
                var r = go.GetComponent<ParticleSystemRenderer>();
                r.material = m;
                r.renderMode = ParticleSystemRenderMode.Billboard;
                go.SetActive(true);
                // Removal waits one second past the longest particle lifetime, so no particle is
                // cut off.
                Object.Destroy(go, life + 1f);
            }
            catch { }
        }

        // ---------- поток частиц (огонь) ----------
        public static void Stream(Vector3 pos, Vector3 dir, Color c, float rate, float speed,
                                  float size, float life, float angle, float duration)
        {
            try
            {
                Material m = GetMat();
                if (m == null) return;
                var go = new GameObject("WHStream");
                go.SetActive(false);
                go.transform.position = pos;
                // Unlike Burst, this does not check dir for zero before LookRotation.
                go.transform.rotation = Quaternion.LookRotation(dir);
                var ps = go.AddComponent<ParticleSystem>();
                var main = ps.main;
                main.duration = duration;
                main.loop = false;
                main.playOnAwake = true;
                main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.7f, life);
                main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.6f, speed);
                main.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f, size);
                main.startColor = c;
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                var em = ps.emission;
                // Emits rate particles per second for duration seconds, without looping.
                em.rateOverTime = rate;
                var sh = ps.shape;
                sh.shapeType = ParticleSystemShapeType.Cone;
                sh.angle = angle;
                sh.radius = 0.1f;
                var col = ps.colorOverLifetime;
                col.enabled = true;
                var g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(new Color(1f, 0.25f, 0.1f), 1f) },
                          new[] { new GradientAlphaKey(0.9f, 0f), new GradientAlphaKey(0f, 1f) });
                col.color = g;
                var so = ps.sizeOverLifetime;
                so.enabled = true;
                // Particles grow from 0.4× to 1.6× their start size, so the stream widens like a
                // flame.
                so.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 0.4f, 1, 1.6f));
                go.GetComponent<ParticleSystemRenderer>().material = m;
                go.SetActive(true);
                // Waits for the emission window, the last particle's life, and a half-second
                // margin.
                Object.Destroy(go, duration + life + 0.5f);
            }
            catch { }
        }

        // ---------- трейл (лазер/плазма следом за снарядом) ----------
        public static void Trail(GameObject go, Color c, float width, float time)
        {
            try
            {
                Material m = GetMat();
                if (m == null) return;
                // The trail is added to the caller's object, so it moves with that object and is
                // removed with it.
                var tr = go.AddComponent<TrailRenderer>();
                tr.material = m;
                tr.time = time;
                tr.startWidth = width;
                tr.endWidth = 0f;
                tr.startColor = c;
                // The tail keeps the color but reaches zero alpha, so the trail fades out behind
                // the object.
                tr.endColor = new Color(c.r, c.g, c.b, 0f);
                tr.minVertexDistance = 0.1f;
                // View alignment keeps the ribbon facing the camera.
                tr.alignment = LineAlignment.View;
            }
            catch { }
        }

        // ---------- мгновенная линия (рельса, пакет энергии) ----------
        public static void Beam(Vector3 from, Vector3 to, Color c, float width, float time)
        {
            try
            {
                Material m = GetMat();
                if (m == null) return;
                var go = new GameObject("WHBeam");
                var lr = go.AddComponent<LineRenderer>();
                lr.material = m;
                // A straight segment from 'from' to 'to' that narrows to half width and fades
                // through FxFade.
                lr.positionCount = 2;
                lr.SetPosition(0, from);
                lr.SetPosition(1, to);
                lr.startWidth = width;
                lr.endWidth = width * 0.5f;
                lr.startColor = c;
                lr.endColor = c;
                lr.useWorldSpace = true;
                go.AddComponent<FxFade>().duration = time;
            }
            catch { }
        }

        // ---------- молнии/искры вокруг точки ----------
        public static void Lightning(Vector3 pos, Color c, int arcs, float radius)
        {
            try
            {
                Material m = GetMat();
                if (m == null) return;
                for (int i = 0; i < arcs; i++)
                {
                    var go = new GameObject("WHArc");
                    var lr = go.AddComponent<LineRenderer>();
                    lr.material = m;
                    // Each arc is a six-point polyline.
                    int n = 6;
                    lr.positionCount = n;
                    // Each arc picks a random direction scaled to radius.
                    Vector3 dir = Random.onUnitSphere * radius;
                    for (int k = 0; k < n; k++)
                    {
                        float f = k / (float)(n - 1);
                        // f runs 0..1, so f·2−1 runs −1..1, and the points span a diameter from
                        // pos−dir to pos+dir. Each point is also jittered by up to a quarter of
                        // radius.
                        lr.SetPosition(k, pos + dir * (f * 2f - 1f) + Random.insideUnitSphere * radius * 0.25f);
                    }
                    lr.startWidth = 0.05f;
                    lr.endWidth = 0.02f;
                    lr.startColor = Color.white;
                    lr.endColor = c;
                    lr.useWorldSpace = true;
                    // Arcs vanish after 0.14 s, and their width shrinks as they fade.
                    go.AddComponent<FxFade>().duration = 0.14f;
                }
            }
            catch { }
        }

        // ============ готовые эффекты ============

        static bool IsBolt(string id) => id.Contains("bolt") || id == "shotgun";

        /// <summary>Вспышка выстрела на дуле.</summary>
        public static void Muzzle(Vector3 pos, Vector3 dir, WeaponDef w)
        {
            Color c = w.fxColor;
            // These three weapons get 1.6× flashes. For lascannon the light range is 9·1.6 = 14.4,
            // and the intensity is 8.
            float big = (w.id == "lascannon" || w.id == "multimelta" || w.id == "plasmarifle") ? 1.6f : 1.0f;
            Flash(pos, c, 9f * big, 5f * big, 0.08f);
            // A narrow 18° cone of sparks in the firing direction with no gravity. Bolt weapons
            // (ids containing "bolt", or "shotgun") add a small falling burst just behind the
            // muzzle, aimed upward and backward.
            Burst(pos, dir, new Color(1f, 0.85f, 0.5f), 10, 7f * big, 0.18f * big, 0.18f, 18f, 0f);
            // гильза/дым у болтеров
            if (IsBolt(w.id))
                Burst(pos - dir * 0.3f, Vector3.up + dir * -0.3f, new Color(1f, 0.7f, 0.2f), 3, 3f, 0.05f, 0.5f, 25f, 1f);
        }

        /// <summary>Трейл снаряда по его «стилю».</summary>
        public static void ProjectileStyle(GameObject go, WeaponDef w)
        {
            string id = w.id;
            // The exact lascannon and multimelta checks run before the substring tests, and any
            // other id falls through to a thin orange trail.
            if (id == "lascannon") Trail(go, new Color(1f, 0.15f, 0.2f), 0.30f, 0.18f);
            else if (id == "multimelta") Trail(go, new Color(1f, 0.5f, 0.1f), 0.35f, 0.25f);
            else if (id.Contains("plasma")) Trail(go, new Color(0.3f, 0.8f, 1f), 0.35f, 0.30f);
            else if (id.Contains("needle")) Trail(go, new Color(0.3f, 1f, 0.4f), 0.05f, 0.20f);
            else Trail(go, new Color(1f, 0.7f, 0.25f), 0.12f, 0.22f);
        }

        /// <summary>Эффект в точке попадания снаряда.</summary>
        public static void Explosion(Vector3 pos, WeaponDef w, float radius)
        {
            string id = w.id;
            // The substring test comes first, so every id containing "plasma", plasmarifle
            // included, takes this branch.
            if (id.Contains("plasma"))
            {
                // radius scales the flash range (radius 1 gives 3) and the size of the slow core
                // burst. The second burst is a fast spray of small sparks.
                Flash(pos, new Color(0.4f, 0.85f, 1f), radius * 3f, 10f, 0.35f);
                Burst(pos, Vector3.up, new Color(0.5f, 0.9f, 1f), 8, 0.3f, radius * 1.1f, 0.35f, 180f, 0f);
                Burst(pos, Vector3.up, new Color(0.6f, 0.95f, 1f), 40, 9f, 0.15f, 0.6f, 180f, 0f);
                Lightning(pos, new Color(0.5f, 0.9f, 1f), 3, radius * 0.5f);
            }
            else if (id == "lascannon")
            {
                Flash(pos, new Color(1f, 0.2f, 0.3f), radius * 3f, 9f, 0.25f);
                Burst(pos, Vector3.up, new Color(1f, 0.3f, 0.4f), 5, 0.2f, radius, 0.25f, 180f, 0f);
                Burst(pos, Vector3.up, Color.white, 25, 12f, 0.1f, 0.4f, 60f, 0.3f);
            }
            else if (id == "multimelta")
            {
                Flash(pos, new Color(1f, 0.5f, 0.1f), radius * 3f, 9f, 0.4f);
                Burst(pos, Vector3.up, new Color(1f, 0.55f, 0.15f), 14, 3f, radius * 0.9f, 0.7f, 100f, -0.1f);
                Burst(pos, Vector3.up, new Color(1f, 0.9f, 0.5f), 30, 8f, 0.12f, 0.5f, 120f, 0.5f);
            }
            else if (id.Contains("needle"))
            {
                // The needle effect ignores radius, using a fixed rising green cloud and a small
                // fixed flash.
                Burst(pos, Vector3.up, new Color(0.3f, 1f, 0.4f), 14, 2.5f, 0.35f, 0.7f, 120f, -0.1f);
                Flash(pos, new Color(0.3f, 1f, 0.4f), 4f, 2f, 0.12f);
            }
            else
            {
                // болтер и болт-пистолет: маленький взрыв
                Flash(pos, new Color(1f, 0.6f, 0.2f), radius * 3f, 8f, 0.18f);
                // Any id not matched above lands here. The burst uses a slow, large core plus fast
                // sparks pulled down by 0.8 gravity.
                Burst(pos, Vector3.up, new Color(1f, 0.55f, 0.15f), 6, 0.6f, radius * 0.7f, 0.25f, 180f, 0f);
                Burst(pos, Vector3.up, new Color(1f, 0.85f, 0.4f), 18, 7f, 0.1f, 0.45f, 180f, 0.8f);
            }
        }

        /// <summary>Эффект удара ближнем оружием.</summary>
        public static void MeleeHit(Vector3 pos, Vector3 dir, WeaponDef w)
        {
            string id = w.id;
            // A prefix match, so every id starting with "chain" sprays sparks back toward the
            // attacker and slightly upward.
            if (id.StartsWith("chain"))
            {
                Burst(pos, -dir + Vector3.up * 0.3f, new Color(1f, 0.8f, 0.3f), 22, 6f, 0.07f, 0.45f, 35f, 1f);
                Flash(pos, new Color(1f, 0.7f, 0.2f), 4f, 2.5f, 0.08f);
            }
            else if (id == "combatknife")
            {
                Burst(pos, -dir, new Color(1f, 0.9f, 0.7f), 6, 3f, 0.05f, 0.25f, 30f, 0.5f);
            }
            else if (id == "crozius" || id == "relicblade" || id == "guardianspear")
            {
                Flash(pos, new Color(1f, 0.9f, 0.4f), 6f, 4f, 0.18f);
                Burst(pos, Vector3.up, new Color(1f, 0.9f, 0.5f), 18, 4f, 0.12f, 0.5f, 180f, -0.1f);
                Lightning(pos, new Color(1f, 0.9f, 0.4f), 2, 0.6f);
            }
            else // молния/энергия: боевой, силовой кулак, грави-молот
            {
                // Thunderhammer and powerfist raise the flash to range 9 and intensity 7, with 5
                // arcs of radius 1.2 and 30 particles. Other ids in this branch use 6, 4, 3, 0.7
                // and 14.
                bool big = (id == "thunderhammer" || id == "powerfist");
                Flash(pos, new Color(0.4f, 0.8f, 1f), big ? 9f : 6f, big ? 7f : 4f, 0.18f);
                Lightning(pos, new Color(0.4f, 0.8f, 1f), big ? 5 : 3, big ? 1.2f : 0.7f);
                Burst(pos, Vector3.up, new Color(0.5f, 0.9f, 1f), big ? 30 : 14, 6f, 0.1f, 0.4f, 180f, 0.3f);
            }
        }
    }
}

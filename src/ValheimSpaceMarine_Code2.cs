using BepInEx.Configuration;
using UnityEngine;

namespace ValheimSpaceMarineMod
{
    // ============================ Настройки ============================
    public static class BalanceConfig
    {
        public static ConfigEntry<bool> BossGating;
        public static ConfigEntry<int> StartingRequisition;
        public static ConfigEntry<float> XpScale;

        public static ConfigEntry<float> DamageScale;
        public static ConfigEntry<float> BossDamageScale;
        public static ConfigEntry<bool> FriendlyFire;

        public static ConfigEntry<bool> InfiniteEitr;
        public static ConfigEntry<float> ArmorStatScale;

        public static ConfigEntry<int> AllyRequiredTier;
        public static ConfigEntry<float> AllyCooldown;
        public static ConfigEntry<float> AllyHealth;
        public static ConfigEntry<float> AllyLifetime;
        public static ConfigEntry<float> AllyEarlyPower;

        public static ConfigEntry<bool> ClampShawItems;
        public static ConfigEntry<bool> ClampShawRecipes;

        public static ConfigEntry<KeyCode> KeyArmor, KeyArmory, KeyCycleWeapon, KeyDropPod;

        public static void Bind(ConfigFile c)
        {
            BossGating = c.Bind("1. Progression", "BossGating", true,
                "Оружие, ранги брони и союзник открываются только после победы над боссами Вальхейма "
                + "(Эйктюр, Древний, Костемас, Модер, Яглут, Королева). false = только очки реквизиции.");
            StartingRequisition = c.Bind("1. Progression", "StartingRequisition", 40,
                new ConfigDescription("Очки реквизиции нового персонажа.", new AcceptableValueRange<int>(0, 5000)));
            XpScale = c.Bind("1. Progression", "XpScale", 1f,
                new ConfigDescription("Множитель получаемого опыта и очков реквизиции.", new AcceptableValueRange<float>(0.1f, 10f)));

            DamageScale = c.Bind("2. Combat", "DamageScale", 1.0f,
                new ConfigDescription("Общий множитель урона оружия 40k (1.0 = сбалансировано под ваниль).", new AcceptableValueRange<float>(0.1f, 5f)));
            BossDamageScale = c.Bind("2. Combat", "BossDamageScale", 0.6f,
                new ConfigDescription("Множитель урона по боссам для оружия 40k (снарядов, огнемёта, вирусной бомбы).", new AcceptableValueRange<float>(0.1f, 2f)));
            FriendlyFire = c.Bind("2. Combat", "FriendlyFire", false,
                "false = оружие 40k не бьёт постройки игроков, прирученных животных, союзников и игроков без PvP.");

            InfiniteEitr = c.Bind("3. Armor", "InfiniteEitr", false,
                "true = как в версии 2.0: в силовой броне Eitr всегда 50.");
            ArmorStatScale = c.Bind("3. Armor", "ArmorStatScale", 1.0f,
                new ConfigDescription("Множитель бонусов силовой брони (здоровье, броня, выносливость, регенерация).", new AcceptableValueRange<float>(0.1f, 5f)));

            AllyRequiredTier = c.Bind("4. Ally", "RequiredTier", 0,
                new ConfigDescription("Тир, с которого доступен дроп-под с союзником (0 = сразу, 3 = после Костемаса).", new AcceptableValueRange<int>(0, 7)));
            AllyCooldown = c.Bind("4. Ally", "CooldownSeconds", 600f,
                new ConfigDescription("Перезарядка вызова союзника, секунды.", new AcceptableValueRange<float>(0f, 7200f)));
            AllyHealth = c.Bind("4. Ally", "Health", 500f,
                new ConfigDescription("Здоровье союзника (в версии 2.0 было 1500).", new AcceptableValueRange<float>(50f, 5000f)));
            AllyLifetime = c.Bind("4. Ally", "LifetimeSeconds", 180f,
                new ConfigDescription("Через сколько секунд союзник уходит.", new AcceptableValueRange<float>(10f, 3600f)));
            AllyEarlyPower = c.Bind("4. Ally", "EarlyPower", 0.3f,
                new ConfigDescription("Сила союзника до первого босса (множитель здоровья и урона); растёт до 1.0 к тиру 3.", new AcceptableValueRange<float>(0.1f, 1f)));

            ClampShawItems = c.Bind("5. Shawesomes items", "ClampItemStats", true,
                "Привести характеристики предметов Shawesomes_Warhammer40k к уровню ванильных тиров "
                + "(урон, блок, броня, прочность, еда).");
            ClampShawRecipes = c.Bind("5. Shawesomes items", "ClampRecipes", true,
                "Если у предметов Shawesomes есть рецепты — заменить материалы на ванильные по тирам.");

            KeyArmor = c.Bind("6. Keys", "ToggleArmor", KeyCode.B, "Надеть/снять силовую броню.");
            KeyArmory = c.Bind("6. Keys", "Armory", KeyCode.V, "Открыть арсенал (также F8).");
            KeyCycleWeapon = c.Bind("6. Keys", "CycleWeapon", KeyCode.G, "Следующее оружие.");
            KeyDropPod = c.Bind("6. Keys", "DropPod", KeyCode.N, "Вызвать дроп-под с союзником.");
        }
    }

    // ============================ VFX 40k ============================
    // Всё процедурно, без ассетов: аддитивные партиклы, вспышки-Light, трейлы, молнии.

    /// <summary>Затухание света/лазера и уничтожение.</summary>
    public class FxFade : MonoBehaviour
    {
        public float duration = 0.2f;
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
            float k = Mathf.Clamp01(1f - t / Mathf.Max(0.01f, duration));
            if (light != null) light.intensity = startIntensity * k;
            if (line != null)
            {
                line.startWidth = startWidth * k;
                line.endWidth = startWidth * k * 0.5f;
            }
            if (t >= duration) Destroy(gameObject);
        }
    }

    public static class Fx
    {
        static Material mat;
        static Texture2D soft;

        static Material GetMat()
        {
            if (mat != null) return mat;
            Shader sh = null;
            string[] names = { "Legacy Shaders/Particles/Additive", "Particles/Additive", "Mobile/Particles/Additive",
                               "Particles/Standard Unlit", "Sprites/Default", "Unlit/Color", "Hidden/Internal-Colored" };
            foreach (string n in names) { sh = Shader.Find(n); if (sh != null) break; }
            if (sh == null) return null;
            mat = new Material(sh);
            mat.mainTexture = SoftTex();
            if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
            mat.renderQueue = 3000;
            return mat;
        }

        static Texture2D SoftTex()
        {
            if (soft != null) return soft;
            int N = 32;
            soft = new Texture2D(N, N, TextureFormat.RGBA32, false);
            for (int y = 0; y < N; y++)
                for (int x = 0; x < N; x++)
                {
                    float dx = (x + 0.5f) / N * 2f - 1f, dy = (y + 0.5f) / N * 2f - 1f;
                    float a = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                    a *= a;
                    soft.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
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
                go.SetActive(false);
                go.transform.position = pos;
                if (dir.sqrMagnitude > 0.001f)
                    go.transform.rotation = Quaternion.LookRotation(dir);
                var ps = go.AddComponent<ParticleSystem>();
                var main = ps.main;
                main.duration = 0.5f;
                main.loop = false;
                main.playOnAwake = true;
                main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.6f, life);
                main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.4f, speed);
                main.startSize = new ParticleSystem.MinMaxCurve(size * 0.5f, size);
                main.startColor = c;
                main.gravityModifier = gravity;
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                main.maxParticles = Mathf.Max(8, count * 2);
                var em = ps.emission;
                em.enabled = true;
                em.rateOverTime = 0f;
                em.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)count) });
                var sh = ps.shape;
                sh.enabled = true;
                sh.shapeType = ParticleSystemShapeType.Cone;
                sh.angle = angle;
                sh.radius = 0.05f;
                var col = ps.colorOverLifetime;
                col.enabled = true;
                var g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(new Color(1f, 0.6f, 0.4f), 1f) },
                          new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
                col.color = g;
                var so = ps.sizeOverLifetime;
                so.enabled = true;
                so.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 1f, 1, 0.1f));
                var r = go.GetComponent<ParticleSystemRenderer>();
                r.material = m;
                r.renderMode = ParticleSystemRenderMode.Billboard;
                go.SetActive(true);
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
                so.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 0.4f, 1, 1.6f));
                go.GetComponent<ParticleSystemRenderer>().material = m;
                go.SetActive(true);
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
                var tr = go.AddComponent<TrailRenderer>();
                tr.material = m;
                tr.time = time;
                tr.startWidth = width;
                tr.endWidth = 0f;
                tr.startColor = c;
                tr.endColor = new Color(c.r, c.g, c.b, 0f);
                tr.minVertexDistance = 0.1f;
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
                    int n = 6;
                    lr.positionCount = n;
                    Vector3 dir = Random.onUnitSphere * radius;
                    for (int k = 0; k < n; k++)
                    {
                        float f = k / (float)(n - 1);
                        lr.SetPosition(k, pos + dir * (f * 2f - 1f) + Random.insideUnitSphere * radius * 0.25f);
                    }
                    lr.startWidth = 0.05f;
                    lr.endWidth = 0.02f;
                    lr.startColor = Color.white;
                    lr.endColor = c;
                    lr.useWorldSpace = true;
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
            float big = (w.id == "lascannon" || w.id == "multimelta" || w.id == "plasmarifle") ? 1.6f : 1.0f;
            Flash(pos, c, 9f * big, 5f * big, 0.08f);
            Burst(pos, dir, new Color(1f, 0.85f, 0.5f), 10, 7f * big, 0.18f * big, 0.18f, 18f, 0f);
            // гильза/дым у болтеров
            if (IsBolt(w.id))
                Burst(pos - dir * 0.3f, Vector3.up + dir * -0.3f, new Color(1f, 0.7f, 0.2f), 3, 3f, 0.05f, 0.5f, 25f, 1f);
        }

        /// <summary>Трейл снаряда по его «стилю».</summary>
        public static void ProjectileStyle(GameObject go, WeaponDef w)
        {
            string id = w.id;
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
            Color c = w.fxColor;
            if (id.Contains("plasma"))
            {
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
                Burst(pos, Vector3.up, new Color(0.3f, 1f, 0.4f), 14, 2.5f, 0.35f, 0.7f, 120f, -0.1f);
                Flash(pos, new Color(0.3f, 1f, 0.4f), 4f, 2f, 0.12f);
            }
            else
            {
                // болтер и болт-пистолет: маленький взрыв
                Flash(pos, new Color(1f, 0.6f, 0.2f), radius * 3f, 8f, 0.18f);
                Burst(pos, Vector3.up, new Color(1f, 0.55f, 0.15f), 6, 0.6f, radius * 0.7f, 0.25f, 180f, 0f);
                Burst(pos, Vector3.up, new Color(1f, 0.85f, 0.4f), 18, 7f, 0.1f, 0.45f, 180f, 0.8f);
            }
        }

        /// <summary>Эффект удара ближнем оружием.</summary>
        public static void MeleeHit(Vector3 pos, Vector3 dir, WeaponDef w)
        {
            string id = w.id;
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
                bool big = (id == "thunderhammer" || id == "powerfist");
                Flash(pos, new Color(0.4f, 0.8f, 1f), big ? 9f : 6f, big ? 7f : 4f, 0.18f);
                Lightning(pos, new Color(0.4f, 0.8f, 1f), big ? 5 : 3, big ? 1.2f : 0.7f);
                Burst(pos, Vector3.up, new Color(0.5f, 0.9f, 1f), big ? 30 : 14, 6f, 0.1f, 0.4f, 180f, 0.3f);
            }
        }
    }

    /// <summary>
    /// Зелёное облако вирусной бомбы: вспышка и дым ~15 секунд,
    /// при взрыве урон ядом и огнём, затем раз в секунду урон ядом.
    /// </summary>
    public class LifeEaterVirusController : MonoBehaviour
    {
        public const float Radius = 15f;
        public Player owner;
        public float baseDamage = 100f;

        float endTime, nextTick;
        void Start()
        {
            endTime = Time.time + Radius;
            nextTick = Time.time + 1f;
            AudioSource.PlayClipAtPoint(SpaceMarineSound.BoltExplodeClip, transform.position, 1.5f);
            var light = gameObject.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(0.10f, 1f, 0.2f);
            light.range = 22f; light.intensity = 6f;
            // сам «взрыв» — один большой зелёный импульс
            Fx.Burst(transform.position, Vector3.up, new Color(0.2f, 1f, 0.3f), 60, 14f, 1.4f, 1.2f, 180f, 0f);
            // и тлеющее облако
            Fx.Stream(transform.position + Vector3.up * 0.5f, Vector3.up, new Color(0.25f, 1f, 0.35f), 40f, 2.5f, 2.2f, 2.5f, 80f, 14f);
            // первый тик
            var hits = new System.Collections.Generic.List<IDestructible>();
            foreach (var col in Physics.OverlapSphere(transform.position, Radius))
            {
                if (!Targeting.CanDamage(col, owner)) continue;
                IDestructible d = col.GetComponentInParent<IDestructible>();
                if (d == null || hits.Contains(d)) continue;
                hits.Add(d);
                float f = Targeting.DamageFactor(col);
                HitData h = new HitData();
                h.m_point = transform.position;
                h.m_damage.m_poison = baseDamage * f;
                h.m_damage.m_fire = baseDamage * 0.4f * f;
                h.m_pushForce = 80f;
                if (owner != null) h.SetAttacker(owner);
                d.Damage(h);
            }
        }

        void Update()
        {
            if (Time.time >= endTime) { Destroy(gameObject); return; }
            if (Time.time < nextTick) return;
            nextTick = Time.time + 1f;
            var seen = new System.Collections.Generic.HashSet<Character>();
            foreach (var col in Physics.OverlapSphere(transform.position, Radius))
            {
                Character c = col.GetComponentInParent<Character>();
                if (c == null || seen.Contains(c) || !Targeting.CanDamage(col, owner)) continue;
                seen.Add(c);
                HitData h = new HitData();
                h.m_damage.m_poison = baseDamage * 0.12f * Targeting.DamageFactor(col);
                h.m_point = transform.position;
                if (owner != null) h.SetAttacker(owner);
                c.Damage(h);
            }
        }
    }
}

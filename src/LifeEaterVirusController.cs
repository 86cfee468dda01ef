/*
 * Runs the virus bomb's cloud: Start plays the explosion sound, adds a green point light and
 * particles, and deals one blast of poison plus fire to every damageable object in the sphere.
 * After that, Update deals a smaller poison tick to characters in the same sphere once a second,
 * until the object destroys itself. owner must be set before the first Start, because both phases
 * pass it to Targeting.CanDamage and credit hits to it. baseDamage scales both phases.
 */
using UnityEngine;

namespace ValheimSpaceMarineMod
{
    /// <summary>
    /// Зелёное облако вирусной бомбы: вспышка и дым ~15 секунд,
    /// при взрыве урон ядом и огнём, затем раз в секунду урон ядом.
    /// </summary>
    public class LifeEaterVirusController : MonoBehaviour
    {
        /// <summary>
        /// Used both as the sphere radius and as the lifetime in seconds (endTime = now + Radius),
        /// so 15 gives a 15-unit cloud lasting 15 seconds; changing it changes both.
        /// </summary>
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
            // An object can own several colliders, so hits keeps each IDestructible to one blast;
            // with baseDamage 100 and factor 1 it takes 100 poison, 40 fire and push 80.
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
            // The lifetime check runs before the tick, so nothing is ticked on or after endTime,
            // which leaves at most 14 ticks in the 15 seconds.
            if (Time.time >= endTime) { Destroy(gameObject); return; }
            if (Time.time < nextTick) return;
            nextTick = Time.time + 1f;
            // Only Characters take the ticks, so objects that are damageable but not Characters
            // are hurt only by the first blast.
            var seen = new System.Collections.Generic.HashSet<Character>();
            foreach (var col in Physics.OverlapSphere(transform.position, Radius))
            {
                Character c = col.GetComponentInParent<Character>();
                if (c == null || seen.Contains(c) || !Targeting.CanDamage(col, owner)) continue;
                seen.Add(c);
                HitData h = new HitData();
                // 100 × 0.12 gives 12 poison per tick before the per-target factor.
                h.m_damage.m_poison = baseDamage * 0.12f * Targeting.DamageFactor(col);
                h.m_point = transform.position;
                if (owner != null) h.SetAttacker(owner);
                c.Damage(h);
            }
        }
    }
}

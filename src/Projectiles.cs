/*
 * Moves one fired bolt from launch to impact. Initialize must run first: it sets the velocity from
 * the weapon definition, builds a capsule with no collider and a point light, and plays the shot
 * sound and muzzle effects. Each Update then moves the bolt forward and raycasts along the path it
 * is about to cover. A hit on a collider that is not the owner's, or running out of lifetime,
 * calls Detonate. Detonate spawns the flash, sound and explosion effects, damages each damageable
 * object in the blast sphere once, and destroys the bolt, after which OnDestroy frees the material
 * made in Initialize.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValheimSpaceMarineMod {
    // Physical bolt projectile: travels along its direction, hits the first solid object, detonates with sound + visuals + damage.
    public class UniversalProjectile : MonoBehaviour {
        private WeaponDef def;
        private Vector3 velocity;
        private Player owner;
        private float damage;
        /// <summary>
        /// Start of this frame's raycast segment, kept equal to the position before each move.
        /// </summary>
        private Vector3 prevPos;
        /// <summary>
        /// Launch point, used only as the origin of the lascannon and multimelta beam drawn on
        /// detonation.
        /// </summary>
        private Vector3 startPos;
        /// <summary>
        /// Seconds left before the bolt explodes on its own; at 140 units/s that caps its travel at
        /// 700 units, or 550 for plasma.
        /// </summary>
        private float life = 5f;
        private Material material;

        public void Initialize(WeaponDef def, Vector3 dir, Player source, float dmg) {
            this.def = def;
            owner = source;
            damage = dmg;
            float speed = 140f;
            // Substring test, so any id containing "plasma" flies slower.
            if (def.id.Contains("plasma")) speed = 110f;
            velocity = dir.normalized * speed;
            prevPos = transform.position;
            startPos = transform.position;

            GameObject vis = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            vis.transform.SetParent(transform, false);
            // Plasma gets an even 0.35 capsule, other bolts a thin 0.1 x 0.25 x 0.1 slug; the 90°
            // tilt lays the capsule along the flight direction.
            vis.transform.localScale = def.id.Contains("plasma") ? new Vector3(0.35f, 0.35f, 0.35f) : new Vector3(0.1f, 0.25f, 0.1f);
            vis.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            Collider localCol = vis.GetComponent<Collider>();
            // With its collider removed, the capsule is only visual and cannot block raycasts or
            // collide.
            if (localCol != null) Destroy(localCol);
            Renderer rend = vis.GetComponent<Renderer>();
            if (rend != null) {
                Material m = new Material(Shader.Find("Standard") ?? Shader.Find("Diffuse"));
                m.color = def.fxColor;
                rend.material = m;
                material = m;
            }

            Light l = gameObject.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = def.fxColor;
            l.range = 8f;
            l.intensity = 4f;

            AudioSource.PlayClipAtPoint(SpaceMarineSound.BolterShotClip, transform.position, 0.9f);
            Fx.Muzzle(transform.position, dir, def);
            Fx.ProjectileStyle(gameObject, def);
        }

        private void OnDestroy() {
            if (material != null) Destroy(material);
        }

        private bool IsOwner(Collider c) {
            // A null owner makes this always false, so every collider can then be hit and damaged.
            return owner != null && (c.gameObject == owner.gameObject || c.transform.IsChildOf(owner.transform));
        }

        private void Update() {
            life -= Time.deltaTime;
            // A bolt that hits nothing still explodes where it is when its lifetime runs out.
            if (life <= 0f) { Detonate(transform.position); return; }
            Vector3 next = transform.position + velocity * Time.deltaTime;
            transform.rotation = Quaternion.LookRotation(velocity);
            Vector3 seg = next - prevPos;
            // The ray covers only this frame's movement, for example 140 × 0.016 ≈ 2.2 units at 60
            // fps, so the bolt cannot pass through thin geometry between frames; ~0 checks every
            // layer and triggers are ignored.
            if (Physics.Raycast(prevPos, seg.normalized, out RaycastHit hit, seg.magnitude, ~0, QueryTriggerInteraction.Ignore)) {
                // A hit on the shooter is skipped and the bolt keeps flying.
                if (!IsOwner(hit.collider)) {
                    // Snapping to the hit point places the effects on the surface, not past it.
                    transform.position = hit.point;
                    Detonate(hit.point);
                    return;
                }
            }
            prevPos = transform.position;
            transform.position = next;
        }

        /// <summary>
        /// Checked in order on substrings of the id; anything unmatched uses 2.5.
        /// </summary>
        private float BlastRadius() {
            if (def.id.Contains("plasma")) return 4f;
            if (def.id.Contains("lascannon")) return 3f;
            if (def.id.Contains("multimelta")) return 3f;
            return 2.5f;
        }

        private void Detonate(Vector3 point) {
            float radius = BlastRadius();

            GameObject burst = new GameObject("DetonationFx");
            burst.transform.position = point;
            Light l = burst.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = def.fxColor;
            // Flash light reaches twice the blast radius, e.g. 8 units for plasma's 4.
            l.range = radius * 2f;
            l.intensity = 8f;
            Destroy(burst, 0.2f);

            Fx.Explosion(point, def, radius);
            // Exact id match here, unlike the substring tests used for radius and damage.
            if (def.id == "lascannon" || def.id == "multimelta") {
                Fx.Beam(startPos, point, def.fxColor, def.id == "lascannon" ? 0.18f : 0.25f, 0.2f);
            }
            AudioSource.PlayClipAtPoint(SpaceMarineSound.BoltExplodeClip, point, 1.0f);

            // One object can have several colliders inside the sphere; this set makes it take
            // damage only once per blast.
            HashSet<IDestructible> damagedNPCs = new HashSet<IDestructible>();
            Collider[] hits = Physics.OverlapSphere(point, radius);
            foreach (Collider c in hits) {
                if (IsOwner(c) || !Targeting.CanDamage(c, owner)) continue;
                IDestructible d = c.GetComponentInParent<IDestructible>();
                if (d == null || damagedNPCs.Contains(d)) continue;

                damagedNPCs.Add(d);
                // The multiplier comes from Targeting and depends on the collider that was hit.
                float factor = Targeting.DamageFactor(c);
                float dmg = damage * factor;
                HitData hitData = new HitData();
                hitData.m_point = point;
                hitData.m_dir = velocity.normalized;
                hitData.m_pushForce = 60f;
                if (owner != null) hitData.SetAttacker(owner);

                string id = def.id;
                // Each split adds up to the full dmg, e.g. 20 on a plain bolt gives 12 pierce and
                // 8 blunt, while multimelta puts all 20 into fire.
                if (id.Contains("plasma")) {
                    hitData.m_damage.m_pierce = dmg * 0.5f;
                    hitData.m_damage.m_fire = dmg * 0.5f;
                } else if (id.Contains("needle")) {
                    hitData.m_damage.m_pierce = dmg * 0.4f;
                    hitData.m_damage.m_poison = dmg * 0.6f;
                } else if (id.Contains("multimelta")) {
                    hitData.m_damage.m_fire = dmg;
                } else if (id.Contains("lascannon")) {
                    hitData.m_damage.m_lightning = dmg * 0.5f;
                    hitData.m_damage.m_pierce = dmg * 0.5f;
                } else {
                    hitData.m_damage.m_pierce = dmg * 0.6f;
                    hitData.m_damage.m_blunt = dmg * 0.4f;
                }
                d.Damage(hitData);
            }
            Destroy(gameObject);
        }
    }
}

/*
 * Two Harmony prefixes on Character.Damage change the incoming HitData before the game applies it.
 * One scales the local player's damage by the armor progression multiplier. The other scales hits
 * from AllyMarker attackers and spawns a melee impact effect.
 */
using HarmonyLib;
using UnityEngine;
namespace ValheimSpaceMarineMod
{
    // ===== Патчи =====
    // Множитель урона брони применяется в Character.Damage.
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    public static class Character_Damage_Patch
    {
        [HarmonyPrefix]
        public static void Prefix(Character __instance, HitData hit)
        {
            // The armor multiplier applies only while the armor is active and both the local
            // player and the progression data exist; otherwise the hit passes through unchanged.
            if (hit == null || !SpaceMarinePlugin.IsArmorActive) return;
            if (Player.m_localPlayer == null || SpaceMarinePlugin.Progression == null) return;
            if (hit.GetAttacker() == Player.m_localPlayer)
                hit.m_damage.Modify(SpaceMarinePlugin.Progression.GetCurrentDamageMultiplier());
        }
    }

    // Союзник наносит урон через свой множитель; всплеск эффекта в точке попадания ближнего боя.
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    public static class Character_Damage_Fx_Patch
    {
        [HarmonyPrefix]
        public static void Prefix(Character __instance, HitData hit)
        {
            if (hit == null) return;
            Character att = hit.GetAttacker();
            if (att == null) return;
            // Урон союзника масштабируется его множителем.
            AllyMarker marker = att.GetComponent<AllyMarker>();
            // An attacker with an AllyMarker has its damage scaled by damageScale, and the method
            // returns at once, so ally hits never reach the effect code below.
            if (marker != null) { hit.m_damage.Modify(marker.damageScale); return; }
            if (att != Player.m_localPlayer || !SpaceMarinePlugin.IsArmorActive) return;
            if (SpaceMarinePlugin.Progression == null) return;
            WeaponDef w = WarhammerArmory.Get(SpaceMarinePlugin.Progression.data.activeWeaponId);
            // Effects are spawned only for melee weapons, so ranged hits are skipped here.
            if (w == null || w.isRanged || __instance == null) return;
            // A zero m_point is treated as no recorded contact point, and the effect falls back to
            // one unit above the victim's position.
            Vector3 pos = hit.m_point != Vector3.zero ? hit.m_point : __instance.transform.position + Vector3.up;
            Fx.MeleeHit(pos, hit.m_dir, w);
        }
    }
}

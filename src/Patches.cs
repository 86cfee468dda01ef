/*
 * Harmony hooks that link game events to SpaceMarinePlugin.Progression and to the Armory window.
 * The death, build and craft postfixes report kills, builds and crafts. The armor and food
 * postfixes add the current bonuses to the local player while the armor is active. Three prefixes
 * read ArmoryUI.IsWindowOpen to hold back input, the camera and mouse capture. Each hook does
 * nothing, or lets the original run, when the object it reads is null.
 */
using HarmonyLib;
using UnityEngine;

namespace ValheimSpaceMarineMod
{
    [HarmonyPatch(typeof(Character), "OnDeath")]
    public static class Character_OnDeath_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(Character __instance)
        {
            // The local player's own death is skipped, so only other characters can count as
            // kills.
            if (__instance == null || __instance == Player.m_localPlayer || SpaceMarinePlugin.Progression == null)
                return;

            Character attacker = null;
            // m_lastHit is read by reflection; if the field is missing or reading it throws,
            // attacker stays null and the kill is not credited.
            try
            {
                var lastHit = AccessTools.Field(typeof(Character), "m_lastHit")?.GetValue(__instance) as HitData;
                attacker = lastHit != null ? lastHit.GetAttacker() : null;
            }
            catch { }

            // Only kills by the local player count, and tamed creatures give nothing.
            if (attacker == Player.m_localPlayer && !__instance.IsTamed())
            {
                SpaceMarinePlugin.Progression.OnEnemyKilled(__instance);
            }
        }
    }

    [HarmonyPatch(typeof(Player), "GetBodyArmor")]
    public static class Player_GetBodyArmor_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, ref float __result)
        {
            if (__instance == Player.m_localPlayer && SpaceMarinePlugin.IsArmorActive && SpaceMarinePlugin.Progression != null)
            {
                // Adds onto the armor value the game already computed, so the bonus stacks with
                // worn gear.
                __result += SpaceMarinePlugin.Progression.GetCurrentArmorBonus();
            }
        }
    }

    [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
    public static class Player_GetTotalFoodValue_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
        {
            if (__instance == Player.m_localPlayer && SpaceMarinePlugin.IsArmorActive && SpaceMarinePlugin.Progression != null)
            {
                // hp and stamina are ref outputs of the original, so adding to them here raises
                // the totals its caller receives.
                hp += SpaceMarinePlugin.Progression.GetCurrentHealthBonus();
                stamina += SpaceMarinePlugin.Progression.GetCurrentStaminaBonus();
            }
        }
    }

    [HarmonyPatch(typeof(Player), "PlacePiece")]
    public static class Player_PlacePiece_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(Piece piece)
        {
            if (piece != null && SpaceMarinePlugin.Progression != null)
            {
                SpaceMarinePlugin.Progression.OnBuilt();
            }
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
    public static class InventoryGui_DoCrafting_Patch
    {
        [HarmonyPostfix]
        public static void Postfix()
        {
            if (SpaceMarinePlugin.Progression != null)
            {
                SpaceMarinePlugin.Progression.OnCrafted();
            }
        }
    }

    [HarmonyPatch(typeof(Player), "TakeInput")]
    public static class Player_TakeInput_Patch
    {
        [HarmonyPrefix]
        public static bool Prefix(ref bool __result)
        {
            if (SpaceMarinePlugin.ArmoryUI != null && SpaceMarinePlugin.ArmoryUI.IsWindowOpen)
            {
                // Reporting false and skipping the original keeps movement and actions from
                // reaching the player while the Armory is open.
                __result = false;
                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(GameCamera), "UpdateCamera")]
    public static class GameCamera_UpdateCamera_Patch
    {
        [HarmonyPrefix]
        public static bool Prefix()
        {
            // Returning false skips the whole camera update, so the view stays still while the
            // window is open.
            return !(SpaceMarinePlugin.ArmoryUI != null && SpaceMarinePlugin.ArmoryUI.IsWindowOpen);
        }
    }

    [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
    public static class GameCamera_UpdateMouseCapture_Patch
    {
        [HarmonyPrefix]
        public static bool Prefix()
        {
            if (SpaceMarinePlugin.ArmoryUI != null && SpaceMarinePlugin.ArmoryUI.IsWindowOpen)
            {
                // Unlocks and shows the cursor instead of running the game's own capture logic, so
                // the window can be clicked.
                ZCursor.LockState = CursorLockMode.None;
                ZCursor.Show();
                return false;
            }
            return true;
        }
    }
}

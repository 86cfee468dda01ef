/*
 * Gates weapon tiers behind boss kills using parallel arrays indexed by tier. IsUnlocked checks
 * the world's global key for a tier, and LockReason turns a locked tier into a message built from
 * the matching boss and biome names.
 */
using System;

namespace ValheimSpaceMarineMod {
    public static class Tiers {
        // Biome names for descriptions. Index = tier (0-7).
        public static readonly string[] BiomeNames = {
            "Луга", "Чёрный лес", "Болота", "Горы", "Равнины", "Туманные земли", "Пепельные земли", "Глубокий Север"
        };

        // Global keys required to unlock each tier (first is unlocked from start).
        public static readonly string[] RequiredKey = {
            null,                    // tier 0
            "defeated_eikthyr",      // tier 1
            "defeated_gdking",       // tier 2
            "defeated_bonemass",     // tier 3
            "defeated_dragon",       // tier 4
            "defeated_goblinking",   // tier 5
            "defeated_queen",        // tier 6
            "defeated_fader"         // tier 7
        };

        /// <summary>
        /// Index 0 is empty because tier 0 is never locked.
        /// </summary>
        public static readonly string[] BossNames = {
            "", "Эйктюра", "Древнего", "Костемаса", "Модер", "Яглута", "Королеву Роя", "Фейдера"
        };

        public static bool IsUnlocked(int tier) {
            // Tier 0 or lower, or gating turned off in config, always counts as unlocked.
            if (tier <= 0 || !BalanceConfig.BossGating.Value) return true;
            // Tiers past the end use the last key, e.g. 9 becomes 7.
            tier = Math.Min(tier, RequiredKey.Length - 1);
            try {
                // With no ZoneSystem instance, every gated tier reads as locked.
                return ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(RequiredKey[tier]);
            } catch {
                return false;
            }
        }

        public static string LockReason(int tier) {
            if (IsUnlocked(tier)) return "";
            tier = Math.Min(tier, BossNames.Length - 1);
            return "🔒 Победите " + BossNames[tier] + " (" + BiomeNames[tier] + ")";
        }
    }
}

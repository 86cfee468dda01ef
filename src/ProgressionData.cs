/*
 * Serializable save record for one character's progression: level, XP, requisition points, armor
 * rank, per-system bonus levels, owned and active weapons, and kill and craft counters.
 */
using System;
using System.Collections.Generic;

namespace ValheimSpaceMarineMod
{
    [Serializable]
    public class ProgressionData
    {
        public int dataVersion;
        public string characterName;
        public int level;
        public int currentXP;
        public int requisitionPoints;
        public int armorRank;                 // 1..7
        public int bonusHealthLevel;
        public int bonusStaminaLevel;
        public int bonusArmorLevel;
        public int bonusRegenLevel;
        public int bonusDamageLevel;
        public List<string> unlockedWeapons;
        public string activeWeaponId;

        public int totalKills;
        public int totalCrafts;

        public ProgressionData()
        {
            // New records start at level 1 with 40 points and rank 1, owning the knife and needle
            // pistol with the knife equipped; every other number starts at zero.
            dataVersion = 2;
            characterName = "";
            level = 1;
            requisitionPoints = 40;
            armorRank = 1;
            unlockedWeapons = new List<string> { "combatknife", "needle_pistol" };
            activeWeaponId = "combatknife";
        }
    }
}

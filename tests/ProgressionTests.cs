/*
 * Tests progression data: XP, kills, levels and requisition points earned from kills, crafts and
 * builds, and how progress is saved and loaded per character. Kill deals overwhelming damage with
 * a chosen attacker, so only kills credited to the local player count, and a boss kill unlocks its
 * tier. Saved files are read back with ranks clamped, unknown weapons dropped and default weapons
 * added. An unreadable file gives fresh progress and is never overwritten.
 */
using System.IO;
using System.Linq;
using ValheimSpaceMarineMod;
using Xunit;

namespace ValheimSpaceMarineMod.Tests
{
    public class ProgressionTests : GameTest
    {
        private static void Kill(Character victim, Character attacker)
        {
            // 10000 damage is far above the health of any creature used here, so one hit kills.
            var hit = new HitData { m_damage = new HitData.DamageTypes { m_damage = 10000f } };
            hit.SetAttacker(attacker);
            victim.Damage(hit);
        }

        [Fact]
        public void Kills_by_the_local_player_give_xp_by_size_level_ups_and_points_and_a_boss_opens_its_tier()
        {
            Start();

            Kill(Spawn("Greydwarf", 3f), null);
            Kill(Spawn("Boar", 3f), Me);
            // Neither the kill with no attacker nor the Boar kill by the player counts.
            Assert.Equal((0, 0), (Progress.currentXP, Progress.totalKills));

            Kill(Spawn("Greydwarf", 3f), Me);
            Kill(Spawn("Greydwarf_Elite", 3f), Me);
            Kill(Spawn("Troll", 3f), Me);
            // Three kills give 190 XP in total and reach level 2. Requisition points rise from the
            // starting 40 to 160.
            Assert.Equal((190, 3, 2), (Progress.currentXP, Progress.totalKills, Progress.level));
            Assert.Equal(40 + 10 + 25 + 60 + 25, Progress.requisitionPoints);

            Kill(Spawn("Eikthyr", 3f), Me);
            // Eikthyr adds 600 XP, reaching level 4, and 350 points on top of 160.
            Assert.Equal((790, 4), (Progress.currentXP, Progress.level));
            Assert.Equal(160 + 300 + 50, Progress.requisitionPoints);
            Assert.True(Tiers.IsUnlocked(1));
            Assert.Contains("\"currentXP\": 790", File.ReadAllText(ProgressFile("Tester")));
        }

        [Fact]
        public void Crafting_and_building_give_scaled_xp_at_most_once_per_interval_and_every_craft_counts()
        {
            Start();
            BalanceConfig.XpScale.Value = 2f;

            Run("craft Club", "craft Club");
            // Two crafts in a row both count, but XP is given once: 10 XP at scale 2, and points
            // go from 40 to 45.
            Assert.Equal((2, 10, 45), (Progress.totalCrafts, Progress.currentXP, Progress.requisitionPoints));
            Run("wait 21", "craft Club");
            // After waiting 21 seconds, another craft adds 10 more XP.
            Assert.Equal(20, Progress.currentXP);

            Run("build", "build");
            // Builds have their own interval: the first build adds 4 XP and the immediate second
            // adds none.
            Assert.Equal(24, Progress.currentXP);
            Run("wait 61", "build");
            Assert.Equal(28, Progress.currentXP);
            // The starting Club plus the three crafted ones.
            Assert.Equal(1 + 3, Me.GetInventory().GetAllItems().Count(i => i.m_dropPrefab.name == "Club"));
        }

        [Fact]
        public void Progress_is_saved_per_character_sanitized_on_load_and_fresh_but_kept_on_disk_when_unreadable()
        {
            // The character Bad/Name is expected to load this Bad_Name file.
            WriteProgress("Bad_Name", "{\"requisitionPoints\": 7, \"armorRank\": 99, \"bonusRegenLevel\": 9, "
                + "\"unlockedWeapons\": [\"bolter\", \"lasgun\"], \"activeWeaponId\": \"lasgun\"}");
            WriteProgress("Broken", "{ not json");
            Start("Bad/Name");

            // The 7 points are kept, armor rank 99 is clamped to 7, and regen level 9 is clamped
            // to 5.
            Assert.Equal((7, 7, 5), (Progress.requisitionPoints, Progress.armorRank, Progress.bonusRegenLevel));
            // The unknown lasgun is dropped and the two default weapons are added. The active
            // weapon then falls back to combatknife.
            Assert.Equal(new[] { "bolter", "combatknife", "needle_pistol" }, Progress.unlockedWeapons);
            Assert.Equal("combatknife", Progress.activeWeaponId);
            Kill(Spawn("Greydwarf", 3f), Me);

            Assert.Contains("[SpaceMarine] Не удалось загрузить прогресс", Run("login Broken"));
            Assert.Equal((40, 1, 0), (Progress.requisitionPoints, Progress.level, Progress.currentXP));
            Kill(Spawn("Greydwarf", 3f), Me);
            // The unreadable file is still unchanged even after a kill changes progress.
            Assert.Equal("{ not json", File.ReadAllText(ProgressFile("Broken")));
            Run("quit");

            Start("Bad/Name");
            // The first kill's progress was saved: 20 XP, and 7 + 10 = 17 points.
            Assert.Equal((20, 17), (Progress.currentXP, Progress.requisitionPoints));
            Run("login Newcomer");
            Assert.Equal(40, Progress.requisitionPoints);
            // A new character starts with only the two default weapons.
            Assert.Equal(new[] { "combatknife", "needle_pistol" }, Progress.unlockedWeapons);
        }
    }
}

/*
 * Drives the armory window through typed commands: it opens on a key, holds back attacks, camera
 * movement and cursor capture while open, and its numbered buttons raise rank and suit systems,
 * buy and equip weapons and show the service record. Tests that need points or weapons first write
 * a saved progress for Tester, then check the progress, the player, the saved file and the screen.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using ValheimSpaceMarineMod;
using Xunit;

namespace ValheimSpaceMarineMod.Tests
{
    public class ArmoryTests : GameTest
    {
        [Fact]
        public void Armory_window_blocks_input_camera_and_cursor_while_open_and_shuts_three_ways()
        {
            Start();
            Me.EquipItem(Item("Club"));
            var greydwarf = Spawn("Greydwarf", 2f);

            Run("key V");
            Assert.True(SpaceMarinePlugin.ArmoryUI.IsWindowOpen);
            Assert.Contains("ВОЕННЫЙ АРСЕНАЛ", Screen());
            Assert.Contains("[4] 📊 ФОРМУЛЯР И БОССЫ", Screen());
            // With the window open a left click must not swing the club, so the greydwarf two
            // metres ahead keeps its 40 health.
            Run("mouse 0");
            Assert.Equal(40f, greydwarf.GetHealth());
            // Moving the player 5 m back shows the camera held at z 0 while the window is open,
            // then at -5 once Escape shuts it.
            Me.transform.position = new Vector3(0f, 0f, -5f);
            Run("wait 0.1");
            Assert.Equal(0f, GameCamera.instance.transform.position.z);
            Assert.Equal((CursorLockMode.None, true), (ZCursor.LockState, ZCursor.Visible));

            Run("key Escape");
            Assert.Equal((CursorLockMode.Locked, false), (ZCursor.LockState, ZCursor.Visible));
            Assert.Equal(-5f, GameCamera.instance.transform.position.z);
            // F11 reopens the window for button 1 to shut, and the second V shuts what the first
            // opened.
            Run("key F11", "click 1");
            Assert.False(SpaceMarinePlugin.ArmoryUI.IsWindowOpen);
            Run("key V", "key V");
            Assert.False(SpaceMarinePlugin.ArmoryUI.IsWindowOpen);

            Run("key B");
            Assert.Contains("РАНГ: Неофит (Scout)  |  ОЧКИ: 40", Screen());
        }

        [Fact]
        public void Rank_upgrade_needs_the_next_tier_open_and_enough_points()
        {
            WriteProgress("Tester", "{\"requisitionPoints\": 400}");
            Start();
            Run("key V");

            // Button 5 raises the rank only once the next tier's boss key is set; before that the
            // rank stays 1 with 400 points and the lock line shows.
            Run("click 5");
            Assert.Equal((1, 400), (Progress.armorRank, Progress.requisitionPoints));
            Assert.Contains("🔒 Победите Эйктюра (Чёрный лес)", Screen());

            Run("setkey defeated_eikthyr", "click 5");
            Assert.Equal((2, 250), (Progress.armorRank, Progress.requisitionPoints));

            // Rank 2 cost 150 (400 → 250); with the next key set the upgrade still fails, as rank
            // 3 costs more than the 250 left, and rank 2 is already saved.
            Run("setkey defeated_gdking", "click 5");
            Assert.Equal((2, 250), (Progress.armorRank, Progress.requisitionPoints));
            Assert.Contains("\"armorRank\": 2", File.ReadAllText(ProgressFile("Tester")));
        }

        [Fact]
        public void A_suit_system_upgrade_spends_its_cost_stops_at_its_maximum_and_refreshes_the_stats()
        {
            WriteProgress("Tester", "{\"requisitionPoints\": 5000}");
            Start();
            Run("key B", "key V");

            Run("click 6");
            Assert.Equal(1, Progress.bonusHealthLevel);
            Assert.Equal(25f + SpaceMarinePlugin.Progression.GetCurrentHealthBonus(), Me.GetMaxHealth());

            // Six clicks on button 9 reach regen level 5; the levels cost 80, 130, 180, 230 and
            // 280, so with 60 for the health level 5000 − 60 − 900 = 4040 points remain, and the
            // sixth click spends nothing.
            for (int i = 0; i < 6; i++) Run("click 9");
            Assert.Equal(5, Progress.bonusRegenLevel);
            Assert.Equal(5000 - 60 - (80 + 130 + 180 + 230 + 280), Progress.requisitionPoints);
            Assert.Contains("[9] МАКСИМУМ", Screen());
        }

        [Fact]
        public void Weapon_shop_lists_every_weapon_buys_and_equips_but_not_in_a_shut_tier()
        {
            WriteProgress("Tester", "{\"requisitionPoints\": 300}");
            Start();
            Run("key B", "key V", "click 3");
            Assert.Equal(21, Screen().Split('\n').Count(l => l.Contains(" · Тир ")));
            Assert.Contains("Урон: 20  |  Выносливость: 9  |  ≈33 урона/сек", Screen());

            // Button 7 buys the chainsword for 90 points (300 → 210), puts it in hand and saves it
            // as the active weapon.
            Run("click 7");
            Assert.Equal((210, "chainsword"), (Progress.requisitionPoints, Progress.activeWeaponId));
            Assert.Equal("⚔ Астартес Цепной меч", Me.RightItem.m_shared.m_name);
            Assert.Equal("shaw40kchainsword", Me.RightItem.m_dropPrefab.name);
            Assert.Contains("chainsword", File.ReadAllText(ProgressFile("Tester")));

            // Button 11 is the bolter, whose tier is still shut, so nothing is spent or unlocked.
            Run("click 11");
            Assert.Equal(210, Progress.requisitionPoints);
            Assert.DoesNotContain("bolter", Progress.unlockedWeapons);

            Run("click 6");
            Assert.Equal("☠️ Токсичный Иглострел", Me.RightItem.m_shared.m_name);
            Assert.Equal("umaigun1", Me.RightItem.m_dropPrefab.name);
        }

        [Fact]
        public void Service_record_shows_the_counters_and_which_boss_tiers_are_open()
        {
            Start();
            Run("setkey defeated_eikthyr", "key V", "click 4");

            Assert.Contains("Оружия: 2 / 21", Screen());
            Assert.Contains("Тир 1 — Чёрный лес: победить Эйктюра   ✔ открыт", Screen());
            Assert.Contains("Тир 2 — Болота: победить Древнего   🔒 закрыт", Screen());

            BalanceConfig.BossGating.Value = false;
            Run("wait 0");
            Assert.Contains("(BossGating выключен в конфиге — все тиры доступны)", Screen());
        }

        [Fact]
        public void Cycle_key_moves_to_the_next_owned_weapon_of_an_open_tier()
        {
            WriteProgress("Tester", "{\"unlockedWeapons\": [\"needle_pistol\", \"chainaxe\", \"bolter\", \"combatknife\"], \"activeWeaponId\": \"needle_pistol\"}");
            Start();
            Run("key B");

            // Without a boss key the cycle skips the chainaxe and bolter, whose tiers are shut,
            // and lands on the combat knife.
            Assert.Contains("ОРУЖИЕ В РУКАХ: ⚔ Боевой нож Астартес", Run("key G"));
            // Two more presses, with tier 1 now open, come round to the chainaxe, which is
            // equipped and saved.
            Run("setkey defeated_eikthyr", "key G", "key G");

            Assert.Equal("chainaxe", Progress.activeWeaponId);
            Assert.Equal("shaw40kchainaxe", Me.RightItem.m_dropPrefab.name);
            Assert.Contains("\"activeWeaponId\": \"chainaxe\"", File.ReadAllText(ProgressFile("Tester")));
        }
    }
}

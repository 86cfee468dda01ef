/*
 * Tests how the plugin loads and how it rebalances the item pack's content. Loading binds the
 * config file with its defaults and adds the progression, combat and GUI components to the plugin
 * object. After the plugin is destroyed, the armor flag stays set but body armor reads 0. The
 * rebalance caps weapon damage, armor, food and effect damage, and rewrites recipes from the
 * materials the object database holds. It runs once per database, prints a report, and leaves
 * other asset bundles alone. Two config switches turn clamping off, and hand-edited values are
 * read on the next start and clamped to their range.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using ValheimHost;
using ValheimSpaceMarineMod;
using Xunit;

namespace ValheimSpaceMarineMod.Tests
{
    public class LoadAndRebalanceTests : GameTest
    {
        [Fact]
        public void Plugin_binds_its_config_adds_its_components_patches_and_unpatches_on_destroy()
        {
            Start();

            string cfg = File.ReadAllText(ConfigFile);
            Assert.Contains("BossGating = True", cfg);
            Assert.Contains("ToggleArmor = B", cfg);
            Assert.Contains("CooldownSeconds = 600", cfg);
            var plugin = SpaceMarinePlugin.Instance;
            Assert.NotNull(plugin.GetComponent<WarhammerProgressionManager>());
            Assert.NotNull(plugin.GetComponent<WarhammerCombatController>());
            Assert.NotNull(plugin.GetComponent<ProgressionGUI>());

            Run("key B");
            // While the plugin is active, body armor equals the progression manager's current
            // armor bonus.
            Assert.Equal(SpaceMarinePlugin.Progression.GetCurrentArmorBonus(), Me.GetBodyArmor());

            Object.Destroy(plugin);
            // Unity's Object.Destroy is deferred, so one tick is run to let it take effect.
            Run("wait 0");
            Assert.True(SpaceMarinePlugin.IsArmorActive);
            Assert.Equal(0f, Me.GetBodyArmor());
        }

        /// <summary>
        /// Reads the shared data on the prefab in the object database, where the rebalance writes
        /// its values.
        /// </summary>
        private static ItemDrop.ItemData.SharedData Shared(string prefab)
            => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared;

        private static Recipe RecipeOf(string item) => ObjectDB.instance.m_recipes.First(r => r.m_item.name == item);

        [Fact]
        public void Rebalance_caps_items_armor_food_effects_and_recipes_once_and_logs_the_report()
        {
            string log = Start();

            // The report lines are column-aligned, and these asserts match the exact spacing, so
            // changing the report format breaks them.
            Assert.Contains("shaw40kchainsword      T1  урон 110 → 50", log);
            Assert.Contains("Senzu                  еда 100/100 burn 3000s regen 8 → 45/45 burn 900s regen 2", log);
            // A later tick prints no report, which shows the rebalance ran only once for this
            // database.
            Assert.DoesNotContain("[ShawBalance]", Run("wait 1"));
            var sword = Shared("shaw40kchainsword");
            Assert.Equal(50f, sword.m_damages.GetTotalDamage(), 3);
            // Besides the total of 50, the per-type chop value and the per-level slash value are
            // checked too.
            Assert.Equal(30f, sword.m_damages.m_chop, 3);
            Assert.Equal(0f, sword.m_damagesPerLevel.m_slash);
            Assert.Equal((40f, 500f, 0f), (sword.m_blockPower, sword.m_maxDurability, sword.m_attack.m_attackEitr));
            Assert.Equal((0f, 600f), (Shared("femautochest").m_armor, Shared("femautochest").m_maxDurability));
            Assert.Equal(14f, Shared("shawsangchest").m_armor);
            var senzu = Shared("DatGoodSHT");
            Assert.Equal((45f, 45f, 0f, 900f, 2f), (senzu.m_food, senzu.m_foodStamina, senzu.m_foodEitr, senzu.m_foodBurnTime, senzu.m_foodRegen));
            // The item pack's bundle is the only one loaded here. Its first asset carries an Aoe
            // and its second a Projectile.
            var effects = AssetBundle.GetAllLoadedAssetBundles().Single().LoadAllAssets<GameObject>();
            Assert.Equal(90f, effects[0].GetComponent<Aoe>().m_damage.GetTotalDamage(), 3);
            Assert.Equal(60f, effects[0].GetComponent<Aoe>().m_damage.m_chop);
            Assert.Equal(60f, effects[1].GetComponent<Projectile>().m_damage.m_pickaxe);
            // Chain appears in this recipe only because the database has it. The next test removes
            // Chain and expects the recipe to leave it out.
            Assert.Equal(new[] { "Iron", "Wood", "Chain" }, RecipeOf("umaisword").m_resources.Select(r => r.m_resItem.name));
            Assert.Equal(2, RecipeOf("umaisword").m_minStationLevel);
            Assert.Equal(1, RecipeOf("shaw40kchainsword").m_minStationLevel);
        }

        [Fact]
        public void A_new_object_database_is_rebalanced_with_the_materials_it_has_and_other_bundles_stay_untouched()
        {
            Start();
            // A separate bundle holding a fireball effect is built by hand, to check that effects
            // outside the pack keep their 200 total and 100 chop.
            var vanillaFx = new GameObject("vfx_fireball");
            vanillaFx.AddComponent<Aoe>().m_damage = new HitData.DamageTypes { m_fire = 200f, m_chop = 100f };
            new AssetBundle(new[] { "assets/vfx/vfx_fireball.prefab" }, new Object[] { vanillaFx });

            // Creating the world again gives a new object database. Chain is removed before the
            // next tick, so the rebalance sees the shorter material list.
            World.Create();
            ObjectDB.instance.m_items.Remove(ObjectDB.instance.GetItemPrefab("Chain"));
            string log = Run("wait 0");

            Assert.Contains("shaw40kchainsword      T1  урон 110 → 50", log);
            Assert.Equal(new[] { "Iron", "Wood" }, RecipeOf("umaisword").m_resources.Select(r => r.m_resItem.name));
            Assert.Equal((200f, 100f), (vanillaFx.GetComponent<Aoe>().m_damage.GetTotalDamage(), vanillaFx.GetComponent<Aoe>().m_damage.m_chop));
        }

        [Fact]
        public void With_both_switches_off_items_effects_and_recipes_keep_their_numbers()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            // This config sets only the two switches to false. The other keys take their defaults.
            File.WriteAllText(ConfigFile, "[5. Shawesomes items]\nClampItemStats = false\nClampRecipes = false\n");
            string log = Start();

            Assert.DoesNotContain("[ShawBalance]", log);
            // These are the pack's unmodified values; the clamped run's report shows 110 before
            // the arrow.
            Assert.Equal((110f, 60f), (Shared("shaw40kchainsword").m_damages.GetTotalDamage(), Shared("shaw40kchainsword").m_blockPower));
            Assert.Equal((40f, 100f), (Shared("femautochest").m_armor, Shared("DatGoodSHT").m_food));
            Assert.Equal(200f, AssetBundle.GetAllLoadedAssetBundles().Single().LoadAllAssets<GameObject>()[0].GetComponent<Aoe>().m_damage.GetTotalDamage());
            Assert.Equal("FlametalNew", RecipeOf("shaw40kchainsword").m_resources.Single().m_resItem.name);
        }

        [Fact]
        public void A_value_edited_in_the_config_file_is_used_on_the_next_start_and_kept_inside_its_range()
        {
            Start();
            // The game is quit so that the next Start reads the edited file.
            Run("quit");
            File.WriteAllText(ConfigFile, File.ReadAllText(ConfigFile).Replace("ToggleArmor = B", "ToggleArmor = K")
                .Replace("DamageScale = 1", "DamageScale = 2").Replace("BossGating = True", "BossGating = False")
                .Replace("StartingRequisition = 40", "StartingRequisition = 9999"));
            Start("Newcomer");

            // 9999 is outside the allowed range, so it is clamped to 5000 and written back to the
            // file.
            Assert.Contains("StartingRequisition = 5000", File.ReadAllText(ConfigFile));
            Assert.Equal(5000, Progress.requisitionPoints);
            // The old key B no longer toggles the armor; only the new key K does.
            Run("key B");
            Assert.False(SpaceMarinePlugin.IsArmorActive);
            Run("key K");
            Assert.True(SpaceMarinePlugin.IsArmorActive);
            // With DamageScale 2 the knife's total is 32, twice the 16 the armor test sees at the
            // default scale.
            Assert.Equal(32f, Me.RightItem.m_shared.m_damages.GetTotalDamage(), 3);
            // Opens the shop with V and clicks two entries. 5000 - 3700 = 1300 points are spent,
            // and relicblade becomes the active weapon.
            Run("key V", "click 3", "click 22");
            Assert.Equal((3700, "relicblade"), (Progress.requisitionPoints, Progress.activeWeaponId));
        }
    }
}

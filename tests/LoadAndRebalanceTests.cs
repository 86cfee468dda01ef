using System.IO;
using System.Linq;
using UnityEngine;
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
            Assert.Equal(SpaceMarinePlugin.Progression.GetCurrentArmorBonus(), Me.GetBodyArmor());

            Object.Destroy(plugin);
            Run("wait 0");
            Assert.True(SpaceMarinePlugin.IsArmorActive);
            Assert.Equal(0f, Me.GetBodyArmor());
        }

        private static HitData.DamageTypes Damages(string prefab)
            => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared.m_damages;

        [Fact]
        public void Rebalance_caps_items_effects_and_recipes_once_and_each_part_switches_off()
        {
            Start();
            string log = Run("wait 1");

            Assert.DoesNotContain("[ShawBalance]", log);
            var sword = ObjectDB.instance.GetItemPrefab("shaw40kchainsword").GetComponent<ItemDrop>().m_itemData.m_shared;
            Assert.Equal(50f, sword.m_damages.GetTotalDamage(), 3);
            Assert.Equal(30f, sword.m_damages.m_chop, 3);
            Assert.Equal((40f, 500f, 0f), (sword.m_blockPower, sword.m_maxDurability, sword.m_attack.m_attackEitr));
            Assert.Equal(0f, ObjectDB.instance.GetItemPrefab("femautochest").GetComponent<ItemDrop>().m_itemData.m_shared.m_armor);
            Assert.Equal(14f, ObjectDB.instance.GetItemPrefab("shawsangchest").GetComponent<ItemDrop>().m_itemData.m_shared.m_armor);
            var senzu = ObjectDB.instance.GetItemPrefab("DatGoodSHT").GetComponent<ItemDrop>().m_itemData.m_shared;
            Assert.Equal((45f, 45f, 0f, 900f, 2f), (senzu.m_food, senzu.m_foodStamina, senzu.m_foodEitr, senzu.m_foodBurnTime, senzu.m_foodRegen));
            var effects = AssetBundle.GetAllLoadedAssetBundles().Single().LoadAllAssets<GameObject>();
            Assert.Equal(90f, effects[0].GetComponent<Aoe>().m_damage.GetTotalDamage(), 3);
            Assert.Equal(60f, effects[0].GetComponent<Aoe>().m_damage.m_chop);
            Assert.Equal(60f, effects[1].GetComponent<Projectile>().m_damage.m_pickaxe);
            var recipe = ObjectDB.instance.m_recipes.First(r => r.m_item.name == "umaisword");
            Assert.Equal(new[] { "Iron", "Wood", "Chain" }, recipe.m_resources.Select(r => r.m_resItem.name));
            Assert.Equal(2, recipe.m_minStationLevel);

            File.WriteAllText(ConfigFile, File.ReadAllText(ConfigFile)
                .Replace("ClampItemStats = True", "ClampItemStats = False").Replace("ClampRecipes = True", "ClampRecipes = False"));
            Run("quit");
            Start();

            Assert.Equal(110f, Damages("shaw40kchainsword").GetTotalDamage());
            Assert.Equal("FlametalNew", ObjectDB.instance.m_recipes.First(r => r.m_item.name == "shaw40kchainsword").m_resources.Single().m_resItem.name);
        }
    }
}

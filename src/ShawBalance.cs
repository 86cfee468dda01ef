/*
 * Overwrites the stats of a fixed set of item prefabs, armor pieces, one food item and effect
 * prefabs so they stay inside a fixed power budget, and can replace their recipe costs with tiered
 * vanilla materials. Apply is the only entry point. It walks the Items table and ArmorPieces
 * through GetDrop, rescales damage with ScaleTo, clamps projectile and area prefabs through
 * ClampHit, then rewrites recipes from TierMaterials. Every step appends to one report and adds to
 * one counter, and the report is logged only when that counter is above zero.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Logging;
using UnityEngine;

namespace ValheimSpaceMarineMod
{
    /// <summary>
    /// Enforces a power budget on the items of the Shawesomes weapon mod instead of
    /// keeping its own numbers: total damage per item, block, durability and food values
    /// are capped. Recipes are rebalanced to vanilla material ranking with tier station
    /// levels. Also caps the damage of its projectile/AoE effect prefabs.
    /// </summary>
    public static class ShawBalance
    {
        /// <summary>
        /// Budget for one item. Tier picks the TierMaterials row and the station level in
        /// ClampRecipes. TotalDamage and Durability apply only when positive, and a non-positive
        /// Block forces block to zero instead of skipping it.
        /// </summary>
        private class Entry
        {
            public int Tier; public float TotalDamage, Block, Durability;
            public Entry(int tier, float dmg, float block, float dur) { Tier = tier; TotalDamage = dmg; Block = block; Durability = dur; }
        }

        // total = slash+pierce+blunt (+elem/magic).
        private static readonly Dictionary<string, Entry> Items
            = new Dictionary<string, Entry>()
        {
            { "shaw40kchainsword",  new Entry(1,  50f,  40f, 500f) },
            { "shaw40kchainsword1", new Entry(1,  50f,  40f, 500f) },
            { "shaw40kchainaxe",    new Entry(1,  52f,  30f, 500f) },
            { "shaw40kchainaxe1",   new Entry(1,  52f,  30f, 500f) },
            { "shaw40kgspear",      new Entry(2,  66f,  40f, 600f) },
            { "shaw40kgspear1",     new Entry(2,  66f,  40f, 600f) },
            { "umaisword",          new Entry(2,  60f,  40f, 500f) },
            { "umaisword2",         new Entry(1,  45f,  30f, 400f) },
            { "umaibow",            new Entry(2,  60f,   0f, 500f) },
            { "umaigun1",           new Entry(1,  34f,   0f, 500f) },
            { "shaw40kflamer",      new Entry(2,  14f,   0f, 500f) },
            { "shaw40kflamer1",     new Entry(2,  14f,   0f, 500f) },
            { "titan_gun",          new Entry(4, 120f,   0f, 500f) },
            { "titan_misiles",      new Entry(4, 130f,   0f, 500f) },
        };

        /// <summary>Armor pieces: armor 0 (14 for the chest "shawsangchest"), durability <= 600.</summary>
        private static readonly string[] ArmorPieces =
        {
            "femautohelm", "femautochest", "femautolegs", "femautoback", "shawsangchest"
        };

        /// <summary>
        /// Vanilla material ranking per tier, indexed by the entry's tier (clamped).
        /// </summary>
        private static readonly string[][] TierMaterials =
        {
            new[] { "Wood:8", "Flint:4", "LeatherScraps:4" },
            new[] { "Bronze:6", "Wood:4", "Resin:4" },
            new[] { "Iron:8", "Wood:6", "Chain:1" },
            new[] { "Silver:8", "WolfPelt:2", "FineWood:6" },
            new[] { "BlackMetal:10", "LinenThread:6", "FineWood:6" },
            new[] { "Carapace:6", "YggdrasilWood:6", "Eitr:4" },
            new[] { "FlametalNew:10", "MoltenCore:4", "Blackwood:6" },
            new[] { "FlametalNew:10", "MoltenCore:4", "Blackwood:6" },
        };

        /// <summary>
        /// Maximum combat damage of one hit of a projectile/AoE effect prefab.
        /// </summary>
        private const float MaxEffectHit = 90f;

        /// <summary>Call on ObjectDB reload.</summary>
        public static void Apply(ManualLogSource log)
        {
            var report = new StringBuilder("[ShawBalance] Отчёт:\n");
            // Counts changed items, armor pieces, the food item, clamped effect components and
            // rewritten recipes.
            int n = 0;

            if (BalanceConfig.ClampShawItems.Value)
            {
                foreach (var kv in Items)
                {
                    // Entries whose prefab is not registered are skipped without a report line.
                    var drop = GetDrop(kv.Key);
                    if (drop == null) continue;
                    var s = drop.m_itemData.m_shared;

                    float spent = CombatTotal(s.m_damages);
                    if (kv.Value.TotalDamage > 0f)
                    {
                        // Damage is scaled to the budget, not just capped, so a weaker item is
                        // raised too; a total of 40 against a budget of 50 is multiplied by 1.25.
                        ScaleTo(ref s.m_damages, kv.Value.TotalDamage);
                        // Clearing per-level damage keeps upgrades from pushing the item past its
                        // budget.
                        s.m_damagesPerLevel = default(HitData.DamageTypes);
                    }

                    // Block above the budget is lowered and block below it is kept; a zero budget
                    // removes block entirely.
                    if (kv.Value.Block > 0f && s.m_blockPower > kv.Value.Block) s.m_blockPower = kv.Value.Block;
                    else if (kv.Value.Block <= 0f) s.m_blockPower = 0f;
                    s.m_blockPowerPerLevel = 0f;

                    s.m_armor = 0f;
                    s.m_armorPerLevel = 0f;

                    if (kv.Value.Durability > 0f)
                    {
                        // Min only lowers durability, so an item already below its budget keeps
                        // its own value.
                        s.m_maxDurability = Mathf.Min(s.m_maxDurability, kv.Value.Durability);
                        s.m_durabilityPerLevel = 0f;
                    }

                    // Primary attack does not drink Eitr
                    if (s.m_attack != null) s.m_attack.m_attackEitr = 0f;

                    n++;
                    report.AppendFormat("  {0,-22} T{1}  урон {2:0} → {3:0}\n",
                        kv.Key, kv.Value.Tier, spent, CombatTotal(s.m_damages));
                }

                // Armor pieces bypass the Items table: one named chest keeps 14 armor, the rest
                // get 0, and durability is capped at 600 with no per-level gain.
                foreach (var name in ArmorPieces)
                {
                    var drop = GetDrop(name);
                    if (drop == null) continue;
                    var s = drop.m_itemData.m_shared;
                    float before = s.m_armor;
                    s.m_armor = name == "shawsangchest" ? 14f : 0f;
                    s.m_armorPerLevel = 0f;
                    s.m_maxDurability = Mathf.Min(s.m_maxDurability, 600f);
                    s.m_durabilityPerLevel = 0f;
                    n++;
                    report.AppendFormat("  {0,-22} броня {1:0} → {2:0}\n", name, before, s.m_armor);
                }

                // Senzu: food 45/45, no eitr, 900 s burn time, regen 2.
                var senzu = GetDrop("DatGoodSHT");
                // Old food values are written before being overwritten, so the report line reads
                // old → new.
                if (senzu != null)
                {
                    var s = senzu.m_itemData.m_shared;
                    report.AppendFormat("  Senzu                  еда {0:0}/{1:0} burn {2:0}s regen {3:0}",
                        s.m_food, s.m_foodStamina, s.m_foodBurnTime, s.m_foodRegen);
                    s.m_food = 45f;
                    s.m_foodStamina = 45f;
                    s.m_foodEitr = 0f;
                    s.m_foodBurnTime = 900f;
                    s.m_foodRegen = 2f;
                    report.AppendLine(" → 45/45 burn 900s regen 2");
                    n++;
                }

                n += ClampEffectPrefabs(report);
            }

            // Recipe rewriting has its own switch and also runs when item clamping is off.
            if (BalanceConfig.ClampShawRecipes.Value)
            {
                n += ClampRecipes(report);
            }
            if (n > 0) log.LogInfo(report.ToString().TrimEnd());
        }

        /// <summary>
        /// Returns null when the database is not ready and also when the prefab or its ItemDrop is
        /// missing, so callers need one null check.
        /// </summary>
        private static ItemDrop GetDrop(string prefabName)
        {
            var go = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
            return go != null ? go.GetComponent<ItemDrop>() : null;
        }

        /// <summary>
        /// Sums combat types only; chop and pickaxe are left out here and capped separately.
        /// </summary>
        private static float CombatTotal(HitData.DamageTypes d)
        {
            return d.m_damage + d.m_blunt + d.m_slash + d.m_pierce + d.m_fire + d.m_frost
                + d.m_lightning + d.m_poison + d.m_spirit;
        }

        /// <summary>
        /// Example: slash 30, pierce 10 and fire 20 total 60, so for a target of 50, k is 50/60 and
        /// they become 25, 8.33 and 16.67. With a total of 0, scaling is skipped and the damage
        /// stays zero.
        /// </summary>
        private static void ScaleTo(ref HitData.DamageTypes d, float target)
        {
            float cur = CombatTotal(d);
            if (cur > 0f)
            {
                float k = target / cur;
                d.m_damage *= k; d.m_blunt *= k; d.m_slash *= k; d.m_pierce *= k;
                d.m_fire *= k; d.m_frost *= k; d.m_lightning *= k; d.m_poison *= k; d.m_spirit *= k;
            }
            // Tool damage is capped relative to the target, not scaled: with target 50, chop is at
            // most 30 and pickaxe at most 15.
            d.m_chop = Mathf.Min(d.m_chop, target * 0.6f);
            d.m_pickaxe = Mathf.Min(d.m_pickaxe, target * 0.3f);
        }

        /// <summary>
        /// Clamps the per-hit damage of every Aoe and Projectile component in the loaded
        /// effect prefabs. Only bundles containing an asset named "shaw40k" are touched.
        /// </summary>
        private static int ClampEffectPrefabs(StringBuilder report)
        {
            // Counts changed components, not prefabs, so one prefab with several Aoe or Projectile
            // children can add more than one.
            int n = 0;
            foreach (var b in AssetBundle.GetAllLoadedAssetBundles())
            {
                bool ours = false;
                try
                {
                    foreach (var an in b.GetAllAssetNames())
                    {
                        if (an.IndexOf("shaw40k", StringComparison.OrdinalIgnoreCase) >= 0) { ours = true; break; }
                    }
                }
                catch { continue; }
                // A bundle is skipped if reading its asset names throws, or if no name contains
                // the substring in any letter case.
                if (!ours) continue;

                foreach (var go in b.LoadAllAssets<GameObject>())
                {
                    // Passing true includes inactive children, so disabled parts of an effect are
                    // clamped as well.
                    foreach (var aoe in go.GetComponentsInChildren<Aoe>(true)) { if (ClampHit(ref aoe.m_damage)) n++; }
                    foreach (var proj in go.GetComponentsInChildren<Projectile>(true)) { if (ClampHit(ref proj.m_damage)) n++; }
                }
            }
            // This line is appended even when nothing was clamped, but it is only logged if some
            // step counted a change.
            report.AppendFormat("  Снаряды/зоны эффектов Shawesomes: ограничено {0} (потолок {1:0} за попадание, рубка/добыча ≤ 60)\n",
                n, MaxEffectHit);
            return n;
        }

        private static bool ClampHit(ref HitData.DamageTypes d)
        {
            bool changed = false;
            // Example: fire 80 plus blunt 40 totals 120, so k is 0.75 and the hit becomes fire 60
            // and blunt 30. Totals of 90 or less are left as they are.
            float total = CombatTotal(d);
            if (total > MaxEffectHit)
            {
                float k = MaxEffectHit / total;
                d.m_damage *= k; d.m_blunt *= k; d.m_slash *= k; d.m_pierce *= k;
                d.m_fire *= k; d.m_frost *= k; d.m_lightning *= k; d.m_poison *= k; d.m_spirit *= k;
                changed = true;
            }
            if (d.m_chop > 60f) { d.m_chop = 60f; changed = true; }
            if (d.m_pickaxe > 60f) { d.m_pickaxe = 60f; changed = true; }
            return changed;
        }

        /// <summary>
        /// Replaces the resources of the listed items' recipes with the vanilla materials of
        /// their tier (no per-level cost) and sets the minimum station level to the tier (at least 1).
        /// </summary>
        private static int ClampRecipes(StringBuilder report)
        {
            int n = 0;
            if (ObjectDB.instance == null || ObjectDB.instance.m_recipes == null) return 0;

            foreach (var recipe in ObjectDB.instance.m_recipes)
            {
                if (recipe == null || recipe.m_item == null) continue;
                // Matching uses the crafted prefab's GameObject name with the dictionary's default
                // case-sensitive comparison, so only exact Items keys match.
                string item = recipe.m_item.gameObject.name;
                Entry entry;
                if (!Items.TryGetValue(item, out entry)) continue;

                var list = new List<Piece.Requirement>();
                // The clamp keeps the index inside the eight rows. Every tier in Items is between
                // 1 and 4, so the clamp changes none of them.
                foreach (var res in TierMaterials[Mathf.Clamp(entry.Tier, 0, TierMaterials.Length - 1)])
                {
                    // Each entry is a "Prefab:amount" pair, so "Iron:8" yields the Iron prefab and
                    // 8. A missing prefab drops only that pair.
                    var parts = res.Split(':');
                    var prefab = ObjectDB.instance.GetItemPrefab(parts[0]);
                    if (prefab == null) continue;
                    list.Add(new Piece.Requirement { m_resItem = prefab.GetComponent<ItemDrop>(), m_amount = int.Parse(parts[1]), m_amountPerLevel = 0 });
                }
                // If none of the tier's materials exist, the recipe keeps its original resources
                // and station level.
                if (list.Count == 0) continue;

                recipe.m_resources = list.ToArray();
                // Tier 1, 2 and 4 items need station levels 1, 2 and 4; a tier 0 entry would still
                // need level 1.
                recipe.m_minStationLevel = Mathf.Max(1, entry.Tier);
                n++;
                report.AppendFormat("  рецепт {0}: ванильные материалы T{1}\n", item, entry.Tier);
            }

            return n;
        }
    }
}

// Stand-in for Valheim's world (the game, not rebuilt here): the object database with the vanilla
// materials and the Shawesomes items and recipes, the creatures, a build piece, the loaded shaw40k
// asset bundle, camera, HUD, crafting, flat ground, and local players whose inventories are kept
// per character as the game's profiles keep them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

namespace ValheimHost
{
    public static class World
    {
        public const float FrameSeconds = 0.05f;
        private static readonly Dictionary<string, List<ItemDrop.ItemData>> profiles = new Dictionary<string, List<ItemDrop.ItemData>>();

        /// <summary>A fresh game under <paramref name="gameRoot"/>: nothing loaded, time zero.</summary>
        public static void Boot(string gameRoot)
        {
            EngineLoop.Reset();
            profiles.Clear();
            Paths.ConfigPath = Path.Combine(gameRoot, "BepInEx", "config");
            Paths.PluginPath = Path.Combine(gameRoot, "BepInEx", "plugins");
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(Paths.PluginPath);
        }

        public static void Create()
        {
            var main = new GameObject("_GameMain");
            main.AddComponent<ZoneSystem>();
            main.AddComponent<MessageHud>();
            main.AddComponent<InventoryGui>();
            var scene = main.AddComponent<ZNetScene>();
            var db = main.AddComponent<ObjectDB>();
            new GameObject("Main Camera").AddComponent<GameCamera>();

            foreach (string material in new[] { "Wood", "Flint", "LeatherScraps", "Bronze", "Resin", "Iron", "Chain", "Silver", "WolfPelt", "FineWood",
                                                "BlackMetal", "LinenThread", "Carapace", "YggdrasilWood", "Eitr", "FlametalNew", "MoltenCore", "Blackwood" })
                db.m_items.Add(Item(material, ItemType.Material));
            db.m_items.Add(Weapon("Club", ItemType.OneHandedWeapon, new HitData.DamageTypes { m_blunt = 12f, m_chop = 6f }, 6f, true));

            float[] armor = { 30f, 40f, 30f, 20f, 50f };
            ItemType[] slots = { ItemType.Helmet, ItemType.Chest, ItemType.Legs, ItemType.Shoulder, ItemType.Chest };
            string[] pieces = { "femautohelm", "femautochest", "femautolegs", "femautoback", "shawsangchest" };
            for (int i = 0; i < pieces.Length; i++)
                db.m_items.Add(Item(pieces[i], slots[i], s => { s.m_armor = armor[i]; s.m_armorPerLevel = 4f; s.m_maxDurability = 1500f; }));

            db.m_items.Add(Weapon("shaw40kchainsword", ItemType.OneHandedWeapon, new HitData.DamageTypes { m_slash = 90f, m_pierce = 20f, m_chop = 100f }, 10f, true));
            db.m_items.Add(Weapon("shaw40kchainaxe", ItemType.OneHandedWeapon, new HitData.DamageTypes { m_slash = 85f, m_blunt = 30f, m_chop = 150f }, 12f, true));
            db.m_items.Add(Weapon("shaw40kgspear", ItemType.TwoHandedWeapon, new HitData.DamageTypes { m_pierce = 140f, m_lightning = 20f }, 14f, true));
            db.m_items.Add(Weapon("umaisword", ItemType.OneHandedWeapon, new HitData.DamageTypes { m_slash = 130f, m_spirit = 30f }, 12f, true));
            db.m_items.Add(Weapon("umaigun1", ItemType.TwoHandedWeapon, new HitData.DamageTypes { m_pierce = 100f }, 8f, false));
            db.m_items.Add(Weapon("shaw40kflamer", ItemType.TwoHandedWeapon, new HitData.DamageTypes { m_fire = 60f }, 8f, false));
            db.m_items.Add(Item("DatGoodSHT", ItemType.Consumable, s => { s.m_food = 100f; s.m_foodStamina = 100f; s.m_foodEitr = 60f; s.m_foodBurnTime = 3000f; s.m_foodRegen = 8f; }));

            db.m_recipes.Add(Recipe(db, "shaw40kchainsword", "FlametalNew", 5));
            db.m_recipes.Add(Recipe(db, "umaisword", "BlackMetal", 20));
            db.m_recipes.Add(Recipe(db, "shaw40kflamer", "Iron", 30));
            db.m_recipes.Add(Recipe(db, "Club", "Wood", 3));

            scene.m_prefabs.Add(Creature("Greydwarf", 40f, Character.Faction.ForestMonsters, 4f));
            scene.m_prefabs.Add(Creature("Greydwarf_Elite", 300f, Character.Faction.ForestMonsters, 8f));
            scene.m_prefabs.Add(Creature("Troll", 600f, Character.Faction.ForestMonsters, 15f));
            GameObject boss = Creature("Eikthyr", 500f, Character.Faction.Boss, 10f);
            var eikthyr = boss.GetComponent<Character>();
            eikthyr.m_boss = true;
            eikthyr.m_defeatSetGlobalKey = "defeated_eikthyr";
            scene.m_prefabs.Add(boss);
            scene.m_prefabs.Add(Creature("Shaw_Ultra_Marine", 1000f, Character.Faction.ForestMonsters, 40f));
            GameObject boar = Prefab("Boar");
            var animal = boar.AddComponent<Character>();
            animal.m_name = "Boar";
            animal.m_health = 30f;
            animal.m_faction = Character.Faction.AnimalsVeg;
            animal.m_tamed = true;
            boar.AddComponent<Collider>().center = Vector3.up;
            boar.AddComponent<ZNetView>();
            scene.m_prefabs.Add(boar);
            GameObject wall = Prefab("wood_wall");
            wall.AddComponent<Piece>();
            wall.AddComponent<Collider>().center = Vector3.up;
            scene.m_prefabs.Add(wall);

            GameObject explosion = Prefab("shaw40k_explosion");
            explosion.AddComponent<Aoe>().m_damage = new HitData.DamageTypes { m_fire = 150f, m_blunt = 50f, m_chop = 100f };
            GameObject bolt = Prefab("shaw40k_bolt");
            bolt.AddComponent<Projectile>().m_damage = new HitData.DamageTypes { m_pierce = 120f, m_pickaxe = 80f };
            new AssetBundle(new[] { "assets/shaw40k/shaw40k_explosion.prefab", "assets/shaw40k/shaw40k_bolt.prefab" },
                            new Object[] { explosion, bolt });
        }

        private static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        private static GameObject Item(string name, ItemType type, System.Action<ItemDrop.ItemData.SharedData> setup = null)
        {
            GameObject go = Prefab(name);
            var shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = "$item_" + name.ToLowerInvariant();
            shared.m_itemType = type;
            setup?.Invoke(shared);
            return go;
        }

        private static GameObject Weapon(string name, ItemType type, HitData.DamageTypes damages, float stamina, bool secondary)
            => Item(name, type, s =>
            {
                s.m_damages = damages;
                s.m_damagesPerLevel = new HitData.DamageTypes { m_slash = 6f };
                s.m_blockPower = 60f;
                s.m_blockPowerPerLevel = 5f;
                s.m_maxDurability = 2000f;
                s.m_durabilityPerLevel = 100f;
                s.m_attack = new Attack { m_attackStamina = stamina, m_attackEitr = 5f };
                s.m_secondaryAttack = secondary ? new Attack { m_attackStamina = stamina * 2f } : null;
            });

        private static Recipe Recipe(ObjectDB db, string item, string material, int amount) => new Recipe
        {
            m_item = db.GetItemPrefab(item).GetComponent<ItemDrop>(),
            m_resources = new[] { new Piece.Requirement { m_resItem = db.GetItemPrefab(material).GetComponent<ItemDrop>(), m_amount = amount } },
        };

        private static GameObject Creature(string name, float health, Character.Faction faction, float damage)
        {
            GameObject go = Prefab(name);
            var creature = go.AddComponent<Humanoid>();
            creature.m_name = name;
            creature.m_health = health;
            creature.m_faction = faction;
            creature.m_defaultItems = new[] { Item(name + "_attack", ItemType.OneHandedWeapon, s => s.m_damages.m_blunt = damage) };
            go.AddComponent<Collider>().center = Vector3.up;
            go.GetComponent<Collider>().radius = 1f;
            go.AddComponent<ZNetView>();
            return go;
        }

        /// <summary>Makes <paramref name="name"/> the local player; an earlier character's inventory is kept for its next login.</summary>
        public static Player Login(string name)
        {
            Player old = Player.m_localPlayer;
            if (old != null)
            {
                profiles[old.GetPlayerName()] = old.GetInventory().GetAllItems().ToList();
                Object.Destroy(old.gameObject);
            }
            var go = new GameObject("Player");
            go.AddComponent<Collider>().center = Vector3.up;
            var player = go.AddComponent<Player>();
            player.m_playerName = player.m_name = name;
            if (profiles.TryGetValue(name, out var items))
            {
                player.GetInventory().GetAllItems().AddRange(items);
                foreach (var item in items.Where(i => i.m_equipped)) player.EquipItem(item, false);
            }
            else
            {
                player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Club"), 1);
                player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Wood"), 20);
            }
            Player.m_localPlayer = player;
            return player;
        }

        /// <summary>Runs the frame loop for <paramref name="seconds"/> of game time (at least one frame).</summary>
        public static void Run(float seconds)
        {
            // Game time advances in fixed 0.05 s frames, unlike Unity's varying frame time. For
            // example, 0.12 s gives RoundToInt(2.4) = 2 frames, which is 0.1 s.
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameSeconds));
            for (int i = 0; i < frames; i++) EngineLoop.Step(FrameSeconds);
        }
    }
}

/*
 * Sets up the mod as a BepInEx plugin and runs it from Unity's Update loop. Awake binds
 * configuration, attaches the progression, combat and armory UI components, and applies Harmony
 * patches. Those components live in static fields that the static helpers here use, so the helpers
 * rely on Awake having run. Each frame, Update first reruns the item rebalance when a new ObjectDB
 * appears, then handles a change of local player and reads hotkeys. While armor mode is on, it
 * also reapplies carry weight, the eitr top-up and healing. Switching armor on grants, marks and
 * equips items and refreshes stats; switching it off removes only marked items.
 */
using System.Collections;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace ValheimSpaceMarineMod
{
    [BepInPlugin("com.antigravity.valheimspacemarine", "Valheim Space Marine Mod", "3.0.0")]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("IDshawesome4u4", BepInDependency.DependencyFlags.SoftDependency)]
    public class SpaceMarinePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Custom-data key written onto items this code adds to the inventory. RemoveGrantedItems
        /// removes exactly the items that carry it.
        /// </summary>
        public const string GrantedMarker = "wh40k_granted";

        public static SpaceMarinePlugin Instance;
        public static bool IsArmorActive = false;
        public static WarhammerProgressionManager Progression;
        public static WarhammerCombatController Combat;
        public static ProgressionGUI ArmoryUI;

        /// <summary>
        /// Astartes Power Armor pieces. Granted (marked) and equipped when the armor is
        /// switched on; their armor values are zeroed on the prefab.
        /// </summary>
        public static readonly string[] MarineArmorPrefabs = { "femautohelm", "femautochest", "femautolegs", "femautoback" };
        /// <summary>
        /// Weapon prefabs of the armory set.
        /// </summary>
        private static readonly string[] GrantedWeaponPrefabs =
        {
            "shaw40kchainsword", "shaw40kchainaxe", "shaw40kgspear",
            "umaisword", "umaigun1", "shaw40kflamer"
        };

        private Harmony harmony;
        private Player lastPlayer;
        /// <summary>
        /// Carry weight before armor bonuses, where -1 means none has been captured.
        /// RefreshPlayerStats fills it lazily and restores it when armor is switched off.
        /// </summary>
        private float baseCarry = -1f;
        private float nextAllyTime;
        // Rebalance is rerun once per ObjectDB instance
        private int shawAppliedForDb = -1;
        private static MethodInfo updateFoodMethod;

        private void Awake()
        {
            Instance = this;
            BalanceConfig.Bind(Config);
            Progression = gameObject.AddComponent<WarhammerProgressionManager>();
            Combat = gameObject.AddComponent<WarhammerCombatController>();
            ArmoryUI = gameObject.AddComponent<ProgressionGUI>();
            try
            {
                harmony = new Harmony("com.antigravity.valheimspacemarine");
                // PatchAll applies the Harmony patch classes in this assembly. A failure is logged
                // and the plugin keeps running.
                harmony.PatchAll();
            }
            catch (System.Exception ex) { Logger.LogError("Harmony patch error: " + ex); }
            Logger.LogInfo("=== Valheim Space Marine & Warhammer 40k Armory v3.0.0 (Valheim balance) initialized ===");
        }

        private void OnDestroy() { harmony?.UnpatchAll(harmony.Id); }

        private void Update()
        {
            // --- Rebalance: runs once per ObjectDB (re)load, after its items are registered ---
            if (ObjectDB.instance != null && ObjectDB.instance.m_items != null && ObjectDB.instance.m_items.Count > 0 && shawAppliedForDb != ObjectDB.instance.GetInstanceID())
            {
                // Comparing instance ids reruns the rebalance whenever a new ObjectDB appears, and
                // the item-count check waits until its items exist. The id is stored before Apply,
                // so an exception is not retried every frame.
                shawAppliedForDb = ObjectDB.instance.GetInstanceID();
                try { ShawBalance.Apply(Logger); }
                catch (System.Exception ex) { Logger.LogWarning("ShawBalance: " + ex); }
            }

            Player player = Player.m_localPlayer;
            // Comparing with the last seen player catches login, logout and character switches,
            // including a change to null.
            if (player != lastPlayer)
            {
                OnLocalPlayerChanged(player);
            }

            // Hotkeys and per-frame bonuses are skipped with no player, or while the console or
            // chat window is open, so typing does not trigger actions.
            if (player == null || Console.IsVisible() || (Chat.instance != null && Chat.instance.IsChatDialogWindowVisible()))
                return;

            if (Input.GetKeyDown(BalanceConfig.KeyArmor.Value))
            {
                ToggleSpaceMarineMode(player);
            }

            if (Input.GetKeyDown(BalanceConfig.KeyArmory.Value) || Input.GetKeyDown(KeyCode.F11))
            {
                ArmoryUI.ToggleWindow();
            }

            if (Input.GetKeyDown(BalanceConfig.KeyCycleWeapon.Value))
            {
                Combat.CycleNextOwnedWeapon();
            }

            if (Input.GetKeyDown(BalanceConfig.KeyDropPod.Value))
            {
                SummonSpaceMarineDropPod(player);
            }

            if (IsArmorActive)
            {
                // Carry weight is rewritten every frame, falling back to 300 when no base was
                // captured, so other changes to it do not last while armor is on.
                player.m_maxCarryWeight = (baseCarry > 0 ? baseCarry : 300f) + Progression.GetCurrentCarryBonus();
                if (BalanceConfig.InfiniteEitr.Value && player.GetEitr() < 50f)
                    player.AddEitr(50f);

                // Healing is a per-second rate scaled by frame time: a rate of 2 at 60 frames per
                // second heals about 0.033 per frame.
                float healRate = Progression.GetCurrentRegenRate();
                if (healRate > 0.0f && player.GetHealth() < player.GetMaxHealth())
                    player.Heal(Time.deltaTime * healRate, false);
            }
        }

        private void OnLocalPlayerChanged(Player player)
        {
            lastPlayer = player;
            // Armor mode and the captured carry weight belong to the previous character, so both
            // are reset before the new one loads.
            IsArmorActive = false;
            baseCarry = -1f;
            if (player == null) return;

            Progression.LoadFor(player.GetPlayerName());

            // Remove granted items left over from an earlier session.
            RemoveGrantedItems(player);
        }

        /// <summary>
        /// Calls the private Player.UpdateFood so that max health/stamina/eitr are rebuilt
        /// from the food list.
        /// </summary>
        public static void TriggerUpdateFood(Player player)
        {
            if (player == null) return;
            try
            {
                if (updateFoodMethod == null)
                    updateFoodMethod = typeof(Player).GetMethod("UpdateFood",
                        BindingFlags.Instance | BindingFlags.NonPublic);
                // Passes 0 and true as the method's two arguments. If the method is missing or
                // throws, stats are simply not rebuilt.
                updateFoodMethod?.Invoke(player, new object[] { 0f, true });
            }
            catch { }
        }

        public static void RefreshPlayerStats(Player player, bool healBoost = false)
        {
            if (player == null) return;
            try
            {
                if (IsArmorActive && Progression != null)
                {
                    // The base is captured only when none is stored, so repeated calls while armor
                    // is on do not stack bonuses on earlier bonuses.
                    if (Instance.baseCarry < 0) Instance.baseCarry = player.m_maxCarryWeight;
                    player.m_maxCarryWeight = Instance.baseCarry + Progression.GetCurrentCarryBonus();

                    TriggerUpdateFood(player);

                    // With healBoost, health and stamina are raised by the bonus amounts at once.
                    if (healBoost)
                    {
                        player.Heal(Progression.GetCurrentHealthBonus(), false);
                        player.AddStamina(Progression.GetCurrentStaminaBonus());
                    }
                }
                else
                {
                    // Restores the captured base and clears it, so the next activation captures a
                    // fresh value.
                    if (Instance.baseCarry > 0)
                    {
                        player.m_maxCarryWeight = Instance.baseCarry;
                        Instance.baseCarry = -1f;
                    }
                    TriggerUpdateFood(player);
                }
            }
            catch (System.Exception ex)
            {
                if (Instance != null) Instance.Logger.LogWarning("RefreshPlayerStats error: " + ex.Message);
            }
        }

        public static void ToggleSpaceMarineMode(Player player)
        {
            IsArmorActive = !IsArmorActive;
            if (IsArmorActive)
            {
                // Captured before equipping, so RefreshPlayerStats keeps this value instead of
                // reading it again.
                Instance.baseCarry = player.m_maxCarryWeight;
                Equip40kGear(player);
                RefreshPlayerStats(player, healBoost: true);
                Combat.ApplyEquippedWeaponModel(player);

                string rank = Progression.GetRankTitle(Progression.data.armorRank);
                string msg = "<color=#FFD700>★ СИЛОВАЯ БРОНЯ АСТАРТЕС ЭКИПИРОВАНА! ★</color>\n";
                msg += "<color=#00FFFF>Ранг: " + rank 
                     + " | Броня: +" + ((int)Progression.GetCurrentArmorBonus()).ToString()
                     + " | Здоровье: +" + ((int)Progression.GetCurrentHealthBonus()).ToString()
                     + " | Выносливость: +" + ((int)Progression.GetCurrentStaminaBonus()).ToString() + "</color>\n";
                msg += "<color=#FFFFFF>[" + BalanceConfig.KeyArmory.Value.ToString() + "] Арсенал  "
                     + "[" + BalanceConfig.KeyCycleWeapon.Value.ToString() + "] Оружие  "
                     + "[" + BalanceConfig.KeyArmor.Value.ToString() + "] Снять</color>";
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, msg);
            }
            else
            {
                Unequip40kGear(player);
                RefreshPlayerStats(player, healBoost: false);
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "Силовая броня снята.");
            }
        }

        /// <summary>
        /// Grants (if not already owned) and equips each armor piece.
        /// </summary>
        public static void Equip40kGear(Player player)
        {
            if (player == null || player.GetInventory() == null || ObjectDB.instance == null) return;

            foreach (var prefabName in MarineArmorPrefabs)
            {
                var prefab = ObjectDB.instance.GetItemPrefab(prefabName);
                if (prefab == null) continue;
                var drop = prefab.GetComponent<ItemDrop>();
                if (drop == null) continue;

                // The armor bonus comes from progression, so the pieces themselves give none.
                drop.m_itemData.m_shared.m_armor = 0f;
                drop.m_itemData.m_shared.m_armorPerLevel = 0f;
                drop.m_itemData.m_shared.m_maxQuality = 1;

                var item = GrantItem(player, prefab, drop);
                // Equipping is skipped when GrantItem returns null, such as when the inventory has
                // no room.
                if (item != null) player.EquipItem(item, true);
            }

            Combat.ApplyEquippedWeaponModel(player);
        }

        /// <summary>Finds an existing instance or adds ONE marked one; returns null when the bag is full.</summary>
        public static ItemDrop.ItemData GrantItem(Player player, GameObject prefab, ItemDrop drop)
        {
            var inventory = player.GetInventory();
            // The search uses the shared item name, so a copy the player already owns is reused
            // unmarked and is therefore not removed when armor is switched off.
            var existing = inventory.GetItem(drop.m_itemData.m_shared.m_name);
            if (existing == null)
            {
                inventory.AddItem(prefab, 1);
                // AddItem's result is not checked; a second lookup shows whether the item arrived,
                // and only that new item gets the marker.
                existing = inventory.GetItem(drop.m_itemData.m_shared.m_name);
                if (existing != null && existing.m_customData != null)
                    existing.m_customData[GrantedMarker] = "1";
            }
            return existing;
        }

        public static void Unequip40kGear(Player player)
        {
            // Removes ONLY what we granted; the player's own items stay.
            RemoveGrantedItems(player);
        }

        public static void RemoveGrantedItems(Player player)
        {
            if (player == null || player.GetInventory() == null) return;
            var inventory = player.GetInventory();

            // Marked items are collected first and removed afterwards, so the inventory is not
            // changed during the enumeration.
            var toRemove = new System.Collections.Generic.List<ItemDrop.ItemData>();
            foreach (var it in inventory.GetAllItems())
            {
                if (it.m_customData != null && it.m_customData.ContainsKey(GrantedMarker))
                    toRemove.Add(it);
            }
            foreach (var it in toRemove)
            {
                player.UnequipItem(it);
                inventory.RemoveItem(it);
            }
        }

        public static void SummonSpaceMarineDropPod(Player player)
        {
            if (player == null) return;
            int need = BalanceConfig.AllyRequiredTier.Value;
            if (!Tiers.IsUnlocked(need))
            {
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "<color=#FF4500>Дроп-под недоступен. " + Tiers.LockReason(need) + "</color>");
                return;
            }
            if (Time.time < Instance.nextAllyTime)
            {
                // Remaining seconds round up, so 12.3 s left shows 13.
                int remaining = Mathf.CeilToInt(Instance.nextAllyTime - Time.time);
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "<color=#FF4500>Дроп-под перезаряжается: " + remaining.ToString() + " с</color>");
                return;
            }
            if (ZNetScene.instance == null) return;

            // Ally strength, health and lifetime grow with the highest unlocked tier.
            var ally = ZNetScene.instance.GetPrefab("Shaw_Ultra_Marine");
            if (ally == null) return;

            // The cooldown starts only once the ally prefab is found, so earlier failures do not
            // use it up.
            Instance.nextAllyTime = Time.time + BalanceConfig.AllyCooldown.Value;

            int tier = 0;
            for (int i = 1; i < Tiers.RequiredKey.Length; i++)
                if (Tiers.IsUnlocked(i)) tier = i;
            // Example: tier 1 gives power 0.33. With an early power of 0.5, the scale is 0.67 and
            // the lifetime factor is 0.6. Tier 3 or above gives full scale and full lifetime.
            float power = Mathf.Clamp01(tier / 3f);
            float scale = Mathf.Lerp(BalanceConfig.AllyEarlyPower.Value, 1f, power);
            float lifetime = BalanceConfig.AllyLifetime.Value * Mathf.Lerp(0.4f, 1f, power);

            // Spawns 4.5 units ahead of the player, at ground height when the zone system reports
            // one, otherwise at the player's height.
            Vector3 pos = player.transform.position + player.transform.forward * 4.5f;
            if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(pos, out float groundY))
                pos.y = groundY;
            else
                pos.y = player.transform.position.y;
            Quaternion rot = Quaternion.Euler(0, player.transform.eulerAngles.y, 0);

            GameObject spawned = Object.Instantiate(ally, pos, rot);
            spawned.SetActive(true);

            var character = spawned.GetComponent<Character>();
            if (character != null)
            {
                // Player faction puts the ally on the player's side, and Targeting refuses damage
                // to player-faction characters unless friendly fire is on.
                character.m_faction = Character.Faction.Players;
                // Maximum and current health are both set to the scaled value, so the ally spawns
                // at full health.
                float hp = BalanceConfig.AllyHealth.Value * scale;
                character.SetMaxHealth(hp);
                character.SetHealth(hp);

                // The damage scale is kept on an AllyMarker component. No marker is added when the
                // object has no Character.
                spawned.AddComponent<AllyMarker>().damageScale = scale;
                character.m_name = "Брат Астартес (Союзник)";
            }

            var effect = ZNetScene.instance.GetPrefab("droppod_open") ?? ZNetScene.instance.GetPrefab("spawn_drop_pod");
            // Tries one effect prefab name, then another, and destroys the effect copy after 25
            // seconds.
            if (effect != null) Object.Destroy(Object.Instantiate(effect, pos, rot), 25f);

            Instance.StartCoroutine(Instance.DespawnAlly(spawned, lifetime));

            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "<color=#FFD700>★ ДРОП-ПОД КОСМОДЕСАНТА ПРИЗВАН С ОРБИТЫ! ★</color>");
        }

        private IEnumerator DespawnAlly(GameObject ally, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (ally != null)
            {
                var nview = ally.GetComponent<ZNetView>();
                // Objects with a valid network view are removed through ZNetScene; any other
                // object is destroyed locally.
                if (nview != null && nview.IsValid() && ZNetScene.instance != null)
                    ZNetScene.instance.Destroy(ally);
                else
                    Object.Destroy(ally);
            }
        }
    }
}

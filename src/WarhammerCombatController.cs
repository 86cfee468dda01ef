/*
 * Drives the local player's weapon combat while the armour is active: each frame `Update` filters
 * out cases where input must be ignored, then routes mouse input to melee, ranged or virus-bomb
 * handling for the weapon selected in the shared progression data. `ApplyEquippedWeaponModel`
 * turns a held item into that weapon by giving it its own copy of the shared item data with
 * rewritten stats, then re-equips it. Ranged shots spend stamina and start the animation here,
 * then spawn either a flamer cone or a projectile object. Two timestamps throttle attacks and bomb
 * deployment, and the reflection handles are looked up once and reused.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ValheimSpaceMarineMod
{
    // Держит выбранное оружие в руках; стрельба/выпад; вирусная бомба.
    public class WarhammerCombatController : MonoBehaviour
    {
        /// <summary>
        /// Set in `Awake`; the last instance to wake wins.
        /// </summary>
        public static WarhammerCombatController Instance;

        /// <summary>
        /// Game time before which no new attack starts; ranged and melee share it.
        /// </summary>
        private float nextAttackTime = 0f;
        private float nextBombTime = 0f;
        /// <summary>
        /// Handle to the non-public `object.MemberwiseClone`, used to shallow-copy an item's shared
        /// data.
        /// </summary>
        private static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// Reflection handles are fetched on first use and then reused across all instances.
        /// </summary>
        private static FieldInfo hiddenRightItemField;
        private static MethodInfo showHandItemsMethod;
        private static MethodInfo setupEquipmentMethod;

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            // Input is ignored while the armour is off, there is no local player, or the console,
            // chat or armoury window would otherwise also receive the clicks.
            if (!SpaceMarinePlugin.IsArmorActive || Player.m_localPlayer == null ||
                Console.IsVisible() || (Chat.instance != null && Chat.instance.IsChatDialogWindowVisible()) ||
                SpaceMarinePlugin.ArmoryUI.IsWindowOpen)
            {
                return;
            }

            Player player = Player.m_localPlayer;
            // While the weapon is hidden on the back, clicks must not trigger attacks.
            if (IsWeaponHiddenOnBack(player))
            {
                return;
            }

            ItemDrop.ItemData rightItem = player.RightItem;
            // Bare hands are recognised in three ways: the player's unarmed weapon data, the
            // unarmed name token, or an "Unarmed" drop prefab.
            if (rightItem == null || (player.m_unarmedWeapon != null && rightItem == player.m_unarmedWeapon.m_itemData) ||
                rightItem.m_shared.m_name == "$item_unarmed" ||
                (rightItem.m_dropPrefab != null && rightItem.m_dropPrefab.name == "Unarmed"))
            {
                return;
            }

            ItemDrop.ItemData.ItemType type = rightItem.m_shared.m_itemType;
            // Shields, bows, torches and untyped items keep their normal behaviour.
            if (type == ItemDrop.ItemData.ItemType.Shield || type == ItemDrop.ItemData.ItemType.Bow ||
                type == ItemDrop.ItemData.ItemType.Torch || type == ItemDrop.ItemData.ItemType.None)
            {
                return;
            }

            WeaponDef w = WarhammerArmory.Get(SpaceMarinePlugin.Progression.data.activeWeaponId);
            // The held item counts as this system's weapon if its name matches the active weapon,
            // or if its drop prefab comes from one of the two model prefab families that
            // `ModelPrefabFor` picks from.
            bool gripsModdedItem =
                rightItem.m_shared.m_name == w.name ||
                (rightItem.m_dropPrefab != null && (rightItem.m_dropPrefab.name.StartsWith("shaw40k", StringComparison.Ordinal) ||
                 rightItem.m_dropPrefab.name.StartsWith("umai", StringComparison.Ordinal)));
            if (!gripsModdedItem)
            {
                return;
            }

            // A weapon whose tier is no longer unlocked does nothing, even if it is still
            // selected.
            if (!Tiers.IsUnlocked(w.tier))
            {
                return;
            }

            if (w.id == "virusbomb")
            {
                // The bomb uses only right-click; `TryDeployVirusBomb` has its own cooldown and
                // ignores `nextAttackTime`.
                if (Input.GetMouseButtonDown(1)) TryDeployVirusBomb(player, w);
                return;
            }

            if (w.isRanged)
            {
                // The left button is polled while held, so holding it fires again each time the
                // cooldown expires; the right button reacts only on the press.
                if (Input.GetMouseButton(0) && Time.time >= nextAttackTime)
                {
                    ExecuteRangedAttack(player, w, false);
                }
                else if (Input.GetMouseButtonDown(1) && Time.time >= nextAttackTime)
                {
                    ExecuteRangedAttack(player, w, true);
                }
            }
            else
            {
                // The stamina check uses the same 1.3 factor that `ApplyEquippedWeaponModel`
                // writes into the secondary attack's stamina cost. The game's attack then deducts
                // it, so no `UseStamina` call is made here.
                if (Input.GetMouseButtonDown(1) && Time.time >= nextAttackTime && player.GetStamina() >= w.staminaCost * 1.3f)
                {
                    player.StartAttack(null, true);
                    nextAttackTime = Time.time + w.cooldown * 1.4f;
                }
            }
        }

        private void ExecuteRangedAttack(Player p, WeaponDef w, bool alt)
        {
            // Alt fire costs 30% more stamina and waits 40% longer. With stamina 10 and cooldown
            // 0.5, it costs 13 and waits 0.7 s.
            float cost = alt ? w.staminaCost * 1.3f : w.staminaCost;
            if (p.GetStamina() < cost) return;

            // Ranged items have their attack stamina set to 0 in `ApplyEquippedWeaponModel`, so
            // stamina is deducted here by hand rather than by the attack.
            p.StartAttack(null, alt);
            p.UseStamina(cost);
            nextAttackTime = Time.time + (alt ? w.cooldown * 1.4f : w.cooldown);
            FireRangedWeapon(p, w);
        }

        private void TryDeployVirusBomb(Player p, WeaponDef w)
        {
            if (Time.time < nextBombTime)
            {
                // The remaining time is rounded up, so 3.2 s left shows as 4.
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, $"<color=#FF4500>Вирусная бомба перезаряжается: {Mathf.CeilToInt(nextBombTime - Time.time)} с</color>");
                return;
            }
            if (p.GetStamina() < w.staminaCost)
            {
                MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, $"<color=#FF4500>⚠ Недостаточно выносливости для Вирусной Бомбы! ({(int)w.staminaCost} ед.)</color>");
                return;
            }
            // Stamina is spent and the cooldown set before the bomb spawns, so a second click in
            // the same frame is refused.
            p.UseStamina(w.staminaCost);
            p.StartAttack(null, false);
            nextBombTime = Time.time + w.cooldown;
            DeployLifeEaterVirusBomb(p, w);
        }

        public void CycleNextOwnedWeapon()
        {
            // Steps through the unlocked list, starting after the active weapon and wrapping
            // around. The first entry whose tier is unlocked is selected, saved and equipped.
            List<string> owned = SpaceMarinePlugin.Progression.data.unlockedWeapons;
            if (owned == null || owned.Count == 0) return;
            // If the active id is not in the list, `IndexOf` gives -1, so the loop starts at index
            // 0. With 3 owned and idx 2, i = 1 gives (2+1+3)%3 = 0.
            int idx = owned.IndexOf(SpaceMarinePlugin.Progression.data.activeWeaponId);
            // The loop runs at most Count times, and its last step comes back to the current
            // weapon. If no entry qualifies, nothing changes.
            for (int i = 1; i <= owned.Count; i++)
            {
                string next = owned[(idx + i + owned.Count) % owned.Count];
                WeaponDef def = WarhammerArmory.Get(next);
                if (Tiers.IsUnlocked(def.tier))
                {
                    SpaceMarinePlugin.Progression.data.activeWeaponId = next;
                    SpaceMarinePlugin.Progression.SaveProgress();
                    ApplyEquippedWeaponModel(Player.m_localPlayer);
                    MessageHud.instance.ShowMessage(MessageHud.MessageType.Center,
                        $"<color=#FFD700>⚔ ОРУЖИЕ В РУКАХ: {def.name} ⚔</color>\n<color=#00FFFF>Урон: {(int)def.DisplayDamage()} | Выносливость: {(int)def.staminaCost}</color>");
                    return;
                }
            }
        }

        // Какая модель в руках прицепляется к оружию.
        private static string ModelPrefabFor(WeaponDef w)
        {
            // Chooses by substring in the weapon id, checked in this order: ranged first, then
            // heavy melee, polearms, swords, with the chainsword as the fallback. An id matching
            // several groups gets the first one.
            if (w.isRanged) return w.id.Contains("flamer") || w.id.Contains("heavy") || w.id.Contains("plasma") || w.id.Contains("lascannon") ? "shaw40kflamer" : "umaigun1";
            if (w.id.Contains("axe") || w.id.Contains("choppa") || w.id.Contains("hammer") || w.id.Contains("fist")) return "shaw40kchainaxe";
            if (w.id.Contains("spear") || w.id.Contains("glaive") || w.id.Contains("crozius")) return "shaw40kgspear";
            if (w.id.Contains("relic") || w.id.Contains("powersword")) return "umaisword";
            return "shaw40kchainsword";
        }

        // Тип урона клинка зависит от оружия.
        private static void SetMeleeDamage(ref HitData.DamageTypes d, WeaponDef w, float total)
        {
            // Resets every damage type, then splits `total` by fixed fractions. For example,
            // powersword with a total of 100 gives 70 slash and 30 lightning.
            d = new HitData.DamageTypes();
            switch (w.id)
            {
                case "powersword":
                    d.m_slash = total * 0.7f;
                    d.m_lightning = total * 0.3f;
                    break;
                case "lightningclaws":
                    d.m_slash = total * 0.6f;
                    d.m_lightning = total * 0.4f;
                    break;
                case "crozius":
                    d.m_blunt = total * 0.6f;
                    d.m_spirit = total * 0.4f;
                    break;
                case "relicblade":
                    d.m_slash = total * 0.6f;
                    d.m_spirit = total * 0.4f;
                    break;
                case "powerfist":
                case "thunderhammer":
                    d.m_blunt = total * 0.8f;
                    d.m_lightning = total * 0.2f;
                    break;
                case "chainaxe":
                    d.m_slash = total * 0.8f;
                    d.m_chop = total * 0.5f;
                    d.m_blunt = total * 0.2f;
                    break;
                case "guardianspear":
                    d.m_pierce = total * 0.7f;
                    d.m_slash = total * 0.3f;
                    break;
                default:
                    d.m_slash = total * 0.7f;
                    d.m_blunt = total * 0.3f;
                    break;
            }
        }

        // Заменяет то, что игрок держит в руках, на модель выбранного оружия. Работает с копией
        // общих данных предмета, поэтому префаб остаётся ванильным.
        public void ApplyEquippedWeaponModel(Player player)
        {
            // Without an inventory or the item database, no model can be looked up or granted.
            if (player == null || player.GetInventory() == null || ObjectDB.instance == null) return;

            WeaponDef w = WarhammerArmory.Get(SpaceMarinePlugin.Progression.data.activeWeaponId);
            // A weapon whose tier is locked is replaced by the combat knife. The id is stored in
            // memory but not saved here.
            if (!Tiers.IsUnlocked(w.tier))
            {
                w = WarhammerArmory.Get("combatknife");
                SpaceMarinePlugin.Progression.data.activeWeaponId = w.id;
            }

            // Prefab lookup falls back twice, first to the chainsword model and then to the
            // vanilla club, so a missing model still yields an item.
            GameObject prefab = ObjectDB.instance.GetItemPrefab(ModelPrefabFor(w)) ??
                                ObjectDB.instance.GetItemPrefab("shaw40kchainsword") ??
                                ObjectDB.instance.GetItemPrefab("Club");
            if (prefab == null) return;
            ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop == null) return;

            Inventory inventory = player.GetInventory();
            ItemDrop.ItemData item = null;
            // Reuses an inventory item that has the same prefab, or carries either the weapon's
            // name or the prefab's default name. This lets a previously converted item be found
            // again.
            foreach (ItemDrop.ItemData candidate in inventory.GetAllItems())
            {
                if (candidate.m_dropPrefab == prefab || candidate.m_shared.m_name == w.name || candidate.m_shared.m_name == itemDrop.m_itemData.m_shared.m_name)
                {
                    item = candidate;
                    break;
                }
            }
            if (item == null)
            {
                // If no matching item exists, one is granted. A failed grant aborts without
                // touching equipment.
                item = SpaceMarinePlugin.GrantItem(player, prefab, itemDrop);
                if (item == null) return;
            }

            // The shallow copy would still share the attack objects with the prefab, so both
            // attacks are cloned separately before the copy is assigned.
            ItemDrop.ItemData.SharedData shared = (ItemDrop.ItemData.SharedData)MemberwiseCloneMethod.Invoke(item.m_shared, null);
            if (item.m_shared.m_attack != null) shared.m_attack = item.m_shared.m_attack.Clone();
            if (item.m_shared.m_secondaryAttack != null) shared.m_secondaryAttack = item.m_shared.m_secondaryAttack.Clone();
            item.m_shared = shared;

            float damage = w.BaseDamage();
            shared.m_name = w.name;
            shared.m_description = w.desc;
            shared.m_armor = 0f;
            shared.m_armorPerLevel = 0f;
            // Block power grows with tier; tier 3 gives 20 + 24 = 44.
            shared.m_blockPower = 20f + w.tier * 8f;
            shared.m_blockPowerPerLevel = 0f;
            shared.m_useDurability = false;
            // Per-level damage is cleared so item quality cannot add to the configured damage.
            shared.m_damagesPerLevel = new HitData.DamageTypes();
            shared.m_attack.m_attackEitr = 0f;
            if (shared.m_secondaryAttack != null) shared.m_secondaryAttack.m_attackEitr = 0f;

            if (w.isRanged)
            {
                // The ranged item's own hit carries only 10% of the weapon damage as pierce. The
                // real damage comes from `FireRangedWeapon`.
                shared.m_damages = new HitData.DamageTypes();
                shared.m_damages.m_pierce = damage * 0.1f;
                shared.m_attack.m_attackStamina = 0f;
            }
            else
            {
                // Melee attacks charge their stamina through the game's attack; the secondary uses
                // the 1.3 factor that `Update` checks.
                SetMeleeDamage(ref shared.m_damages, w, damage);
                shared.m_attack.m_attackStamina = w.staminaCost;
                if (shared.m_secondaryAttack != null) shared.m_secondaryAttack.m_attackStamina = w.staminaCost * 1.3f;
            }

            // Only a different item in the right hand is unequipped; re-applying to the item
            // already held keeps it equipped.
            if (player.RightItem != null && player.RightItem != item)
            {
                player.UnequipItem(player.RightItem, false);
            }
            // Hand items are shown first when the weapon is on the back, so the new item is
            // equipped into the hands.
            if (IsWeaponHiddenOnBack(player))
            {
                DrawHandItems(player);
            }
            player.EquipItem(item, true);
            // Equipment visuals are rebuilt and the hands shown again, so the new model appears
            // right away.
            CallSetupEquipment(player);
            DrawHandItems(player);
        }

        public static bool IsWeaponHiddenOnBack(Humanoid humanoid)
        {
            if (humanoid == null) return false;
            try
            {
                // Reads the private hidden-right-item field. Any reflection failure is swallowed
                // and reported as "not hidden".
                if (hiddenRightItemField == null) hiddenRightItemField = typeof(Humanoid).GetField("m_hiddenRightItem", BindingFlags.Instance | BindingFlags.NonPublic);
                if (hiddenRightItemField != null) return hiddenRightItemField.GetValue(humanoid) != null;
            }
            catch
            {
            }
            return false;
        }

        public static void DrawHandItems(Humanoid humanoid)
        {
            if (humanoid == null) return;
            try
            {
                if (showHandItemsMethod == null) showHandItemsMethod = typeof(Humanoid).GetMethod("ShowHandItems", BindingFlags.Instance | BindingFlags.NonPublic);
                // Calls the private `ShowHandItems` with both flags false; if the method cannot be
                // found or throws, nothing happens.
                showHandItemsMethod?.Invoke(humanoid, new object[] { false, false });
            }
            catch
            {
            }
        }

        public static void CallSetupEquipment(Humanoid humanoid)
        {
            if (humanoid == null) return;
            try
            {
                if (setupEquipmentMethod == null) setupEquipmentMethod = typeof(Humanoid).GetMethod("SetupEquipment", BindingFlags.Instance | BindingFlags.NonPublic);
                setupEquipmentMethod?.Invoke(humanoid, null);
            }
            catch
            {
            }
        }

        private void FireRangedWeapon(Player player, WeaponDef w)
        {
            // Aims along the camera when one exists, otherwise along the body. The muzzle is 1.35
            // m up and 0.9 m forward.
            Vector3 dir = GameCamera.instance != null ? GameCamera.instance.transform.forward : player.transform.forward;
            Vector3 origin = player.transform.position + Vector3.up * 1.35f + dir * 0.9f;
            float damage = w.BaseDamage();

            // Огнемёт: сплошной конус огня перед собой, без снаряда.
            if (w.id == "heavyflamer")
            {
                SprayFlamerCone(player, origin, dir, damage);
                return;
            }

            GameObject go = new GameObject("WarhammerProjectile_" + w.id);
            go.transform.position = origin;
            go.transform.rotation = Quaternion.LookRotation(dir);
            // The projectile object owns its own flight and hits from here on; this controller
            // keeps no reference to it.
            UniversalProjectile p = go.AddComponent<UniversalProjectile>();
            p.Initialize(w, dir, player, damage);
        }

        // Конус огнемёта: вспышка у ствола + огненные струи + всё живое в конусе горит.
        private void SprayFlamerCone(Player player, Vector3 origin, Vector3 dir, float dmg)
        {
            AudioSource.PlayClipAtPoint(SpaceMarineSound.BolterShotClip, origin, 0.7f);

            GameObject flash = new GameObject("FlamerFx");
            flash.transform.position = origin;
            Light lt = flash.AddComponent<Light>();
            lt.type = LightType.Point; lt.color = new Color(1f, 0.45f, 0.1f); lt.range = 16f; lt.intensity = 6f;
            // The flash light is destroyed after 0.2 s.
            UnityEngine.Object.Destroy(flash, 0.2f);

            Fx.Stream(origin, dir, new Color(1.0f, 0.55f, 0.15f), 90f, 12.0f, 1.3f, 0.50f, 14f, 0.30f);
            Fx.Stream(origin, dir, new Color(1.0f, 0.90f, 0.50f), 40f, 14.0f, 0.6f, 0.35f, 6f, 0.30f);

            // A character with several colliders in the sphere is damaged only once per spray.
            HashSet<Character> hit = new HashSet<Character>();
            // The sphere is centred 6 m ahead with a 5 m radius, so it reaches from about 1 to 11
            // m in front of the muzzle.
            foreach (Collider col in Physics.OverlapSphere(origin + dir * 6f, 5f))
            {
                Character c = col.GetComponentInParent<Character>();
                if (c == null || hit.Contains(c) || !Targeting.CanDamage(col, player)) continue;
                hit.Add(c);
                HitData hitData = new HitData();
                // Deals fire damage only, scaled per target by `Targeting.DamageFactor`.
                hitData.m_damage.m_fire = dmg * Targeting.DamageFactor(c);
                hitData.m_point = c.transform.position;
                hitData.m_dir = dir;
                hitData.SetAttacker(player);
                c.Damage(hitData);
            }
        }

        private void DeployLifeEaterVirusBomb(Player p, WeaponDef w)
        {
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "<color=#00FF7F>☣️ ЭКСТЕРМИНАТУС: ВИРУС «ПОЖИРАТЕЛЬ ЖИЗНИ» АКТИВИРОВАН! ☣️</color>");
            Vector3 dir = GameCamera.instance != null ? GameCamera.instance.transform.forward : p.transform.forward;
            // The default detonation point is 22 m ahead. A raycast from 2 m above the feet, out
            // to 45 m, moves it to the first surface hit.
            Vector3 detonationPoint = p.transform.position + dir * 22f;

            if (Physics.Raycast(p.transform.position + Vector3.up * 2f, dir, out RaycastHit hit, 45f))
                detonationPoint = hit.point;

            GameObject virusGo = new GameObject("LifeEaterSuperweapon");
            virusGo.transform.position = detonationPoint;
            LifeEaterVirusController controller = virusGo.AddComponent<LifeEaterVirusController>();
            // The spawned controller gets its owner and base damage right after `AddComponent`.
            controller.owner = p;
            controller.baseDamage = w.BaseDamage();
        }
    }
}

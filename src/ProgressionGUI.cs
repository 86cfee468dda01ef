/*
 * Unity IMGUI code that draws a status banner and a window for spending requisition points. OnGUI
 * runs every frame and shows the banner while the armor is active and the window is closed;
 * otherwise it shows the draggable window, whose tabs read WarhammerProgressionManager and edit
 * its data directly. Each purchase follows the same order: subtract points, change the data, call
 * SaveProgress, then refresh player stats or the weapon model. IsWindowOpen is the shared switch:
 * ToggleWindow and Update set it and manage the cursor, and the Harmony prefixes read it to block
 * game input and the camera while it is true.
 */
using System;
using UnityEngine;

namespace ValheimSpaceMarineMod
{
    /// <summary>
    /// Интерфейс Арсенала:
    ///  - вверху баннер прокачки и смены вооружения (HUD)
    ///  - вкладка 1: ранговые апгрейды брони
    ///  - вкладка 2: арсенал оружия
    ///  - вкладка 3: формуляр и стражи
    /// </summary>
    public class ProgressionGUI : MonoBehaviour
    {
        /// <summary>
        /// Public so the input and camera prefixes can read it; change it through ToggleWindow so
        /// the cursor state follows.
        /// </summary>
        public bool IsWindowOpen = false;
        private Rect windowRect;
        private int currentTab = 0;

        /// <summary>
        /// False until CenterWindow has run once; OnGUI recenters while it is false.
        /// </summary>
        private bool isPosInit = false;

        /// <summary>
        /// Built lazily inside OnGUI, because GUI.skin may only be used there.
        /// </summary>
        private GUIStyle richLabel;

        private void CenterWindow()
        {
            // Size is 70% of screen width and 78% of height within fixed bounds, then centered; at
            // 1920x1080 it clamps to 950x780 with the corner at (485, 150).
            float width = Mathf.Clamp(Screen.width * 0.7f, 750f, 950f);
            float height = Mathf.Clamp(Screen.height * 0.78f, 520f, 780f);
            windowRect = new Rect((Screen.width - width) / 2f, (Screen.height - height) / 2f, width, height);
            isPosInit = true;
        }

        public void ToggleWindow(bool? force = null)
        {
            // A null argument flips the state, while true or false forces it; opening always
            // recenters, so a dragged position is not kept between openings.
            IsWindowOpen = force ?? !IsWindowOpen;
            if (IsWindowOpen)
            {
                CenterWindow();
                ZCursor.LockState = CursorLockMode.None;
                ZCursor.Show();
            }
            else
            {
                ZCursor.LockState = CursorLockMode.Locked;
                ZCursor.Hide();
            }
        }

        private void Update()
        {
            // While the window is open, the cursor is released again every frame, and Escape
            // closes the window through ToggleWindow so the cursor is locked again.
            if (IsWindowOpen)
            {
                ZCursor.LockState = CursorLockMode.None;
                ZCursor.Show();
                if (Input.GetKeyDown(KeyCode.Escape))
                    ToggleWindow(false);
            }
        }

        private void OnGUI()
        {
            // Nothing, not even the banner, is drawn until a local player and a progression
            // manager both exist.
            if (Player.m_localPlayer == null || SpaceMarinePlugin.Progression == null)
                return;

            if (richLabel == null)
            {
                richLabel = new GUIStyle(GUI.skin.label);
                richLabel.richText = true;
                richLabel.wordWrap = true;
            }

            if (SpaceMarinePlugin.IsArmorActive && !IsWindowOpen)
            {
                DrawTopHudBanner();
            }

            if (IsWindowOpen)
            {
                // Recenters if no position was set yet or the rect is degenerate.
                if (!isPosInit || windowRect.width < 100f)
                    CenterWindow();

                // Keeps the window at least 10 px inside the screen; Mathf.Max stops the upper
                // bound dropping below 10 when the window is wider than the screen, e.g. a 750 px
                // window on a 700 px screen gives -60, raised to 10.
                windowRect.x = Mathf.Clamp(windowRect.x, 10f, Mathf.Max(10f, Screen.width - windowRect.width - 10f));
                windowRect.y = Mathf.Clamp(windowRect.y, 10f, Mathf.Max(10f, Screen.height - windowRect.height - 10f));

                GUI.color = Color.white;
                // GUI.Window returns the rect moved by any drag inside DrawMainWindow, so it must
                // be stored back; the id has to stay the same from frame to frame.
                windowRect = GUI.Window(889900, windowRect, DrawMainWindow, "⚔ ВОЕННЫЙ АРСЕНАЛ & ПРОКАЧКА АСТАРТЕС  (v3.0, баланс Вальхейма)");
            }
        }

        private void DrawTopHudBanner()
        {
            var data = SpaceMarinePlugin.Progression.data;
            // The banner reads active.name, so the stored activeWeaponId is expected to resolve
            // through WarhammerArmory.Get.
            WeaponDef active = WarhammerArmory.Get(data.activeWeaponId);
            Rect r = new Rect(Screen.width / 2f - 380f, 10f, 760f, 32f);
            GUI.color = new Color(0.05f, 0.08f, 0.15f, 0.85f);
            GUI.Box(r, GUIContent.none);
            GUIStyle style = new GUIStyle(GUI.skin.label);
            style.alignment = TextAnchor.MiddleCenter;
            style.fontSize = 12;
            style.fontStyle = FontStyle.Bold;
            style.normal.textColor = new Color(1f, 0.85f, 0.2f);

            GUI.Label(r,
                $"⚔ РАНГ: {SpaceMarinePlugin.Progression.GetRankTitle(data.armorRank)}  |  ОЧКИ: {data.requisitionPoints}  " +
                $"|  ОРУЖИЕ: {active.name}  [{BalanceConfig.KeyArmory.Value} — Арсенал] [{BalanceConfig.KeyCycleWeapon.Value} — Смена]", style);
            GUI.color = Color.white;
        }

        private static void TabButton(ref int current, int index, string title)
        {
            // The selected tab is blue and the rest grey; backgroundColor is left set, and
            // DrawMainWindow resets it after the row.
            GUI.backgroundColor = current == index ? new Color(0.2f, 0.7f, 1f) : Color.grey;
            if (GUILayout.Button(title, GUILayout.Height(32f)))
                current = index;
        }

        private void DrawMainWindow(int id)
        {
            // The drag handle is the title bar minus its right 40 px, leaving the close button
            // clickable.
            GUI.DragWindow(new Rect(0, 0, windowRect.width - 40f, 25f));
            if (GUI.Button(new Rect(windowRect.width - 32f, 4f, 28f, 20f), "✕"))
                ToggleWindow(false);

            var manager = SpaceMarinePlugin.Progression;
            var data = manager.data;

            GUILayout.BeginVertical();
            GUILayout.Space(6f);

            GUILayout.BeginHorizontal(GUI.skin.box);
            GUIStyle infoStyle = new GUIStyle(GUI.skin.label);
            infoStyle.fontSize = 14;
            infoStyle.fontStyle = FontStyle.Bold;
            infoStyle.normal.textColor = new Color(1f, 0.85f, 0.2f);

            GUILayout.Label(
                $"⚔ БОЕВОЙ УРОВЕНЬ: {data.level}   |   ОЧКИ РЕКВИЗИЦИИ: {data.requisitionPoints} ед.   |   {data.characterName}",
                infoStyle);
            GUILayout.EndHorizontal();

            GUILayout.Space(4f);

            GUILayout.BeginHorizontal();
            TabButton(ref currentTab, 0, "🛡️ СИЛОВАЯ БРОНЯ");
            TabButton(ref currentTab, 1, $"⚔ АРСЕНАЛ ({WarhammerArmory.Weapons.Count} видов оружия)");
            TabButton(ref currentTab, 2, "📊 ФОРМУЛЯР И БОССЫ");
            GUI.backgroundColor = Color.white;
            GUILayout.EndHorizontal();

            GUILayout.Space(8f);

            // Any tab index other than 0 or 1 shows the stats tab.
            if (currentTab == 0) DrawArmorTab(manager, data);
            else if (currentTab == 1) DrawWeaponsTab(manager, data);
            else DrawStatsTab(manager, data);

            GUILayout.EndVertical();
        }

        private void DrawArmorTab(WarhammerProgressionManager mgr, ProgressionData data)
        {
            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.Label($"<size=14><b>🛡️ Ранг Брони: <color=#FFD700>{mgr.GetRankTitle(data.armorRank)}</color> (Ранг {data.armorRank}/7)</b></size>", richLabel);
            GUILayout.Space(4f);
            GUILayout.Label($"<b>Текущие эффекты:</b>  Броня: <b>+{(int)mgr.GetCurrentArmorBonus()}</b>  |  Макс. HP: <b>+{(int)mgr.GetCurrentHealthBonus()}</b>  |  Выносливость: <b>+{(int)mgr.GetCurrentStaminaBonus()}</b>\n" +
                            $"Переносимый вес: <b>+{(int)mgr.GetCurrentCarryBonus()}</b>  |  Регенерация: <b>+{mgr.GetCurrentRegenRate():F2} HP/сек</b>  |  Множитель урона: <b>x{mgr.GetCurrentDamageMultiplier():F2}</b>", richLabel);
            GUILayout.Space(6f);

            // Rank 7 is the top rank; below it, the next rank needs enough points and also the
            // boss tier given by GetNextRankRequiredTier.
            if (data.armorRank < 7)
            {
                int cost = mgr.GetRankUpgradeCost();
                int needTier = mgr.GetNextRankRequiredTier();
                bool unlocked = Tiers.IsUnlocked(needTier);
                bool canUp = unlocked && data.requisitionPoints >= cost;

                GUI.backgroundColor = canUp ? new Color(0.2f, 0.85f, 0.3f) : new Color(0.5f, 0.5f, 0.5f);
                string upLabel = $"★ ПОВЫСИТЬ РАНГ БРОНИ ДО: \"{mgr.GetRankTitle(data.armorRank + 1)}\" ({cost} очков)";
                if (!unlocked) upLabel += $"\n{Tiers.LockReason(needTier)}";
                // The button is drawn and clickable even when greyed out; the && canUp check after
                // the call is what blocks the purchase. A locked rank gets a taller button to fit
                // the lock reason line.
                if (GUILayout.Button(upLabel, GUILayout.Height(unlocked ? 36f : 48f)) && canUp)
                {
                    // Points and rank both change before SaveProgress, so the save holds both.
                    data.requisitionPoints -= cost;
                    data.armorRank++;
                    mgr.SaveProgress();
                    Refresh();
                }
                GUI.backgroundColor = Color.white;
            }
            else
            {
                GUILayout.Label("<color=#FFD700><b>★ МАКСИМАЛЬНЫЙ РАНГ БРОНИ ДОСТИГНУТ (ПРИМАРХ)! ★</b></color>", richLabel);
            }
            GUILayout.EndVertical();

            GUILayout.Space(8f);

            GUILayout.Label($"<b>🧩 Точечная модернизация систем костюма:</b>", richLabel);

            // Each cost grows with the level already bought and is worked out at draw time: health
            // costs 60 + 30 per level, so level 2 costs 120. The lambda raises the matching field
            // of the same data object.
            DrawUpgradeRow("🩸 Запас здоровья (+3 HP за уровень)", data.bonusHealthLevel, WarhammerProgressionManager.MaxHealthLevel, 60 + data.bonusHealthLevel * 30,
                () => data.bonusHealthLevel++);

            DrawUpgradeRow("⚡ Запас выносливости (+3 Stamina)", data.bonusStaminaLevel, WarhammerProgressionManager.MaxStaminaLevel, 50 + data.bonusStaminaLevel * 30,
                () => data.bonusStaminaLevel++);

            DrawUpgradeRow("🛡️ Керамитовая броня (+2 Брони)", data.bonusArmorLevel, WarhammerProgressionManager.MaxArmorLevel, 60 + data.bonusArmorLevel * 30,
                () => data.bonusArmorLevel++);

            // Regen and damage costs rise faster: regen at level 3 costs 80 + 3*50 = 230, and
            // damage at level 3 costs 100 + 3*60 = 280.
            DrawUpgradeRow("🩹 Стимуляторы регенерации (+0.05 HP/сек)", data.bonusRegenLevel, WarhammerProgressionManager.MaxRegenLevel, 80 + data.bonusRegenLevel * 50,
                () => data.bonusRegenLevel++);

            DrawUpgradeRow("⚔ Усилитель сервоприводов (+2% урона)", data.bonusDamageLevel, WarhammerProgressionManager.MaxDamageLevel, 100 + data.bonusDamageLevel * 60,
                () => data.bonusDamageLevel++);
        }

        private void Refresh()
        {
            // Stats are re-applied at once only when the armor is active and a local player
            // exists; otherwise just the saved data changes.
            if (SpaceMarinePlugin.IsArmorActive && Player.m_localPlayer != null)
            {
                SpaceMarinePlugin.RefreshPlayerStats(Player.m_localPlayer, true);
            }
        }

        private void DrawUpgradeRow(string title, int level, int max, int cost, Action onUpgrade)
        {
            var data = SpaceMarinePlugin.Progression.data;

            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label($"{title} [Ур. {level}/{max}]", GUILayout.ExpandWidth(true));

            // A level at or above max shows МАКСИМУМ and cannot be bought, even if points remain.
            bool isMax = level >= max;
            bool canBuy = !isMax && data.requisitionPoints >= cost;

            GUI.backgroundColor = canBuy ? new Color(0.2f, 0.85f, 0.3f) : new Color(0.5f, 0.5f, 0.5f);
            if (GUILayout.Button(isMax ? "МАКСИМУМ" : $"Прокачать ({cost} очков)", GUILayout.Width(170f), GUILayout.Height(26f)) && canBuy)
            {
                // Order matters: points are taken, then onUpgrade raises the level, so the save
                // and the stat refresh both see the new level.
                data.requisitionPoints -= cost;
                onUpgrade();
                SpaceMarinePlugin.Progression.SaveProgress();
                Refresh();
            }
            GUI.backgroundColor = Color.white;
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Kept as a field so the scroll position survives from one OnGUI call to the next.
        /// </summary>
        private Vector2 weaponScroll = Vector2.zero;

        private void DrawWeaponsTab(WarhammerProgressionManager mgr, ProgressionData data)
        {
            weaponScroll = GUILayout.BeginScrollView(weaponScroll, GUILayout.ExpandHeight(true));

            foreach (var weapon in WarhammerArmory.Weapons)
            {
                // Ownership uses the list's ordinal Contains, while equipped compares ids ignoring
                // case.
                bool owned = data.unlockedWeapons.Contains(weapon.id);
                bool equipped = data.activeWeaponId.Equals(weapon.id, StringComparison.OrdinalIgnoreCase);
                // Tier availability gates both buying and equipping, so an owned weapon from a
                // locked tier cannot be equipped.
                bool tierAvailable = Tiers.IsUnlocked(weapon.tier);

                GUILayout.BeginHorizontal(GUI.skin.box);
                GUILayout.BeginVertical(GUILayout.ExpandWidth(true));

                string nameColor = equipped ? "#FFD700" : (owned ? "#00FFFF" : "#FFFFFF");
                // BiomeNames is indexed by weapon.tier, so every weapon tier must be a valid index
                // there.
                GUILayout.Label($"<size=13><b><color={nameColor}>{weapon.name}</color></b></size> " +
                                $"<color=#AAAAAA>[{weapon.category} · Тир {weapon.tier} · {Tiers.BiomeNames[weapon.tier]}]</color>", richLabel);

                // A per-second figure is shown for ranged weapons except virusbomb. It is
                // displayed damage over cooldown, with cooldown floored at 0.1 s: damage 60 and
                // cooldown 0.5 give 120, and a cooldown of 0 gives 600.
                string dps = weapon.isRanged && weapon.id != "virusbomb"
                    ? $"  |  <color=#FF99CC>≈{(int)(weapon.DisplayDamage() / Mathf.Max(0.1f, weapon.cooldown))} урона/сек</color>" : "";
                GUILayout.Label(
                    $"<color=#FFCC00>Урон: {(int)weapon.DisplayDamage()}</color>  |  " +
                    $"<color=#00FFCC>Выносливость: {(int)weapon.staminaCost}</color>{dps}  |  " +
                    $"<color=#CCCCCC>{weapon.desc}</color>", richLabel);
                if (!tierAvailable)
                    GUILayout.Label($"<color=#FF8844>{Tiers.LockReason(weapon.tier)}</color>", richLabel);

                GUILayout.EndVertical();
                GUILayout.Space(10f);

                if (equipped)
                {
                    GUI.backgroundColor = new Color(0.2f, 0.85f, 0.3f);
                    // The equipped weapon's button is only a marker; its click result is ignored.
                    GUILayout.Button("✔ ЭКИПИРОВАНО", GUILayout.Width(135f), GUILayout.Height(38f));
                }
                else if (owned)
                {
                    GUI.backgroundColor = tierAvailable ? new Color(0.2f, 0.65f, 0.95f) : new Color(0.5f, 0.5f, 0.5f);
                    if (GUILayout.Button(tierAvailable ? "ЭКИПИРОВАТЬ" : "🔒 ЗАКРЫТО", GUILayout.Width(135f), GUILayout.Height(38f)) && tierAvailable)
                    {
                        // Equipping stores the id, saves, then swaps the held model through the
                        // combat system.
                        data.activeWeaponId = weapon.id;
                        mgr.SaveProgress();
                        SpaceMarinePlugin.Combat.ApplyEquippedWeaponModel(Player.m_localPlayer);
                    }
                }
                else
                {
                    bool canBuy = tierAvailable && data.requisitionPoints >= weapon.cost;
                    GUI.backgroundColor = canBuy ? new Color(1f, 0.75f, 0.1f) : new Color(0.5f, 0.5f, 0.5f);
                    string buyLabel = tierAvailable ? $"КУПИТЬ ({weapon.cost} очков)" : $"🔒 {weapon.cost} очков";
                    if (GUILayout.Button(buyLabel, GUILayout.Width(135f), GUILayout.Height(38f)) && canBuy)
                    {
                        // Buying charges weapon.cost, adds the weapon to the owned list and equips
                        // it at once.
                        data.requisitionPoints -= weapon.cost;
                        data.unlockedWeapons.Add(weapon.id);
                        data.activeWeaponId = weapon.id;
                        mgr.SaveProgress();
                        SpaceMarinePlugin.Combat.ApplyEquippedWeaponModel(Player.m_localPlayer);
                    }
                }
                GUI.backgroundColor = Color.white;
                GUILayout.EndHorizontal();
                GUILayout.Space(2f);
            }
            GUILayout.EndScrollView();
        }

        private void DrawStatsTab(WarhammerProgressionManager mgr, ProgressionData data)
        {
            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.Label("<size=14><b>📊 Служебный Формуляр Астартес:</b></size>", richLabel);
            GUILayout.Space(8f);

            GUILayout.Label($"• Боевой уровень: <b>{data.level}</b>   • Опыт (XP): <b>{data.currentXP}</b>   • Очков реквизиции: <b>{data.requisitionPoints}</b>", richLabel);
            GUILayout.Label($"• Уничтожено врагов: <b>{data.totalKills}</b>   • Создано предметов: <b>{data.totalCrafts}</b>   • Оружия: <b>{data.unlockedWeapons.Count} / {WarhammerArmory.Weapons.Count}</b>", richLabel);

            GUILayout.Space(10f);
            GUILayout.Label("<b>🏆 Прогресс по Вальхейму (открывает новые тиры):</b>", richLabel);
            // The loop starts at 1, so tier 0 is not listed; BiomeNames and BossNames are indexed
            // by the same t and must be at least as long as RequiredKey.
            for (int t = 1; t < Tiers.RequiredKey.Length; t++)
            {
                string status = Tiers.IsUnlocked(t) ? "<color=#66FF66>✔ открыт</color>" : "<color=#FF8844>🔒 закрыт</color>";
                GUILayout.Label($"  Тир {t} — {Tiers.BiomeNames[t]}: победить {Tiers.BossNames[t]}   {status}", richLabel);
            }
            // The statuses above come from Tiers.IsUnlocked; this note appears only when the
            // BossGating setting is off.
            if (!BalanceConfig.BossGating.Value)
                GUILayout.Label("<color=#AAAAAA>(BossGating выключен в конфиге — все тиры доступны)</color>", richLabel);

            GUILayout.Space(12f);
            GUILayout.Label("<color=#FFD700><i>«Нет греха, кроме слабости. За Императора!»</i></color>", richLabel);
            GUILayout.EndVertical();
        }
    }
}

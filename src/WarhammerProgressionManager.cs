/*
 * Keeps one character's progression — XP, level, requisition points, armour rank, bought upgrades
 * and unlocked weapons — in a JSON file per character. `LoadFor` binds the manager to a character
 * name, repairs the loaded data and writes it back; every later change goes through
 * `SaveProgress`. While no character is bound (`loadedFor` is null), saving and XP gain do
 * nothing, so a failed load cannot overwrite an existing file. Stat getters turn the rank and
 * upgrade levels into bonuses scaled by the balance config.
 */
using System;
using System.IO;
using BepInEx;
using UnityEngine;

namespace ValheimSpaceMarineMod
{
    // Уровни, очки реквизиции, ранги и купленные улучшения.
    public class WarhammerProgressionManager : MonoBehaviour
    {
        public static WarhammerProgressionManager Instance;
        /// <summary>
        /// Read and changed directly by other classes; replaced as a whole on each load.
        /// </summary>
        public ProgressionData data = new ProgressionData();

        public const int MaxHealthLevel = 10;
        public const int MaxStaminaLevel = 10;
        public const int MaxArmorLevel = 10;
        public const int MaxRegenLevel = 5;
        public const int MaxDamageLevel = 10;

        private void Awake()
        {
            Instance = this;
        }

        // Прогресс хранится отдельно для каждого персонажа, в папке рядом с конфигами.
        private static string SaveDir => Path.Combine(Paths.ConfigPath, "WarhammerProgress");

        // Имя игрока идёт в имя файла: в имени бывают символы, которых в файле быть не может.
        private static string SanitizeFileName(string s)
        {
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            // A name that is empty after replacement becomes "unnamed".
            return string.IsNullOrEmpty(s) ? "unnamed" : s;
        }

        /// <summary>
        /// The character the data belongs to; null until a load succeeds, and set back to null when
        /// a load fails.
        /// </summary>
        private string loadedFor;
        private string SavePath() => Path.Combine(SaveDir, SanitizeFileName(loadedFor ?? "unnamed") + ".json");

        public void LoadFor(string characterName)
        {
            // The name is bound before loading, so `SavePath` already points to this character's
            // file.
            loadedFor = characterName;
            try
            {
                Directory.CreateDirectory(SaveDir);
                string path = SavePath();
                if (File.Exists(path))
                    data = JsonUtility.FromJson<ProgressionData>(File.ReadAllText(path));
                else
                {
                    data = new ProgressionData();
                    data.requisitionPoints = BalanceConfig.StartingRequisition.Value;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[SpaceMarine] Не удалось загрузить прогресс: {e.Message}");
                // Файл не затираем: без загруженного персонажа прогресс не сохраняется.
                loadedFor = null;
                data = new ProgressionData();
                data.requisitionPoints = BalanceConfig.StartingRequisition.Value;
            }
            // Sanitising and saving also run after a failed load, but `SaveProgress` returns early
            // then because `loadedFor` is null.
            Sanitize();
            data.characterName = characterName;
            SaveProgress();
        }

        private void Sanitize()
        {
            if (data == null) data = new ProgressionData();
            if (data.unlockedWeapons == null) data.unlockedWeapons = new System.Collections.Generic.List<string>();

            // Неизвестные оружия вычищаются, бесплатные добавляются; активное оружие должно быть открыто.
            data.unlockedWeapons.RemoveAll(id => !WarhammerArmory.Exists(id));
            foreach (WeaponDef w in WarhammerArmory.Weapons)
                if (w.cost == 0 && !data.unlockedWeapons.Contains(w.id)) data.unlockedWeapons.Add(w.id);
            if (!data.unlockedWeapons.Contains(data.activeWeaponId) || !WarhammerArmory.Exists(data.activeWeaponId))
                data.activeWeaponId = "combatknife";

            // Clamping keeps the rank usable as an index into the 8-entry stat tables below.
            data.armorRank = Mathf.Clamp(data.armorRank, 1, 7);
            data.bonusHealthLevel = Mathf.Clamp(data.bonusHealthLevel, 0, MaxHealthLevel);
            data.bonusStaminaLevel = Mathf.Clamp(data.bonusStaminaLevel, 0, MaxStaminaLevel);
            data.bonusArmorLevel = Mathf.Clamp(data.bonusArmorLevel, 0, MaxArmorLevel);
            data.bonusRegenLevel = Mathf.Clamp(data.bonusRegenLevel, 0, MaxRegenLevel);
            data.bonusDamageLevel = Mathf.Clamp(data.bonusDamageLevel, 0, MaxDamageLevel);
        }

        public void SaveProgress()
        {
            // Без загруженного персонажа сохранять нечего — не затираем прогресс пустышкой.
            if (loadedFor == null) return;
            try
            {
                Directory.CreateDirectory(SaveDir);
                File.WriteAllText(SavePath(), JsonUtility.ToJson(data, true));
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[SpaceMarine] Не удалось сохранить прогресс: {e.Message}");
            }
        }

        public void AddXP(int amount)
        {
            // No character is bound, so the XP is dropped and not just left unsaved.
            if (loadedFor == null) return;
            // XP is scaled and rounded, and never negative. Half of it, rounded down, is also
            // added as requisition, so 5 XP gives 2 points.
            int gained = Mathf.Max(0, Mathf.RoundToInt(amount * BalanceConfig.XpScale.Value));
            data.currentXP += gained;
            data.requisitionPoints += gained / 2;

            // Новый уровень — за квадратичный рост опыта; за каждый полученный уровень — очки.
            int newLevel = 1 + (int)Math.Sqrt(data.currentXP / 80.0);
            if (newLevel > data.level)
            {
                // One gain can skip several levels; each gives 25 points times the XP scale. Going
                // from level 1 to 3 at scale 1 gives 50.
                int levels = newLevel - data.level;
                data.level = newLevel;
                int reward = Mathf.RoundToInt(levels * 25 * BalanceConfig.XpScale.Value);
                data.requisitionPoints += reward;
                if (MessageHud.instance != null)
                    MessageHud.instance.ShowMessage(MessageHud.MessageType.Center,
                        $"<color=#FFD700>★ ПОВЫШЕНИЕ УРОВНЯ! УРОВЕНЬ {data.level} ★</color>\n" +
                        $"<color=#00FFFF>+{reward} очков реквизиции [{BalanceConfig.KeyArmory.Value} — Арсенал]</color>");
            }
            SaveProgress();
        }

        public void OnEnemyKilled(Character victim)
        {
            if (victim == null) return;
            // The kill counter also goes up when `AddXP` later drops the XP because no character
            // is bound.
            data.totalKills++;
            int xpReward = 20;
            // Bosses give 600 XP, others by max health: over 500 gives 120, over 200 gives 50,
            // anything else 20.
            if (victim.IsBoss()) xpReward = 600;
            else if (victim.GetMaxHealth() > 500f) xpReward = 120;
            else if (victim.GetMaxHealth() > 200f) xpReward = 50;

            AddXP(xpReward);
        }

        private float nextCraftXp = 0f;
        private float nextBuildXp = 0f;

        public void OnCrafted()
        {
            data.totalCrafts++;
            // The craft counter always goes up, but crafting gives XP at most once every 20 s.
            if (Time.time >= nextCraftXp)
            {
                nextCraftXp = Time.time + 20f;
                AddXP(5);
            }
        }

        public void OnBuilt()
        {
            // Building counts nothing and gives XP at most once every 60 s.
            if (Time.time >= nextBuildXp)
            {
                nextBuildXp = Time.time + 60f;
                AddXP(2);
            }
        }

        // База по рангу плюс купленные улучшения.
        private static readonly float[] ArmorByRank = { 0f, 6f, 12f, 20f, 30f, 42f, 56f, 70f };
        private static readonly float[] HealthByRank = { 0f, 10f, 15f, 22f, 32f, 45f, 60f, 80f };
        private static readonly float[] StaminaByRank = { 0f, 5f, 8f, 12f, 16f, 20f, 25f, 30f };
        private static readonly float[] CarryByRank = { 0f, 30f, 50f, 75f, 100f, 125f, 150f, 175f };
        private static readonly float[] RegenByRank = { 0f, 0.05f, 0.1f, 0.15f, 0.25f, 0.35f, 0.5f, 0.7f };

        // Цена очередного ранга: Неофит → ... → Примарх.
        private static readonly int[] RankCost = { 0, 150, 300, 500, 800, 1200, 1800 };

        public string GetRankTitle(int rank)
        {
            switch (rank)
            {
                case 1: return "Неофит (Scout)";
                case 2: return "Боевой Брат (Battle-Brother)";
                case 3: return "Ветеран Астартес (Veteran)";
                case 4: return "Сержант Роты (Sergeant)";
                case 5: return "Капитан Астартес (Captain)";
                case 6: return "Магистр Ордена (Chapter Master)";
                case 7: return "ПРИМАРХ (Primarch)";
                default: return "Имперский Воитель";
            }
        }

        public int GetRankUpgradeCost()
        {
            // Rank 7 and any rank outside the table return 999999 as the cost.
            if (data.armorRank < 1 || data.armorRank >= RankCost.Length) return 999999;
            return RankCost[data.armorRank];
        }

        public int GetNextRankRequiredTier()
        {
            // The required tier follows the current rank, capped at 6. Rank 7 therefore still
            // reports 6.
            return Mathf.Clamp(data.armorRank, 1, 6);
        }

        private int RankIndex() => Mathf.Clamp(data.armorRank, 1, 7);
        private static float Scale(float v) => v * BalanceConfig.ArmorStatScale.Value;

        /// <summary>
        /// For example, rank 3 with armour upgrade level 4 gives (20 + 4 × 2) = 28, times the
        /// armour scale.
        /// </summary>
        public float GetCurrentArmorBonus() => Scale(ArmorByRank[RankIndex()] + data.bonusArmorLevel * 2f);
        public float GetCurrentHealthBonus() => Scale(HealthByRank[RankIndex()] + data.bonusHealthLevel * 3f);
        public float GetCurrentStaminaBonus() => Scale(StaminaByRank[RankIndex()] + data.bonusStaminaLevel * 3f);
        public float GetCurrentCarryBonus() => Scale(CarryByRank[RankIndex()]);
        public float GetCurrentRegenRate() => Scale(RegenByRank[RankIndex()] + data.bonusRegenLevel * 0.05f);
        /// <summary>
        /// Not scaled by the armour setting; each damage level adds 2%, so level 10 gives 1.2.
        /// </summary>
        public float GetCurrentDamageMultiplier() => 1.0f + (data.bonusDamageLevel * 0.02f);
    }
}

/*
 * Declares the mod's tunable settings as static BepInEx config entries and binds them all in Bind,
 * which must run once before any other code reads a field, since each field stays null until then.
 * Bind picks up any value already saved under the same section and key, or else the default given
 * in its call. Entries given an AcceptableValueRange are held inside that range. The numbered
 * section names keep the settings grouped in this order in the config file, and other code reads
 * each setting through the entry's Value.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ValheimSpaceMarineMod
{
    // ============================ Настройки ============================
    public static class BalanceConfig
    {
        public static ConfigEntry<bool> BossGating;
        public static ConfigEntry<int> StartingRequisition;
        public static ConfigEntry<float> XpScale;

        public static ConfigEntry<float> DamageScale;
        public static ConfigEntry<float> BossDamageScale;
        public static ConfigEntry<bool> FriendlyFire;

        public static ConfigEntry<bool> InfiniteEitr;
        public static ConfigEntry<float> ArmorStatScale;

        public static ConfigEntry<int> AllyRequiredTier;
        public static ConfigEntry<float> AllyCooldown;
        public static ConfigEntry<float> AllyHealth;
        public static ConfigEntry<float> AllyLifetime;
        public static ConfigEntry<float> AllyEarlyPower;

        public static ConfigEntry<bool> ClampShawItems;
        public static ConfigEntry<bool> ClampShawRecipes;

        public static ConfigEntry<KeyCode> KeyArmor, KeyArmory, KeyCycleWeapon, KeyDropPod;

        public static void Bind(ConfigFile c)
        {
            // The overloads taking a plain string register no range, so the booleans and key codes
            // here carry only a description, while the numeric entries pass a ConfigDescription
            // with a range.
            BossGating = c.Bind("1. Progression", "BossGating", true,
                "Оружие, ранги брони и союзник открываются только после победы над боссами Вальхейма "
                + "(Эйктюр, Древний, Костемас, Модер, Яглут, Королева). false = только очки реквизиции.");
            // A saved value outside its range is clamped when read, so StartingRequisition = 9000
            // in the file comes back as 5000, and -5 comes back as 0.
            StartingRequisition = c.Bind("1. Progression", "StartingRequisition", 40,
                new ConfigDescription("Очки реквизиции нового персонажа.", new AcceptableValueRange<int>(0, 5000)));
            XpScale = c.Bind("1. Progression", "XpScale", 1f,
                new ConfigDescription("Множитель получаемого опыта и очков реквизиции.", new AcceptableValueRange<float>(0.1f, 10f)));

            DamageScale = c.Bind("2. Combat", "DamageScale", 1.0f,
                new ConfigDescription("Общий множитель урона оружия 40k (1.0 = сбалансировано под ваниль).", new AcceptableValueRange<float>(0.1f, 5f)));
            // At the default 0.6 the described boss damage is 60 percent of normal; the range 0.1
            // to 2 allows anything from a tenth up to double.
            BossDamageScale = c.Bind("2. Combat", "BossDamageScale", 0.6f,
                new ConfigDescription("Множитель урона по боссам для оружия 40k (снарядов, огнемёта, вирусной бомбы).", new AcceptableValueRange<float>(0.1f, 2f)));
            FriendlyFire = c.Bind("2. Combat", "FriendlyFire", false,
                "false = оружие 40k не бьёт постройки игроков, прирученных животных, союзников и игроков без PvP.");

            InfiniteEitr = c.Bind("3. Armor", "InfiniteEitr", false,
                "true = как в версии 2.0: в силовой броне Eitr всегда 50.");
            ArmorStatScale = c.Bind("3. Armor", "ArmorStatScale", 1.0f,
                new ConfigDescription("Множитель бонусов силовой брони (здоровье, броня, выносливость, регенерация).", new AcceptableValueRange<float>(0.1f, 5f)));

            // Range 0 to 7; per its description 0 makes the ally available at once and 3 only from
            // tier 3.
            AllyRequiredTier = c.Bind("4. Ally", "RequiredTier", 0,
                new ConfigDescription("Тир, с которого доступен дроп-под с союзником (0 = сразу, 3 = после Костемаса).", new AcceptableValueRange<int>(0, 7)));
            // In seconds: 600 is ten minutes, and 0, the lowest allowed, leaves no wait between
            // calls.
            AllyCooldown = c.Bind("4. Ally", "CooldownSeconds", 600f,
                new ConfigDescription("Перезарядка вызова союзника, секунды.", new AcceptableValueRange<float>(0f, 7200f)));
            AllyHealth = c.Bind("4. Ally", "Health", 500f,
                new ConfigDescription("Здоровье союзника (в версии 2.0 было 1500).", new AcceptableValueRange<float>(50f, 5000f)));
            AllyLifetime = c.Bind("4. Ally", "LifetimeSeconds", 180f,
                new ConfigDescription("Через сколько секунд союзник уходит.", new AcceptableValueRange<float>(10f, 3600f)));
            // Described as the ally's health and damage multiplier before the first boss, rising
            // to 1.0 by tier 3; the lowest allowed value, 0.1, is a tenth of full strength.
            AllyEarlyPower = c.Bind("4. Ally", "EarlyPower", 0.3f,
                new ConfigDescription("Сила союзника до первого босса (множитель здоровья и урона); растёт до 1.0 к тиру 3.", new AcceptableValueRange<float>(0.1f, 1f)));

            ClampShawItems = c.Bind("5. Shawesomes items", "ClampItemStats", true,
                "Привести характеристики предметов Shawesomes_Warhammer40k к уровню ванильных тиров "
                + "(урон, блок, броня, прочность, еда).");
            ClampShawRecipes = c.Bind("5. Shawesomes items", "ClampRecipes", true,
                "Если у предметов Shawesomes есть рецепты — заменить материалы на ванильные по тирам.");

            // Key entries are written by KeyCode name, so the file holds lines such as ToggleArmor
            // = B; the extra F8 key named for the armory is not a setting here.
            KeyArmor = c.Bind("6. Keys", "ToggleArmor", KeyCode.B, "Надеть/снять силовую броню.");
            KeyArmory = c.Bind("6. Keys", "Armory", KeyCode.V, "Открыть арсенал (также F8).");
            KeyCycleWeapon = c.Bind("6. Keys", "CycleWeapon", KeyCode.G, "Следующее оружие.");
            KeyDropPod = c.Bind("6. Keys", "DropPod", KeyCode.N, "Вызвать дроп-под с союзником.");
        }
    }
}

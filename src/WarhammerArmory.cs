/*
 * Holds the fixed catalogue of weapon definitions and looks them up by id. The list is built once
 * when the class is first used. Both lookups scan it in order with a case-insensitive ordinal
 * comparison, so the first matching entry wins. Get never returns null, because an unknown id
 * yields the first entry; a caller that must tell a real match from that fallback checks Exists
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValheimSpaceMarineMod {
    /// <summary>
    /// Only static members are declared, so it is used without an instance.
    /// </summary>
    public class WarhammerArmory {
        /// <summary>
        /// Entries are grouped by their first integer argument, which rises from 0 to 6 down the
        /// list. Order matters: the entry at index 0 (combatknife) is Get's fallback, and an
        /// earlier entry hides any later one with the same id. UniversalProjectile reads these ids:
        /// "needle_pistol" gets its pierce and poison split, "plasmarifle" gets the slower flight,
        /// 4-unit blast and pierce and fire split, and "lascannon" and "multimelta" get 3-unit
        /// blasts and a beam. "virusbomb" matches none of them, so it would get the 2.5 default and
        /// the pierce and blunt split.
        /// </summary>
        public static readonly List<WeaponDef> Weapons = new List<WeaponDef> {
            new WeaponDef("combatknife", "⚔ Боевой нож Астартес", "Ближний бой", "Быстрый армейский нож. Минимальный расход сил.",
                0, 0, false, 16f, 5f, 0.25f, new Color(0.8f, 0.8f, 0.8f)),
            new WeaponDef("needle_pistol", "☠\uFE0F Токсичный Иглострел", "Дальний бой", "Бесшумные иглы с ядом. Слабый, но стартовый.",
                0, 0, true, 14f, 6f, 0.7f, new Color(0.3f, 1f, 0.5f)),
            new WeaponDef("chainsword", "⚔ Астартес Цепной меч", "Ближний бой", "Режущие зубья из мономолекулярной стали, классика космодесанта.",
                0, 90, false, 24f, 10f, 0.3f, new Color(1f, 0.3f, 0.1f)),
            new WeaponDef("boltpistol", "💥 Болт-пистолет Астартес", "Дальний бой", "Компактный полуавтоматический калибр .50 для боя на ходу.",
                0, 110, true, 20f, 9f, 0.6f, new Color(1f, 0.6f, 0.2f)),

            new WeaponDef("chainaxe", "🪓 Цепной топор Кхорна", "Ближний бой", "Тяжёлый рубящий топор ярости с повышенным уроном по броне.",
                1, 160, false, 48f, 14f, 0.38f, new Color(0.9f, 0.1f, 0.1f)),
            new WeaponDef("shotgun", "🔥 Штурмовой Дробовик", "Дальний бой", "Дробь ближнего боя с широким разлётом и отталкиванием.",
                1, 150, true, 48f, 14f, 1.1f, new Color(1f, 0.5f, 0.1f)),
            new WeaponDef("bolter", "💥 Болтер «Годвин» .75", "Дальний бой", "Масс-реактивные разрывные мини-ракеты космодесанта.",
                1, 190, true, 34f, 12f, 0.5f, new Color(1f, 0.6f, 0.1f)),

            new WeaponDef("powersword", "⚡ Имперский Силовой меч", "Ближний бой", "Лезвие в силовом поле расщепляет материю, урон молнией.",
                2, 260, false, 66f, 15f, 0.34f, new Color(0.2f, 0.8f, 1f)),
            new WeaponDef("guardianspear", "🔱 Копьё Стража Кустодиев", "Ближний бой", "Дальний колющий выпад, повышенная дистанция поражения.",
                2, 270, false, 62f, 15f, 0.38f, new Color(1f, 0.85f, 0.2f)),
            new WeaponDef("heavyflamer", "🔥 Огнемёт Саламандр", "Дальний бой", "Конус прометиевого огня. Урон за тик мал, но бьёт по площади.",
                2, 300, true, 14f, 4f, 0.25f, new Color(1f, 0.4f, 0.05f)),

            new WeaponDef("lightningclaws", "⚡ Силовые когти Терминатора", "Ближний бой", "Стремительные парные удары молниями в ближнем бою.",
                3, 450, false, 84f, 15f, 0.28f, new Color(0.4f, 0.8f, 1f)),
            new WeaponDef("crozius", "✝\uFE0F Крозиус Арканум", "Ближний бой", "Священный скипетр Капеллана, дополнительный духовный урон.",
                3, 450, false, 86f, 16f, 0.4f, new Color(1f, 0.9f, 0.3f)),
            new WeaponDef("powerfist", "🥊 Силовой кулак Астартес", "Ближний бой", "Тяжёлый сокрушительный удар огромной кинетической силы.",
                3, 520, false, 95f, 20f, 0.5f, new Color(0.3f, 0.7f, 1f)),
            new WeaponDef("stormbolter", "⚡ Штурмболтер Терминатора", "Дальний бой", "Скорострельный болтер Терминатора.",
                3, 420, true, 38f, 14f, 0.45f, new Color(1f, 0.7f, 0.2f)),
            new WeaponDef("heavybolter", "💥 Тяжелый болтер Астартес", "Дальний бой", "Высокая скорострельность и подавляющая огневая мощь.",
                3, 520, true, 44f, 16f, 0.4f, new Color(1f, 0.5f, 0.1f)),

            new WeaponDef("thunderhammer", "🔨 Громовой молот Астартес", "Ближний бой", "Мощный удар с оглушающей ударной волной молний.",
                4, 800, false, 120f, 24f, 0.55f, new Color(0.3f, 0.9f, 1f)),
            new WeaponDef("plasmarifle", "⚡ Плазмаган Mk-II", "Дальний бой", "Сгустки перегретой плазмы с тепловым взрывом.",
                4, 850, true, 86f, 20f, 0.7f, new Color(0.2f, 0.85f, 1f)),

            new WeaponDef("relicblade", "🗡\uFE0F Реликварный клинок Калибана", "Ближний бой", "Освящённый древний меч, наносит священный урон духом.",
                5, 1300, false, 140f, 22f, 0.4f, new Color(1f, 0.95f, 0.6f)),
            new WeaponDef("multimelta", "🔴 Мельтаган Термический", "Дальний бой", "Сверхгорячий луч ближней дистанции, плавящий броню.",
                5, 1300, true, 130f, 24f, 0.9f, new Color(1f, 0.2f, 0.1f)),

            new WeaponDef("lascannon", "⚡ Тяжелая Лазпушка", "Дальний бой", "Дальнобойный когерентный бронебойный лазерный импульс.",
                6, 1800, true, 200f, 30f, 1.2f, new Color(0.1f, 0.7f, 1f)),
            new WeaponDef("virusbomb", "☣\uFE0F ВИРУСНАЯ БОМБА «ПОЖИРАТЕЛЬ ЖИЗНИ»", "Супероружие", "Орбитальный залп Экстерминатуса. Тратит 60 выносливости, перезарядка 90 с. Ударная волна 15 м + токсичное облако.",
                6, 2500, true, 100f, 60f, 90f, new Color(0.1f, 1f, 0.2f))
        };

        /// <summary>
        /// Linear scan, fine for a list this small; a null id matches nothing and falls through to
        /// the fallback.
        /// </summary>
        public static WeaponDef Get(string id) {
            foreach (WeaponDef w in Weapons) {
                if (w.id.Equals(id, StringComparison.OrdinalIgnoreCase)) return w;
            }
            // An unknown id quietly becomes the first entry, not an error.
            return Weapons[0];
        }
        
        /// <summary>
        /// Uses the same comparison as Get, so it returns true exactly when Get finds a real match
        /// instead of falling back.
        /// </summary>
        public static bool Exists(string id) {
            foreach (WeaponDef w in Weapons) {
                if (w.id.Equals(id, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }
    }
}

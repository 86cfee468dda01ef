/*
 * Describes one armoury weapon as plain data filled in by the constructor. Damage is given either
 * scaled by the balance setting, or with the progression damage multiplier added on top for
 * display.
 */
using UnityEngine;

namespace ValheimSpaceMarineMod
{
    // Описание одного оружия арсенала.
    public class WeaponDef
    {
        public string id, name, category, desc;
        public int tier, cost;
        public bool isRanged;
        public float damage;                 // базовый урон, умножается на настройку баланса
        public float staminaCost, cooldown;
        public Color fxColor;

        public WeaponDef(string id, string name, string category, string desc, int tier, int cost,
            bool isRanged, float damage, float staminaCost, float cooldown, Color fxColor)
        {
            this.id = id; this.name = name; this.category = category; this.desc = desc;
            this.tier = tier; this.cost = cost; this.isRanged = isRanged; this.damage = damage;
            this.staminaCost = staminaCost; this.cooldown = cooldown; this.fxColor = fxColor;
        }

        /// <summary>
        /// Used for actual hits; the upgrade multiplier is not applied here.
        /// </summary>
        public float BaseDamage() => damage * BalanceConfig.DamageScale.Value;

        // Полный итоговый урон с учётом множителя прокачки — для отображения игроку.
        public float DisplayDamage()
        {
            // With no progression manager the multiplier is 1, so the value shown equals
            // `BaseDamage`.
            float mult = SpaceMarinePlugin.Progression != null
                ? SpaceMarinePlugin.Progression.GetCurrentDamageMultiplier() : 1f;
            return BaseDamage() * mult;
        }
    }
}

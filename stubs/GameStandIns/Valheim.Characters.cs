// Stand-in for Valheim's characters (the game, which cannot be had here; global namespace as in
// the game): damage and death, a creature's plain attack on the nearest foe, equipment by item
// type, the item attack, and the player's food stats, stamina, input and building.
// Methods the mod patches with Harmony are kept from inlining, so that the patches always run.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface IDestructible
{
    void Damage(HitData hit);
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier;
            m_chop *= multiplier; m_pickaxe *= multiplier; m_fire *= multiplier; m_frost *= multiplier;
            m_lightning *= multiplier; m_poison *= multiplier; m_spirit *= multiplier;
        }

        /// <summary>What a character loses: chop and pickaxe only work on trees and rocks.</summary>
        public float GetTotalDamage()
            => m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
    }

    public DamageTypes m_damage;
    public Vector3 m_point, m_dir;
    public float m_pushForce;
    private Character m_attacker;

    public void SetAttacker(Character attacker) => m_attacker = attacker;
    public Character GetAttacker() => m_attacker;
}

public class Character : MonoBehaviour, IDestructible
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Boss }

    public string m_name = "";
    public Faction m_faction = Faction.ForestMonsters;
    public bool m_boss, m_tamed;
    public float m_health = 10f;
    public string m_defeatSetGlobalKey = "";
    private HitData m_lastHit;
    private float m_currentHealth, m_maxHealth;

    protected virtual void Awake()
    {
        m_maxHealth = m_currentHealth = m_health;
    }

    public bool IsTamed() => m_tamed;
    public bool IsBoss() => m_boss;
    public Faction GetFaction() => m_faction;
    public float GetHealth() => m_currentHealth;
    public void SetHealth(float health) => m_currentHealth = Mathf.Min(health, m_maxHealth);
    public float GetMaxHealth() => m_maxHealth;

    public void SetMaxHealth(float health)
    {
        m_maxHealth = health;
        m_currentHealth = Mathf.Min(m_currentHealth, health);
    }

    public void Heal(float hp, bool showText) => m_currentHealth = Mathf.Min(m_currentHealth + hp, m_maxHealth);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_currentHealth <= 0f) return;
        m_lastHit = hit;
        // No armor or damage modifiers are applied here: the total is subtracted unchanged, while
        // the game first reduces a hit by the target's resistances and armor before it lowers
        // health.
        float damage = hit.m_damage.GetTotalDamage();
        m_currentHealth -= damage;
        System.Console.WriteLine($"[damage] {m_name} -{damage:0.#} ({Mathf.Max(0f, m_currentHealth):0.#}/{m_maxHealth:0.#})");
        if (m_currentHealth <= 0f) OnDeath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDeath()
    {
        System.Console.WriteLine($"[death] {m_name}");
        if (!string.IsNullOrEmpty(m_defeatSetGlobalKey)) ZoneSystem.instance.SetGlobalKey(m_defeatSetGlobalKey);
        ZNetScene.instance.Destroy(gameObject);
    }
}

public class Humanoid : Character
{
    private const float Reach = 3f;

    public ItemDrop m_unarmedWeapon;
    public GameObject[] m_defaultItems = new GameObject[0];
    protected Inventory m_inventory = new Inventory();
    // right hand, helmet, chest, legs, shoulder
    private ItemDrop.ItemData[] m_equipment = new ItemDrop.ItemData[5];
    private ItemDrop.ItemData m_hiddenRightItem;
    private float m_nextAiAttack;

    public ItemDrop.ItemData RightItem => m_equipment[0];

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory();
        m_equipment = new ItemDrop.ItemData[5];
        foreach (GameObject prefab in m_defaultItems)
        {
            var item = m_inventory.AddItem(prefab, 1);
            if (item != null) EquipItem(item, false);
        }
    }

    public Inventory GetInventory() => m_inventory;

    private static int Slot(ItemDrop.ItemData item)
    {
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Helmet: return 1;
            case ItemDrop.ItemData.ItemType.Chest: return 2;
            case ItemDrop.ItemData.ItemType.Legs: return 3;
            case ItemDrop.ItemData.ItemType.Shoulder: return 4;
            case ItemDrop.ItemData.ItemType.None:
            case ItemDrop.ItemData.ItemType.Material:
            case ItemDrop.ItemData.ItemType.Consumable: return -1;
            // Shields and bows fall into slot 0 with the weapons, so equipping one replaces the
            // other; the game holds shields and bows in the left hand, beside a one-handed weapon
            // in the right.
            default: return 0;
        }
    }

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        int slot = Slot(item);
        if (slot < 0) return false;
        if (m_equipment[slot] != null) m_equipment[slot].m_equipped = false;
        m_equipment[slot] = item;
        item.m_equipped = true;
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        for (int i = 0; i < m_equipment.Length; i++)
            if (item != null && m_equipment[i] == item) { m_equipment[i] = null; item.m_equipped = false; }
    }

    protected IEnumerable<ItemDrop.ItemData> EquippedArmor() => m_equipment.Skip(1).Where(i => i != null);

    /// <summary>The characters of another faction that a sphere touches.</summary>
    private IEnumerable<Character> FoesIn(Vector3 centre, float radius)
        => Physics.OverlapSphere(centre, radius).Select(c => c.GetComponentInParent<Character>())
            .Where(c => c != null && c != this && c.GetFaction() != GetFaction()).Distinct();

    /// <summary>The item's attack: spends its stamina and hits the foes just ahead with the item's damages.</summary>
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        ItemDrop.ItemData item = RightItem ?? m_unarmedWeapon?.m_itemData;
        Attack attack = item == null ? null : secondaryAttack ? item.m_shared.m_secondaryAttack : item.m_shared.m_attack;
        if (attack == null) return false;
        if (this is Player player)
        {
            if (player.GetStamina() < attack.m_attackStamina) return false;
            player.UseStamina(attack.m_attackStamina);
        }
        foreach (Character c in FoesIn(transform.position + transform.forward * 1.5f + Vector3.up, 1.5f).ToList())
        {
            // The item's base damages are used as they are. Quality adds nothing from
            // m_damagesPerLevel, and m_attackEitr is never checked or spent. The game scales
            // damage by quality and needs eitr for such attacks.
            var hit = new HitData { m_damage = item.m_shared.m_damages, m_point = c.transform.position + Vector3.up, m_dir = transform.forward };
            hit.SetAttacker(this);
            c.Damage(hit);
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowHandItems(bool onlyRightHand, bool animation)
    {
        if (m_hiddenRightItem == null) return;
        EquipItem(m_hiddenRightItem);
        m_hiddenRightItem = null;
    }

    /// <summary>Attaches the equipped items' models in the game; there is nothing to draw here.</summary>
    private void SetupEquipment() { }

    /// <summary>A creature's plain fight: about once a second it hits the nearest foe within reach.</summary>
    private void Update()
    {
        if (Time.time < m_nextAiAttack || RightItem == null || m_tamed) return;
        m_nextAiAttack = Time.time + 1f;
        Character foe = FoesIn(transform.position, Reach).Where(c => !c.IsTamed())
            .OrderBy(c => Vector3.Distance(c.transform.position, transform.position)).FirstOrDefault();
        if (foe == null) return;
        Vector3 toFoe = foe.transform.position - transform.position;
        transform.rotation = Quaternion.LookRotation(new Vector3(toFoe.x, 0f, toFoe.z));
        StartAttack(foe, false);
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public string m_playerName = "";
    public float m_maxCarryWeight = 300f;
    public float m_baseHP = 25f, m_baseStamina = 50f, m_staminaRegen = 6f;
    public bool m_pvp;
    private float m_stamina, m_maxStamina, m_eitr, m_staminaRegenAt;

    protected override void Awake()
    {
        m_health = m_baseHP;
        m_faction = Faction.Players;
        base.Awake();
        m_maxStamina = m_stamina = m_baseStamina;
    }

    public string GetPlayerName() => m_playerName;
    public bool IsPVPEnabled() => m_pvp;
    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public void AddStamina(float v) => m_stamina = Mathf.Min(m_stamina + v, m_maxStamina);

    public void UseStamina(float v)
    {
        m_stamina = Mathf.Max(0f, m_stamina - v);
        m_staminaRegenAt = Time.time + 1f;
    }

    public float GetEitr() => m_eitr;
    public void AddEitr(float v) => m_eitr += v;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        // Eaten food adds nothing here, so the values are always the base ones; the game adds each
        // active food's health, stamina and eitr to these.
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateFood(float dt, bool forceUpdate)
    {
        GetTotalFoodValue(out float hp, out float stamina, out _);
        SetMaxHealth(hp);
        m_maxStamina = stamina;
        m_stamina = Mathf.Min(m_stamina, stamina);
    }

    /// <summary>
    /// Sums the base m_armor of the equipped helmet, chest, legs and shoulder items; unlike the
    /// game, quality adds nothing from m_armorPerLevel.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetBodyArmor() => EquippedArmor().Sum(i => i.m_shared.m_armor);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => !Console.IsVisible() && (Chat.instance == null || !Chat.instance.IsChatDialogWindowVisible());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool PlacePiece(Piece piece)
    {
        GameObject placed = Object.Instantiate(piece.gameObject, transform.position + transform.forward * 2f, transform.rotation);
        placed.SetActive(true);
        System.Console.WriteLine("[build] " + piece.gameObject.name);
        return true;
    }

    private void Update()
    {
        UpdateFood(Time.deltaTime, false);
        if (Time.time >= m_staminaRegenAt) AddStamina(m_staminaRegen * Time.deltaTime);
        if (TakeInput() && Input.GetMouseButton(0)) StartAttack(null, false);
    }
}

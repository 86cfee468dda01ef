// Stand-in for Valheim's items, inventory, object database, recipes, pieces and effect prefabs
// (the game, which cannot be had here; global namespace as in the game).
using System.Collections.Generic;
using UnityEngine;

public class Attack
{
    public float m_attackStamina, m_attackEitr;

    public Attack Clone() => (Attack)MemberwiseClone();
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public enum ItemType { None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Legs, TwoHandedWeapon, Torch, Shoulder }

        public int m_stack = 1;
        public bool m_equipped;
        public GameObject m_dropPrefab;
        public SharedData m_shared = new SharedData();
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public class SharedData
        {
            public string m_name = "", m_description = "";
            public ItemType m_itemType;
            public int m_maxQuality = 1;
            public float m_armor, m_armorPerLevel, m_blockPower, m_blockPowerPerLevel;
            public float m_maxDurability = 100f, m_durabilityPerLevel;
            public bool m_useDurability = true;
            public HitData.DamageTypes m_damages, m_damagesPerLevel;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack;
            public float m_food, m_foodStamina, m_foodEitr, m_foodBurnTime, m_foodRegen;
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width, m_height;

    public Inventory(int width = 8, int height = 4) { m_width = width; m_height = height; }

    public ItemDrop.ItemData GetItem(string name) => m_inventory.Find(i => i.m_shared.m_name == name);

    /// <summary>A copy of the prefab's item (sharing its shared data) in a free slot; null when full.</summary>
    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        // Counts entries, not stacks. Each call takes a new slot even for a stackable item, and
        // the amount is not capped; the game's inventory fills existing stacks first.
        if (m_inventory.Count >= m_width * m_height) return null;
        var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_stack = amount;
        item.m_dropPrefab = prefab;
        m_inventory.Add(item);
        return item;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; private set; }
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
}

public class Recipe : Object
{
    public ItemDrop m_item;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
    public int m_minStationLevel = 1;
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1, m_amountPerLevel = 1;
    }
}

public class Aoe : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
}

public class Projectile : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
}

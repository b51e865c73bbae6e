// Stand-in for the game's classes that the plug-in patches and calls: items, crafting, eating, status
// effects and stations, with no grids, timers or networking.
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public int m_stack = 1;

        public class SharedData
        {
            public string m_name;
            public ItemType m_itemType;
            public float m_food, m_foodStamina, m_foodEitr, m_foodBurnTime;
        }

        public enum ItemType { Material, Consumable }
    }
}

public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
}

/// <summary>The item prefabs by name.</summary>
public static class ObjectDB
{
    public static readonly Dictionary<string, ItemDrop> m_itemByName = new Dictionary<string, ItemDrop>();
}

public struct Vector2i
{
    public int x, y;
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, Vector2i position, bool pickedUp, bool silent, bool fromCraft)
    {
        ItemDrop prefab;
        if (!ObjectDB.m_itemByName.TryGetValue(name, out prefab)) return null;
        // Quality, variant, crafter and slot position are ignored and free space is never checked;
        // the game stores the crafter on the item and refuses an item when the grid is full.
        ItemDrop.ItemData item = new ItemDrop.ItemData { m_shared = prefab.m_itemData.m_shared, m_stack = stack };
        m_inventory.Add(item);
        return item;
    }

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp, bool silent)
    {
        return AddItem(name, stack, quality, variant, crafterID, crafterName, new Vector2i(), pickedUp, silent, false);
    }
}

public class InventoryGui : MonoBehaviour
{
    public Recipe m_craftRecipe;

    public void DoCrafting(Player player)
    {
        // Only adds the recipe's item; the game's crafting also checks for and takes the required
        // resources.
        player.GetInventory().AddItem(m_craftRecipe.m_item.m_itemData.m_shared.m_name, m_craftRecipe.m_amount, 1, 0, 0, player.GetPlayerName(), false, false);
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public string m_name = "";
    private readonly Inventory m_inventory = new Inventory();
    private readonly List<Food> m_foods = new List<Food>();
    private readonly SEMan m_seman = new SEMan();

    public class Food
    {
        public ItemDrop.ItemData m_item;
        public float m_time, m_health, m_stamina, m_eitr;
    }

    public string GetPlayerName() { return m_name; }
    public Inventory GetInventory() { return m_inventory; }
    public List<Food> GetFoods() { return m_foods; }
    public SEMan GetSEMan() { return m_seman; }

    /// <summary>Adds the food, or refreshes the entry of a food of the same name, from the item's shared data.</summary>
    public bool EatFood(ItemDrop.ItemData item)
    {
        ItemDrop.ItemData.SharedData s = item.m_shared;
        // Any item is eaten and the list has no cap, whereas the game allows three foods at once
        // and refuses a food that is not yet ready to be eaten again.
        Food f = m_foods.Find(x => x.m_item.m_shared.m_name == s.m_name);
        if (f == null) m_foods.Add(f = new Food());
        f.m_item = item;
        f.m_time = s.m_foodBurnTime;
        f.m_health = s.m_food;
        f.m_stamina = s.m_foodStamina;
        f.m_eitr = s.m_foodEitr;
        return true;
    }

    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = stamina = eitr = 0;
        foreach (Food f in m_foods)
        {
            hp += f.m_health;
            stamina += f.m_stamina;
            eitr += f.m_eitr;
        }
    }
}

public class SEMan
{
    /// <summary>
    /// string.GetHashCode can change between runs on .NET, unlike the game's stable hash, so this
    /// value only holds within one process.
    /// </summary>
    public static readonly int s_statusEffectRested = "Rested".GetHashCode();
    private readonly Dictionary<int, StatusEffect> m_effects = new Dictionary<int, StatusEffect>();

    public StatusEffect GetStatusEffect(int hash)
    {
        StatusEffect se;
        return m_effects.TryGetValue(hash, out se) ? se : null;
    }

    /// <summary>Returns the effect, new or already there; the stand-in keeps no time, so there is none to reset.</summary>
    public StatusEffect AddStatusEffect(int hash, bool resetTime)
    {
        StatusEffect se = GetStatusEffect(hash);
        if (se == null) m_effects[hash] = se = new StatusEffect();
        return se;
    }
}

public class StatusEffect
{
    public float m_ttl;
}

public class CraftingStation : MonoBehaviour
{
    private static List<CraftingStation> m_allStations = new List<CraftingStation>();

    /// <summary>
    /// Stations are never removed from the list.
    /// </summary>
    public CraftingStation() { m_allStations.Add(this); }
}

public class CookingStation : MonoBehaviour { }

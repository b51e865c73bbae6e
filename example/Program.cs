// The start: plays the host's part on the stand-ins in stubs/. BepInEx loads the plug-in, then the game
// crafts each item for the local player and has the player eat it when it is food.
// Arguments: the player's Cooking level, then items "Name:health:stamina:eitr:burnSeconds", or a bare
// "Name" for an item that is not food.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using VargheimProfessions;

foreach (string arg in args.Skip(1))
{
    string[] v = arg.Split(':');
    ItemDrop prefab = new ItemDrop();
    ItemDrop.ItemData.SharedData s = prefab.m_itemData.m_shared;
    s.m_name = v[0];
    if (v.Length == 5)
    {
        float[] f = v.Skip(1).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        s.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
        s.m_food = f[0];
        s.m_foodStamina = f[1];
        s.m_foodEitr = f[2];
        s.m_foodBurnTime = f[3];
    }
    ObjectDB.m_itemByName[s.m_name] = prefab;
}
new GameObject("Workbench").AddComponent<CraftingStation>();
Player player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
player.m_name = "Ragnar";
player.transform.position = new Vector3(2, 0, 0);
Api.Levels["Cooking"] = int.Parse(args[0]);

new GameObject("BepInEx").AddComponent<VargheimCooking.Plugin>();

Console.WriteLine("Cooking ladder:");
foreach (Api.Perk p in Api.Ladders["Cooking"]) Console.WriteLine("  " + p.Level + " " + p.Name + ": " + p.Text);

InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
foreach (string arg in args.Skip(1))
{
    gui.m_craftRecipe = new Recipe { m_item = ObjectDB.m_itemByName[arg.Split(':')[0]] };
    gui.DoCrafting(player);
    ItemDrop.ItemData item = player.GetInventory().m_inventory.Last();
    string mark;
    Console.WriteLine(item.m_shared.m_name + ": " + (item.m_customData.TryGetValue("vp_cook", out mark) ? "mark " + mark : "no mark"));
    Console.WriteLine("  tooltip: " + Content.Tooltip(item));
    if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) continue;
    player.EatFood(item);
    StatusEffect rested = player.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested);
    float hp, stamina, eitr;
    player.GetTotalFoodValue(out hp, out stamina, out eitr);
    Console.WriteLine("  eaten: timer " + player.GetFoods().First(f => f.m_item == item).m_time + ", Rested " + (rested == null ? "none" : rested.m_ttl.ToString()) +
        ", food totals " + hp + " / " + stamina + " / " + eitr);
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using VargheimProfessions;
using Xunit;

// The plug-in is loaded once, as BepInEx loads it, with a settings file that sets PreservedBonus to 0.5.
// Its patches and settings hold for the whole process, and the tests of one class run one at a time.
public class CookingTests
{
    /// <summary>
    /// The text printed while the plug-in loads, which LoadRegistersTheLadderAndLogs searches.
    /// </summary>
    private static readonly string s_log;
    private static readonly InventoryGui s_gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();

    static CookingTests()
    {
        Directory.CreateDirectory("BepInEx/config");
        // The file must exist before the plug-in object is created, because BaseUnityPlugin's
        // constructor reads it from the path built from the plug-in's GUID.
        File.WriteAllText("BepInEx/config/fentetor.vargheim.cooking.cfg", "[Perks]\nPreservedBonus = 0.5\n");
        // The workbench stays at the origin, so a player at x = 2 is near a station and one at x =
        // 1000 is not.
        new GameObject("Workbench").AddComponent<CraftingStation>();
        GameObject fire = new GameObject("Fire");
        fire.transform.position = new Vector3(500, 0, 0);
        fire.AddComponent<CookingStation>();
        fire.AddComponent<Collider>();
        ItemDrop meat = new ItemDrop();
        meat.m_itemData.m_shared = new ItemDrop.ItemData.SharedData { m_name = "Meat", m_itemType = ItemDrop.ItemData.ItemType.Consumable, m_food = 60, m_foodStamina = 20, m_foodBurnTime = 1200 };
        ObjectDB.m_itemByName["Meat"] = meat;
        ItemDrop knife = new ItemDrop();
        knife.m_itemData.m_shared.m_name = "Knife";
        ObjectDB.m_itemByName["Knife"] = knife;
        // The plug-in's Awake runs inside AddComponent, so its output falls within the capture.
        s_log = Output(() => new GameObject("BepInEx").AddComponent<VargheimCooking.Plugin>());
    }

    private static string Output(Action action)
    {
        // Console.Out is restored in finally, so an action that throws does not leave later output
        // redirected.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    /// <summary>The local player Ragnar with that Cooking level, standing at x.</summary>
    private static Player Cook(int level, float x = 2)
    {
        // Api.Levels is static, so the level also holds for every later call until it is set
        // again. Each call makes a new player with an empty inventory, foods and effects, and that
        // player becomes the local player.
        Api.Levels["Cooking"] = level;
        Player player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        player.m_name = "Ragnar";
        player.transform.position = new Vector3(x, 0, 0);
        return player;
    }

    private static ItemDrop.ItemData Craft(Player player, string name = "Meat")
    {
        s_gui.m_craftRecipe = new Recipe { m_item = ObjectDB.m_itemByName[name] };
        s_gui.DoCrafting(player);
        return player.GetInventory().m_inventory.Last();
    }

    private static string Mark(ItemDrop.ItemData item) { return item.m_customData.GetValueOrDefault("vp_cook"); }

    private static float? Rested(Player player) { return player.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested)?.m_ttl; }

    /// <summary>The local player eats Meat that carries the mark.</summary>
    private static Player Eat(string mark, float x = 2)
    {
        // At level 0 the eater holds no perk, so only the mark passed in can change the outcome.
        Player player = Cook(0, x);
        ItemDrop.ItemData item = Craft(player);
        if (mark != null) item.m_customData["vp_cook"] = mark;
        player.EatFood(item);
        return player;
    }

    [Fact]
    public void LoadRegistersTheLadderAndLogs()
    {
        Assert.Contains("VargheimCooking 1.0.0 loaded.", s_log);
        Api.Perk[] ladder = Api.Ladders["Cooking"];
        Assert.Equal(new[] { 25, 30, 35, 40, 50, 60, 75 }, ladder.Select(p => p.Level));
        Assert.Equal("Camp cook", ladder[5].Name);
        Assert.Equal("Group members who eat your food within 30 m of a crafting or cooking station get +10 minutes of Rested.", ladder[5].Text);
        Assert.EndsWith("gives 10% more.", ladder[6].Text);
    }

    [Fact]
    public void SettingsFileReplacesTheDefault()
    {
        Assert.Equal("Food you cook lasts 50% longer.", Api.Ladders["Cooking"][3].Text);
    }

    [Fact]
    public void CraftingMarksFoodWithTheHeldPerks()
    {
        // Level 75 holds the perks at 40, 60 and 75, which give the letters P, C and S. Level 45
        // holds only the one at 40.
        Assert.Equal("PCS|Ragnar", Mark(Craft(Cook(75))));
        Assert.Equal("P|Ragnar", Mark(Craft(Cook(45))));
    }

    [Fact]
    public void NoMarkBelowThePerksForNonFoodAnotherPlayerOrAPickup()
    {
        // In turn: 39 is below the lowest marking perk at 40, Knife is not Consumable, Other is
        // not the local player, and the last AddItem passes pickedUp as true.
        Assert.Null(Mark(Craft(Cook(39))));
        Player player = Cook(75);
        Assert.Null(Mark(Craft(player, "Knife")));
        Assert.Null(Mark(Craft(new GameObject("Other").AddComponent<Player>())));
        Craft(player);
        Assert.Null(Mark(player.GetInventory().AddItem("Meat", 1, 1, 0, 0, "", true, false)));
    }

    [Fact]
    public void TooltipNamesTheCookAndThePerks()
    {
        Assert.Equal("<color=#ffd27a>Cooked by Ragnar</color>: lasts 50% longer, camp cook, signature dish, +10%", Content.Tooltip(Craft(Cook(75))));
        // Unmarked Meat gets no tooltip text, so the joined tooltip is empty.
        Assert.Equal("", Content.Tooltip(Craft(Cook(0))));
    }

    [Fact]
    public void PreservedFoodLastsLonger()
    {
        Player player = Cook(40);
        player.EatFood(Craft(player));
        // 1200 burn seconds times 1.5 gives 1800, because the settings file sets the bonus to 0.5.
        Assert.Equal(1800, player.GetFoods()[0].m_time);
    }

    [Fact]
    public void UnmarkedFoodGetsNoPerk()
    {
        Player player = Eat(null);
        float hp, stamina, eitr;
        player.GetTotalFoodValue(out hp, out stamina, out eitr);
        Assert.Equal((1200f, 60f, 20f), (player.GetFoods()[0].m_time, hp, stamina));
        Assert.Null(Rested(player));
    }

    [Fact]
    public void CampCookGivesRestedNearAStation()
    {
        Player player = Cook(60);
        Assert.Contains("Camp cook: Ragnar's food keeps you rested longer.", Output(() => player.EatFood(Craft(player))));
        // 600 seconds is the perk's 10 minutes. At x = 2 the player stands within 30 m of the
        // workbench.
        Assert.Equal(600, Rested(player));
    }

    [Fact]
    public void CampCookAddsToRestedAndCountsCookingStationsAndGroupCooks()
    {
        Player player = Cook(60);
        player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectRested, true).m_ttl = 300;
        player.EatFood(Craft(player));
        // The existing 300 seconds plus 600 gives 900, so the perk adds to Rested rather than
        // replacing it.
        Assert.Equal(900, Rested(player));
        // At x = 510 the player is 10 m from the fire and 510 m from the workbench, so the cooking
        // station alone qualifies.
        Assert.Equal(600, Rested(Eat("C|Ragnar", 510)));
        // Api.Group is static, so Astrid stays in the group for every later test.
        Api.Group.Add("Astrid");
        Assert.Equal(600, Rested(Eat("C|Astrid")));
    }

    [Fact]
    public void CampCookNeedsAStationAndAGroupCook()
    {
        // At x = 1000 both stations are 500 m or more away. Bjorn is neither the eater nor a group
        // member.
        Assert.Null(Rested(Eat("C|Ragnar", 1000)));
        Assert.Null(Rested(Eat("C|Bjorn")));
    }

    [Fact]
    public void SignatureDishAddsToFoodTotals()
    {
        Player player = Cook(75);
        player.EatFood(Craft(player));
        float hp, stamina, eitr;
        player.GetTotalFoodValue(out hp, out stamina, out eitr);
        // 60 and 20 times 1.1 give 66 and 22; the eitr of 0 stays 0.
        Assert.Equal((66f, 22f, 0f), (hp, stamina, eitr));
    }
}

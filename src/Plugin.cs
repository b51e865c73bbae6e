/*
 * Stamps food with the cook's perks when the local player crafts it, and applies those perks
 * later. The stamp is written into the item's custom data and reused by the tooltip, the eating
 * hook and the food-total hook. During crafting, the prefix builds the stamp in `s_tag`, the
 * `AddItem` postfixes copy it onto each food item added, and the finalizer clears it. The order
 * matters: the stamp exists only between the prefix and the finalizer, so food added at any other
 * time gets no stamp.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using VargheimProfessions;

namespace VargheimCooking
{
    [BepInPlugin(Guid, "VargheimCooking", Version)]
    [BepInDependency("fentetor.vargheim.professions", "0.4.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony id when patching.
        /// </summary>
        public const string Guid = "fentetor.vargheim.cooking";
        public const string Version = "1.0.0";
        private const string Prof = "Cooking";
        private const string Key = "vp_cook";

        /// <summary>
        /// The ladder text is built once in `Awake` from these values, while the patches read
        /// `.Value` each time they run.
        /// </summary>
        internal static ConfigEntry<int> PreserveLevel, CampLevel, SignatureLevel;
        internal static ConfigEntry<float> PreserveBonus, CampRange, CampMinutes, SignatureBonus;
        /// <summary>
        /// Gives access to the private static list of crafting stations without reflection on every
        /// call; `NearStation` reads it through `s_stations()`.
        /// </summary>
        private static readonly AccessTools.FieldRef<List<CraftingStation>> s_stations = AccessTools.StaticFieldRefAccess<List<CraftingStation>>(AccessTools.Field(typeof(CraftingStation), "m_allStations"));
        /// <summary>
        /// Holds the "flags|cook name" stamp only while a crafting call runs, and is null the rest
        /// of the time. Being thread-static, a value set on one thread is not seen on another.
        /// </summary>
        [ThreadStatic] private static string s_tag;

        /// <summary>
        /// The config entries must be bound before the perk texts below are built, because those
        /// strings read their values at this point.
        /// </summary>
        private void Awake()
        {
            PreserveLevel = Config.Bind("Perks", "PreservedLevel", 40, "Preserved level.");
            PreserveBonus = Config.Bind("Perks", "PreservedBonus", 0.2f, "Preserved: food you cook lasts this much longer.");
            CampLevel = Config.Bind("Perks", "CampCookLevel", 60, "Camp cook level.");
            CampRange = Config.Bind("Perks", "CampCookRange", 30f, "Camp cook: the eater must be this close to a crafting or cooking station.");
            CampMinutes = Config.Bind("Perks", "CampCookRestedMinutes", 10f, "Camp cook: extra Rested minutes.");
            SignatureLevel = Config.Bind("Perks", "SignatureDishLevel", 75, "Signature dish level.");
            SignatureBonus = Config.Bind("Perks", "SignatureDishBonus", 0.1f, "Signature dish: extra health, stamina and eitr from food you cook.");

            Content.AddTooltip(Tooltip);
            Api.RegisterLadder(Prof, "VargheimCooking " + Version,
                "Modded dishes (CookingAdditions, RtDOcean) are cooked by cooks, by tier. Smoothbrain Cooking: up to x1.3 food stats at 100, extra portions and the happy buff.",
                new Api.Perk(25, "Modded recipes I", "Meadows and Black Forest dishes from the cooking mods."),
                new Api.Perk(30, "Extra portion", "Chance of an extra serving, rising to 25% at level 100 (Smoothbrain Cooking)."),
                new Api.Perk(35, "Modded recipes", "Higher-tier modded dishes unlock with the tier levels."),
                new Api.Perk(PreserveLevel.Value, "Preserved", "Food you cook lasts " + Mathf.RoundToInt(PreserveBonus.Value * 100) + "% longer."),
                new Api.Perk(50, "Happy", "Perfectly cooked food can make people happy (Smoothbrain Cooking)."),
                new Api.Perk(CampLevel.Value, "Camp cook", "Group members who eat your food within " + CampRange.Value + " m of a crafting or cooking station get +" + CampMinutes.Value + " minutes of Rested."),
                new Api.Perk(SignatureLevel.Value, "Signature dish", "Your food shows \"Cooked by <name>\" and gives " + Mathf.RoundToInt(SignatureBonus.Value * 100) + "% more."));

            // Applies every patch attribute inside the nested `Patches` class.
            new Harmony(Guid).PatchAll(typeof(Patches));
            Logger.LogInfo("VargheimCooking " + Version + " loaded.");
        }

        /// <summary>
        /// A consumable with all three food stats at zero is not treated as food.
        /// </summary>
        private static bool IsFood(ItemDrop.ItemData.SharedData s)
        {
            return s != null && s.m_itemType == ItemDrop.ItemData.ItemType.Consumable &&
                (s.m_food > 0 || s.m_foodStamina > 0 || s.m_foodEitr > 0);
        }
        /// <summary>
        /// Splits the stored value at its first '|'. For example, "PS|X" gives flags "PS" and cook
        /// "X", and a value with no bar becomes the flags with an empty cook. Returns false, with
        /// both outputs empty, when nothing is stored under `Key`.
        /// </summary>
        private static bool Parse(ItemDrop.ItemData i, out string flags, out string cook)
        {
            flags = cook = "";
            string v;
            if (i == null || i.m_customData == null || !i.m_customData.TryGetValue(Key, out v)) return false;
            int bar = v.IndexOf('|');
            flags = bar >= 0 ? v.Substring(0, bar) : v;
            cook = bar >= 0 ? v.Substring(bar + 1) : "";
            return true;
        }
        /// <summary>
        /// Returns null for unstamped items. With flags "PC" and a bonus of 0.2, it gives "Cooked
        /// by X: lasts 20% longer, camp cook" (plus the colour tags).
        /// </summary>
        private static string Tooltip(ItemDrop.ItemData i)
        {
            string flags, cook;
            if (!Parse(i, out flags, out cook)) return null;
            List<string> bits = new List<string>();
            if (flags.Contains("P")) bits.Add("lasts " + Mathf.RoundToInt(PreserveBonus.Value * 100) + "% longer");
            if (flags.Contains("C")) bits.Add("camp cook");
            if (flags.Contains("S")) bits.Add("signature dish, +" + Mathf.RoundToInt(SignatureBonus.Value * 100) + "%");
            return "<color=#ffd27a>Cooked by " + cook + "</color>" + (bits.Count > 0 ? ": " + string.Join(", ", bits.ToArray()) : "");
        }
        /// <summary>
        /// Crafting stations are checked against the cached list by distance. Cooking stations are
        /// a separate type, so they are found through colliders inside the sphere instead.
        /// </summary>
        private static bool NearStation(Vector3 pos)
        {
            List<CraftingStation> all = s_stations();
            if (all != null)
                foreach (CraftingStation s in all)
                    if (s != null && Vector3.Distance(s.transform.position, pos) <= CampRange.Value) return true;
            foreach (Collider c in Physics.OverlapSphere(pos, CampRange.Value))
                if (c != null && c.GetComponentInParent<CookingStation>() != null) return true;
            return false;
        }

        [HarmonyPatch]
        internal static class Patches
        {
            [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
            [HarmonyPrefix]
            private static void CraftPre(InventoryGui __instance, Player player)
            {
                // The stamp is cleared first, so an early return or an exception here never leaves
                // an old stamp active.
                s_tag = null;
                try
                {
                    // The recipe being crafted is read from a non-public field by reflection.
                    Recipe r = Traverse.Create(__instance).Field("m_craftRecipe").GetValue<Recipe>();
                    // Only food crafted by the local player is stamped.
                    if (r == null || r.m_item == null || player != Player.m_localPlayer || !IsFood(r.m_item.m_itemData.m_shared)) return;
                    string flags = "";
                    // Flags are added in the order P, C, S. With the default levels, a level 65
                    // cook gets "PC".
                    if (Api.HasPerk(Prof, PreserveLevel.Value)) flags += "P";
                    if (Api.HasPerk(Prof, CampLevel.Value)) flags += "C";
                    if (Api.HasPerk(Prof, SignatureLevel.Value)) flags += "S";
                    // If the cook has none of the perks, the stamp stays null and the food is left
                    // unmarked.
                    if (flags.Length > 0) s_tag = flags + "|" + player.GetPlayerName();
                }
                catch { }
            }

            /// <summary>
            /// As a finalizer, this runs even if `DoCrafting` throws, so later `AddItem` calls made
            /// outside crafting are not stamped.
            /// </summary>
            [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
            [HarmonyFinalizer]
            private static void CraftPost() { s_tag = null; }

            /// <summary>
            /// Two `AddItem` overloads are patched, so food is stamped whichever one the crafting
            /// path calls.
            /// </summary>
            [HarmonyPatch(typeof(Inventory), "AddItem", new Type[] { typeof(string), typeof(int), typeof(int), typeof(int), typeof(long), typeof(string), typeof(Vector2i), typeof(bool), typeof(bool), typeof(bool) })]
            [HarmonyPostfix]
            private static void Added(ItemDrop.ItemData __result)
            {
                // This overwrites any stamp the item already had.
                if (s_tag != null && __result != null && IsFood(__result.m_shared)) __result.m_customData[Key] = s_tag;
            }

            [HarmonyPatch(typeof(Inventory), "AddItem", new Type[] { typeof(string), typeof(int), typeof(int), typeof(int), typeof(long), typeof(string), typeof(bool), typeof(bool) })]
            [HarmonyPostfix]
            private static void Added2(ItemDrop.ItemData __result) { Added(__result); }

            /// <summary>
            /// Nothing runs unless eating succeeded and the eater is the local player.
            /// </summary>
            [HarmonyPatch(typeof(Player), "EatFood")]
            [HarmonyPostfix]
            private static void Eat(Player __instance, ItemDrop.ItemData item, bool __result)
            {
                try
                {
                    string flags, cook;
                    if (!__result || __instance != Player.m_localPlayer || !Parse(item, out flags, out cook)) return;
                    // Only the entry for this food that was just refreshed is changed: its time is
                    // at most the full burn time plus one. With a burn time of 1800 and a bonus of
                    // 0.2, its time becomes 2160.
                    if (flags.Contains("P"))
                    {
                        foreach (Player.Food f in __instance.GetFoods())
                            if (f.m_item != null && f.m_item.m_shared.m_name == item.m_shared.m_name && f.m_time <= item.m_shared.m_foodBurnTime + 1)
                                f.m_time = item.m_shared.m_foodBurnTime * (1 + PreserveBonus.Value);
                    }
                    // Camp cook applies when the eater is the cook or someone in the cook's group,
                    // and a station is within `CampRange`.
                    if (flags.Contains("C") && (cook == __instance.GetPlayerName() || Api.GroupMemberNames().Contains(cook)) && NearStation(__instance.transform.position))
                    {
                        SEMan m = __instance.GetSEMan();
                        StatusEffect se = m.GetStatusEffect(SEMan.s_statusEffectRested);
                        // A missing Rested effect is added with exactly the bonus time; an
                        // existing one is extended instead. With 10 minutes, that adds 600
                        // seconds.
                        if (se == null)
                        {
                            se = m.AddStatusEffect(SEMan.s_statusEffectRested, true);
                            if (se != null) se.m_ttl = CampMinutes.Value * 60;
                        }
                        else se.m_ttl += CampMinutes.Value * 60;
                        Api.Note("Camp cook: " + cook + "'s food keeps you rested longer.");
                    }
                }
                catch { }
            }

            /// <summary>
            /// For each active food carrying the signature flag, a fraction of its stored values is
            /// added to the totals. For example, 50 health with a bonus of 0.1 adds 5 hp.
            /// </summary>
            [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
            [HarmonyPostfix]
            private static void Total(Player __instance, ref float hp, ref float stamina, ref float eitr)
            {
                try
                {
                    foreach (Player.Food f in __instance.GetFoods())
                    {
                        string flags, cook;
                        // The bonus depends only on the stamp on the food, not on who is eating
                        // it.
                        if (!Parse(f.m_item, out flags, out cook) || !flags.Contains("S")) continue;
                        hp += f.m_health * SignatureBonus.Value;
                        stamina += f.m_stamina * SignatureBonus.Value;
                        eitr += f.m_eitr * SignatureBonus.Value;
                    }
                }
                catch { }
            }
        }
    }
}

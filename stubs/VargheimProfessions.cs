// Small working replacement for VargheimProfessions, the professions mod that the plug-in adds its ladder
// to: it keeps the ladders, the local player's levels and group, and the tooltip providers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VargheimProfessions
{
    public static class Api
    {
        public class Perk
        {
            public Perk(int level, string name, string text)
            {
                Level = level;
                Name = name;
                Text = text;
            }

            public int Level { get; }
            public string Name { get; }
            public string Text { get; }
        }

        /// <summary>Each profession's ladder, as registered, for the host to list.</summary>
        public static readonly Dictionary<string, Perk[]> Ladders = new Dictionary<string, Perk[]>();
        /// <summary>The local player's level in each profession; the host sets it.</summary>
        public static readonly Dictionary<string, int> Levels = new Dictionary<string, int>();
        /// <summary>The names of the local player's group.</summary>
        public static readonly List<string> Group = new List<string>();

        public static void RegisterLadder(string profession, string source, string info, params Perk[] perks) { Ladders[profession] = perks; }

        public static bool HasPerk(string profession, int level)
        {
            int held;
            return Levels.TryGetValue(profession, out held) && held >= level;
        }

        public static List<string> GroupMemberNames() { return Group; }

        public static void Note(string text) { Console.WriteLine(text); }
    }

    public static class Content
    {
        private static readonly List<Func<ItemDrop.ItemData, string>> s_tooltips = new List<Func<ItemDrop.ItemData, string>>();

        public static void AddTooltip(Func<ItemDrop.ItemData, string> provider) { s_tooltips.Add(provider); }

        /// <summary>The lines that the providers add to an item's tooltip.</summary>
        public static string Tooltip(ItemDrop.ItemData item)
        {
            return string.Join("\n", s_tooltips.Select(p => p(item)).Where(t => t != null));
        }
    }
}

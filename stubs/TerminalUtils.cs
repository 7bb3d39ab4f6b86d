/*
 * Stand-in for TerminalUtils, a terminal mod: its sort/filter/preview command on the moons page,
 * its paragraph scrolling, its moons and store pages and the store list it builds. Assembly
 * Stubs; the plug-in finds these types by full name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MrovLib.ContentType;

namespace TerminalUtils
{
    public static class TerminalManager
    {
        // The terminal's buyable items, each wrapped for the store page.
        public static List<BuyableItem> GetCurrentStoreItems(Terminal terminal)
        {
            return terminal.buyableItemsList.Select(item => new BuyableItem { Item = item }).ToList();
        }
    }
}

namespace TerminalUtils.Patches
{
    public static class TerminalParsePlayerSentencePatch
    {
        // Prefix on Terminal.ParsePlayerSentence: "sort x", "filter x" and "preview x" set the moons
        // page's option and answer with that page; any other sentence goes on to the game.
        public static bool GameMethodPatch(Terminal __instance, ref TerminalNode __result)
        {
            string text = __instance.screenText.text;
            string[] words = __instance.RemovePunctuation(text.Substring(text.Length - __instance.textAdded)).Split(' ', 2);
            string value = words.Length > 1 ? words[1].Trim() : "none";
            switch (words[0].ToLowerInvariant())
            {
                case "sort": Nodes.MoonCatalogue.Sort = value; break;
                case "filter": Nodes.MoonCatalogue.Filter = value; break;
                case "preview": Nodes.MoonCatalogue.Preview = value; break;
                default: return true;
            }
            __result = new TerminalNode { displayText = new Nodes.MoonCatalogue(__instance).GetNodeText(null) };
            return false;
        }
    }

    public static class TerminalScrollMousePatch
    {
        // The places a mouse-wheel step can stop at: each paragraph of the screen that starts with
        // a letter or digit.
        public static int ScrollMouse_performed(Terminal terminal)
        {
            return Regex.Matches(terminal.screenText.text, @"(?>\n{1,2}|)[A-Za-z0-9][^\n]*").Count;
        }
    }
}

namespace TerminalUtils.Nodes
{
    public class MoonCatalogue
    {
        public static string Sort = "none", Filter = "none", Preview = "weather";
        readonly Terminal terminal;

        public MoonCatalogue(Terminal terminal) { this.terminal = terminal; }

        public string GetNodeText(TerminalNode node)
        {
            StringBuilder page = new StringBuilder("  Welcome to the exomoons catalogue.\n");
            page.Append("  PREVIEW: ").Append(Preview).Append("; FILTER: ").Append(Filter).Append('\n');
            page.Append("  SORT: ").Append(Sort).Append("\n\n");
            IEnumerable<SelectableLevel> moons = terminal.moonsCatalogueList;
            if (Sort == "name") moons = moons.OrderBy(moon => moon.PlanetName, StringComparer.OrdinalIgnoreCase);
            foreach (SelectableLevel moon in moons) page.Append("* ").Append(moon.PlanetName).Append('\n');
            return page.ToString();
        }
    }

    public class StoreCatalogue
    {
        readonly Terminal terminal;

        public StoreCatalogue(Terminal terminal) { this.terminal = terminal; }

        public string GetNodeText(TerminalNode node)
        {
            StringBuilder page = new StringBuilder("Welcome to the Company store.\n\n");
            foreach (BuyableItem entry in TerminalManager.GetCurrentStoreItems(terminal))
                page.Append("* ").Append(entry.Item.itemName).Append('\n');
            return page.ToString();
        }
    }
}

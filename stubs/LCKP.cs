/*
 * Stand-in for LCKP, the localization core this plug-in extends: the callback slots its own game
 * hooks call, its shared tables and settings, and its registration and translate calls. The
 * registration calls store what is given; the translate calls look text up in the tables and
 * return it unchanged when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using HarmonyLib;

namespace LCKP
{
    public static class LocalizationApi
    {
        public static Func<string, string> Input;
        public static Func<InteractTrigger, string, string> Cursor;
        public static Func<string, string> Gameplay;
        public static Func<string, bool, string> ScanDetail;
        public static Func<string, string> ScanEntity;
        public static Func<ScanNodeProperties, bool, string> ScanNodeText;
        public static Func<string, TerminalNode, string, string> TerminalPage;
        public static Func<string, string> TerminalPost;
        public static Func<string, TerminalNode, string> MoonInfo;
        public static Action<HUDManager, string> Landing;

        public static bool FormatterInputPatched;
        public static bool FormatterScrollPatched;

        public static readonly List<Assembly> Extensions = new List<Assembly>();
        public static int ExtensionsBegun;

        public static Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static Dictionary<string, string> Scans = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static Dictionary<string, string> StoreNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static Dictionary<string, string> MoonDescriptions = new Dictionary<string, string>();
        public static Dictionary<string, string> MoonInfoDescriptions = new Dictionary<string, string>();
        public static Dictionary<string, string> terminalMoonNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static Dictionary<string, string> VanillaGameplayLabels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static Dictionary<string, string> StoreHeadings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static Dictionary<string, string> WeatherLabels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static Dictionary<string, string> TerminalCommands = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static Dictionary<string, string> DeathReasons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static Dictionary<string, string> ReportLabels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static Dictionary<string, string> StatusText = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static Dictionary<string, string> TerminalUtilsOptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Lore nodes by asset name: the English node and the name it was registered under.
        public static Dictionary<string, TerminalNode> LoreNodes = new Dictionary<string, TerminalNode>(StringComparer.OrdinalIgnoreCase);
        // LCKP's Korean lore entries by asset name: title and text.
        public static Dictionary<string, string[]> Lore = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public static ConfigEntry<bool> translateMoonNames = new ConfigEntry<bool> { Value = true };
        public static ConfigEntry<bool> translateTerminalCommands = new ConfigEntry<bool> { Value = true };

        public static Regex ProductKey = new Regex(@"^\*\s*(?<name>.+?)\s*//");
        public static Regex StoreLine = new Regex(@"^(?<indent>\s*\*\s*)(?<name>.+?)(?<rest>\s+//.*)$", RegexOptions.Multiline);
        public static Regex MonitorMoonHeading = new Regex(@"^(?<prefix>.*?:\s*)(?<moon>.+)$");

        public static void BeginExtension() { ExtensionsBegun++; }
        public static void RegisterExtensionData(Assembly assembly) { Extensions.Add(assembly); }

        public static void RegisterProducts(Dictionary<string, string> products)
        {
            foreach (KeyValuePair<string, string> pair in products) Names[pair.Key] = StoreNames[pair.Key] = pair.Value;
        }

        public static void RegisterScans(Dictionary<string, string> scans)
        {
            foreach (KeyValuePair<string, string> pair in scans) Scans[pair.Key] = pair.Value;
        }

        public static void RegisterLoreNode(TerminalNode node, string name)
        {
            if (node != null && name != null) LoreNodes[name] = node;
        }

        // Returns the Korean title and text of the lore entry found by asset name or, failing that,
        // by the English title of a registered node.
        public static string[] FindLore(string asset, string title)
        {
            if (asset == null && title != null)
                foreach (KeyValuePair<string, TerminalNode> pair in LoreNodes)
                    if (string.Equals(pair.Value.creatureName, title, StringComparison.OrdinalIgnoreCase)) asset = pair.Key;
            return asset != null && Lore.TryGetValue(asset, out string[] entry) ? entry : null;
        }

        static string Look(Dictionary<string, string> table, string text)
        {
            return text != null && table.TryGetValue(text.Trim(), out string found) ? found : text;
        }

        public static string TranslateHud(string value) { return Look(VanillaGameplayLabels, value); }
        public static string TranslatedName(Item item) { return item == null ? null : Look(Names, item.itemName); }
        public static string ItemName(Item item) { return item == null ? null : item.itemName; }
        public static string ScanName(ScanNodeProperties node) { return node == null ? null : Look(Scans, Look(Names, node.headerText)); }
        public static string TranslateProductLabel(string label) { return Look(Names, label); }
        public static string TranslateVanillaGameplayText(string text) { return Look(VanillaGameplayLabels, text); }
        public static string TranslateGameplayReport(string text) { return Look(ReportLabels, text); }
        public static string TranslateDeathReason(string reason) { return Look(DeathReasons, reason); }
        public static string TranslateGameplayRankName(string name) { return Look(ReportLabels, name); }
        // The moon's English name without the planet number: "47 Gratar" gives "Gratar".
        public static string GetMoonName(string planetName) { return planetName == null ? null : Regex.Replace(planetName, @"^\d+\s*", ""); }
        public static string GetMoonDescription(SelectableLevel level) { return level == null ? null : Look(MoonDescriptions, level.PlanetName); }

        public static string BilingualMoonName(string displayedName, string planetName)
        {
            string korean = Look(terminalMoonNames, planetName);
            return korean == planetName ? displayedName : korean + " (" + displayedName + ")";
        }

        public static string TranslateMonitorMoonName(string text, string planetName)
        {
            return text == null || planetName == null ? text : text.Replace(planetName, Look(terminalMoonNames, planetName));
        }

        public static string TranslateBaconText(string text) { return Look(VanillaGameplayLabels, text); }
        public static string TranslateWeatherLine(string text) { return Look(WeatherLabels, text); }
        // Each line's label before its colon is looked up: "DEADLINE:\n3 DAYS" gives "마감:\n3 DAYS".
        public static string TranslateQuotaText(string value)
        {
            return value == null ? null : Regex.Replace(value, @"(?m)^[^:\r\n]+(?=:)", label => Look(VanillaGameplayLabels, label.Value));
        }

        public static void TranslateLandingRisk(HUDManager hud)
        {
            if (hud != null && hud.planetInfoHeaderText != null) hud.planetInfoHeaderText.text = TranslateHud(hud.planetInfoHeaderText.text);
        }

        public static string TranslateMoonInfo(string text, SelectableLevel level)
        {
            return level != null && MoonInfoDescriptions.TryGetValue(level.PlanetName ?? "", out string translated) ? translated : text;
        }

        public static string ReplaceMoonDescription(string text, string original, string translated)
        {
            return text == null || string.IsNullOrEmpty(original) ? text : text.Replace(original, translated);
        }

        public static string TranslateMoonLabel(string text) { return Look(terminalMoonNames, text); }
        public static string MoonNounLabel(string english) { return Look(terminalMoonNames, english); }
        public static string TranslateTerminalInput(string input, Terminal terminal) { return Look(TerminalCommands, input); }
        public static string TranslateCommandLabels(string text) { return Look(TerminalCommands, text); }
        public static string TerminalCommandLabel(string command) { return Look(TerminalCommands, command); }
        public static string TranslateTerminalResponses(string text) { return Look(StatusText, text); }

        // Each line of the page, trimmed, is looked up; its indentation stays.
        public static string LocalizeTerminalPageCore(string text, TerminalNode node, string formatter)
        {
            return Regex.Replace(text, @"(?m)^(?<indent>[ \t]*)(?<line>[^\r\n]*)", match =>
                match.Groups["indent"].Value + TranslateTerminalResponses(match.Groups["line"].Value));
        }

        // "SORT: price" gives the command label and the option value, each looked up.
        public static string TranslateFormatterDetail(string detail)
        {
            Match parts = Regex.Match(detail, @"^(?<label>\w+):\s*(?<value>.*)$");
            return parts.Success ? TerminalCommandLabel(parts.Groups["label"].Value) + ": " +
                Look(TerminalUtilsOptions, parts.Groups["value"].Value) : detail;
        }
        public static string TranslateFormatterWeather(string cell) { return Look(WeatherLabels, cell); }
        public static string TranslateFormatterProducts(string text) { return Look(StoreNames, text); }
        public static string TranslateTerminalValues(string text) { return Look(StatusText, text); }

        public static void AppendTerminalCell(StringBuilder output, string cell, int start, int end)
        {
            output.Append(cell, start, end - start);
        }

        public static IEnumerable<CodeInstruction> FormatterLayoutTranspiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            return instructions;
        }

        // Each string literal whose trimmed text is a status label becomes its Korean, keeping the
        // literal's outer whitespace.
        public static IEnumerable<CodeInstruction> StatusTextTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                string literal = instruction.opcode == OpCodes.Ldstr ? (string)instruction.operand : null;
                if (literal != null && StatusText.TryGetValue(literal.Trim(), out string korean))
                    instruction.operand = literal.Replace(literal.Trim(), korean);
                yield return instruction;
            }
        }
    }
}

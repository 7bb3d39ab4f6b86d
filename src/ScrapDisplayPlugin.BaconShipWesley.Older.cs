/*
 * Translates English text shown by the game and by several optional mods into Korean: terminal
 * pages and settings, ship interaction prompts and scan nodes, crafting-moon boards, monitor
 * lines, scene labels and story log titles. Harmony setup methods attach postfixes and transpilers
 * that route text through the static translators here. PatchShipInteractionUi must run first,
 * because it fills the cached mod types that the cursor and scan-node translators check.
 * TrackImperiumCursor and RestoreImperiumCursor share imperiumHiddenCursorOwner, so the second
 * only acts after the first has recorded an owner.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using BepInEx;
using HarmonyLib;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace IXRARO;

public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin

{
    private static string TranslateBaconText(string text)
    {
        // Returns the input unchanged when the terminal mod is absent or the text is empty; null
        // therefore passes straight through.
        if (!baconTerminalInstalled || string.IsNullOrEmpty(text)) {
            return text;
        }

        // The (?m) flag lets ^ match at every line start, so the whole line holding the bonus
        // description is replaced by a two-line Korean legend.
        text = Regex.Replace(
            text,
            @"(?m)^[^\r\n]* amount: the weather's scrap bonus[^\r\n]*",
            "  날씨 보너스: $ = 스크랩 판매가 증가율\n  수량 = 스크랩 출현량 증가율");

        // BaconTextRuns splits the text into runs. Runs that start with '<' are rich-text tags and
        // are returned as they are, so tag names and attributes are never rewritten.
        return BaconTextRuns.Replace(text, run => {
            if (run.Value.StartsWith("<", StringComparison.Ordinal)) {
                return run.Value;
            }
            // Box-drawing and bullet glyphs are flattened to ASCII. ▪ and ▼ both become the Korean
            // word for quantity, which matches the legend inserted above.
            string line = run.Value.Replace('═', '-')
                .Replace('─', '-')
                .Replace('·', '-')
                .Replace("▪", "수량")
                .Replace("▼", "수량")
                .Replace("＄", "$")
                .Replace("…", "...")
                .Replace("×", "x");
            // This must run before the shorter "The Company" rule, or that rule would consume the
            // prefix first. The lookahead also accepts the Korean continuation, so text already
            // translated once (LocalizeTerminalPage translates the body twice) still matches.
            line = Regex.Replace(line, @"\bThe Company and (?:Galetry|갤러트리)(?=\s+(?:buy scrap at|스크랩을))", "회사와 갤러트리에서");
            line = Regex.Replace(line, @"\bThe Company(?=\s+(?:buy scrap at|스크랩을))", "회사에서");
            // "$$" emits a literal dollar sign before $1, so "LOOT: about $1,200 (5 items)"
            // becomes "예상 수익: 약 $1,200 (5개)".
            line = Regex.Replace(
                line,
                @"LOOT: about \$([\d,.]+) \((\d+) items\)",
                "예상 수익: 약 $$$1 ($2개)",
                RegexOptions.IgnoreCase);
            line = Regex.Replace(
                line,
                @"SELLS SCRAP: buying at ([\d.,]+)%",
                "스크랩 매입률: $1%",
                RegexOptions.IgnoreCase);
            // For example, "items worth x1.5" becomes "매입가 1.5배"; the next rule handles the
            // quantity multiplier the same way.
            line = Regex.Replace(line, @"items worth x(\d+(?:[.,]\d+)?)", "매입가 $1배", RegexOptions.IgnoreCase);
            line = Regex.Replace(line, @"x(\d+(?:[.,]\d+)?) more items", "출현 수량 $1배", RegexOptions.IgnoreCase);
            line = Regex.Replace(line, @"buy scrap at ([\d.,]+)%\.", "스크랩을 $1%에 매입합니다.", RegexOptions.IgnoreCase);
            line = Regex.Replace(line, @"\bDAY LENGTH: ([\d.,]+) min\b", "하루 길이: $1분", RegexOptions.IgnoreCase);
            // Each phrase match is looked up by its exact matched text in baconTerminalText.
            line = baconTerminalPhrases.Replace(line, match => baconTerminalText[match.Value]);
            line = TranslateFormatterWeather(line);
            // Weather names are translated first, then terminal values, and command labels last.
            return TranslateCommandLabels(TranslateTerminalValues(line));
        });
    }

    /// <summary>
    /// Lays out a table cell with TextMeshPro &lt;pos&gt; percentage tags. The first column spans
    /// 2%–54% on the Store page and 2%–43% elsewhere. Other Moons cells sit at 43%–62%. On the
    /// remaining pages the visible text decides: "$50" gives "&lt;pos=67%&gt;$50&lt;pos=85%&gt;",
    /// empty or percent cells start at 54%, and anything else starts at 85%.
    /// </summary>
    private static string BaconTableCell(string text, int width, string page, bool first)
    {
        // A null cell becomes empty so the trims below cannot throw.
        string cell = text ?? "";
        if (first) {
            return "<pos=2%>" + cell.TrimEnd() + (page == "Store" ? "<pos=54%>" : "<pos=43%>");
        }
        if (page == "Moons") {
            return "<pos=43%>" + cell.Trim() + "<pos=62%>";
        }
        // Tags are removed only to classify the cell; the returned cell keeps its original tags.
        string visible = Regex.Replace(cell, @"<[^>]*>", "").Trim();
        if (visible.Contains("$") || visible == "PRICE") {
            return "<pos=67%>" + cell.Trim() + "<pos=85%>";
        }
        return (visible.Length == 0 || visible.Contains("%") ? "<pos=54%>" : "<pos=85%>") + cell.Trim();
    }

    private static void TranslateBaconSettings()
    {
        // Passing true includes inactive dropdowns, so closed settings panels are translated too.
        var dropdowns = UnityEngine.Object.FindObjectsOfType<TMP_Dropdown>(true);
        foreach (TMP_Dropdown dropdown in dropdowns) {
            if (!dropdown.gameObject.name.StartsWith("BaconTerminal ", StringComparison.Ordinal)) {
                continue;
            }
            foreach (TMP_Text label in dropdown.GetComponentsInChildren<TMP_Text>(true)) {
                label.text = TranslateBaconSettingText(label.text);
            }
            foreach (TMP_Dropdown.OptionData option in dropdown.options) {
                option.text = TranslateBaconSettingText(option.text);
            }
            // Redraws the caption so the currently selected option shows its translated text.
            dropdown.RefreshShownValue();
        }
    }

    private static string TranslateBaconSettingText(string text)
    {
        // An exact settings-value entry wins; otherwise the general terminal translation is used.
        return text != null && BaconSettingValues.TryGetValue(text, out string translated)
            ? translated
            : TranslateBaconText(text);
    }

    private void PatchShipInteractionUi(HarmonyLib.Harmony harmony)
    {
        // Either type resolves to null when its mod is not loaded; the cursor and scan-node
        // translators skip that mod in that case.
        shipMedStationType = AccessTools.TypeByName("GeneralImprovements.Items.MedStationItem");
        shipWindowShutterType = HarmonyLib.AccessTools.TypeByName("ShipWindows.ShutterSwitch.ShutterSwitchBehavior");
        // Patching both Start and SetScreenDisplay translates the hydraulics display when it first
        // appears and again on each refresh.
        foreach (string method in new[] { "Start", "SetScreenDisplay" }) {
            MethodInfo target = AccessTools.Method(typeof(HangarShipDoor), method);
            if (target != null) {
                harmony.Patch(target, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), "TranslateDoorHydraulics"));
            }
        }
    }

    /// <summary>
    /// The triple-underscore parameter makes Harmony pass the door's hydraulicsDisplay field.
    /// </summary>
    private static void TranslateDoorHydraulics(GameObject ___hydraulicsDisplay)
    {
        if (___hydraulicsDisplay == null) {
            return;
        }
        foreach (TMP_Text label in ___hydraulicsDisplay.GetComponentsInChildren<TMP_Text>(true)) {
            string translated = TranslateVanillaGameplayText(label.text);
            // Only labels whose text actually changes are rewritten, so fonts are swapped only
            // where a translation exists.
            if (translated != label.text) {
                SetWesleySceneText(label, translated, GetWesleyHudFont());
            }
        }
    }

    private static string TranslateShipInteractionCursor(InteractTrigger trigger, string text)
    {
        if (trigger == null || string.IsNullOrEmpty(text)) {
            return text;
        }
        // A prompt is treated as a med station prompt only when the trigger sits under that mod's
        // component, not merely because it contains the words.
        if (shipMedStationType != null &&
                (text.Contains("Health Full") || text.Contains("Heal")) &&
                trigger.GetComponentInParent(shipMedStationType) != null) {
            // The lookarounds stop matches inside longer English words. "Health Full" comes first
            // in the alternation, so it is not read as "Heal"; for example "Heal : [E]" becomes
            // "체력 회복 : [E]".
            return Regex.Replace(text, @"(?<![A-Za-z])(?:Health Full|Heal)(?![A-Za-z])", match => match.Value == "Health Full" ? "체력 가득 참" : "체력 회복");
        }
        if (shipWindowShutterType != null && text.Contains("Toggle shutter") &&
                trigger.GetComponentInParent(shipWindowShutterType) != null) {
            return text.Replace("Toggle shutter", "셔터 열기/닫기");
        }
        return text;
    }

    /// <summary>
    /// Returns null whenever no translation applies, including a null node. The header flag selects
    /// headerText or subText.
    /// </summary>
    private static string TranslateShipScanNode(ScanNodeProperties node, bool header)
    {
        if (node == null) {
            return null;
        }
        string text = header ? node.headerText : node.subText;
        if (shipMedStationType != null && node.GetComponentInParent(shipMedStationType) != null) {
            if (header && text == "Med Station") {
                return "의료대";
            }
            if (!header && text == "Fully heal yourself") {
                return "체력을 완전히 회복합니다.";
            }
        }
        if (shipWindowShutterType != null && node.GetComponentInParent(shipWindowShutterType) != null) {
            if (header && text == "Shutter Switch") {
                return "셔터 스위치";
            }
            if (!header && text == "Toggles the shutters") {
                return "셔터를 열거나 닫습니다.";
            }
        }
        return null;
    }

    private void PatchHungToDryHud(HarmonyLib.Harmony harmony)
    {
        // Adds a literal-rewriting transpiler to the named cocoon type's rescue and time-suffix
        // methods.
        PatchModHudMethods(harmony, nameof(HungToDryHudLiteralTranspiler),
            "SpiderCocoon.Cocoon", new[] { "UpdateRescue", "TimeSuffix" });
    }

    private static IEnumerable<CodeInstruction> HungToDryHudLiteralTranspiler(
            IEnumerable<CodeInstruction> instructions)
    {
        return TranslateScopedHudLiterals(instructions, HungToDryHudTranslations.Scope);
    }

    private static string TranslateCraftingCursor(string tip)
    {
        // Indexes the table directly, so this exact message needs an entry in CraftingText.
        if (tip == "Not enough resources") {
            return CraftingText[tip];
        }

        // Only a leading Next, Previous or Confirm followed by a colon is replaced. The default
        // arm is reached only by "Confirm".
        return Regex.Replace(tip, @"^(Next|Previous|Confirm)(?=\s*:)",
            match => match.Value switch
            {
                "Next" => "다음",
                "Previous" => "이전",
                _ => "제작 확인"
            });
    }

    /// <summary>
    /// Records the local player as the cursor owner when the argument is true, and clears the
    /// record when it is false or no network manager exists.
    /// </summary>
    private static void TrackImperiumCursor(bool __0)
    {
        GameNetworkManager network = GameNetworkManager.Instance;
        imperiumHiddenCursorOwner = __0 && network != null ? network.localPlayerController : null;
    }

    private static void RestoreImperiumCursor(bool __0)
    {
        if (__0) {
            return;
        }
        // The record is cleared before the checks, so a stale owner is never reused by a later
        // call.
        GameNetcodeStuff.PlayerControllerB owner = imperiumHiddenCursorOwner;
        imperiumHiddenCursorOwner = null;
        GameNetworkManager network = GameNetworkManager.Instance;
        // The cursor tip and icon are reactivated only if the recorded owner is still the local
        // player.
        if (owner == null || network == null || owner != network.localPlayerController) {
            return;
        }
        if (owner.cursorTip != null) {
            owner.cursorTip.gameObject.SetActive(true);
        }
        if (owner.cursorIcon != null) {
            owner.cursorIcon.gameObject.SetActive(true);
        }
    }

    private static bool IsCraftingMoon()
    {
        StartOfRound start = StartOfRound.Instance;
        if (start == null || start.currentLevel == null) {
            return false;
        }
        // Moon names are compared case-insensitively after GetMoonName normalises the planet name.
        string moon = GetMoonName(start.currentLevel.PlanetName);
        return string.Equals(moon, "Gratar", StringComparison.OrdinalIgnoreCase)
            || string.Equals(moon, "Galetry", StringComparison.OrdinalIgnoreCase);
    }

    private static string RecipeName(string english)
    {
        // Off the crafting moons, and for names missing from the table, the English text is
        // returned.
        return IsCraftingMoon() && RecipeNames.TryGetValue(english, out string translated)
            ? translated
            : english;
    }

    private static string TranslateCraftingText(string english)
    {
        return IsCraftingMoon() && CraftingText.TryGetValue(english, out string translated)
            ? translated
            : english;
    }

    private static void TranslateMaterialDisplay(Component __instance)
    {
        // Labels are translated only on crafting moons and only in a loaded scene.
        if (!IsCraftingMoon() || !__instance.gameObject.scene.isLoaded) {
            return;
        }
        // Every root of the component's scene is scanned, not just the component's own hierarchy.
        foreach (GameObject root in __instance.gameObject.scene.GetRootGameObjects())
        {
            TranslateCraftingBoards(root);
            foreach (TMP_Text label in root.GetComponentsInChildren<TMP_Text>(true))
            {
                string text = label.text;
                if (string.IsNullOrEmpty(text)) {
                    continue;
                }
                // Per line, an optional indent and '>' marker are kept as the prefix, and the
                // ASCII-word name must be followed by "- digit" or the line end. "> Iron Ore - 3"
                // keeps "> " and swaps "Iron Ore" if CraftingText has it; " - 3" stays because the
                // lookahead does not consume it.
                string translated = System.Text.RegularExpressions.Regex.Replace(
                    text,
                    @"(?m)^(?<prefix>[ \t]*(?:>[ \t]*)?)(?<name>[A-Za-z]+(?: [A-Za-z]+)*)(?=[ \t]*(?:-\s*\d|\r?$))",
                    match => CraftingText.TryGetValue(match.Groups["name"].Value, out string translatedName)
                        ? match.Groups["prefix"].Value + translatedName
                        : match.Value);
                if (translated != text) {
                    label.text = translated;
                }
            }
        }
    }

    private static void TranslateMonitorText(List<TextMeshProUGUI> __0, ref string __1)
    {
        // When the fancy weather art handles the text, no further translation is applied.
        if (PrepareFancyWeatherArt(__0, ref __1)) {
            return;
        }
        __1 = TranslateWeatherLine(__1);
        // Moon names are rewritten only on lines that match the monitor's moon heading.
        if (string.IsNullOrEmpty(__1) || !MonitorMoonHeading.IsMatch(__1)) {
            return;
        }
        StartOfRound start = StartOfRound.Instance;
        if (start != null && start.currentLevel != null) {
            __1 = TranslateMonitorMoonName(__1, start.currentLevel.PlanetName);
        }
    }

    private static void TranslateNarcoticWarning(TMP_FontAsset hudFont)
    {
        // FindObjectsOfTypeAll also returns assets and inactive objects; the scene.isLoaded check
        // keeps only live scene labels.
        TextMeshProUGUI[] labels = Resources.FindObjectsOfTypeAll<TextMeshProUGUI>();
        foreach (TextMeshProUGUI label in labels)
        {
            if (!label.gameObject.scene.isLoaded || label.text != "!!!WARNING!!!") {
                continue;
            }
            // The HUD font is used when the label's font lacks either Hangul glyph needed for the
            // warning.
            if (label.font == null || !label.font.HasCharacter('경', true, false) ||
                    !label.font.HasCharacter('고', true, false)) {
                label.font = hudFont;
            }
            label.text = "!!!경고!!!";
        }
    }

    private static void TranslateWesleySceneText(Scene scene, LoadSceneMode mode)
    {
        // Texture materials are retranslated only for these four scenes.
        if (scene.name == "SpecialPlaceScene" || scene.name == "FilitriosScene" ||
                scene.name == "EndScene" || scene.name == "RepressScene") {
            foreach (Material material in Resources.FindObjectsOfTypeAll<Material>()) {
                TranslateWesleyTextureMaterial(material, false);
            }
        }
        HUDManager hud = HUDManager.Instance;
        // The planet header's font serves as the Hangul fallback; it is null before the HUD
        // exists.
        TMP_FontAsset hudFont = hud == null || hud.planetInfoHeaderText == null
            ? null : hud.planetInfoHeaderText.font;
        foreach (GameObject root in scene.GetRootGameObjects()) {
            bool shipWarning = root.name == "ShipWarningDisplay";
            bool oldredExam = scene.name == "OldredScene" && root.name == "Cube.002";
            bool berunahReading = scene.name == "BerunahScene" && root.name == "Cutscenestuff";
            bool empraReading = scene.name == "EmpraScene" && root.name == "Cutscenestuff";
            bool specialDoor = scene.name == "SpecialPlaceScene" && root.name == "Environment";
            // Only these root objects are searched, and each flag selects its own rule below.
            if (shipWarning || oldredExam || berunahReading || empraReading || specialDoor) {
                foreach (TMP_Text label in root.GetComponentsInChildren<TMP_Text>(true)) {
                    string english = label.text ?? "";
                    string translated = english;
                    if (shipWarning) {
                        // Distress-display and Berunah labels are changed only when their exact
                        // text has a table entry.
                        if (!DistressSignalText.TryGetValue(english, out translated)) {
                            continue;
                        }
                    } else if (berunahReading) {
                        if (!BerunahCutsceneText.TryGetValue(english, out translated)) {
                            continue;
                        }
                    } else if (empraReading && label.name == "LowO2Warning" && english == "ALERT!") {
                        translated = "경고!";
                    } else if (specialDoor && label.name == "doorHydraulics" && english == "DOOR POWER:") {
                        translated = StatusText[english];
                    } else if (oldredExam && (label.name.StartsWith("LogText", StringComparison.Ordinal) ||
                            label.name.StartsWith("Quote", StringComparison.Ordinal))) {
                        // Oldred log and quote labels are translated row by row, so untranslated
                        // rows stay in English.
                        string[] rows = english.Split('\n');
                        for (int index = 0; index < rows.Length; index++) {
                            if (OldredScreenText.TryGetValue(rows[index], out string row)) {
                                rows[index] = row;
                            }
                        }
                        translated = string.Join("\n", rows);
                    }
                    if (translated != english) {
                        SetWesleySceneText(label, translated, hudFont);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Switches to the fallback font at the first Hangul syllable (가–힣) that the current font
    /// cannot draw. Text without such a glyph keeps its font.
    /// </summary>
    private static void SetWesleySceneText(TMP_Text label, string translated, TMP_FontAsset hudFont)
    {
        if (hudFont != null) {
            foreach (char glyph in translated) {
                if (glyph >= '가' && glyph <= '힣' &&
                        (label.font == null || !label.font.HasCharacter(glyph, true, false))) {
                    label.font = hudFont;
                    break;
                }
            }
        }
        label.text = translated;
    }

    /// <summary>
    /// Logs a warning instead of throwing when the target is missing or patching fails, so one
    /// failed patch does not stop the others.
    /// </summary>
    private void Patch(HarmonyLib.Harmony harmony, MethodInfo target, string transpiler)
    {
        if (target == null) {
            base.Logger.LogWarning((object)("Display method not found for " + transpiler));
            return;
        }
        try {
            harmony.Patch(target, transpiler: new HarmonyMethod(typeof(ScrapDisplayPlugin), transpiler));
        } catch (Exception exception) {
            base.Logger.LogWarning((object)("Could not patch " + target.Name + ": " + exception));
        }
    }

    private static void TranslateSimulationResults(ref string __result)
    {
        if (string.IsNullOrEmpty(__result)) {
            return;
        }
        // The destination moon is translated only when the translateMoonNames setting is on.
        __result = SimulationDestination.Replace(__result, match => {
            string planet = match.Groups["planet"].Value;
            return "착륙 시뮬레이션: " +
                (translateMoonNames.Value ? TranslateMoonLabel(planet) : planet);
        });
        __result = __result.Replace("Analyzing potential remnants found on surface.", "지표의 구조물 흔적을 분석합니다.")
            .Replace("Listing generated probabilities below.", "구조물별 등장 확률을 표시합니다.")
            .Replace("POSSIBLE STRUCTURES:", "등장 가능한 구조물:");
        // A structure line is replaced only when its dungeon name has an entry; other lines keep
        // their original text.
        __result = SimulationStructure.Replace(__result, match => SimulationDungeonNames.TryGetValue(match.Groups["name"].Value, out string dungeon) ? "* " + dungeon : match.Value);
    }

    private static string LocalizeTerminalPage(string text, TerminalNode node, string formatter)
    {
        // Other formatters, and cases where the terminal mod is absent, go straight to the core
        // localizer.
        if (!baconTerminalInstalled || string.IsNullOrEmpty(text) ||
                (formatter != "Store" && formatter != "Moons" && formatter != "Route" &&
                    formatter != "RouteAfter" && formatter != "RouteLocked")) {
            return LocalizeTerminalPageCore(text, node, formatter);
        }
        int moonMarker = text.IndexOf("MOON INFO", StringComparison.Ordinal);
        if (moonMarker < 0) {
            moonMarker = text.IndexOf("위성 정보", StringComparison.Ordinal);
        }
        // The split happens at the newline before the moon-info marker. In "A\nB\nMOON INFO x",
        // the tail is "\nMOON INFO x" and the body is "A\nB". A marker on the first line gives no
        // tail.
        int tailStart = moonMarker < 0 ? -1 : text.LastIndexOf('\n', moonMarker);
        string tail = tailStart < 0 ? "" : text.Substring(tailStart);
        string body = tailStart < 0 ? text : text.Substring(0, tailStart);
        // The body is translated before the core localizer sees it. The combined result, tail
        // included, is then translated again.
        return TranslateBaconText(LocalizeTerminalPageCore(TranslateBaconText(body), node,
            formatter) + tail);
    }

    private static string TranslateWesleyTerminalLines(string text)
    {
        // Leading and trailing groups are put back around the translated line, so whitespace is
        // preserved.
        return TerminalLine.Replace(text, match =>
            WesleyTerminalLines.TryGetValue(match.Groups["text"].Value, out string line)
                ? match.Groups["leading"].Value + line + match.Groups["trailing"].Value
                : match.Value);
    }

    private void PatchWesleyStoryLogTitles(HarmonyLib.Harmony harmony)
    {
        // Both types are optional, and each method is patched only when its type resolves.
        Type terminalPatches = AccessTools.TypeByName("CustomStoryLogs.Patches.TerminalPatches");
        Type storyLogs = AccessTools.TypeByName("CustomStoryLogs.CustomStoryLogs");
        if (terminalPatches != null) {
            Patch(harmony, AccessTools.Method(terminalPatches, "AddCustomLogsToTerminalDisplay"),
                "WesleyStoryLogTitleTranspiler");
        }
        if (storyLogs != null) {
            Patch(harmony, AccessTools.Method(storyLogs, "ReceiveUnlockMsgFromServer"),
                "WesleyStoryLogTitleTranspiler");
        }
    }

    private static string TranslateWesleyStoryLogTitle(string title)
    {
        return title != null && WesleyStoryLogTitles.TryGetValue(title, out string translated)
            ? translated : title;
    }

    /// <summary>
    /// Reads an embedded tab-separated table. Empty rows and rows starting with '#' are skipped,
    /// and every other row must contain a tab.
    /// </summary>
    private static Dictionary<string, string> ReadTerminalTable(string resource)
    {
        Dictionary<string, string> table = new Dictionary<string, string>(StringComparer.Ordinal);
        using (Stream stream = typeof(ScrapDisplayPlugin).Assembly.GetManifestResourceStream(resource)) {
            using StreamReader reader = new StreamReader(stream);
            string row;
            while ((row = reader.ReadLine()) != null) {
                if (row.Length == 0 || row[0] == '#') {
                    continue;
                }
                // Splitting at the first tab only lets translations contain tabs.
                string[] columns = row.Split(new[] { '\t' }, 2);
                // Escaped "\n" sequences become real newlines in keys and values. Add throws on a
                // duplicate key.
                table.Add(columns[0].Replace("\\n", "\n"), columns[1].Replace("\\n", "\n"));
            }
        }
        return table;
    }

    private void PatchStateMachine(HarmonyLib.Harmony harmony, Type type, string method, string transpiler)
    {
        // Iterator and async bodies run in nested types whose names start with "<Method>". The
        // closing '>' keeps "<Start>" from matching "<StartGame>", and the MoveNext of each match
        // is transpiled.
        foreach (Type nested in type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic)) {
            if (nested.Name.StartsWith("<" + method + ">", StringComparison.Ordinal)) {
                Patch(harmony, AccessTools.Method(nested, "MoveNext"), transpiler);
            }
        }
    }
}

/*
 * Translates English display text from the game and from other add-ons into Korean by combining
 * Harmony postfixes, prefixes and transpilers with scans that run when a scene loads, and by
 * looking strings up in tables read from tab-separated embedded resources. Setup methods find
 * other add-ons' types and fields by name at runtime and store them in static fields. The static
 * hooks that Harmony calls check those fields first, so a missing add-on only turns its branch
 * off. Setup must run before the hooks fire. Translated text that contains Hangul goes through
 * SetWesleySceneText, which swaps in the HUD font when the label's own font lacks the glyphs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using BepInEx;
using HarmonyLib;
using LethalLevelLoader;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace IXRARO;

public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Stretches the key-letter label over its parent with a 2-unit inset on every side, then lets
    /// the text auto-size so one letter stays centred whatever the slot size.
    /// </summary>
    private static void FitBrutalHudKeyLetter(object __instance)
    {
        // brutalHudKeyLetter is a reflected field handle; when it was never found, or its value is
        // not a TextMeshProUGUI, the label is left untouched.
        var label = brutalHudKeyLetter == null ? null : brutalHudKeyLetter.GetValue(__instance) as TextMeshProUGUI;
        if (label == null) return;

        var rt = label.rectTransform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.offsetMin = new Vector2(2f, 2f);
        rt.offsetMax = new Vector2(-2f, -2f);

        // The anchors and offsets are set before the rect is read, so width and height already
        // include the inset.
        float containerWidth = rt.rect.width;
        float containerHeight = rt.rect.height;
        // Example: a 30x20 slot gives min(30,20)*0.8 = 16, below the 32 cap, so the size is 16. A
        // 10x10 slot gives 8, which the floor on the next line raises to 12. A zero-sized rect,
        // such as one not laid out yet, uses 32.
        float target = containerWidth > 0f && containerHeight > 0f
            ? Mathf.Min(32f, Mathf.Min(containerWidth, containerHeight) * 0.8f)
            : 32f;
        target = Mathf.Max(12f, target);

        label.margin = Vector4.zero;
        label.enableWordWrapping = false;
        // Auto-sizing may shrink the text down to 8 but never above target; fontSize starts at
        // target so the first layout begins from the largest size.
        label.enableAutoSizing = true;
        label.fontSizeMin = 8f;
        label.fontSizeMax = target;
        label.fontSize = target;
        label.alignment = TextAlignmentOptions.Center;
        label.overflowMode = TextOverflowModes.Overflow;
        label.SetAllDirty();

        if (!ReferenceEquals(instance, null))
        {
            instance.Logger.LogInfo("Brutal HUD typography: fitted key indicator '" + label.text + "'.");
        }
    }

    /// <summary>
    /// Each type stays null when its add-on is not loaded, and the cursor and scan-node translators
    /// then skip that branch.
    /// </summary>
    private void PatchShipInteractionUi(Harmony harmony)
    {
        shipMedStationType = AccessTools.TypeByName("GeneralImprovements.Items.MedStationItem");
        shipWindowShutterType = AccessTools.TypeByName("ShipWindows.ShutterSwitch.ShutterSwitchBehavior");
        // Both Start and SetScreenDisplay get the postfix, so the hydraulics label is translated
        // again after each time the door writes it.
        foreach (string methodName in new[] { "Start", "SetScreenDisplay" })
        {
            MethodInfo target = AccessTools.Method(typeof(HangarShipDoor), methodName);
            if (target != null)
            {
                harmony.Patch(target, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateDoorHydraulics)));
            }
        }
    }

    /// <summary>
    /// The triple-underscore parameter is Harmony's injection of the door's hydraulicsDisplay
    /// field; inactive children are included, and a label is only written when its translation
    /// differs.
    /// </summary>
    private static void TranslateDoorHydraulics(GameObject ___hydraulicsDisplay)
    {
        if (___hydraulicsDisplay == null) return;
        foreach (var label in ___hydraulicsDisplay.GetComponentsInChildren<TMP_Text>(true))
        {
            string translated = TranslateVanillaGameplayText(label.text);
            if (translated != label.text) SetWesleySceneText(label, translated, GetWesleyHudFont());
        }
    }

    private static string TranslateShipInteractionCursor(InteractTrigger trigger, string text)
    {
        // Returns the text unchanged rather than null, because the caller shows whatever comes
        // back.
        if (trigger == null || string.IsNullOrEmpty(text)) return text;
        // The GetComponentInParent check limits the replacement to triggers on that add-on's
        // object, so the same English on other triggers is not touched.
        if (shipMedStationType != null
            && (text.Contains("Health Full") || text.Contains("Heal"))
            && trigger.GetComponentInParent(shipMedStationType) != null)
        {
            // The letter lookarounds keep matches to whole words: "Heal" inside "Healing" is
            // followed by 'i', so it is skipped.
            return Regex.Replace(text, @"(?<![A-Za-z])(?:Health Full|Heal)(?![A-Za-z])",
                match => match.Value == "Health Full" ? "체력 가득 참" : "체력 회복");
        }
        if (shipWindowShutterType != null && text.Contains("Toggle shutter")
            && trigger.GetComponentInParent(shipWindowShutterType) != null)
        {
            return text.Replace("Toggle shutter", "셔터 열기/닫기");
        }
        return text;
    }

    /// <summary>
    /// Returns null for "no override", so the caller keeps the node's own text; only these exact
    /// header and subtext strings are replaced.
    /// </summary>
    private static string TranslateShipScanNode(ScanNodeProperties node, bool header)
    {
        if (node == null) return null;
        string text = header ? node.headerText : node.subText;
        if (shipMedStationType != null && node.GetComponentInParent(shipMedStationType) != null)
        {
            if (header && text == "Med Station") return "의료대";
            if (!header && text == "Fully heal yourself") return "체력을 완전히 회복합니다.";
        }
        if (shipWindowShutterType != null && node.GetComponentInParent(shipWindowShutterType) != null)
        {
            if (header && text == "Shutter Switch") return "셔터 스위치";
            if (!header && text == "Toggles the shutters") return "셔터를 열거나 닫습니다.";
        }
        return null;
    }

    private void PatchHungToDryHud(Harmony harmony)
    {
        // Both cocoon types share one transpiler, which rewrites string literals in the listed
        // methods using the HungToDryHudTranslations scope.
        PatchModHudMethods(harmony, nameof(HungToDryHudLiteralTranspiler), "SpiderCocoon.Cocoon",
            new[] { "UpdateRescue", "TimeSuffix" });
        PatchModHudMethods(harmony, nameof(HungToDryHudLiteralTranspiler), "SpiderCocoon.CocoonRunner", new[] { "OnGUI" });
    }

    private static IEnumerable<CodeInstruction> HungToDryHudLiteralTranspiler(IEnumerable<CodeInstruction> instructions)
        => TranslateScopedHudLiterals(instructions, HungToDryHudTranslations.Scope);

    /// <summary>
    /// Each row holds an ID, a name and a body separated by tabs. The key joins the first two with
    /// a tab, which is the same form ReadTranslatedStoryBody and TranslateCustomStoryNode look up.
    /// </summary>
    private static Dictionary<string, string> ReadStoryLogBodies()
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        using (var stream = typeof(ScrapDisplayPlugin).Assembly.GetManifestResourceStream("WesleyStoryLogText.tsv"))
        using (var reader = new StreamReader(stream))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length == 0 || line[0] == '#') continue;
                // Splitting into at most 3 fields keeps any further tabs inside the body; a row
                // with fewer fields stops loading with a FormatException, and a duplicate key
                // makes Add throw.
                string[] fields = line.Split(new[] { '\t' }, 3);
                if (fields.Length != 3) throw new FormatException("Invalid story body row.");
                // The escaped \r, \n and \t sequences in the resource become real control
                // characters, so a stored "a\nb" displays as two lines.
                result.Add(fields[0] + "\t" + fields[1], fields[2]
                    .Replace("\\r", "\r")
                    .Replace("\\n", "\n")
                    .Replace("\\t", "\t"));
            }
        }
        return result;
    }

    private void PatchWesleyStoryLogBodies(Harmony harmony)
    {
        var logType = AccessTools.TypeByName("CustomStoryLogs.CustomLogData");
        var storyLogsType = AccessTools.TypeByName("CustomStoryLogs.CustomStoryLogs");
        var terminalPatchType = AccessTools.TypeByName("CustomStoryLogs.Patches.TerminalPatches");
        // Any missing type or field returns before a patch is applied, because the hooks read
        // these handles.
        if (logType == null || storyLogsType == null || terminalPatchType == null) return;
        storyBodyGuid = AccessTools.Field(logType, "ModGUID");
        storyBodyName = AccessTools.Field(logType, "LogName");
        storyBodyText = AccessTools.Field(logType, "LogText");
        // RegisteredLogs is read as a static field; TranslateCustomStoryNode later reads it with a
        // null target.
        storyBodyRegistry = AccessTools.Field(storyLogsType, "RegisteredLogs");
        if (storyBodyGuid == null || storyBodyName == null || storyBodyText == null || storyBodyRegistry == null) return;

        var add = AccessTools.Method(terminalPatchType, "AddCustomLogs");
        if (add != null)
        {
            // The transpiler on AddCustomLogs and the prefix on LoadCustomLog both depend on the
            // four field handles set above.
            harmony.Patch(add, transpiler: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(StoryLogBodyTranspiler)));
        }

        var load = AccessTools.Method(terminalPatchType, "LoadCustomLog");
        if (load != null)
        {
            harmony.Patch(load,
                prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateCustomStoryNode)));
        }
        Logger.LogInfo("Wesley story bodies: " + StoryLogBodies.Count + " display translations; original IDs/keywords unchanged.");
    }

    /// <summary>
    /// Returns an empty string for a null log, and the untranslated source when the log's ID or
    /// name is missing or has no table row.
    /// </summary>
    private static string ReadTranslatedStoryBody(object log)
    {
        if (log == null || storyBodyText == null) return "";
        string source = storyBodyText.GetValue(log) as string ?? "";
        string guid = storyBodyGuid.GetValue(log) as string;
        string name = storyBodyName.GetValue(log) as string;
        string translated;
        if (guid == null || name == null || !StoryLogBodies.TryGetValue(guid + "\t" + name, out translated)) return source;
        // The source's trailing line breaks are kept and the translation's own are dropped.
        // Example: with source "Entry\n\n" and translation "번역\n", stableEnd is 5, so the result
        // is "번역" + "\n\n".
        int stableEnd = source.TrimEnd('\r', '\n').Length;
        return translated.TrimEnd('\r', '\n') + source.Substring(stableEnd);
    }

    /// <summary>
    /// Runs before LoadCustomLog and rewrites the node's displayText, which is its second argument.
    /// </summary>
    private static void TranslateCustomStoryNode(TerminalNode __1)
    {
        if (__1 == null || storyBodyRegistry == null) return;
        // The registry is handled as a non-generic IDictionary because its concrete type is only
        // known at runtime; it is keyed by the node's storyLogFileID.
        var registry = storyBodyRegistry.GetValue(null) as System.Collections.IDictionary;
        if (registry == null || !registry.Contains(__1.storyLogFileID)) return;
        object log = registry[__1.storyLogFileID];
        string guid = storyBodyGuid.GetValue(log) as string;
        string name = storyBodyName.GetValue(log) as string;
        // displayText is only replaced when a translation row exists, so logs without one keep the
        // text the add-on wrote.
        if (guid != null && name != null && StoryLogBodies.ContainsKey(guid + "\t" + name))
            __1.displayText = ReadTranslatedStoryBody(log);
    }

    private static string TranslateCraftingCursor(string tip)
    {
        // The whole tip is replaced only for this exact string. Otherwise only a leading word
        // before a colon changes, so "Next: Wrench" becomes "다음: Wrench".
        if (tip == "Not enough resources") return CraftingText[tip];
        return Regex.Replace(tip, "^(Next|Previous|Confirm)(?=\\s*:)", match =>
            match.Value == "Next" ? "다음" : match.Value == "Previous" ? "이전" : "제작 확인");
    }

    /// <summary>
    /// Records the local player as the owner only when the argument is true; a false call clears
    /// the owner, so a later restore with nothing recorded does nothing.
    /// </summary>
    private static void TrackImperiumCursor(bool __0)
    {
        var manager = GameNetworkManager.Instance;
        imperiumHiddenCursorOwner = __0 && manager != null ? manager.localPlayerController : null;
    }

    // Restore only what that checked native call hid, and only while its
    // owner is still the live local player.
    private static void RestoreImperiumCursor(bool __0)
    {
        if (__0) return;
        var player = imperiumHiddenCursorOwner;
        // The owner is cleared before any check, so one recorded hide leads to at most one
        // restore.
        imperiumHiddenCursorOwner = null;
        var manager = GameNetworkManager.Instance;
        if (player == null || manager == null || player != manager.localPlayerController) return;
        if (player.cursorTip != null) player.cursorTip.gameObject.SetActive(true);
        if (player.cursorIcon != null) player.cursorIcon.gameObject.SetActive(true);
    }

    private static bool IsCraftingMoon()
    {
        StartOfRound round = StartOfRound.Instance;
        // Without a current level this reports false, so the crafting lookups below return the
        // English unchanged.
        if (round == null || round.currentLevel == null) return false;
        string moonName = GetMoonName(round.currentLevel.PlanetName);
        return string.Equals(moonName, "Gratar", StringComparison.OrdinalIgnoreCase)
            || string.Equals(moonName, "Galetry", StringComparison.OrdinalIgnoreCase);
    }

    private static string RecipeName(string english)
    {
        string korean;
        // On other moons the English comes back as it is even when the table has an entry, so
        // names that recipes share with other moons stay untouched there.
        return IsCraftingMoon() && RecipeNames.TryGetValue(english, out korean) ? korean : english;
    }

    private static string TranslateCraftingText(string english)
    {
        string korean;
        return IsCraftingMoon() && CraftingText.TryGetValue(english, out korean) ? korean : english;
    }

    private static void TranslateMaterialDisplay(Component __instance)
    {
        // Every TMP text in the component's whole scene is rescanned, inactive ones included, not
        // just the component's own children.
        if (!IsCraftingMoon() || !__instance.gameObject.scene.isLoaded) return;

        foreach (GameObject root in __instance.gameObject.scene.GetRootGameObjects())
        {
            foreach (TMP_Text text in root.GetComponentsInChildren<TMP_Text>(true))
            {
                string source = text.text;
                if (string.IsNullOrEmpty(source)) continue;
                // Only an exact name followed by a quantity or line end is
                // translated; its prefix is kept.
                string translated = Regex.Replace(source,
                    @"(?m)^(?<prefix>[ \t]*(?:>[ \t]*)?)(?<name>[A-Za-z]+(?: [A-Za-z]+)*)(?=[ \t]*(?:-\s*\d|\r?$))",
                    match => CraftingText.TryGetValue(match.Groups["name"].Value, out string korean)
                        ? match.Groups["prefix"].Value + korean
                        : match.Value);
                // Example: if "Metal Sheet" is in CraftingText, the line "  > Metal Sheet - 2"
                // becomes "  > " + the Korean name + " - 2". A name not in the table keeps the
                // whole match. Text is only assigned when something changed.
                if (translated != source) text.text = translated;
            }
        }
    }

    private static void TranslateMonitorText(List<TextMeshProUGUI> __0, ref string __1)
    {
        // When PrepareFancyWeatherArt handles the text, its result is kept and no weather or moon
        // translation follows.
        if (PrepareFancyWeatherArt(__0, ref __1)) return;
        __1 = TranslateWeatherLine(__1);
        // The moon name is only translated in text that matches the monitor heading pattern, after
        // the weather line has already been translated.
        if (string.IsNullOrEmpty(__1) || !MonitorMoonHeading.IsMatch(__1)) return;

        StartOfRound round = StartOfRound.Instance;
        if (round != null && round.currentLevel != null)
        {
            __1 = TranslateMonitorMoonName(__1, round.currentLevel.PlanetName);
        }
    }

    private static void TranslateNarcoticWarning(TMP_FontAsset hudFont)
    {
        // FindObjectsOfTypeAll also returns inactive objects and assets, so the scene.isLoaded
        // check limits this to labels in loaded scenes.
        foreach (TextMeshProUGUI text in Resources.FindObjectsOfTypeAll<TextMeshProUGUI>())
        {
            if (!text.gameObject.scene.isLoaded || text.text != "!!!WARNING!!!") continue;
            // The font is only swapped when it lacks either glyph of the Korean word; a font that
            // already has both is kept.
            if (text.font == null || !text.font.HasCharacter('경', true) || !text.font.HasCharacter('고', true))
                text.font = hudFont;
            text.text = "!!!경고!!!";
        }
    }

    /// <summary>
    /// Shaped as a sceneLoaded handler. Only the named root objects in particular scenes are
    /// searched, and each root gets a single matching mode.
    /// </summary>
    private static void TranslateWesleySceneText(Scene scene, LoadSceneMode mode)
    {
        HUDManager hud = HUDManager.Instance;
        // hudFont may be null before the HUD exists; SetWesleySceneText then sets the text without
        // changing the font.
        TMP_FontAsset hudFont = hud == null || hud.planetInfoHeaderText == null ? null
            : hud.planetInfoHeaderText.font;
        foreach (GameObject root in scene.GetRootGameObjects())
        {
            bool distress = root.name == "ShipWarningDisplay";
            bool oldredStory = scene.name == "OldredScene" && root.name == "Cube.002";
            bool berunahStory = scene.name == "BerunahScene" && root.name == "Cutscenestuff";
            bool empraPower = scene.name == "EmpraScene" && root.name == "Cutscenestuff";
            bool specialPlacePower = scene.name == "SpecialPlaceScene" && root.name == "Environment";
            if (!distress && !oldredStory && !berunahStory && !empraPower && !specialPlacePower) continue;

            foreach (TMP_Text label in root.GetComponentsInChildren<TMP_Text>(true))
            {
                string source = label.text ?? "";
                string translated = source;
                if (distress)
                {
                    // A label with no table entry is skipped; the distress and Berunah roots
                    // change only on exact whole-text matches.
                    if (!DistressSignalText.TryGetValue(source, out translated)) continue;
                }
                else if (berunahStory)
                {
                    if (!BerunahCutsceneText.TryGetValue(source, out translated)) continue;
                }
                else if (empraPower && label.name == "LowO2Warning" && source == "ALERT!")
                {
                    translated = "경고!";
                }
                else if (specialPlacePower && label.name == "doorHydraulics" && source == "DOOR POWER:")
                {
                    translated = StatusText[source];
                }
                else
                {
                    if (!oldredStory) continue;
                    if (!label.name.StartsWith("LogText", StringComparison.Ordinal)
                        && !label.name.StartsWith("Quote", StringComparison.Ordinal)) continue;
                    // Only LogText and Quote labels are handled, line by line. With "A\nB" where
                    // only B is in the table, A stays as it is and B is replaced.
                    string[] logLines = source.Split('\n');
                    for (int i = 0; i < logLines.Length; i++)
                        if (OldredScreenText.TryGetValue(logLines[i], out translated)) logLines[i] = translated;
                    translated = string.Join("\n", logLines);
                }
                if (translated != source) SetWesleySceneText(label, translated, hudFont);
            }
        }
    }

    /// <summary>
    /// The font is swapped at the first Hangul syllable (U+AC00 to U+D7A3) that the label's font
    /// cannot draw. Text without such syllables keeps its font.
    /// </summary>
    private static void SetWesleySceneText(TMP_Text label, string translated, TMP_FontAsset hudFont)
    {
        if (hudFont != null)
        {
            foreach (char character in translated)
            {
                if (character >= '\uac00' && character <= '\ud7a3' && (label.font == null || !label.font.HasCharacter(character, true)))
                {
                    label.font = hudFont;
                    break;
                }
            }
        }
        label.text = translated;
    }

    /// <summary>
    /// Failures are logged rather than thrown, so one missing or failing target does not stop the
    /// patches that come after it.
    /// </summary>
    private void Patch(Harmony harmony, MethodInfo target, string transpiler)
    {
        if (target == null)
        {
            Logger.LogWarning("Display method not found for " + transpiler);
            return;
        }

        try
        {
            harmony.Patch(target, transpiler: new HarmonyMethod(typeof(ScrapDisplayPlugin), transpiler));
        }
        catch (Exception e)
        {
            Logger.LogWarning("Could not patch " + target.Name + ": " + e);
        }
    }

    private static void TranslateSimulationResults(ref string __result)
    {
        if (string.IsNullOrEmpty(__result)) return;
        // The destination line is rebuilt first; translateMoonNames decides whether the planet
        // name itself is translated.
        __result = SimulationDestination.Replace(__result, match =>
        {
            string planetName = match.Groups["planet"].Value;
            return "착륙 시뮬레이션: " + (translateMoonNames.Value ? TranslateMoonLabel(planetName) : planetName);
        });
        // Translate the upstream literals before exact structure names.
        __result = __result.Replace("Analyzing potential remnants found on surface.", "지표의 구조물 흔적을 분석합니다.")
            .Replace("Listing generated probabilities below.", "구조물별 등장 확률을 표시합니다.")
            .Replace("POSSIBLE STRUCTURES:", "등장 가능한 구조물:");
        // A structure name without a table entry keeps its whole original match, bullet included.
        __result = SimulationStructure.Replace(__result, match =>
            SimulationDungeonNames.TryGetValue(match.Groups["name"].Value, out string korean)
                ? "* " + korean : match.Value);
    }

    private static string LocalizeTerminalPage(string text, TerminalNode node, string formatter)
        => LocalizeTerminalPageCore(text, node, formatter);

    /// <summary>
    /// The leading and trailing groups are kept around the translated middle, so indentation and
    /// padding survive; lines not in the table stay unchanged.
    /// </summary>
    private static string TranslateWesleyTerminalLines(string text)
        => TerminalLine.Replace(text, match =>
            WesleyTerminalLines.TryGetValue(match.Groups["text"].Value, out string korean)
                ? match.Groups["leading"].Value + korean + match.Groups["trailing"].Value
                : match.Value);

    private void PatchWesleyStoryLogTitles(Harmony harmony)
    {
        var terminalPatch = AccessTools.TypeByName("CustomStoryLogs.Patches.TerminalPatches");
        var storyLogs = AccessTools.TypeByName("CustomStoryLogs.CustomStoryLogs");
        // The same title transpiler is applied to both methods; each type is resolved by itself,
        // and Patch logs any method it cannot find.
        if (terminalPatch != null)
            Patch(harmony, AccessTools.Method(terminalPatch, "AddCustomLogsToTerminalDisplay"), nameof(WesleyStoryLogTitleTranspiler));
        if (storyLogs != null)
            Patch(harmony, AccessTools.Method(storyLogs, "ReceiveUnlockMsgFromServer"), nameof(WesleyStoryLogTitleTranspiler));
    }

    /// <summary>
    /// A null or unlisted title comes back unchanged.
    /// </summary>
    private static string TranslateWesleyStoryLogTitle(string title)
        => title != null && WesleyStoryLogTitles.TryGetValue(title, out string value) ? value : title;

    private static Dictionary<string, string> ReadTerminalTable(string resource)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        using (var stream = typeof(ScrapDisplayPlugin).Assembly.GetManifestResourceStream(resource))
        using (var reader = new StreamReader(stream))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length == 0 || line[0] == '#') continue;
                // Splitting into at most 2 fields lets the value contain more tabs. Only escaped
                // \n is turned into a newline, in keys and values alike, and a duplicate key makes
                // Add throw.
                string[] fields = line.Split(new[] { '\t' }, 2);
                result.Add(fields[0].Replace("\\n", "\n"), fields[1].Replace("\\n", "\n"));
            }
        }
        return result;
    }

    /// <summary>
    /// Patches MoveNext on every nested type whose name starts with "&lt;method&gt;", because that
    /// is where a coroutine or iterator method's body runs. The closing "&gt;" keeps "Foo" from
    /// also matching "&lt;FooBar&gt;".
    /// </summary>
    private void PatchStateMachine(Harmony harmony, Type type, string method, string transpiler)
    {
        foreach (Type nested in type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (nested.Name.StartsWith("<" + method + ">", StringComparison.Ordinal))
                Patch(harmony, AccessTools.Method(nested, "MoveNext"), transpiler);
        }
    }
}

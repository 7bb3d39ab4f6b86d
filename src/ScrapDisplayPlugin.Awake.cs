/*
 * Makes other installed plugins show Korean text, and adds cursor and camera adjustments. Awake
 * looks up each target type and method by name and installs Harmony transpilers, prefixes or
 * postfixes. When a target is absent, its patch is skipped, and a few groups are wrapped so a
 * failure only logs a warning. Translations are exact-match lookups from English text into
 * dictionaries, some of them read from embedded tab-separated resources. The story-log body hooks
 * depend on reflected fields that PatchWesleyStoryLogBodies stores before installing them. A
 * sceneLoaded handler, added in Awake and removed in OnDestroy, rewrites labels in specific
 * scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using GameNetcodeStuff;
using HarmonyLib;
using LCKP;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace IXRARO;

public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Reads the embedded story-body table and skips empty rows and rows starting with '#'. The key
    /// is the first two fields joined by a tab, which is the same guid + "\t" + name form used in
    /// the lookups below. The value is the third field with the escaped \r, \n and \t turned back
    /// into real characters. For example, "g\tLog\tA\\nB" gives key "g\tLog" and value "A" +
    /// newline + "B". A duplicate key throws from Dictionary.Add.
    /// </summary>
    private static Dictionary<string, string> ReadStoryLogBodies()
    {
        Dictionary<string, string> table = new Dictionary<string, string>(StringComparer.Ordinal);
        using (Stream stream = typeof(ScrapDisplayPlugin).Assembly.GetManifestResourceStream(
                   "WesleyStoryLogText.tsv"))
        using (StreamReader reader = new StreamReader(stream))
        {
            string row;
            while ((row = reader.ReadLine()) != null)
            {
                if (row.Length == 0 || row[0] == '#') continue;
                // A limit of three splits keeps any further tabs inside the body field instead of
                // producing extra fields.
                string[] fields = row.Split(new[] { '\t' }, 3);
                if (fields.Length != 3) throw new FormatException("Invalid story body row.");
                table.Add(fields[0] + "\t" + fields[1],
                    fields[2].Replace("\\r", "\r")
                        .Replace("\\n", "\n")
                        .Replace("\\t", "\t"));
            }
        }
        return table;
    }

    /// <summary>
    /// Returns without patching unless all three types and all four fields resolve, so the two
    /// hooks below never run against missing reflection data.
    /// </summary>
    private void PatchWesleyStoryLogBodies(Harmony harmony)
    {
        Type data = AccessTools.TypeByName("CustomStoryLogs.CustomLogData");
        Type mod = AccessTools.TypeByName("CustomStoryLogs.CustomStoryLogs");
        Type terminal = AccessTools.TypeByName("CustomStoryLogs.Patches.TerminalPatches");
        if (data == null || mod == null || terminal == null) return;
        storyBodyGuid = AccessTools.Field(data, "ModGUID");
        storyBodyName = AccessTools.Field(data, "LogName");
        storyBodyText = AccessTools.Field(data, "LogText");
        storyBodyRegistry = AccessTools.Field(mod, "RegisteredLogs");
        if (storyBodyGuid == null || storyBodyName == null || storyBodyText == null ||
            storyBodyRegistry == null) return;

        // The transpiler is applied only if AddCustomLogs exists, and the prefix only if
        // LoadCustomLog exists. Each is checked separately, so one can be installed without the
        // other.
        MethodInfo registration = AccessTools.Method(terminal, "AddCustomLogs");
        if (registration != null)
            harmony.Patch(registration,
                transpiler: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(StoryLogBodyTranspiler)));
        MethodInfo load = AccessTools.Method(terminal, "LoadCustomLog");
        if (load != null)
            harmony.Patch(load,
                prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateCustomStoryNode)));
        Logger.LogInfo("Wesley story bodies: " + StoryLogBodies.Count +
            " display translations; original IDs/keywords unchanged.");
    }

    /// <summary>
    /// Returns "" when there is no log or the fields were never resolved, and returns the
    /// untranslated text when no entry matches. Otherwise it keeps the original's run of trailing
    /// CR/LF characters. For example, original "Hi\n\n" gives trim 2, so a translation "안녕\n"
    /// becomes "안녕" + "\n\n".
    /// </summary>
    private static string ReadTranslatedStoryBody(object log)
    {
        if (log == null || storyBodyText == null) return "";
        string original = (string)storyBodyText.GetValue(log) ?? "";
        string guid = (string)storyBodyGuid.GetValue(log);
        string name = (string)storyBodyName.GetValue(log);
        if (guid == null || name == null || !StoryLogBodies.TryGetValue(guid + "\t" + name, out string translated))
            return original;

        int trim = original.TrimEnd('\r', '\n').Length;
        return translated.TrimEnd('\r', '\n') + original.Substring(trim);
    }

    /// <summary>
    /// A prefix whose second argument is the node being loaded. The registry is a static dictionary
    /// keyed by storyLogFileID. displayText is replaced only when a translation exists, so
    /// untranslated logs are left untouched.
    /// </summary>
    private static void TranslateCustomStoryNode(TerminalNode __1)
    {
        if (__1 == null || storyBodyRegistry == null) return;
        IDictionary logs = storyBodyRegistry.GetValue(null) as IDictionary;
        if (logs == null || !logs.Contains(__1.storyLogFileID)) return;
        object log = logs[__1.storyLogFileID];
        string guid = (string)storyBodyGuid.GetValue(log);
        string name = (string)storyBodyName.GetValue(log);
        if (guid != null && name != null && StoryLogBodies.ContainsKey(guid + "\t" + name))
            __1.displayText = ReadTranslatedStoryBody(log);
    }

    /// <summary>
    /// instance is assigned first, and the LocalizationApi calls run before any patching. After
    /// that, each target is patched independently when its type is found.
    /// </summary>
    private void Awake()
    {
        instance = this;
        LocalizationApi.BeginExtension();
        LocalizationApi.RegisterExtensionData(GetType().Assembly);
        RegisterProducts();
        RegisterExtensionCallbacks();
        Harmony harmony = new Harmony("dravatia.ixraro");
        PatchTerminalUtils(harmony);
        PatchLoreRegistration(harmony);
        // The simulation postfix is installed only when LethalLevelLoader's TerminalManager and
        // its GetSimulationResultsText method are found.
        Type terminalManager = AccessTools.TypeByName("LethalLevelLoader.TerminalManager");
        MethodInfo simulation = terminalManager == null ? null :
            AccessTools.Method(terminalManager, "GetSimulationResultsText");
        if (simulation != null)
            harmony.Patch(simulation, postfix:
                new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateSimulationResults)));
        PatchLguTerminalLayout(harmony);
        PatchLguTerminalCommands(harmony);
        PatchLethalSnapControls(harmony);
        PatchHeldItemControls(harmony);
        PatchBrutalHudTypography(harmony);
        PatchWesleyStoryLogTitles(harmony);
        PatchWesleyStoryLogBodies(harmony);
        PatchSigurdList(harmony);
        PatchWesleySceneUi(harmony);
        PatchModHud(harmony);
        // Only these guarded calls, and the later UsualScrap and GrabToSell ones, turn an
        // exception into a warning. An exception from any other step ends Awake and leaves the
        // remaining patches uninstalled.
        try { PatchContracted(harmony); }
        catch (Exception exception) { Logger.LogWarning("Contracted localization: " + exception.Message); }
        try { PatchLethalCctv(harmony); }
        catch (Exception exception) { Logger.LogWarning("LethalCCTV localization: " + exception.Message); }
        try { PatchAtmosphericOverhaulCamera(harmony); }
        catch (Exception exception) { Logger.LogWarning("RealCompany Atmosphere camera compatibility: " + exception.Message); }
        // Because of short-circuit evaluation, Config.Bind runs only when GeneralImprovements is
        // loaded and the separate camera-fix plugin is not. Otherwise the setting is never created
        // in the config file.
        bool generalImprovementsPresent = Chainloader.PluginInfos.ContainsKey("ShaosilGaming.GeneralImprovements");
        bool separateCameraFixPresent = Chainloader.PluginInfos.ContainsKey("dravatia.gicamerafix");
        if (generalImprovementsPresent && !separateCameraFixPresent &&
            Config.Bind("Camera", "ShowLocalPlayer", true,
                "Show your living player's body and equipped cosmetics on the internal ship camera. Restart after changing.").Value)
            DravaTia.GeneralImprovementsCameraFix.InternalCameraFix.Enable(Logger);
        // Unlike the neighbouring handlers, this one logs the whole exception, including its stack
        // trace, not just the message.
        try { PatchUsualScrapDefibrillator(harmony); }
        catch (Exception exception) { Logger.LogWarning("UsualScrap defibrillator compatibility: " + exception); }
        PatchBaconRpg(harmony);
        try { PatchGrabToSell(harmony); }
        catch (Exception exception) { Logger.LogWarning("GrabToSell compatibility: " + exception.Message); }
        // Both cursor patches are installed only when Imperium's ToggleHUD(bool) exists. ToggleHUD
        // records who hid the HUD, and HUDManager.HideHUD(false) then restores the cursor.
        Type imperiumPlayer = AccessTools.TypeByName("Imperium.Core.Lifecycle.PlayerManager");
        if (imperiumPlayer != null)
        {
            MethodInfo imperiumHud = AccessTools.Method(imperiumPlayer, "ToggleHUD", new[] { typeof(bool) });
            if (imperiumHud != null)
            {
                harmony.Patch(imperiumHud,
                    postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TrackImperiumCursor)));
                harmony.Patch(
                    AccessTools.Method(typeof(HUDManager), "HideHUD", new[] { typeof(bool) }),
                    postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(RestoreImperiumCursor)));
            }
        }
        // _fancyWeatherMonitorTexts is stored for the monitor prefix. Every declared method named
        // Update…Monitors gets the status-text transpiler, whatever it updates.
        Type monitorHelper = AccessTools.TypeByName("GeneralImprovements.Utilities.MonitorsHelper");
        if (monitorHelper != null)
        {
            fancyWeatherMonitorTexts = AccessTools.Field(monitorHelper, "_fancyWeatherMonitorTexts");
            foreach (MethodInfo method in AccessTools.GetDeclaredMethods(monitorHelper))
                if (method.Name.StartsWith("Update", StringComparison.Ordinal) &&
                    method.Name.EndsWith("Monitors", StringComparison.Ordinal))
                    Patch(harmony, method, nameof(StatusTextTranspiler));
            Patch(harmony, AccessTools.Method(monitorHelper, "CopyProfitQuotaAndDeadlineTexts"),
                nameof(QuotaCopyTranspiler));
            // This prefix is installed directly, without the Patch helper's null check and
            // exception logging.
            harmony.Patch(AccessTools.Method(monitorHelper, "UpdateGenericTextList"),
                prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateMonitorText)));
        }
        // The crafting-station patches are installed only when that type exists. Its text changes
        // are then further limited by IsCraftingMoon.
        Type craftingStation = AccessTools.TypeByName(
            "WesleysInteriorTools.Features.FactoryCraftingStation");
        if (craftingStation != null)
        {
            Patch(harmony, AccessTools.Method(craftingStation, "UpdateSelectedItemClientRpc"),
                nameof(RecipeTranspiler));
            Patch(harmony, AccessTools.Method(craftingStation, "CheckIfEnoughItems"),
                nameof(CraftingPromptTranspiler));
            harmony.Patch(AccessTools.Method(craftingStation, "OnNetworkSpawn"),
                postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateMaterialDisplay)));
        }
        Type levelCassette = AccessTools.TypeByName("WesleyMoonScripts.Components.LevelCassetteLoader");
        if (levelCassette != null)
            Patch(harmony, AccessTools.Method(levelCassette, "TapeEnded"), nameof(RouteDiscoveryTranspiler));
        Type distress = AccessTools.TypeByName("WesleysInteriorTools.Features.DayCounterEvent");
        if (distress != null)
            Patch(harmony, AccessTools.Method(distress, "PlayWarningClientRpc", new[] { typeof(int), typeof(int) }),
                nameof(TranslateDistressCountdown));
        // Subscribed for the plugin's lifetime and removed in OnDestroy.
        SceneManager.sceneLoaded += TranslateWesleySceneText;
        Logger.LogInfo("IXRARO 1.3.17: mod localization; base services provided by LCKP.");
    }

    /// <summary>
    /// The exact text "Not enough resources" is looked up in CraftingText. Otherwise only a leading
    /// Next, Previous or Confirm followed by optional whitespace and a colon is replaced. The colon
    /// stays because the lookahead does not consume it, so "Confirm : [E]" becomes "제작 확인 : [E]".
    /// </summary>
    private static string TranslateCraftingCursor(string tip)
    {
        if (tip == "Not enough resources") return CraftingText[tip];
        return Regex.Replace(tip, @"^(Next|Previous|Confirm)(?=\s*:)", match =>
            match.Value == "Next" ? "다음" :
            match.Value == "Previous" ? "이전" : "제작 확인");
    }

    /// <summary>
    /// A call with true records the current local player as the owner of the hidden cursor, and a
    /// call with false clears it. The owner is also null when there is no GameNetworkManager.
    /// </summary>
    private static void TrackImperiumCursor(bool __0)
    {
        GameNetworkManager manager = GameNetworkManager.Instance;
        imperiumHiddenCursorOwner = __0 && manager != null ? manager.localPlayerController : null;
    }

    /// <summary>
    /// Acts only when HideHUD is called with false. The stored owner is cleared before any check,
    /// so one hide gives at most one restore. The tip and icon are reactivated only if the owner is
    /// still the local player.
    /// </summary>
    private static void RestoreImperiumCursor(bool __0)
    {
        if (__0) return;
        PlayerControllerB owner = imperiumHiddenCursorOwner;
        imperiumHiddenCursorOwner = null;
        GameNetworkManager manager = GameNetworkManager.Instance;
        if (owner == null || manager == null || owner != manager.localPlayerController) return;
        if (owner.cursorTip != null) owner.cursorTip.gameObject.SetActive(true);
        if (owner.cursorIcon != null) owner.cursorIcon.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns false until a round and its level exist. The moon name is compared
    /// case-insensitively.
    /// </summary>
    private static bool IsCraftingMoon()
    {
        StartOfRound start = StartOfRound.Instance;
        if (start == null || start.currentLevel == null) return false;
        string moon = GetMoonName(start.currentLevel.PlanetName);
        return string.Equals(moon, "Gratar", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(moon, "Galetry", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Falls back to the English text off the crafting moons, so the same names elsewhere stay
    /// unchanged.
    /// </summary>
    private static string RecipeName(string english)
    {
        return IsCraftingMoon() && RecipeNames.TryGetValue(english, out string korean)
            ? korean : english;
    }

    private static string TranslateCraftingText(string english)
    {
        return IsCraftingMoon() && CraftingText.TryGetValue(english, out string korean)
            ? korean : english;
    }

    /// <summary>
    /// A postfix on OnNetworkSpawn that scans every TMP_Text, inactive ones included, in all root
    /// objects of the station's scene. The pattern matches a line's indent and optional "&gt;"
    /// marker, then words of letters separated by single spaces. These must be followed by "-
    /// &lt;digit&gt;" or the end of the line. For example, "&gt; Metal Sheet - 3" keeps "&gt; " and
    /// " - 3" and swaps the name only if CraftingText contains it.
    /// </summary>
    private static void TranslateMaterialDisplay(UnityEngine.Component __instance)
    {
        if (!IsCraftingMoon() || !__instance.gameObject.scene.isLoaded) return;
        foreach (GameObject root in __instance.gameObject.scene.GetRootGameObjects())
        foreach (TMP_Text text in root.GetComponentsInChildren<TMP_Text>(true))
        {
            string original = text.text;
            if (string.IsNullOrEmpty(original)) continue;
            string translated = Regex.Replace(original,
                @"(?m)^(?<prefix>[ \t]*(?:>[ \t]*)?)(?<name>[A-Za-z]+(?: [A-Za-z]+)*)(?=[ \t]*(?:-\s*\d|\r?$))",
                match => CraftingText.TryGetValue(match.Groups["name"].Value, out string korean)
                    ? match.Groups["prefix"].Value + korean : match.Value);
            // Only writes back when something changed.
            if (translated != original) text.text = translated;
        }
    }

    /// <summary>
    /// A prefix on UpdateGenericTextList. __1 is passed by reference, so the rewritten line is what
    /// the original method displays. When PrepareFancyWeatherArt reports it has handled the text,
    /// the weather and moon-name steps are skipped.
    /// </summary>
    private static void TranslateMonitorText(List<TextMeshProUGUI> __0, ref string __1)
    {
        if (PrepareFancyWeatherArt(__0, ref __1)) return;
        __1 = TranslateWeatherLine(__1);
        if (string.IsNullOrEmpty(__1) || !MonitorMoonHeading.IsMatch(__1)) return;
        StartOfRound start = StartOfRound.Instance;
        if (start != null && start.currentLevel != null)
            __1 = TranslateMonitorMoonName(__1, start.currentLevel.PlanetName);
    }

    /// <summary>
    /// FindObjectsOfTypeAll also returns objects outside loaded scenes, so the isLoaded check
    /// limits changes to labels in loaded scenes. The font is replaced only if it lacks 경 or 고.
    /// </summary>
    private static void TranslateNarcoticWarning(TMP_FontAsset hudFont)
    {
        foreach (TextMeshProUGUI label in Resources.FindObjectsOfTypeAll<TextMeshProUGUI>())
        {
            if (!label.gameObject.scene.isLoaded || label.text != "!!!WARNING!!!") continue;
            if (label.font == null || !label.font.HasCharacter('경', true) || !label.font.HasCharacter('고', true))
                label.font = hudFont;
            label.text = "!!!경고!!!";
        }
    }

    /// <summary>
    /// The HUD header font is used for Hangul fallback and is null when the HUD is not ready. Only
    /// five root and scene pairs are processed. ShipWarningDisplay matches in any scene.
    /// </summary>
    private static void TranslateWesleySceneText(Scene scene, LoadSceneMode mode)
    {
        HUDManager hud = HUDManager.Instance;
        TMP_FontAsset hudFont = hud == null || hud.planetInfoHeaderText == null ?
            null : hud.planetInfoHeaderText.font;
        foreach (GameObject root in scene.GetRootGameObjects())
        {
            // The distress check comes first in the branch chain below, so a ShipWarningDisplay
            // root is handled only by the distress table.
            bool distress = root.name == "ShipWarningDisplay";
            bool notes = scene.name == "OldredScene" && root.name == "Cube.002";
            bool cutscene = scene.name == "BerunahScene" && root.name == "Cutscenestuff";
            bool empraCutscene = scene.name == "EmpraScene" && root.name == "Cutscenestuff";
            bool facilityStatus = scene.name == "SpecialPlaceScene" && root.name == "Environment";
            if (!distress && !notes && !cutscene && !empraCutscene && !facilityStatus) continue;
            foreach (TMP_Text label in root.GetComponentsInChildren<TMP_Text>(true))
            {
                string original = label.text ?? "";
                string translated = original;
                if (distress)
                {
                    // Labels without a dictionary entry are skipped entirely.
                    if (!DistressSignalText.TryGetValue(original, out translated)) continue;
                }
                else if (cutscene)
                {
                    if (!BerunahCutsceneText.TryGetValue(original, out translated)) continue;
                }
                else if (empraCutscene && label.name == "LowO2Warning" && original == "ALERT!")
                    translated = "경고!";
                else if (facilityStatus && label.name == "doorHydraulics" &&
                    original == "DOOR POWER:")
                    translated = StatusText[original];
                else if (notes && (label.name.StartsWith("LogText", StringComparison.Ordinal) ||
                    label.name.StartsWith("Quote", StringComparison.Ordinal)))
                {
                    // Splitting on '\n' keeps a trailing '\r' on CRLF lines, so table keys must
                    // match each line exactly. Lines without an entry are kept.
                    string[] lines = original.Split('\n');
                    for (int index = 0; index < lines.Length; index++)
                        if (OldredScreenText.TryGetValue(lines[index], out translated))
                            lines[index] = translated;
                    translated = string.Join("\n", lines);
                }
                if (translated != original) SetWesleySceneText(label, translated, hudFont);
            }
        }
    }

    /// <summary>
    /// Switches to the HUD font when the translated text contains a Hangul syllable (U+AC00 to
    /// U+D7A3) that the current font cannot render. It stops at the first such character. The text
    /// is assigned whether or not a font was available.
    /// </summary>
    private static void SetWesleySceneText(TMP_Text label, string translated, TMP_FontAsset hudFont)
    {
        if (hudFont != null)
            foreach (char character in translated)
                if (character >= 0xac00 && character <= 0xd7a3 &&
                    (label.font == null || !label.font.HasCharacter(character, true)))
                {
                    label.font = hudFont;
                    break;
                }
        label.text = translated;
    }

    /// <summary>
    /// A null target is logged as a warning instead of passed to Harmony. A failing transpiler is
    /// caught and logged, so the remaining patches still install.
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
            harmony.Patch(target,
                transpiler: new HarmonyMethod(typeof(ScrapDisplayPlugin), transpiler));
        }
        catch (Exception exception)
        {
            Logger.LogWarning("Could not patch " + target.Name + ": " + exception);
        }
    }

    /// <summary>
    /// A postfix that rewrites the destination header, showing the planet translated or as-is
    /// depending on translateMoonNames. It then replaces three fixed sentences. Structure lines
    /// become "* " + Korean only when the dungeon name has an entry.
    /// </summary>
    private static void TranslateSimulationResults(ref string __result)
    {
        if (string.IsNullOrEmpty(__result)) return;
        __result = SimulationDestination.Replace(__result, match =>
        {
            string planet = match.Groups["planet"].Value;
            return "착륙 시뮬레이션: " +
                (translateMoonNames.Value ? TranslateMoonLabel(planet) : planet);
        });
        __result = __result.Replace(
            "Analyzing potential remnants found on surface.",
            "지표의 구조물 흔적을 분석합니다.").Replace(
            "Listing generated probabilities below.",
            "구조물별 등장 확률을 표시합니다.").Replace(
            "POSSIBLE STRUCTURES:", "등장 가능한 구조물:");
        __result = SimulationStructure.Replace(__result, match =>
            SimulationDungeonNames.TryGetValue(match.Groups["name"].Value, out string korean)
                ? "* " + korean : match.Value);
    }

    private static string LocalizeTerminalPage(string text, TerminalNode node, string formatter)
    {
        return LocalizeTerminalPageCore(text, node, formatter);
    }

    /// <summary>
    /// Only the text group is looked up, and the leading and trailing groups are put back
    /// unchanged, so spacing and layout survive.
    /// </summary>
    private static string TranslateWesleyTerminalLines(string text)
    {
        return TerminalLine.Replace(text, match =>
            WesleyTerminalLines.TryGetValue(match.Groups["text"].Value, out string korean) ?
                match.Groups["leading"].Value + korean + match.Groups["trailing"].Value :
                match.Value);
    }

    /// <summary>
    /// Both methods share one transpiler, named by a string, and each is patched only when its type
    /// resolves.
    /// </summary>
    private void PatchWesleyStoryLogTitles(Harmony harmony)
    {
        Type terminal = AccessTools.TypeByName("CustomStoryLogs.Patches.TerminalPatches");
        Type plugin = AccessTools.TypeByName("CustomStoryLogs.CustomStoryLogs");
        if (terminal != null)
            Patch(harmony, AccessTools.Method(terminal, "AddCustomLogsToTerminalDisplay"),
                "WesleyStoryLogTitleTranspiler");
        if (plugin != null)
            Patch(harmony, AccessTools.Method(plugin, "ReceiveUnlockMsgFromServer"),
                "WesleyStoryLogTitleTranspiler");
    }

    /// <summary>
    /// Null and unknown titles are returned unchanged.
    /// </summary>
    private static string TranslateWesleyStoryLogTitle(string title)
    {
        return title != null && WesleyStoryLogTitles.TryGetValue(title, out string korean) ?
            korean : title;
    }

    /// <summary>
    /// Each non-comment row must contain a tab. A row without one leaves fields[1] out of range and
    /// throws. Only \n is unescaped, in both key and value. Duplicate keys throw.
    /// </summary>
    private static Dictionary<string, string> ReadTerminalTable(string resource)
    {
        Dictionary<string, string> table = new Dictionary<string, string>(StringComparer.Ordinal);
        using (Stream stream = typeof(ScrapDisplayPlugin).Assembly.GetManifestResourceStream(resource))
        using (StreamReader reader = new StreamReader(stream))
        {
            string row;
            while ((row = reader.ReadLine()) != null)
            {
                if (row.Length == 0 || row[0] == '#') continue;
                string[] fields = row.Split(new[] { '\t' }, 2);
                table.Add(fields[0].Replace("\\n", "\n"), fields[1].Replace("\\n", "\n"));
            }
        }
        return table;
    }

    /// <summary>
    /// Patches the MoveNext method of every nested type whose name starts with "&lt;" + method +
    /// "&gt;". A method with no such nested type gets no patch and no warning.
    /// </summary>
    private void PatchStateMachine(Harmony harmony, Type type, string method, string transpiler)
    {
        foreach (Type nested in type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
            if (nested.Name.StartsWith("<" + method + ">", StringComparison.Ordinal))
                Patch(harmony, AccessTools.Method(nested, "MoveNext"), transpiler);
    }

    /// <summary>
    /// Removes the scene handler and turns the camera fix off. Disable is called whether or not
    /// Enable ran in Awake.
    /// </summary>
    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= TranslateWesleySceneText;
        DravaTia.GeneralImprovementsCameraFix.InternalCameraFix.Disable();
    }
}

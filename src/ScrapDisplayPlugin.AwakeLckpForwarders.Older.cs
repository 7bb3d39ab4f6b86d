/*
 * Sets up the Korean translation extension when the plugin loads. It registers item and scan name
 * tables with the shared localization API and installs the callbacks that API calls for cursor,
 * gameplay, scan, terminal, moon and landing text. It then applies Harmony patches to other mods'
 * types, which it looks up by name at runtime. Most optional patches sit behind a type or method
 * lookup, so they are skipped when the target is absent. The static forwarders at the end let the
 * rest of this partial class use LocalizationApi members without a prefix, and each forwarded
 * property reads the API's current value on every access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using GameNetcodeStuff;
using HarmonyLib;
using LCKP;
using LethalLevelLoader;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace IXRARO;

public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
{
    void Awake()
    {
        // The instance is stored before any registration or patching, so patches and callbacks
        // that run during the rest of Awake can already reach it.
        instance = this;
        // The extension is begun before its data, products and callbacks are registered, and that
        // order is kept here.
        LocalizationApi.BeginExtension();
        LocalizationApi.RegisterExtensionData(GetType().Assembly);
        RegisterProducts();
        RegisterExtensionCallbacks();
        // One Harmony instance carries every patch below, so all of them share a single owner id.
        var harmony = new Harmony("dravatia.ixraro");
        PatchTerminalUtils(harmony);
        PatchLoreRegistration(harmony);
        var terminalManager = AccessTools.TypeByName("LethalLevelLoader.TerminalManager");
        // The null check on the type is needed because the method lookup needs a real type. The
        // postfix is applied only when both lookups succeed.
        var simulationResults = terminalManager == null ? null : AccessTools.Method(terminalManager, "GetSimulationResultsText");
        if (simulationResults != null)
            harmony.Patch(simulationResults, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateSimulationResults)));
        PatchLguTerminalLayout(harmony);
        PatchLguTerminalCommands(harmony);
        PatchLethalSnapControls(harmony);
        PatchBrutalHudTypography(harmony);
        PatchWesleyStoryLogTitles(harmony);
        PatchWesleyStoryLogBodies(harmony);
        PatchWesleySceneUi(harmony);
        PatchModHud(harmony);
        var plugins = Chainloader.PluginInfos;
        // Because && short-circuits, Config.Bind runs only when the first mod is loaded and the
        // second is not. In any other case the camera config entry is never created, and its
        // default of true is never read.
        if (plugins.ContainsKey("ShaosilGaming.GeneralImprovements")
            && !plugins.ContainsKey("dravatia.gicamerafix")
            && Config.Bind("Camera", "ShowLocalPlayer", true,
                "Show your living player's body and equipped cosmetics on the internal ship camera. Restart after changing.").Value)
        {
            DravaTia.GeneralImprovementsCameraFix.InternalCameraFix.Enable(Logger);
        }
        // Each of these two compatibility patches is wrapped so that a failure is logged as a
        // warning and Awake goes on to the remaining patches. The first logs the whole exception,
        // the second only its message.
        try { PatchUsualScrapDefibrillator(harmony); }
        catch (Exception e) { Logger.LogWarning("UsualScrap defibrillator compatibility: " + e); }
        PatchBaconRpg(harmony);
        try { PatchGrabToSell(harmony); }
        catch (Exception e) { Logger.LogWarning("GrabToSell compatibility: " + e.Message); }
        var player = AccessTools.TypeByName("Imperium.Core.Lifecycle.PlayerManager");
        if (player != null)
        {
            // The lookup asks for the ToggleHUD overload that takes exactly one bool. The two
            // postfixes below are applied together, or neither is.
            var setCursor = AccessTools.Method(player, "ToggleHUD", new[] { typeof(bool) });
            if (setCursor != null)
            {
                harmony.Patch(setCursor, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TrackImperiumCursor)));
                // This hook on the game's own HUDManager.HideHUD(bool) is installed only when the
                // cursor toggle was found. That keeps the track and restore postfixes paired.
                harmony.Patch(AccessTools.Method(typeof(HUDManager), "HideHUD", new[] { typeof(bool) }),
                    postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(RestoreImperiumCursor)));
            }
        }
        var monitors = AccessTools.TypeByName("GeneralImprovements.Utilities.MonitorsHelper");
        if (monitors != null)
        {
            // The field handle is stored for later reads of that helper's private text list. It
            // stays null when the helper type is missing.
            fancyWeatherMonitorTexts = AccessTools.Field(monitors, "_fancyWeatherMonitorTexts");
            // Every declared method whose name starts with "Update" and ends with "Monitors" gets
            // the status text transpiler. UpdateGenericTextList does not match, and it gets its
            // own prefix below.
            foreach (var method in AccessTools.GetDeclaredMethods(monitors))
                if (method.Name.StartsWith("Update", StringComparison.Ordinal) && method.Name.EndsWith("Monitors", StringComparison.Ordinal))
                    Patch(harmony, method, nameof(StatusTextTranspiler));
            Patch(harmony, AccessTools.Method(monitors, "CopyProfitQuotaAndDeadlineTexts"), nameof(QuotaCopyTranspiler));
            // This prefix runs before the helper writes a generic text list, so the text it writes
            // can already be translated.
            harmony.Patch(AccessTools.Method(monitors, "UpdateGenericTextList"), prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateMonitorText)));
        }
        var station = AccessTools.TypeByName("WesleysInteriorTools.Features.FactoryCraftingStation");
        if (station != null)
        {
            // The crafting station gets two transpilers, one for its selected-item RPC and one for
            // its enough-items check. A postfix on OnNetworkSpawn then translates the material
            // display once the station has spawned.
            Patch(harmony, AccessTools.Method(station, "UpdateSelectedItemClientRpc"), nameof(RecipeTranspiler));
            Patch(harmony, AccessTools.Method(station, "CheckIfEnoughItems"), nameof(CraftingPromptTranspiler));
            harmony.Patch(AccessTools.Method(station, "OnNetworkSpawn"), postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateMaterialDisplay)));
        }
        var loader = AccessTools.TypeByName("WesleyMoonScripts.Components.LevelCassetteLoader");
        // The tape-end method is patched only when the loader type exists.
        if (loader != null) Patch(harmony, AccessTools.Method(loader, "TapeEnded"), nameof(RouteDiscoveryTranspiler));
        var dayCounter = AccessTools.TypeByName("WesleysInteriorTools.Features.DayCounterEvent");
        // The lookup asks for the overload taking two ints, so other overloads of
        // PlayWarningClientRpc stay untouched.
        if (dayCounter != null)
            Patch(harmony, AccessTools.Method(dayCounter, "PlayWarningClientRpc", new[] { typeof(int), typeof(int) }), nameof(TranslateDistressCountdown));
        // A handler is added on every scene load. OnDestroy removes it, so it does not keep firing
        // after the plugin is gone.
        SceneManager.sceneLoaded += TranslateWesleySceneText;
        Logger.LogInfo("IXRARO 1.3.9: mod localization; base services provided by LCKP.");
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= TranslateWesleySceneText;
        // The camera fix is disabled here whether or not Awake enabled it.
        DravaTia.GeneralImprovementsCameraFix.InternalCameraFix.Disable();
    }

    static void RegisterProducts()
    {
        // Keys are English names and values are the Korean names. A repeated key in this
        // initializer would throw ArgumentException and stop Awake before any patching.
        var products = new Dictionary<string, string>
        {
            { "Polaroid", "즉석 카메라" }, { "Handlamp", "휴대용 램프" }, { "Defibrillator", "제세동기" },
            { "Blowtorch", "토치 램프" }, { "Geiger counter", "가이거 계수기" }, { "Bandages", "붕대" },
            { "Medical Kit", "구급상자" }, { "Productivity Autoinjector", "생산성 자동주사기" },
            { "Shift Controller", "이동 제어기" }, { "Padlock", "자물쇠" }, { "Crowbar", "쇠지렛대" },
            { "Left curtain", "왼쪽 커튼" }, { "Right curtain", "오른쪽 커튼" }, { "Left corner curtain", "왼쪽 모서리 커튼" },
            { "Right corner curtain", "오른쪽 모서리 커튼" }, { "Magic sphere", "마법 구체" },
            { "Battle table", "전투 테이블" }
        };
        LocalizationApi.RegisterProducts(products);
        // Scan node names are kept apart from the product table and go through their own
        // registration call.
        var scans = new Dictionary<string, string>
        {
            { "Data chip", "데이터 칩" }, { "Floppy disc machine", "플로피 디스크 기록기" },
            { "Acid storage", "산성액 저장소" }, { "Acid pump", "산성액 펌프" },
            { "Videotape player", "비디오 재생기" }, { "Crystal cube", "수정 정육면체" }, { "Fountain", "분수대" },
            { "Ritual table", "의식 제단" }, { "Well of blood", "피의 우물" }, { "Cavil's keycard", "캐빌의 키카드" },
            { "Log translator", "기록물 판독기" }, { "Broken bridge", "부서진 다리" }
        };
        LocalizationApi.RegisterScans(scans);
    }

    static void RegisterExtensionCallbacks()
    {
        // The API sends terminal input through this normalizer before it interprets commands.
        LocalizationApi.Input = NormalizeLguTerminalCommand;
        LocalizationApi.Cursor = (trigger, text) =>
        {
            // Cursor text goes through up to three steps. First comes the ship interaction step.
            // The crafting step runs only on a crafting moon and only when the first step gave a
            // non-null result. The final step always runs, even on null.
            text = TranslateShipInteractionCursor(trigger, text); if (text != null && IsCraftingMoon()) text = TranslateCraftingCursor(text); return TranslateWesleyInteraction(text);
        };
        LocalizationApi.Gameplay = text =>
        {
            // Both patterns are anchored with \A and \z, so only an exact whole string matches.
            // For example, "HEALTH RISK!\n\nForeign matter in the air filter\n\nFilter blockage:
            // 42%" becomes the Korean text ending in "필터 막힘: 42%".
            var match = Regex.Match(text, @"\AHEALTH RISK!\n\nForeign matter in the air filter\n\nFilter blockage: (\d+)%\z");
            if (match.Success) return "건강 위험!\n\n공기 필터에서 이물질 감지\n\n필터 막힘: " + match.Groups[1].Value + "%";
            // "3 uses left" becomes "남은 사용 횟수: 3회". Any text that matches neither pattern is
            // returned unchanged.
            match = Regex.Match(text, @"\A(\d+) uses left\z");
            return !match.Success ? text : "남은 사용 횟수: " + match.Groups[1].Value + "회";
        };
        LocalizationApi.ScanDetail = TranslateWesleyScanDetail;
        LocalizationApi.ScanEntity = TranslateScanEntityName;
        LocalizationApi.ScanNodeText = TranslateShipScanNode;
        LocalizationApi.TerminalPage = LocalizeTerminalPage;
        // The line translation runs first and the help heading step runs on its output. Swapping
        // them would change what the heading step sees.
        LocalizationApi.TerminalPost = text => TranslateLguHelpHeading(TranslateWesleyTerminalLines(text));
        LocalizationApi.MoonInfo = (text, node) =>
        {
            // Levels are matched by reference equality on their info node. The first match that
            // has a SelectableLevel decides the translation, and text with no match is returned as
            // is.
            foreach (var level in PatchedContent.ExtendedLevels)
                if (level.InfoNode == node && level.SelectableLevel != null) return TranslateMoonInfo(text, level.SelectableLevel);
            return text;
        };
        LocalizationApi.Landing = (hud, moon) =>
        {
            // The moon name is compared case-insensitively. The warning is drawn with the font of
            // the HUD's planet header, so it matches that header.
            if (string.Equals(moon, "Narcotic", StringComparison.OrdinalIgnoreCase))
                TranslateNarcoticWarning(hud.planetInfoHeaderText.font);
        };
    }

    void PatchLoreRegistration(Harmony harmony)
    {
        var manager = AccessTools.TypeByName("LethalLevelLoader.TerminalManager");
        // The methods are looked up by exact parameter type, so each patch needs a signature that
        // takes a single ExtendedEnemyType or ExtendedStoryLog.
        var enemyCreate = manager == null ? null : AccessTools.Method(manager, "CreateEnemyTypeTerminalData", new[] { typeof(ExtendedEnemyType) });
        var storyCreate = manager == null ? null : AccessTools.Method(manager, "CreateStoryLogTerminalData", new[] { typeof(ExtendedStoryLog) });
        if (enemyCreate != null)
            harmony.Patch(enemyCreate, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(RegisterExtendedEnemyLore)));
        if (storyCreate != null)
            harmony.Patch(storyCreate, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(RegisterExtendedStoryLore)));
    }

    /// <summary>
    /// __0 is bound by Harmony to the patched method's first argument. Each created enemy or story
    /// node is registered under the asset's name, and null arguments are ignored.
    /// </summary>
    static void RegisterExtendedEnemyLore(ExtendedEnemyType __0) { if (__0 != null) LocalizationApi.RegisterLoreNode(__0.EnemyInfoNode, __0.name); }
    static void RegisterExtendedStoryLore(ExtendedStoryLog __0) { if (__0 != null) LocalizationApi.RegisterLoreNode(__0.StoryLogNode, __0.name); }
    static TerminalLoreEntry FindLoreEntry(string asset, string title)
    {
        var entry = LocalizationApi.FindLore(asset, title);
        // The first two elements of the API's result are passed, in order, to the
        // TerminalLoreEntry constructor. When nothing is found, null is returned and no entry is
        // built.
        return entry == null ? null : new TerminalLoreEntry(entry[0], entry[1]);
    }
    static string TranslateHud(string value) => LocalizationApi.TranslateHud(value);
    static string TranslatedName(Item item) => LocalizationApi.TranslatedName(item);
    static string ItemName(Item item) => LocalizationApi.ItemName(item);
    static string ScanName(ScanNodeProperties node) => LocalizationApi.ScanName(node);
    static string TranslateProductLabel(string label) => LocalizationApi.TranslateProductLabel(label);
    static string TranslateVanillaGameplayText(string text) => LocalizationApi.TranslateVanillaGameplayText(text);
    static string TranslateGameplayReport(string text) => LocalizationApi.TranslateGameplayReport(text);
    static string TranslateDeathReason(string reason) => LocalizationApi.TranslateDeathReason(reason);
    static string TranslateGameplayRankName(string name) => LocalizationApi.TranslateGameplayRankName(name);
    static string GetMoonName(string planetName) => LocalizationApi.GetMoonName(planetName);
    static string GetMoonDescription(SelectableLevel level) => LocalizationApi.GetMoonDescription(level);
    static string BilingualMoonName(string displayedName, string planetName) => LocalizationApi.BilingualMoonName(displayedName, planetName);
    static string TranslateMonitorMoonName(string text, string planetName) => LocalizationApi.TranslateMonitorMoonName(text, planetName);
    static string TranslateBaconText(string text) => LocalizationApi.TranslateBaconText(text);
    static string TranslateWeatherLine(string text) => LocalizationApi.TranslateWeatherLine(text);
    static string TranslateQuotaText(string value) => LocalizationApi.TranslateQuotaText(value);
    static void TranslateLandingRisk(HUDManager hud) => LocalizationApi.TranslateLandingRisk(hud);
    static string TranslateMoonInfo(string text, SelectableLevel level) => LocalizationApi.TranslateMoonInfo(text, level);
    static string ReplaceMoonDescription(string text, string original, string translated) => LocalizationApi.ReplaceMoonDescription(text, original, translated);
    static string TranslateMoonLabel(string text) => LocalizationApi.TranslateMoonLabel(text);
    static string MoonNounLabel(string english) => LocalizationApi.MoonNounLabel(english);
    static string TranslateTerminalInput(string input, Terminal terminal) => LocalizationApi.TranslateTerminalInput(input, terminal);
    static string TranslateCommandLabels(string text) => LocalizationApi.TranslateCommandLabels(text);
    static string TerminalCommandLabel(string command) => LocalizationApi.TerminalCommandLabel(command);
    static string TranslateTerminalResponses(string text) => LocalizationApi.TranslateTerminalResponses(text);
    static string LocalizeTerminalPageCore(string text, TerminalNode node, string formatter) => LocalizationApi.LocalizeTerminalPageCore(text, node, formatter);
    static string TranslateFormatterDetail(string detail) => LocalizationApi.TranslateFormatterDetail(detail);
    static string TranslateFormatterWeather(string cell) => LocalizationApi.TranslateFormatterWeather(cell);
    /// <summary>
    /// __originalMethod is filled in by Harmony with the method being transpiled and passed on, so
    /// the API can adapt the rewrite to that method.
    /// </summary>
    static IEnumerable<CodeInstruction> FormatterLayoutTranspiler(IEnumerable<CodeInstruction> instructions, MethodBase __originalMethod) => LocalizationApi.FormatterLayoutTranspiler(instructions, __originalMethod);
    static void AppendTerminalCell(StringBuilder output, string cell, int start, int end) => LocalizationApi.AppendTerminalCell(output, cell, start, end);
    static string TranslateFormatterProducts(string text) => LocalizationApi.TranslateFormatterProducts(text);
    static string TranslateTerminalValues(string text) => LocalizationApi.TranslateTerminalValues(text);
    static IEnumerable<CodeInstruction> StatusTextTranspiler(IEnumerable<CodeInstruction> instructions) => LocalizationApi.StatusTextTranspiler(instructions);
    /// <summary>
    /// Each forwarding property calls into LocalizationApi on every read, so code here always sees
    /// the API's current dictionaries and config entries.
    /// </summary>
    static Dictionary<string, string> Names => LocalizationApi.Names;
    static Dictionary<string, string> StoreNames => LocalizationApi.StoreNames;
    static Dictionary<string, string> MoonDescriptions => LocalizationApi.MoonDescriptions;
    static Dictionary<string, string> MoonInfoDescriptions => LocalizationApi.MoonInfoDescriptions;
    static Dictionary<string, string> terminalMoonNames => LocalizationApi.terminalMoonNames;
    static ConfigEntry<bool> translateMoonNames => LocalizationApi.translateMoonNames;
    static ConfigEntry<bool> translateTerminalCommands => LocalizationApi.translateTerminalCommands;
    static Dictionary<string, string> VanillaGameplayLabels => LocalizationApi.VanillaGameplayLabels;
    static Regex ProductKey => LocalizationApi.ProductKey;
    static Regex StoreLine => LocalizationApi.StoreLine;
    static Dictionary<string, string> StoreHeadings => LocalizationApi.StoreHeadings;
    static Dictionary<string, string> WeatherLabels => LocalizationApi.WeatherLabels;
    static Dictionary<string, string> TerminalCommands => LocalizationApi.TerminalCommands;
    static Dictionary<string, string> DeathReasons => LocalizationApi.DeathReasons;
    static Dictionary<string, string> ReportLabels => LocalizationApi.ReportLabels;
    static Regex MonitorMoonHeading => LocalizationApi.MonitorMoonHeading;
    static Dictionary<string, string> StatusText => LocalizationApi.StatusText;
    static Dictionary<string, string> TerminalUtilsOptions => LocalizationApi.TerminalUtilsOptions;
    /// <summary>
    /// A part that starts with "&lt;", such as a rich-text tag like "&lt;b&gt;", is passed through
    /// untouched. Every other part is translated.
    /// </summary>
    static string TranslateBaconRpgPart(string part) => part.StartsWith("<", StringComparison.Ordinal) ? part : TranslateBaconRpgText(part);
    /// <summary>
    /// The assembly's simple name is compared ordinally and must match exactly, so a name that
    /// differs only in case does not count.
    /// </summary>
    static bool IsBaconRpgAssembly(Assembly assembly) => assembly.GetName().Name == "BaconRPG";
}

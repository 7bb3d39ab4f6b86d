/*
 * Sets up the plugin's localization when it loads and undoes part of that setup when it is
 * destroyed. Awake stores the plugin instance and opens a LocalizationApi extension. It then
 * registers product and scan name tables and hands the API a set of callbacks into this class's
 * translators. Finally it applies Harmony patches to other mods' types, looked up by name, and
 * patches a type only when its lookup succeeds. OnDestroy removes the scene-loaded handler and
 * tears down video subtitles. The private static members at the end forward directly to
 * LocalizationApi, so the rest of the class can call short local names.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using LCKP;
using LethalLevelLoader;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using UnityEngine.Video;
using DunGen;

namespace IXRARO {
public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin {
    /// <summary>
    /// Subtitle tracks for videos, keyed with ordinal comparison, so lookups are exact and
    /// case-sensitive.
    /// </summary>
    private readonly Dictionary<string, WesleySubtitleTrack> videoSubtitles = new Dictionary<string, WesleySubtitleTrack>(StringComparer.Ordinal);
    private readonly List<VideoPlayer> subtitlePlayers = new List<VideoPlayer>();
    /// <summary>
    /// Subtitle tracks for route audio, also keyed ordinally; routeSubtitleSources and
    /// selectedRouteSubtitleClip go with it, and the clip name starts empty rather than null.
    /// </summary>
    private readonly Dictionary<string, WesleySubtitleTrack> routeAudioSubtitles = new Dictionary<string, WesleySubtitleTrack>(StringComparer.Ordinal);
    private readonly List<AudioSource> routeSubtitleSources = new List<AudioSource>();
    private string selectedRouteSubtitleClip = "";
    private readonly List<EventSpeech> eventSpeech = new List<EventSpeech>();

    /// <summary>
    /// Assigns instance before anything else, because the PreserveFontSize callback registered
    /// below reads it. The extension is begun before any data, products or callbacks are
    /// registered.
    /// </summary>
    private void Awake() {
        instance = this;
        LocalizationApi.BeginExtension();
        LocalizationApi.RegisterExtensionData(GetType().Assembly);
        RegisterProducts();
        RegisterExtensionCallbacks();
        var harmony = new Harmony("dravatia.ixraro");
        PatchBaconTerminal(harmony);
        PatchTerminalUtils(harmony);
        PatchLoreRegistration(harmony);
        // TerminalManager is found by name; if the type or GetSimulationResultsText is missing,
        // the lookup yields null and the postfix is simply not applied.
        var terminalType = AccessTools.TypeByName("LethalLevelLoader.TerminalManager");
        var simulationMethod = terminalType == null ? null : AccessTools.Method(terminalType, "GetSimulationResultsText");
        if (simulationMethod != null) harmony.Patch(simulationMethod,
            postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateSimulationResults)));
        PatchLguTerminalLayout(harmony);
        PatchLguTerminalCommands(harmony);
        PatchLethalSnapControls(harmony);
        PatchBrutalHudTypography(harmony);
        PatchWesleyStoryLogTitles(harmony);
        PatchWesleySceneUi(harmony);
        PatchModHud(harmony);
        // Imperium's PlayerManager.ToggleHUD(bool) gets a postfix that tracks the cursor.
        // HUDManager.HideHUD(bool) gets its cursor-restoring postfix only inside this branch, so
        // without Imperium HideHUD is left unpatched.
        var playerManagerType = AccessTools.TypeByName("Imperium.Core.Lifecycle.PlayerManager");
        var toggleHudMethod = playerManagerType == null ? null : AccessTools.Method(playerManagerType, "ToggleHUD",
            new[] { typeof(bool) });
        if (toggleHudMethod != null) {
            harmony.Patch(toggleHudMethod,
                postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TrackImperiumCursor)));
            harmony.Patch(AccessTools.Method(typeof(HUDManager), nameof(HUDManager.HideHUD), new[] { typeof(bool) }),
                postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(RestoreImperiumCursor)));
        }
        // GeneralImprovements' monitor helper: the private text field is kept for later use, and
        // its methods are patched only when the type exists.
        var monitorType = AccessTools.TypeByName("GeneralImprovements.Utilities.MonitorsHelper");
        if (monitorType != null) {
            fancyWeatherMonitorTexts = AccessTools.Field(monitorType, "_fancyWeatherMonitorTexts");
            // Every declared method whose name both starts with "Update" and ends with "Monitors"
            // gets the status-text transpiler. A name like UpdateFooMonitors matches, but
            // UpdateGenericTextList does not and gets a prefix instead, below.
            foreach (var method in AccessTools.GetDeclaredMethods(monitorType))
                if (method.Name.StartsWith("Update", StringComparison.Ordinal) && method.Name.EndsWith("Monitors", StringComparison.Ordinal))
                    Patch(harmony, method, nameof(StatusTextTranspiler));
            Patch(harmony, AccessTools.Method(monitorType, "CopyProfitQuotaAndDeadlineTexts"), nameof(QuotaCopyTranspiler));
            harmony.Patch(AccessTools.Method(monitorType, "UpdateGenericTextList"),
                prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateMonitorText)));
        }

        // On the crafting station, the selected-item RPC and the enough-items check are rewritten
        // by transpilers, and material displays are translated after OnNetworkSpawn runs.
        var cookerType = AccessTools.TypeByName("WesleysInteriorTools.Features.FactoryCraftingStation");
        if (cookerType != null) {
            Patch(harmony, AccessTools.Method(cookerType, "UpdateSelectedItemClientRpc"), nameof(RecipeTranspiler));
            Patch(harmony, AccessTools.Method(cookerType, "CheckIfEnoughItems"), nameof(CraftingPromptTranspiler));
            harmony.Patch(AccessTools.Method(cookerType, "OnNetworkSpawn"),
                postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateMaterialDisplay)));
        }

        var cassetteLoaderType = AccessTools.TypeByName("WesleyMoonScripts.Components.LevelCassetteLoader");
        // The cassette loader's TapeEnded method is rewritten by the route-discovery transpiler.
        if (cassetteLoaderType != null) Patch(harmony, AccessTools.Method(cassetteLoaderType,
            "TapeEnded"), nameof(RouteDiscoveryTranspiler));
        var dayCounterType = AccessTools.TypeByName("WesleysInteriorTools.Features.DayCounterEvent");
        // Only the PlayWarningClientRpc overload taking (int, int) is targeted, so other overloads
        // are not matched.
        if (dayCounterType != null) Patch(harmony, AccessTools.Method(dayCounterType, "PlayWarningClientRpc",
            new[] { typeof(int), typeof(int) }), nameof(TranslateDistressCountdown));

        // Subscribed here and removed in OnDestroy, so a destroyed plugin does not keep receiving
        // scene loads.
        SceneManager.sceneLoaded += TranslateWesleySceneText;
        // Each of the four GrabbableObject methods that exists gets the label postfix, and a name
        // that resolves to null is skipped. Priority.Last orders this postfix after the other
        // postfixes on the same method, so it sees the labels they set.
        foreach (string methodName in new[] { "Start", "GrabItem", "EquipItem", "LoadItemSaveData" }) {
            var method = AccessTools.Method(typeof(GrabbableObject), methodName);
            if (method != null)
                harmony.Patch(method, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateSpawnedItemLabels)) { priority = Priority.Last });
        }
        InitializeVideoSubtitles(harmony);
        Logger.LogInfo("IXRARO 1.1.3: mod localization; base services provided by LCKP.");
    }

    /// <summary>
    /// Undoes the sceneLoaded subscription made in Awake, then releases the video subtitle state.
    /// </summary>
    private void OnDestroy() {
        SceneManager.sceneLoaded -= TranslateWesleySceneText;
        DestroyVideoSubtitles();
    }

    /// <summary>
    /// Two English-to-Korean tables. Entries in the first are registered as store products; entries
    /// in the second only as scan names.
    /// </summary>
    private static void RegisterProducts() {
        var products = new Dictionary<string, string> {
            ["Polaroid"] = "즉석 카메라", ["Handlamp"] = "휴대용 램프", ["Defibrillator"] = "제세동기",
            ["Blowtorch"] = "토치 램프", ["Geiger counter"] = "가이거 계수기", ["Bandages"] = "붕대",
            ["Medical Kit"] = "구급상자",
            ["Productivity Autoinjector"] = "생산성 자동주사기", ["Shift Controller"] = "이동 제어기",
            ["Padlock"] = "자물쇠", ["Crowbar"] = "쇠지렛대", ["Left curtain"] = "왼쪽 커튼",
            ["Right curtain"] = "오른쪽 커튼", ["Left corner curtain"] = "왼쪽 모서리 커튼",
            ["Right corner curtain"] = "오른쪽 모서리 커튼", ["Magic sphere"] = "마법 구체",
            ["Battle table"] = "전투 테이블"
        };
        LocalizationApi.RegisterProducts(products);
        var scans = new Dictionary<string, string> {
            ["Data chip"] = "데이터 칩", ["Floppy disc machine"] = "플로피 디스크 기록기",
            ["Acid storage"] = "산성액 저장소", ["Acid pump"] = "산성액 펌프",
            ["Videotape player"] = "비디오 재생기", ["Crystal cube"] = "수정 정육면체",
            ["Fountain"] = "분수대", ["Ritual table"] = "의식 제단", ["Well of blood"] = "피의 우물",
            ["Cavil's keycard"] = "캐빌의 키카드", ["Log translator"] = "기록물 판독기",
            ["Broken bridge"] = "부서진 다리"
        };
        LocalizationApi.RegisterScans(scans);
    }

    /// <summary>
    /// Routes LocalizationApi's hooks into this class's translators, so the API can reach this
    /// plugin's own rules for terminal input, cursors, scan text, terminal pages, moon info, items
    /// and landings.
    /// </summary>
    private static void RegisterExtensionCallbacks() {
        LocalizationApi.Input = NormalizeLguTerminalCommand;
        // The ship translation runs first. The crafting translation applies only to a non-null
        // result while on a crafting moon, and the Wesley translation always runs last, even on
        // null.
        LocalizationApi.Cursor = (trigger, text) => {
            text = TranslateShipInteractionCursor(trigger, text);
            if (text != null && IsCraftingMoon()) text = TranslateCraftingCursor(text);
            return TranslateWesleyInteraction(text);
        };
        LocalizationApi.Gameplay = text => {
            // Anchored with \A and \z, so only the whole message matches. For example, "...Filter
            // blockage: 42%" becomes the Korean warning ending "필터 막힘: 42%".
            var risk = Regex.Match(text, @"\AHEALTH RISK!\n\nForeign matter in the air filter\n\nFilter blockage: (\d+)%\z");
            if (risk.Success) return $"건강 위험!\n\n공기 필터에서 이물질 감지\n\n필터 막힘: {risk.Groups[1].Value}%";
            // "3 uses left" becomes "남은 사용 횟수: 3회"; any other text is returned unchanged.
            var uses = Regex.Match(text, @"\A(\d+) uses left\z");
            return uses.Success ? $"남은 사용 횟수: {uses.Groups[1].Value}회" : text;
        };
        LocalizationApi.ScanDetail = TranslateWesleyScanDetail;
        LocalizationApi.ScanEntity = TranslateScanEntityName;
        LocalizationApi.ScanNodeText = TranslateShipScanNode;
        LocalizationApi.TerminalPage = LocalizeTerminalPage;
        // Wesley terminal lines are translated first, and the LGU help heading is translated on
        // that result.
        LocalizationApi.TerminalPost = text => TranslateLguHelpHeading(TranslateWesleyTerminalLines(text));
        // Looks for the extended level whose info node is the given node. The first match that has
        // a SelectableLevel is translated; with no match the text passes through.
        LocalizationApi.MoonInfo = (text, node) => {
            foreach (var level in PatchedContent.ExtendedLevels)
                if (level.InfoNode == node && level.SelectableLevel != null)
                    return TranslateMoonInfo(text, level.SelectableLevel);
            return text;
        };
        // True only for this plugin's own subtitle label. ReferenceEquals tests the plain
        // reference rather than Unity's overloaded == for objects.
        LocalizationApi.PreserveFontSize = label => !ReferenceEquals(instance, null) && ReferenceEquals(label, instance.subtitleLabel);
        LocalizationApi.BaconEnabled = BaconModernPagesEnabled;
        LocalizationApi.ItemSpawned = TranslateSpawnedItemLabels;
        LocalizationApi.Landing = TranslateLocalizedLanding;
    }

    /// <summary>
    /// Every Material that FindObjectsOfTypeAll returns, not only those in the active scene, is
    /// passed to the material translator with the moon name. The Narcotic warning is matched
    /// case-insensitively and reuses the HUD header's font.
    /// </summary>
    private static void TranslateLocalizedLanding(HUDManager hud, string moon) {
        foreach (var material in Resources.FindObjectsOfTypeAll<Material>()) TranslateLocalizedMaterial(material, moon);
        if (string.Equals(moon, "Narcotic", StringComparison.OrdinalIgnoreCase))
            TranslateNarcoticWarning(hud.planetInfoHeaderText.font);
    }

    /// <summary>
    /// Both LethalLevelLoader methods are resolved with exact parameter types; each gets its
    /// postfix only if it was found.
    /// </summary>
    private void PatchLoreRegistration(Harmony harmony) {
        var terminalType = AccessTools.TypeByName("LethalLevelLoader.TerminalManager");
        var enemyMethod = terminalType == null ? null : AccessTools.Method(terminalType,
            "CreateEnemyTypeTerminalData", new[] { typeof(ExtendedEnemyType) });
        var storyMethod = terminalType == null ? null : AccessTools.Method(terminalType,
            "CreateStoryLogTerminalData", new[] { typeof(ExtendedStoryLog) });
        if (enemyMethod != null)
            harmony.Patch(enemyMethod, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(RegisterExtendedEnemyLore)));
        if (storyMethod != null)
            harmony.Patch(storyMethod, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(RegisterExtendedStoryLore)));
    }

    /// <summary>
    /// __0 is Harmony's injection of the patched method's first argument. A null argument registers
    /// nothing.
    /// </summary>
    private static void RegisterExtendedEnemyLore(ExtendedEnemyType __0) {
        if (__0 != null) LocalizationApi.RegisterLoreNode(__0.EnemyInfoNode, __0.name);
    }

    private static void RegisterExtendedStoryLore(ExtendedStoryLog __0) {
        if (__0 != null) LocalizationApi.RegisterLoreNode(__0.StoryLogNode, __0.name);
    }

    /// <summary>
    /// FindLore's result is read at indexes 0 and 1 to build the entry; a null result gives null
    /// instead of an entry.
    /// </summary>
    private static TerminalLoreEntry FindLoreEntry(string asset, string title) {
        var found = LocalizationApi.FindLore(asset, title);
        return found == null ? null : new TerminalLoreEntry(found[0], found[1]);
    }

    /// <summary>
    /// One-line forwarders to LocalizationApi with matching parameters and results, so partial
    /// files can call them without naming the API.
    /// </summary>
    private static string TranslateHud(string value) => LocalizationApi.TranslateHud(value);
    private static string TranslatedName(Item item) => LocalizationApi.TranslatedName(item);
    private static string ItemName(Item item) => LocalizationApi.ItemName(item);
    private static string ScanName(ScanNodeProperties node) => LocalizationApi.ScanName(node);
    private static string TranslateProductLabel(string label) => LocalizationApi.TranslateProductLabel(label);
    private static string TranslateVanillaGameplayText(string text) => LocalizationApi.TranslateVanillaGameplayText(text);
    private static string TranslateGameplayReport(string text) => LocalizationApi.TranslateGameplayReport(text);
    private static string TranslateDeathReason(string reason) => LocalizationApi.TranslateDeathReason(reason);
    private static string TranslateGameplayRankName(string name) => LocalizationApi.TranslateGameplayRankName(name);
    private static string GetMoonName(string planetName) => LocalizationApi.GetMoonName(planetName);
    private static string GetMoonDescription(SelectableLevel level) => LocalizationApi.GetMoonDescription(level);
    private static string BilingualMoonName(string displayedName, string planetName) => LocalizationApi.BilingualMoonName(displayedName, planetName);
    private static string TranslateMonitorMoonName(string text, string planetName) => LocalizationApi.TranslateMonitorMoonName(text, planetName);
    private static string TranslateWeatherLine(string text) => LocalizationApi.TranslateWeatherLine(text);
    private static string TranslateQuotaText(string value) => LocalizationApi.TranslateQuotaText(value);
    private static void TranslateLandingRisk(HUDManager hud) => LocalizationApi.TranslateLandingRisk(hud);
    private static string TranslateMoonInfo(string text, SelectableLevel level) => LocalizationApi.TranslateMoonInfo(text, level);
    private static string ReplaceMoonDescription(string text, string original, string translated) => LocalizationApi.ReplaceMoonDescription(text, original, translated);
    private static string TranslateMoonLabel(string text) => LocalizationApi.TranslateMoonLabel(text);
    private static string MoonNounLabel(string english) => LocalizationApi.MoonNounLabel(english);
    private static string TranslateTerminalInput(string input, Terminal terminal) => LocalizationApi.TranslateTerminalInput(input, terminal);
    private static string TranslateCommandLabels(string text) => LocalizationApi.TranslateCommandLabels(text);
    private static string TerminalCommandLabel(string command) => LocalizationApi.TerminalCommandLabel(command);
    private static string TranslateTerminalResponses(string text) => LocalizationApi.TranslateTerminalResponses(text);
    private static string LocalizeTerminalPageCore(string text, TerminalNode node, string formatter) => LocalizationApi.LocalizeTerminalPageCore(text, node, formatter);
    private static string TranslateFormatterDetail(string detail) => LocalizationApi.TranslateFormatterDetail(detail);
    private static string TranslateFormatterWeather(string cell) => LocalizationApi.TranslateFormatterWeather(cell);
    /// <summary>
    /// Transpiler forwarders pass Harmony's instruction stream, and where present __originalMethod,
    /// straight through to the API's implementation.
    /// </summary>
    private static IEnumerable<CodeInstruction> FormatterLayoutTranspiler(IEnumerable<CodeInstruction> instructions, MethodBase __originalMethod) => LocalizationApi.FormatterLayoutTranspiler(instructions, __originalMethod);
    private static void AppendTerminalCell(StringBuilder output, string cell, int start, int end) => LocalizationApi.AppendTerminalCell(output, cell, start, end);
    private static string TranslateFormatterProducts(string text) => LocalizationApi.TranslateFormatterProducts(text);
    private static string TranslateTerminalValues(string text) => LocalizationApi.TranslateTerminalValues(text);
    private static IEnumerable<CodeInstruction> StatusTextTranspiler(IEnumerable<CodeInstruction> instructions) => LocalizationApi.StatusTextTranspiler(instructions);

    /// <summary>
    /// Getter properties that read the API's table, regex or config entry on each access rather
    /// than keeping a copy in this class.
    /// </summary>
    private static Dictionary<string, string> Names => LocalizationApi.Names;
    private static Dictionary<string, string> StoreNames => LocalizationApi.StoreNames;
    private static Dictionary<string, string> MoonDescriptions => LocalizationApi.MoonDescriptions;
    private static Dictionary<string, string> MoonInfoDescriptions => LocalizationApi.MoonInfoDescriptions;
    private static Dictionary<string, string> terminalMoonNames => LocalizationApi.terminalMoonNames;
    private static ConfigEntry<bool> translateMoonNames => LocalizationApi.translateMoonNames;
    private static ConfigEntry<bool> translateTerminalCommands => LocalizationApi.translateTerminalCommands;
    private static Dictionary<string, string> VanillaGameplayLabels => LocalizationApi.VanillaGameplayLabels;
    private static Regex ProductKey => LocalizationApi.ProductKey;
    private static Regex StoreLine => LocalizationApi.StoreLine;
    private static Dictionary<string, string> StoreHeadings => LocalizationApi.StoreHeadings;
    private static Dictionary<string, string> WeatherLabels => LocalizationApi.WeatherLabels;
    private static Dictionary<string, string> TerminalCommands => LocalizationApi.TerminalCommands;
    private static Dictionary<string, string> DeathReasons => LocalizationApi.DeathReasons;
    private static Dictionary<string, string> ReportLabels => LocalizationApi.ReportLabels;
    private static Regex MonitorMoonHeading => LocalizationApi.MonitorMoonHeading;
    private static Dictionary<string, string> StatusText => LocalizationApi.StatusText;
    private static Dictionary<string, string> TerminalUtilsOptions => LocalizationApi.TerminalUtilsOptions;
}
}

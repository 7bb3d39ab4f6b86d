/*
 * Registers Korean names and text-rewriting callbacks with LocalizationApi, and at runtime uses
 * Harmony to patch two optional plugins so their strings go through translation tables. For each
 * optional plugin, its GUID is looked up in the BepInEx chainloader, its assembly is taken from
 * the live instance, and target types and methods are resolved by name. Prefixes rewrite
 * arguments, postfixes rewrite return values, and transpilers reroute text writes to helpers on
 * this class. A missing or failing target only logs a warning, and the remaining hooks are still
 * applied. LethalLevelLoader's terminal manager is hooked as well, so terminal nodes it creates
 * later are registered as lore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using LCKP;
using LethalLevelLoader;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Reflection.Emit;
using System.Reflection;
using TMPro;
using System.Text.RegularExpressions;
using Object = UnityEngine.Object;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Keys are the English strings and values their Korean text; items go to the product table
        /// and fixed scannable objects to the separate scan table.
        /// </summary>
        private static void RegisterProducts()
        {
            LocalizationApi.RegisterProducts(new Dictionary<string, string>
            {
                ["Polaroid"] = "즉석 카메라", ["Handlamp"] = "휴대용 램프", ["Defibrillator"] = "제세동기",
                ["Blowtorch"] = "토치 램프", ["Geiger counter"] = "가이거 계수기", ["Bandages"] = "붕대",
                ["Medical Kit"] = "구급상자", ["Productivity Autoinjector"] = "생산성 자동주사기",
                ["Shift Controller"] = "이동 제어기", ["Padlock"] = "자물쇠", ["Crowbar"] = "쇠지렛대",
                ["Left curtain"] = "왼쪽 커튼", ["Right curtain"] = "오른쪽 커튼",
                ["Left corner curtain"] = "왼쪽 모서리 커튼", ["Right corner curtain"] = "오른쪽 모서리 커튼",
                ["Magic sphere"] = "마법 구체", ["Battle table"] = "전투 테이블"
            });
            LocalizationApi.RegisterScans(new Dictionary<string, string>
            {
                ["Data chip"] = "데이터 칩", ["Floppy disc machine"] = "플로피 디스크 기록기",
                ["Acid storage"] = "산성액 저장소", ["Acid pump"] = "산성액 펌프",
                ["Videotape player"] = "비디오 재생기", ["Crystal cube"] = "수정 정육면체",
                ["Fountain"] = "분수대", ["Ritual table"] = "의식 제단", ["Well of blood"] = "피의 우물",
                ["Cavil's keycard"] = "캐빌의 키카드", ["Log translator"] = "기록물 판독기", ["Broken bridge"] = "부서진 다리"
            });
        }

        /// <summary>
        /// Fills the LocalizationApi callback slots. Most take English text and return the string
        /// to show, and each returns its input unchanged when nothing applies.
        /// </summary>
        private static void RegisterExtensionCallbacks()
        {
            LocalizationApi.Input = NormalizeLguTerminalCommand;
            // Three passes run in a fixed order: ship interactions first, the crafting translation
            // only when the text is non-null and the current moon is a crafting moon, and the
            // final pass always.
            LocalizationApi.Cursor = (trigger, text) =>
            {
                text = TranslateShipInteractionCursor(trigger, text);
                if (text != null && IsCraftingMoon()) text = TranslateCraftingCursor(text);
                return TranslateWesleyInteraction(text);
            };
            LocalizationApi.Gameplay = text =>
            {
                // Anchored with \A and \z, so only the whole four-line warning matches. For
                // example, "Filter blockage: 42%" becomes "필터 막힘: 42%" with the number copied
                // unchanged.
                var health = Regex.Match(text, @"\AHEALTH RISK!\n\nForeign matter in the air filter\n\nFilter blockage: (\d+)%\z");
                if (health.Success) return $"건강 위험!\n\n공기 필터에서 이물질 감지\n\n필터 막힘: {health.Groups[1].Value}%";
                // "3 uses left" becomes "남은 사용 횟수: 3회"; any other text falls through unchanged.
                var uses = Regex.Match(text, @"\A(\d+) uses left\z");
                return uses.Success ? $"남은 사용 횟수: {uses.Groups[1].Value}회" : text;
            };
            LocalizationApi.ScanDetail = TranslateWesleyScanDetail;
            LocalizationApi.ScanEntity = TranslateScanEntityName;
            // A null result from the first translator means "not handled", so the ship translator
            // is then given the same node and header.
            LocalizationApi.ScanNodeText = (node, header) =>
                TranslateHungToDryScanNode(node, header) ?? TranslateShipScanNode(node, header);
            LocalizationApi.TerminalPage = LocalizeTerminalPage;
            // Order matters: line-level translation runs first, and the help heading is rewritten
            // on its output.
            LocalizationApi.TerminalPost = text => TranslateLguHelpHeading(TranslateWesleyTerminalLines(text));
            LocalizationApi.MoonInfo = (text, node) =>
            {
                // Linear scan of LethalLevelLoader's levels for the one whose info node is this
                // exact terminal node. Levels without a SelectableLevel are skipped, and with no
                // match the text passes through.
                foreach (ExtendedLevel level in PatchedContent.ExtendedLevels)
                    if (level.InfoNode == node && level.SelectableLevel != null)
                        return TranslateMoonInfo(text, level.SelectableLevel);
                return text;
            };
            LocalizationApi.Landing = (hud, moon) =>
            {
                // Case-insensitive name check; the planet header's current font is passed so the
                // warning can use it.
                if (string.Equals(moon, "Narcotic", StringComparison.OrdinalIgnoreCase))
                    TranslateNarcoticWarning(hud.planetInfoHeaderText.font);
            };
        }

        private void PatchLoreRegistration(Harmony harmony)
        {
            // The manager is found by name, and each method by an exact single-parameter
            // signature. If the type or a signature is not found, that hook is skipped without a
            // warning.
            var manager = AccessTools.TypeByName("LethalLevelLoader.TerminalManager");
            var enemyRoute = manager == null ? null : AccessTools.Method(manager, "CreateEnemyTypeTerminalData",
                new[] { typeof(ExtendedEnemyType) });
            var storyRoute = manager == null ? null : AccessTools.Method(manager, "CreateStoryLogTerminalData",
                new[] { typeof(ExtendedStoryLog) });
            if (enemyRoute != null)
                harmony.Patch(enemyRoute, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(RegisterExtendedEnemyLore)));
            if (storyRoute != null)
                harmony.Patch(storyRoute, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(RegisterExtendedStoryLore)));
        }

        /// <summary>
        /// Postfix that reads the patched method's first argument by position (__0), so the
        /// target's parameter name is irrelevant. The enemy's info node is registered under its
        /// asset name, and null arguments are ignored.
        /// </summary>
        private static void RegisterExtendedEnemyLore(ExtendedEnemyType __0)
        {
            if (__0 != null) LocalizationApi.RegisterLoreNode(__0.EnemyInfoNode, __0.name);
        }

        /// <summary>
        /// Same as the enemy postfix, but for the story-log node of an extended story log.
        /// </summary>
        private static void RegisterExtendedStoryLore(ExtendedStoryLog __0)
        {
            if (__0 != null) LocalizationApi.RegisterLoreNode(__0.StoryLogNode, __0.name);
        }

        /// <summary>
        /// A null lookup means no match; otherwise elements 0 and 1 of the returned array become
        /// the entry's two fields.
        /// </summary>
        private static TerminalLoreEntry FindLoreEntry(string asset, string title)
        {
            string[] found = LocalizationApi.FindLore(asset, title);
            return found == null ? null : new TerminalLoreEntry(found[0], found[1]);
        }

        /// <summary>
        /// Does nothing unless a plugin with this GUID is loaded and has a live instance. The
        /// assembly comes from that instance, so its types can be resolved by full name.
        /// </summary>
        private void PatchContracted(Harmony harmony)
        {
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue("com.y4ngz.company", out PluginInfo plugin) ||
                plugin.Instance == null) return;
            Assembly assembly = plugin.Instance.GetType().Assembly;
            HookOptionalLocalization(harmony, assembly,
                "Y4NGZCompany.Contracts._Shared.MoonContractShipMonitorText", "Build",
                "TranslateContractedMonitorInput", transpiler: "ContractedMonitorLabels", feature: "Contracted");
            HookOptionalLocalization(harmony, assembly,
                "Y4NGZCompany.Contracts._Shared.MoonContractShipMonitor", "Refresh",
                transpiler: "ContractedRenderedText", feature: "Contracted");
            foreach (string method in new[] { "ApplyLiveTitle", "ApplyObjectiveText", "BuildStatusText",
                         "RebuildSideText", "RestyleLiveCard", "ShowStatusBlock", "FadeInStatusBlock", "StopStatusFade",
                         "OpenSectionsOnlyCard", "BuildSideSlot" })
                HookOptionalLocalization(harmony, assembly,
                    "Y4NGZCompany.Contracts._Shared.ContractHUDManager", method,
                    transpiler: "ContractedRenderedText", feature: "Contracted");
            HookOptionalLocalization(harmony, assembly,
                "Y4NGZCompany.Contracts._Shared.ContractHUDManager", "TypewriterText",
                "TranslateContractedSecondArgument", feature: "Contracted");
            // TypewriterText is also passed to PatchStateMachine with the same rendered-text
            // transpiler, in addition to the argument prefix above.
            PatchStateMachine(harmony, assembly.GetType("Y4NGZCompany.Contracts._Shared.ContractHUDManager"),
                "TypewriterText", "ContractedRenderedText");
            HookOptionalLocalization(harmony, assembly,
                "Y4NGZCompany.Contracts._Shared.ContractHudCardSource", "Write",
                "TranslateContractedCard", feature: "Contracted");
            foreach (string method in new[] { "Row", "AppendLive" })
                HookOptionalLocalization(harmony, assembly,
                    "Y4NGZCompany.Contracts._Shared.ContractHudCardRows", method,
                    transpiler: "ContractedPresentationRows", feature: "Contracted");
            foreach (string method in new[] { "FormatContractTag", "FormatContractLine", "FormatContractsCommand" })
                HookOptionalLocalization(harmony, assembly,
                    "Y4NGZCompany.Contracts._Shared.MoonContractCatalogueFormatter", method,
                    postfix: "TranslateContractedResult", feature: "Contracted");
            HookOptionalLocalization(harmony, assembly,
                "Y4NGZCompany.Contracts._Shared.MoonContractTerminalTextPatch", "AppendPlanetInfoContract",
                postfix: "TranslateContractedPlanetInfo", feature: "Contracted");
            // The plugin's report detection compares titles that may already be in Korean, so
            // these postfixes only turn a false result into true when the Korean form is
            // recognised.
            HookOptionalLocalization(harmony, assembly,
                "Y4NGZCompany.Contracts._Shared.ContractPerformanceReportUi", "IsPerformanceReportTitleCandidate",
                postfix: "RecognizeContractedReportTitle", feature: "Contracted");
            HookOptionalLocalization(harmony, assembly,
                "Y4NGZCompany.Contracts._Shared.ContractPerformanceReportUi", "IsContractTitle",
                postfix: "RecognizeContractedOutcomeTitle", feature: "Contracted");
            // Prefixes turn Korean labels back into the English stock labels before these methods
            // inspect them.
            foreach (string method in new[] { "NormalizeCollectedText", "NormalizeGradeText", "IsVanillaBottomRowLabel" })
                HookOptionalLocalization(harmony, assembly,
                    "Y4NGZCompany.Contracts._Shared.ContractPerformanceReportUi", method,
                    prefix: "NormalizeContractedStockLabel", feature: "Contracted");
            foreach (string method in new[] { "ApplyPrefabReport", "ShowStagedReport", "Restore", "CreateText",
                         "ShowFooterTexts", "ShowSettledAmounts" })
                HookOptionalLocalization(harmony, assembly,
                    "Y4NGZCompany.Contracts._Shared.ContractPerformanceReportUi", method,
                    transpiler: "ContractedRenderedText", feature: "Contracted");
            HookOptionalLocalization(harmony, assembly,
                "Y4NGZCompany.Contracts._Shared.ContractPerformanceReportUi", "FillRoundEndFooterCells",
                transpiler: "ContractedPresentationRows", feature: "Contracted");
            HookOptionalLocalization(harmony, assembly,
                "Y4NGZCompany.Contracts._Shared.ContractPerformanceReportUi", "ApplyReportFont",
                postfix: "RefreshContractedReportFont", feature: "Contracted");
            // The logged count is the size of the contracts label table.
            Logger.LogInfo("Contracted localization loaded (" + ContractedCopy.Labels.Count + " entries).");
        }

        /// <summary>
        /// Finds the type without throwing and patches every declared method with the given name,
        /// so each overload is hooked. Hook names are resolved on this class, and a null name
        /// leaves that hook kind out. The feature string only prefixes log messages.
        /// </summary>
        private void HookOptionalLocalization(Harmony harmony, Assembly assembly,
            string typeName, string methodName, string prefix = null, string postfix = null,
            string transpiler = null, string feature = "Contracted")
        {
            Type type = assembly.GetType(typeName, throwOnError: false);
            if (type == null) { Logger.LogWarning(feature + " localization target missing: " + typeName); return; }
            var methods = AccessTools.GetDeclaredMethods(type)
                .Where(candidate => candidate.Name == methodName).Cast<MethodBase>().ToList();
            if (methods.Count == 0) Logger.LogWarning(feature + " localization target missing: " + type.Name + "." + methodName);
            foreach (MethodBase target in methods)
                try
                {
                    // Harmony's slot order is prefix, postfix, transpiler, then finalizer and IL
                    // manipulator, which stay null. A failure on one overload is caught so later
                    // targets still get patched.
                    harmony.Patch(target, OptionalLocalizationHook(prefix),
                        OptionalLocalizationHook(postfix), OptionalLocalizationHook(transpiler), null, null);
                }
                catch (Exception exception)
                {
                    Logger.LogWarning(feature + " localization could not patch " + type.Name + "." +
                                      methodName + ": " + exception.Message);
                }
        }

        /// <summary>
        /// Returning null for an absent name lets Harmony skip that slot.
        /// </summary>
        private static HarmonyMethod OptionalLocalizationHook(string method)
        {
            return method == null
                ? null
                : new HarmonyMethod(typeof(ScrapDisplayPlugin), method);
        }

        /// <summary>
        /// Prefix that rewrites five positional string arguments of the monitor text builder before
        /// it runs. Nothing is rewritten for the planet when there is no round or level or the name
        /// is empty.
        /// </summary>
        static void TranslateContractedMonitorInput(ref string __0, ref string __1, ref string __2,
            ref string __3, ref string __4)
        {
            StartOfRound round = StartOfRound.Instance;
            if (round != null && round.currentLevel != null && !string.IsNullOrEmpty(__0))
            {
                string planet = BilingualMoonName(__0, round.currentLevel.PlanetName);
                // If the bilingual name differs from the input, is longer than 19 characters and
                // has " (" after its first character, the trailing parenthesised part is cut. For
                // example, "abcdefgh (ijklmnopq)" (20 chars) becomes "abcdefgh".
                int nameEnd = planet.LastIndexOf(" (", StringComparison.Ordinal);
                __0 = planet != __0 && planet.Length > 19 && nameEnd > 0
                    ? planet.Substring(0, nameEnd) : planet;
            }
            __1 = ContractedCopy.Translate(__1);
            if (!string.IsNullOrEmpty(__2)) __2 = TranslateVanillaGameplayText(__2);
            if (!string.IsNullOrEmpty(__3))
            {
                // The "Weather: " prefix is added so the shared weather-line translator can parse
                // it. Only the text after the first colon is kept; with no colon, IndexOf gives -1
                // and the whole line is kept.
                string weather = TranslateWeatherLine("Weather: " + __3);
                __3 = weather.Substring(weather.IndexOf(':') + 1).Trim();
            }
            __4 = ContractedCopy.Translate(__4);
        }

        static void TranslateContractedSecondArgument(ref string __1)
        {
            __1 = ContractedCopy.Translate(__1);
        }

        static void TranslateContractedResult(ref string __result)
        {
            __result = ContractedCopy.Translate(__result);
        }

        static void TranslateContractedPlanetInfo(ref string __0)
        {
            if (string.IsNullOrEmpty(__0)) return;
            // Multiline and case-insensitive: every line containing the word "Contract:" is
            // translated as a whole, and all other lines stay untouched.
            __0 = Regex.Replace(__0, @"(?im)^[^\r\n]*\bContract:[^\r\n]*", match =>
                ContractedCopy.Translate(match.Value));
        }

        /// <summary>
        /// Only positional arguments 0, 7, 8 and 9 are string texts to translate; the arguments in
        /// between are left alone.
        /// </summary>
        static void TranslateContractedCard(ref string __0, ref string __7,
            ref string __8, ref string __9)
        {
            __0 = ContractedCopy.Translate(__0);
            __7 = ContractedCopy.Translate(__7);
            __8 = ContractedCopy.Translate(__8);
            __9 = ContractedCopy.Translate(__9);
        }

        /// <summary>
        /// Never changes a true result to false. It only adds recognition of the trimmed Korean
        /// report title, matched ordinally.
        /// </summary>
        static void RecognizeContractedReportTitle(TMP_Text __0, ref bool __result)
        {
            if (!__result && __0 != null && !string.IsNullOrEmpty(__0.text))
                __result = string.Equals(__0.text.Trim(), "성과 보고서", StringComparison.Ordinal);
        }

        static void RecognizeContractedOutcomeTitle(string __0, ref bool __result)
        {
            // Recognises Korean outcome titles that end in " · " followed by one of four Korean
            // outcome words.
            if (!__result && !string.IsNullOrEmpty(__0))
                __result = Regex.IsMatch(__0.Trim(), " · (?:성공|실패|완료|무효)$");
        }

        /// <summary>
        /// Maps translated labels back to English and keeps the rest of the string. Leading
        /// whitespace is dropped, so "  회수량: 5" becomes "COLLECTED: 5".
        /// </summary>
        static void NormalizeContractedStockLabel(ref string __0)
        {
            if (string.IsNullOrWhiteSpace(__0)) return;
            string label = __0.TrimStart();
            if (label.StartsWith("회수량", StringComparison.Ordinal))
                __0 = "COLLECTED" + label.Substring("회수량".Length);
            else if (label.StartsWith("등급", StringComparison.Ordinal))
                __0 = "GRADE" + label.Substring("등급".Length);
        }

        private static void SetContractedLabel(TMP_Text label, string value)
        {
            string translated = ContractedCopy.Translate(value);
            // The font is only checked when the translation contains a precomposed Hangul syllable
            // (가 to 힣), and it is changed before the text is assigned.
            if (!string.IsNullOrEmpty(translated) && Regex.IsMatch(translated, @"[가-힣]"))
                RefreshContractedReportFont(label);
            label.text = translated;
        }

        static void RefreshContractedReportFont(TMP_Text __0)
        {
            // '한' serves as a probe for Hangul support. The current font is kept if it has the
            // glyph, and a replacement is used only if it has the glyph too.
            if (__0 == null || (__0.font != null && __0.font.HasCharacter('한'))) return;
            TMP_FontAsset font = GetWesleyHudFont();
            if (font != null && font.HasCharacter('한')) __0.font = font;
        }

        /// <summary>
        /// Applies only when the surveillance plugin with this GUID is loaded. Its two product
        /// names are registered through CctvCopy.Literal, and its methods are then hooked through
        /// HookCctv.
        /// </summary>
        private void PatchLethalCctv(Harmony harmony)
        {
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue("com.y4ngz.company.lethalcctv",
                out PluginInfo plugin) || plugin.Instance == null) return;
            Assembly assembly = plugin.Instance.GetType().Assembly;
            LocalizationApi.RegisterProducts(new Dictionary<string, string>
            {
                ["CCTV Terminal"] = CctvCopy.Literal("CCTV Terminal"),
                ["CCTV controls"] = CctvCopy.Literal("CCTV controls")
            });
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.CCTVFocusControlsOverlay",
                "CctvLiterals", "TranslateCctvControls", "BuildText");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.CCTVFocusControlsOverlay",
                "CctvRenderedLabels", null, "SetText");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.CCTVVanillaMonitorButtons",
                "CctvLiterals", null, "RefreshHoverTips");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.CCTVTerminalUnlockable",
                "CctvLiterals", null, "AnnounceVanillaStoreInstall");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.CCTVAccessButton",
                "CctvLiterals", null, "BuildScanNode");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.CCTVStickyNoteItem",
                "CctvLiterals", null, "BuildScanNode");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.CCTVStickyNoteItem",
                null, "TranslateCctvNoteTips", "BuildItemProperties");
            // Positional arguments here mean no prefix, TranslateCctvInstalledRow as postfix, no
            // transpiler, and a separate feature label for logs.
            HookOptionalLocalization(harmony, assembly, "Y4NGZCompany.Core.Compat.VanillaStoreRows",
                "Apply", null, "TranslateCctvInstalledRow", null, "LethalCCTV");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.CCTVVanillaMonitorDisplay",
                "CctvRenderedLabels", null, "CreateRightHeatStrip", "OnRightHeatProfileChanged",
                "CreateLeftCameraLabel", "CreateLeftRecIndicator", "CreateLeftStatusLine",
                "CreateLeftSignalLostPlate", "RefreshLeftCameraAndPageLabels", "RefreshLeftScreenFurniture",
                "ApplyLeftLiveState", "CreateRightRigUi", "SyncRightMonitor");
            // The third name fills the prefix slot, so RestoreCctvSignalPrefix runs before the
            // signal-lost text comparison.
            HookOptionalLocalization(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.CCTVVanillaMonitorDisplay",
                "SignalLostTextMatches", "RestoreCctvSignalPrefix", feature: "LethalCCTV");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.CCTVVanillaMonitorDisplay",
                "CctvLiterals", null, "SetCctvModeActive");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.QuadMonitor",
                "CctvLiterals", null, "UpdatePageIndicator");
            // TranslateCctvChrome is installed as a prefix on the chrome text factory.
            HookOptionalLocalization(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.QuadMonitor",
                "CreateFocusChromeText", "TranslateCctvChrome", feature: "LethalCCTV");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.MonitorFocus",
                "CctvLiterals", null, "GetActiveFeedLabel", "TryExecuteCommand");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.CctvTargetCache",
                "CctvObjectiveLabels", null, "CollectObjectiveMarkers");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.VanillaRadarFeed",
                "CctvRadarLabels", null, "DrawStyledLabel");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.MainframeTerminalScreens",
                "CctvScreenLiterals", null, "Build", "StatusLabel", "DescribeUnavailable", "DifficultyTag", "SecurityWord",
                "AppendBanner", "AppendBoot", "AppendLocked", "AppendStatusBlock", "AppendMenu", "MenuLine", "Footer",
                "AppendGame", "AppendResult", "AppendLockout", "AppendCodes", "AppendIntercom", "PaStatusLine",
                "AppendHelp", "LockersWord");
            // EnsureCctvMainframeFont runs as a prefix each time mainframe pages render.
            HookOptionalLocalization(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.MainframeTerminalPages",
                "Render", "EnsureCctvMainframeFont", feature: "LethalCCTV");
            HookCctv(harmony, assembly, "Y4NGZCompany.ShipSystems.Surveillance.MainframeInteractionController",
                "CctvLiterals", null, "CurrentPrompt", "Activate");
            HookCctv(harmony, assembly, "Y4NGZCompany.Facility.Security.CctvPlanetCardSession",
                "CctvLiterals", null, "Refresh");
            HookCctv(harmony, assembly, "Y4NGZCompany.Facility.Security.MainframeProtocolDirector",
                "CctvLiterals", null, "Announce");
            HookCctv(harmony, assembly, "Y4NGZCompany.Facility.Security.SecurityMarkHud",
                "CctvRenderedLabels", null, "LateUpdate");
            HookCctv(harmony, assembly, "Y4NGZCompany.Facility.Cameras.CCTVCamera",
                "CctvLiterals", null, "EnsureCameraScanNode", "UpdateCameraScanNodeStatus");
            HookCctv(harmony, assembly, "Y4NGZCompany.Facility.Security.Drone.SecurityDroneAssets",
                "CctvLiterals", null, "AddDroneScanNode");
            HookCctv(harmony, assembly, "Y4NGZCompany.Facility.Stash.CompanyStashController",
                "CctvLiterals", null, "EnsureScanNodes", "UpdateLockerScanNode", "GetKeypadDisabledTip");
            HookCctv(harmony, assembly, "Y4NGZCompany.Facility.Stash.CompanyStashController",
                null, "TranslateCctvStatusResult", "GetKeypadButtonTip");
            HookCctv(harmony, assembly, "Y4NGZCompany.Facility.Stash.CompanyStashKeypadInteractor",
                "CctvRenderedLabels", null, "SetDisplayText");
            HookCctv(harmony, assembly, "Y4NGZCompany.Facility.Stash.CompanyStashKeypadInteractor",
                null, "TranslateCctvStatusResult", "ButtonLabel");
            HookCctv(harmony, assembly, "Y4NGZCompany.Facility.Stash.CompanyStashKeypadButton",
                "CctvLiterals", null, "RefreshState");
            HookCctv(harmony, assembly, "Y4NGZCompany.Facility.Stash.VaultInteractor",
                "CctvLiterals", null, "SetControlPromptVisible");
            HookCctv(harmony, assembly, "Y4NGZCompany.Facility.Stash.VaultKeypadOverlay",
                "CctvLiterals", null, "EnsureBuilt");
            HookCctv(harmony, assembly, "Y4NGZCompany.Facility.Stash.VaultKeypadOverlay",
                "CctvRenderedLabels", null, "NewText", "CreateButton", "Open", "OnDigitPressed",
                "OnClearPressed", "OnSubmitPressed", "SubmitCode");
            // GetType returns null when the sticky-note type is absent, and that value is passed
            // on as-is.
            ApplyRegisteredCctvNote(assembly.GetType("Y4NGZCompany.ShipSystems.Surveillance.CCTVStickyNoteItem"));
            Logger.LogInfo("LethalCCTV localization loaded (" + CctvCopy.Labels.Count + " entries).");
        }

        /// <summary>
        /// Applies the same transpiler and postfix to every listed method of one type; this helper
        /// never installs a prefix.
        /// </summary>
        private void HookCctv(Harmony harmony, Assembly assembly,
            string type, string transpiler, string postfix, params string[] methods)
        {
            foreach (string method in methods)
                HookOptionalLocalization(harmony, assembly, type, method,
                    transpiler: transpiler, postfix: postfix, feature: "LethalCCTV");
        }

        /// <summary>
        /// Pads for a monospaced display where each Hangul syllable takes two columns. For example,
        /// "가나" with width 6 counts as 4 columns and gets 2 spaces. Text already at or over the
        /// width, or null, is returned unchanged.
        /// </summary>
        private static string CctvPadRight(string text, int width)
        {
            if (text == null) return null;
            int visible = text.Length;
            foreach (char value in text) if (value >= '\uAC00' && value <= '\uD7A3') visible++;
            return visible < width ? text.PadRight(text.Length + width - visible) : text;
        }

        /// <summary>
        /// The two transpilers differ only in which helper on this class replaces the plugin's text
        /// writes.
        /// </summary>
        private static IEnumerable<CodeInstruction> CctvRenderedLabels(IEnumerable<CodeInstruction> instructions)
        {
            return ReplaceCctvTextWriter(instructions, "WriteCctvLabel");
        }

        private static IEnumerable<CodeInstruction> CctvRadarLabels(IEnumerable<CodeInstruction> instructions)
        {
            return ReplaceCctvTextWriter(instructions, "WriteCctvRadarLabel");
        }

        /// <summary>
        /// Objective text goes through the surveillance table first, and that result then goes
        /// through the contracts table.
        /// </summary>
        private static string TranslateCctvObjectiveLabel(string label)
        {
            return ContractedCopy.Translate(CctvCopy.Objective(label));
        }

        /// <summary>
        /// Postfix that passes the store row's third argument, a flag, together with the original
        /// result to the installed-row formatter.
        /// </summary>
        private static void TranslateCctvInstalledRow(bool __2, ref string __result)
        {
            __result = CctvCopy.InstalledStore(__result, __2);
        }

        /// <summary>
        /// Rendered labels get status-phrase translation first and then go through the same writer
        /// used for radar labels.
        /// </summary>
        private static void WriteCctvLabel(TMP_Text label, string text)
        {
            WriteCctvRadarLabel(label, CctvCopy.Status(text));
        }
    }
}

/*
 * Hooks into several other add-ons through Harmony at runtime so that their HUD, end-of-round,
 * terminal and tooltip text comes out in Korean. Targets are found by type and member name, and
 * several lookups are null-checked so that an add-on that isn't installed is skipped. HUD methods
 * get literal-rewriting transpilers, each bound to its own add-on's translation scope, while
 * end-screen and terminal render methods get postfixes that rewrite the strings they return. The
 * upgrade-store screens share a static render-depth counter: a prefix raises it, a finalizer
 * lowers it, and while it is above zero the text-wrap helper is bypassed so that the postfix can
 * lay out the columns itself. Submitted terminal input is rewritten before the game parses it,
 * which maps Korean verbs and aliases onto English commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using GameNetcodeStuff;
using Unity.Netcode;
using Object = UnityEngine.Object;
using STRING = System.String;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using Rend = UnityEngine.Component;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Harmony receives this transpiler by name; it binds the shared literal translator to the
        /// LethalHUD scope, so this add-on's strings are looked up only in its own table.
        /// </summary>
        private static IEnumerable<CodeInstruction> LethalHudLiteralTranspiler(IEnumerable<CodeInstruction> instructions) =>
            TranslateScopedHudLiterals(instructions, LethalHudTranslations.Scope);

        private void PatchLethalHud(Harmony harmony)
        {
            PatchModHudMethods(harmony, nameof(LethalHudLiteralTranspiler), "LethalHUD.HUD.PlayerHPDisplay", "UpdateNumber");
            PatchModHudMethods(harmony, nameof(LethalHudLiteralTranspiler), "LethalHUD.CustomHUD.Refs.LHHealthBarRefs", "UpdateHealthUI");
            PatchModHudMethods(harmony, nameof(LethalHudLiteralTranspiler), "LethalHUD.HUD.ScrapValueDisplay", "UpdateInventoryTotal");
            PatchModHudMethods(harmony, nameof(LethalHudLiteralTranspiler), "LethalHUD.HUD.ClockController", "TryOverrideClock");
            PatchModHudMethods(harmony, nameof(LethalHudLiteralTranspiler), "LethalHUD.Misc.StatsDisplay", "UpdateStatsText");
            // DisplayCoroutine is a coroutine, so its text is built inside its state machine
            // rather than in the declared method; that is why it goes through PatchStateMachine
            // and not PatchModHudMethods.
            var type = AccessTools.TypeByName("LethalHUD.Misc.LootInfoManager");
            if (type != null) PatchStateMachine(harmony, type, "DisplayCoroutine", nameof(LethalHudLiteralTranspiler));
        }

        private static IEnumerable<CodeInstruction> GeneralImprovementsHudLiteralTranspiler(IEnumerable<CodeInstruction> instructions) =>
            TranslateScopedHudLiterals(instructions, GeneralImprovementsHudTranslations.Scope);

        private void PatchGeneralImprovementsHud(Harmony harmony)
        {
            PatchModHudMethods(harmony, nameof(GeneralImprovementsHudLiteralTranspiler), "GeneralImprovements.Patches.HUDManagerPatch", "Update");
            PatchModHudMethods(harmony, nameof(GeneralImprovementsHudLiteralTranspiler), "GeneralImprovements.Utilities.ObjectHelper", "GetEntityHealthDescription");
        }

        private static IEnumerable<CodeInstruction> AdvancedFeaturesHudLiteralTranspiler(IEnumerable<CodeInstruction> instructions) =>
            TranslateScopedHudLiterals(instructions, AdvancedFeaturesHudTranslations.Scope);

        private void PatchAdvancedFeaturesHud(Harmony harmony)
        {
            // Every end-screen patch below hangs off this type, so without it none of them are
            // applied.
            var endscreen = AccessTools.TypeByName("AdvancedFeatures.Endscreen");
            if (endscreen == null) return;
            var open = AccessTools.Method(endscreen, "Open");
            Patch(harmony, open, nameof(AdvancedReportTranspiler));
            if (open != null)
            {
                // Priority.Last makes this postfix run after the other postfixes on Open, so it
                // sees the labels in their final state.
                harmony.Patch(open, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslatePerformanceReport)) { priority = Priority.Last });
            }
            // The parameter types select the (ulong, string, string) overload; the prefix then
            // replaces that overload's second string argument.
            var note = AccessTools.Method(endscreen, "AddDeceasedNote",
                new[] { typeof(ulong), typeof(string), typeof(string) });
            if (note != null)
                harmony.Patch(note,
                    prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateAdvancedDeathReason)));
            PatchStateMachine(harmony, endscreen, "AnimateMenu", nameof(AdvancedFeaturesHudLiteralTranspiler));
        }

        /// <summary>
        /// Null or empty text comes back as is. A bare "특이 사항" heading, with or without a colon,
        /// becomes "Notes:". Any other text goes through TranslateGameplayReport, and a leading "특이
        /// 사항:" in the result is swapped back, e.g. "특이 사항: X" becomes "Notes: X".
        /// </summary>
        private static string PrepareAdvancedReportNotes(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var intro = text.Trim();
            if (intro == "특이 사항" || intro == "특이 사항:") return "Notes:";
            var localized = TranslateGameplayReport(text);
            var prefix = "특이 사항:";
            return localized.StartsWith(prefix, StringComparison.Ordinal)
                ? "Notes:" + localized.Substring(prefix.Length)
                : localized;
        }

        /// <summary>
        /// In Harmony, __2 names the argument at index 2, which is the second string after the
        /// ulong. Assigning it through ref changes what AddDeceasedNote receives.
        /// </summary>
        private static void TranslateAdvancedDeathReason(ref string __2) => __2 = LocalizeAdvancedDeathReason(__2);

        private static string LocalizeAdvancedDeathReason(string reason)
        {
            if (string.IsNullOrWhiteSpace(reason)) return reason;
            // The lookup uses the trimmed text and must match exactly; on a miss, the original
            // untrimmed reason is returned.
            return DeathReasons.TryGetValue(reason.Trim(), out var localized) ? localized : reason;
        }

        /// <summary>
        /// Reads the static Container field and the three note-row fields from the patched method's
        /// declaring type by reflection, and returns if Container isn't a GameObject.
        /// </summary>
        private static void TranslatePerformanceReport(System.Reflection.MethodBase __originalMethod)
        {
            var type = __originalMethod.DeclaringType;
            var container = AccessTools.Field(type, "Container")?.GetValue(null) as GameObject;
            if (container == null) return;
            var protectedRows = new Transform[3];
            var rowNames = new[] { "PlayerNoteContainer", "DeadNoteContainer", "MissingNoteContainer" };
            for (int index = 0; index < rowNames.Length; index++)
                protectedRows[index] = AccessTools.Field(type, rowNames[index])?.GetValue(null) as Transform;
            // The true argument includes labels on inactive objects, so hidden panels are
            // translated before they are shown.
            foreach (var label in container.GetComponentsInChildren<TMP_Text>(true))
            {
                // Labels inside the player, dead and missing note rows are left as they are here.
                if (Array.Exists(protectedRows, row => row != null && label.transform.IsChildOf(row))) continue;
                // Literal backslash-n sequences become real newlines before trimming so that
                // multi-line labels can match their keys. An exact ReportLabels entry wins;
                // otherwise the label is replaced by whatever the end-screen scope returns for the
                // normalised key.
                var key = (label.text ?? "").Replace("\\n", "\n").Trim();
                if (ReportLabels.TryGetValue(key, out var perfect)) label.text = perfect;
                else label.text = ScrapDisplayPlugin.AdvancedFeaturesHudTranslations.Scope.Translate(key);
            }
        }

        private void PatchTerminalUtils(Harmony harmony)
        {
            PatchRemovedStoreItems(harmony);
            var parser = AccessTools.TypeByName("TerminalUtils.Patches.TerminalParsePlayerSentencePatch");
            // The input and scroll transpilers are applied only when LocalizationApi reports that
            // those hooks haven't already been patched, so the same method isn't transpiled twice.
            if (parser != null && !LCKP.LocalizationApi.FormatterInputPatched)
                Patch(harmony, AccessTools.Method(parser, "GameMethodPatch"), nameof(TerminalUtilsInputTranspiler));
            var scroll = AccessTools.TypeByName("TerminalUtils.Patches.TerminalScrollMousePatch");
            if (scroll != null && !LCKP.LocalizationApi.FormatterScrollPatched)
                Patch(harmony, AccessTools.Method(scroll, "ScrollMouse_performed"), nameof(TerminalUtilsScrollTranspiler));
            // Each TerminalUtils page class gets both a layout transpiler and a Last-priority
            // postfix on GetNodeText(TerminalNode), so the translation postfix sees the page after
            // any other postfixes.
            foreach (var name in new[] { "MoonCatalogue", "StoreCatalogue", "Scan" })
            {
                var type = AccessTools.TypeByName("TerminalUtils.Nodes." + name);
                var render = type == null ? null : AccessTools.Method(type, "GetNodeText", new[] { typeof(TerminalNode) });
                if (render != null)
                    harmony.Patch(render, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateTerminalUtilsNode)) { priority = Priority.Last },
                        transpiler: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(FormatterLayoutTranspiler)));
            }
        }

        /// <summary>
        /// Caches four reflected fields in static members that FilterRemovedStoreItems reads
        /// without null checks. The postfix is installed only after all four and the getter have
        /// resolved. If any of the types is missing, the method returns silently; if the types
        /// exist but a member is missing, it logs a warning instead.
        /// </summary>
        private void PatchRemovedStoreItems(Harmony harmony)
        {
            var manager = AccessTools.TypeByName("TerminalUtils.TerminalManager");
            var entry = AccessTools.TypeByName("MrovLib.ContentType.BuyableItem");
            var registrations = AccessTools.TypeByName("LethalLib.Modules.Items");
            var registration = AccessTools.TypeByName("LethalLib.Modules.Items+ShopItem");
            if (manager == null || entry == null || registrations == null || registration == null) return;
            terminalStoreEntryItem = AccessTools.Field(entry, "Item");
            terminalShopRegistrations = AccessTools.Field(registrations, "shopItems");
            terminalShopItem = AccessTools.Field(registration, "item");
            terminalShopWasRemoved = AccessTools.Field(registration, "wasRemoved");
            var getter = AccessTools.Method(manager, "GetCurrentStoreItems");
            if (getter == null || terminalStoreEntryItem == null || terminalShopRegistrations == null ||
                terminalShopItem == null || terminalShopWasRemoved == null)
            {
                Logger.LogWarning("Terminal store compatibility: unsupported shop registration layout.");
                return;
            }
            harmony.Patch(getter, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(FilterRemovedStoreItems)));
            Logger.LogInfo("Terminal store compatibility: hide explicitly removed LethalLib products.");
        }

        /// <summary>
        /// Mutates the returned list in place. It first collects every Item whose LethalLib
        /// registration has wasRemoved set to true, then drops the store entries that wrap those
        /// items. A result that isn't an IList, or registrations that aren't enumerable, leave the
        /// list unchanged.
        /// </summary>
        private static void FilterRemovedStoreItems(object __result)
        {
            if (!(__result is System.Collections.IList entries) ||
                !(terminalShopRegistrations.GetValue(null) is System.Collections.IEnumerable registrations)) return;
            var removed = new HashSet<Item>();
            foreach (var registration in registrations)
            {
                if (registration == null || !(bool)terminalShopWasRemoved.GetValue(registration)) continue;
                if (terminalShopItem.GetValue(registration) is Item item) removed.Add(item);
            }
            // The Item field is declared on the store-entry type, so its DeclaringType is used to
            // skip list elements of any other type.
            var entryType = terminalStoreEntryItem.DeclaringType;
            // The walk runs backwards so that RemoveAt never shifts an index that is still to be
            // visited; e.g. [A, B, C] with B removed visits C, drops B, keeps A and ends as [A,
            // C].
            for (int index = entries.Count - 1; index >= 0; index--)
            {
                var entry = entries[index];
                if (entry == null || !entryType.IsInstanceOfType(entry)) continue;
                if (terminalStoreEntryItem.GetValue(entry) is Item item && removed.Contains(item))
                    entries.RemoveAt(index);
            }
        }

        /// <summary>
        /// The verb must be followed by whitespace or the end of the input, so "정렬abc" matches
        /// nothing and is returned unchanged. A Korean verb is mapped to its English form, while an
        /// English verb is kept as typed, whatever its case. Leading spaces are dropped, but the
        /// arguments keep their own leading space, so "정렬 x" becomes "sort x".
        /// </summary>
        private static string TranslateTerminalUtilsInput(string input)
        {
            var command = System.Text.RegularExpressions.Regex.Match(
                input, @"^\s*(?<verb>정렬|필터|미리보기|sort|filter|preview)(?=\s|$)(?<args>.*)$",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            if (!command.Success) return input;
            var verb = command.Groups["verb"].Value;
            var invariant = verb == "정렬" ? "sort" : verb == "필터" ? "filter" : verb == "미리보기" ? "preview" : verb;
            var args = command.Groups["args"].Value;
            // Each option value is replaced by its key only when it stands as a whole
            // whitespace-delimited token, so a value inside a longer word stays as it is.
            foreach (var option in TerminalUtilsOptions)
                args = System.Text.RegularExpressions.Regex.Replace(
                    args, @"(?<!\S)" + System.Text.RegularExpressions.Regex.Escape(option.Value) + @"(?!\S)", option.Key);
            return invariant + args;
        }

        private static string FormatterPageName(string name) =>
            name == "MoonCatalogue" ? "Moons" : name == "StoreCatalogue" ? "Store" : name;

        /// <summary>
        /// Only the Moons page gets the catalogue detail pass; every page, including Scan, then
        /// goes through LocalizeTerminalPage together with the node.
        /// </summary>
        private static void TranslateTerminalUtilsNode(object __instance, TerminalNode __0, ref string __result)
        {
            if (string.IsNullOrEmpty(__result)) return;
            var page = FormatterPageName(__instance.GetType().Name);
            if (page == "Moons") __result = TranslateTerminalUtilsCatalogue(__result);
            __result = LocalizeTerminalPage(__result, __0, page);
        }

        private static string TranslateTerminalUtilsCatalogue(string text)
        {
            // The inline "; FILTER:" is first moved onto its own line so that the line-anchored
            // pattern can catch it. Each PREVIEW, SORT or FILTER line is then replaced whole by
            // its translation with its indentation stripped.
            text = System.Text.RegularExpressions.Regex.Replace(
                text.Replace("; FILTER:", "\nFILTER:"), @"(?m)^[ \t]*(?:PREVIEW|SORT|FILTER):[^\r\n]*",
                match => TranslateFormatterDetail(match.Value.TrimStart()));
            return text;
        }

        private static string TranslateUtilsScan(string text)
        {
            text = text.Replace("Scanning all scrap:", "전체 스크랩을 스캔합니다.");
            text = text.Replace("Scanning scrap on the moon:", "위성의 스크랩을 스캔합니다.");
            text = text.Replace("Scanning scrap in the ship:", "함선의 스크랩을 스캔합니다.");
            text = text.Replace("SCANNING MOON", "위성 스캔 중");
            text = text.Replace("SCANNING SHIP", "함선 스캔 중");
            // The pattern accepts "item" or "items" and an optional "about"; e.g. "Found 3 scrap
            // items, worth about $120." becomes "스크랩 3개 발견 (약 $120).", and "Found 1 scrap item,
            // worth $5." becomes "스크랩 1개 발견 ($5).".
            text = System.Text.RegularExpressions.Regex.Replace(text, @"Found (\d+) scrap items?, worth (about )?(\$[\d,.]+)\.",
                match => "스크랩 " + match.Groups[1].Value + "개 발견 (" + (match.Groups[2].Success ? "약 " : "") +
                         match.Groups[3].Value + ").");
            return text;
        }

        private static bool IsLguApplication(object application)
        {
            // Matches by namespace prefix of the runtime type, so any application class in that
            // namespace counts.
            return application != null &&
                   application.GetType().FullName.StartsWith("MoreShipUpgrades.UI.Application.", StringComparison.Ordinal);
        }

        private void PatchLguTerminalLayout(Harmony harmony)
        {
            var tools = AccessTools.TypeByName("InteractiveTerminalAPI.Util.Tools");
            var wrap = tools == null ? null : AccessTools.Method(
                tools, "WrapText",
                new[] { typeof(string), typeof(int), typeof(string), typeof(string), typeof(bool) });
            // Without this exact five-parameter WrapText overload, none of the layout patches are
            // installed.
            if (wrap == null) return;

            // The set keeps a method that resolves for more than one class name from being patched
            // twice. Methods with open generic parameters are skipped.
            var renders = new HashSet<System.Reflection.MethodInfo>();
            foreach (var name in new[] { "UpgradeStoreApplication", "ContractApplication",
                                         "ConvertPlayerCreditApplication", "TradePlayerCreditsApplication" })
            {
                var type = AccessTools.TypeByName("MoreShipUpgrades.UI.Application." + name);
                var render = type == null ? null : AccessTools.Method(type, "GetApplicationText");
                if (render == null || render.ContainsGenericParameters || !renders.Add(render)) continue;
                harmony.Patch(render,
                    prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(BeginLguTerminalLayout)),
                    postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(FormatLguApplicationText)),
                    finalizer: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(EndLguTerminalLayout)));
            }
            // The WrapText bypass is keyed to the depth counter that only these render patches
            // raise, so it is installed only if at least one render method was patched.
            if (renders.Count == 0) return;
            harmony.Patch(wrap, prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(WrapLguTerminalText)));
            Logger.LogInfo("LGU terminal layout: proportional-font columns and natural wrapping enabled.");
        }

        /// <summary>
        /// __state records whether this call raised the counter, so the finalizer lowers it only in
        /// that case. Because a finalizer runs even when the render throws, the counter stays
        /// balanced, and nested renders simply stack.
        /// </summary>
        private static void BeginLguTerminalLayout(object __instance, out bool __state)
        {
            __state = IsLguApplication(__instance);
            if (__state) lguTerminalRenderDepth++;
        }

        private static void EndLguTerminalLayout(bool __state)
        {
            if (__state) lguTerminalRenderDepth--;
        }

        /// <summary>
        /// Outside an LGU render, the method returns true and the original WrapText runs. Inside
        /// one, the original is skipped and the text is returned unwrapped with a trailing newline
        /// ensured: "abc" becomes "abc\n", and null becomes "\n".
        /// </summary>
        private static bool WrapLguTerminalText(string __0, ref string __result)
        {
            if (lguTerminalRenderDepth == 0) return true;
            var text = __0 ?? "";
            __result = text.EndsWith("\n", StringComparison.Ordinal) ? text : text + "\n";
            return false;
        }

        private static void FormatLguApplicationText(object __instance, ref string __result)
        {
            if (IsLguApplication(__instance))
                __result = FormatLguTerminalText(__result, IsLguUpgradeDetailScreen(__instance) ? 3 : 2);
        }

        /// <summary>
        /// A detail screen is recognised when currentScreen is not the screen that the current page
        /// reports as its own. Missing fields, null values or a missing GetCurrentScreen method all
        /// count as false.
        /// </summary>
        private static bool IsLguUpgradeDetailScreen(object application)
        {
            if (application == null ||
                application.GetType().FullName != "MoreShipUpgrades.UI.Application.UpgradeStoreApplication") return false;
            var type = application.GetType();
            var screenField = AccessTools.Field(type, "currentScreen");
            var pageField = AccessTools.Field(type, "currentPage");
            var screen = screenField == null ? null : screenField.GetValue(application);
            var page = pageField == null ? null : pageField.GetValue(application);
            if (screen == null || page == null) return false;
            var getCurrent = AccessTools.Method(page.GetType(), "GetCurrentScreen");
            return getCurrent != null && !ReferenceEquals(screen, getCurrent.Invoke(page, null));
        }

        private static string FormatLguTerminalText(string text) => FormatLguTerminalText(text, 2);

        /// <summary>
        /// Box-drawing characters (U+2500 to U+257F) are removed. Lines that are empty, or made
        /// only of -, +, =, | and spaces, collapse into at most one blank line. Because
        /// lastWasBlank starts true, leading blanks are dropped as well.
        /// </summary>
        private static string FormatLguTerminalText(string text, int topBlankLines)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var formatted = new System.Text.StringBuilder();
            bool lastWasBlank = true;
            var lines = text.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                var visible = Regex.Replace(lines[i], @"[\u2500-\u257F]", "").Trim();
                var plain = LguLayoutTags.Replace(visible, "").Trim();
                if (plain.Length == 0 || Regex.IsMatch(plain, @"^[-+=| ]+$"))
                {
                    if (!lastWasBlank) formatted.AppendLine();
                    lastWasBlank = true;
                    continue;
                }

                // Rows matching the menu pattern are rebuilt with TextMeshPro <pos> tags at 2%,
                // 56% and 72%, so name, levels and price line up even with a proportional font.
                // The discount label inside the price is rewritten to "(-N%)".
                var match = LguMenuColumns.Match(visible);
                if (match.Success)
                {
                    formatted.Append("<pos=2%>").Append(match.Groups["name"].Value)
                        .Append("<pos=56%>").Append(match.Groups["levels"].Value)
                        .Append("<pos=72%>").Append(LguDiscountLabel.Replace(match.Groups["price"].Value, "(-${percent}%)"))
                        .AppendLine();
                }
                else
                {
                    // Only a line whose plain text is just Confirm or Abort, optionally after ">",
                    // has those words swapped, so the same words inside longer text stay in
                    // English.
                    if (Regex.IsMatch(plain, @"^(?:>\s*)?(?:Confirm|Abort)$", RegexOptions.IgnoreCase))
                    {
                        visible = Regex.Replace(
                            visible,
                            @"\b(?:Confirm|Abort)\b",
                            match => string.Equals(match.Value, "Confirm", StringComparison.OrdinalIgnoreCase) ? "확인" : "취소",
                            RegexOptions.IgnoreCase);
                    }
                    formatted.AppendLine(visible);
                }
                lastWasBlank = false;
            }
            // Trailing newlines are trimmed, then exactly topBlankLines newlines are prepended and
            // one is appended; e.g. "\n──\nA\n\nB\n" with two top lines becomes "\n\nA\n\nB\n".
            // Interior breaks come from AppendLine and use Environment.NewLine.
            return new string('\n', topBlankLines) + formatted.ToString().Trim('\r', '\n') + "\n";
        }

        private static string NormalizeLguTerminalCommand(string input)
        {
            if (string.IsNullOrEmpty(input)) return input;
            // The input is trimmed and normalised to Unicode form C before comparison, so
            // decomposed Hangul also matches. Anything other than the three aliases is returned as
            // given, untrimmed.
            switch (input.Trim().Normalize())
            {
                case "업그레이드":
                case "업그":
                case "업글":
                    return "lgu";
                default:
                    return input;
            }
        }

        private static string TranslateLguHelpHeading(string text)
        {
            return string.IsNullOrEmpty(text)
                ? text
                : LguHelpHeading.Replace(text, match => match.Groups["indent"].Value + ">업그레이드 [LGU]");
        }

        private void PatchLguTerminalCommands(Harmony harmony)
        {
            if (AccessTools.TypeByName("MoreShipUpgrades.UI.Application.UpgradeStoreApplication") == null) return;

            // The prefix runs at VeryHigh priority on both OnSubmit and ParsePlayerSentence, so
            // the alias is rewritten before later prefixes or the parser read the typed text.
            foreach (var method in new[] { "OnSubmit", "ParsePlayerSentence" })
            {
                harmony.Patch(
                    AccessTools.Method(typeof(Terminal), method),
                    prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(NormalizeSubmittedLguInput)) { priority = Priority.VeryHigh });
            }

            var help = AccessTools.TypeByName("MoreShipUpgrades.UI.TerminalNodes.HelpTerminalNode");
            var registration = help == null ? null : AccessTools.Method(help, "SetupLGUHelpCommand");
            if (registration != null)
            {
                harmony.Patch(registration, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateLguHelpRegistration)));
            }
            Logger.LogInfo("LGU terminal commands: submitted input aliases enabled; help heading localized.");
        }

        private static void NormalizeSubmittedLguInput(Terminal __instance)
        {
            // Nothing is done when the terminal isn't in use or the current node accepts free
            // text, so typed answers are never turned into commands.
            if (__instance == null || !__instance.terminalInUse || __instance.screenText == null ||
                (__instance.currentNode != null && __instance.currentNode.acceptAnything)) return;

            var text = __instance.screenText.text ?? "";
            // textAdded is treated as the length of the typed tail at the end of the screen text;
            // a count that is zero, negative or longer than the text aborts the rewrite.
            int addedLength = __instance.textAdded;
            if (addedLength <= 0 || addedLength > text.Length) return;

            int start = text.Length - addedLength;
            var input = text.Substring(start);
            var normalizedInput = NormalizeLguTerminalCommand(input);
            if (normalizedInput == input) return;

            // Only the typed tail is replaced, and textAdded and the caret are updated to match;
            // e.g. a tail "업글" with textAdded 2 becomes "lgu" with textAdded 3 and the caret at
            // the new end.
            var normalized = text.Substring(0, start) + normalizedInput;
            __instance.screenText.SetTextWithoutNotify(normalized);
            __instance.textAdded = normalizedInput.Length;
            __instance.screenText.stringPosition = normalized.Length;
            if (!ReferenceEquals(instance, null))
                instance.Logger.LogInfo("LGU terminal alias submitted: " + input.Trim() + " -> " + normalizedInput);
        }

        private static void TranslateLguHelpRegistration(TerminalNode __0)
        {
            // Runs after SetupLGUHelpCommand and rewrites the display text of the node passed as
            // its first argument.
            if (__0 != null) __0.displayText = TranslateLguHelpHeading(__0.displayText);
        }

        private void PatchLethalSnapControls(Harmony harmony)
        {
            if (AccessTools.TypeByName("LethalSnapProject.Behaviour.PolaroidItem") == null) return;
            // The patch goes on GrabbableObject.SetControlTipsForItem, which is shared by all
            // items, and is installed only when LethalSnap's PolaroidItem type is present. The
            // postfix runs last, after any other postfixes.
            harmony.Patch(
                AccessTools.Method(typeof(GrabbableObject), "SetControlTipsForItem"),
                prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateSnapItemTooltips)),
                postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateSnapControlLines)) { priority = Priority.Last });
            Logger.LogInfo("Lethal Snap controls: camera and printed picture tooltips localized.");
        }
    }
}

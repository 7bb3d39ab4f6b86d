/*
 * Hooks into other mods at runtime through Harmony to localize and reshape their terminal pages,
 * store lists, upgrade menus, HUD tips and camera tooltips. Each Patch method finds the other
 * mod's types by name and returns quietly when they are absent, so a hook is installed only when
 * its target mod is loaded. Several Patch methods cache reflected FieldInfo values in static
 * fields that the static prefix, postfix, transpiler and finalizer callbacks read later. Upgrade
 * menu layout depends on the shared counter lguTerminalRenderDepth: a prefix raises it, a
 * finalizer lowers it, and WrapText is bypassed only while it is above zero.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.UI;
using Unity.Collections;
using Unity.Netcode;
using System.Collections;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace IXRARO
{
        public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
        {
            /// <summary>
            /// Reads the static Container and note-row fields from whatever type declares the
            /// patched method, so this one postfix serves any report type it is attached to. Labels
            /// inside the three note rows are left as written. Each other label has literal
            /// backslash-n pairs turned into real newlines and is trimmed before lookup, so a label
            /// holding "A\nB" as typed text matches a ReportLabels key containing a real line
            /// break. Keys not in ReportLabels go to the HUD scope translator.
            /// </summary>
            private static void TranslatePerformanceReport(MethodBase __originalMethod) {
                Type report = __originalMethod.DeclaringType;
                FieldInfo containerField = AccessTools.Field(report, "Container");
                GameObject container = containerField == null ? null : containerField.GetValue(null) as GameObject;
                if (container == null) return;
                // One slot per name in containers; a missing or non-Transform field leaves null,
                // which the Exists check below ignores.
                Transform[] confession = new Transform[3];
                string[] containers = {"PlayerNoteContainer", "DeadNoteContainer", "MissingNoteContainer"};
                for (int index = 0; index < containers.Length; index++) {
                    FieldInfo field = AccessTools.Field(report, containers[index]);
                    confession[index] = field == null ? null : field.GetValue(null) as Transform;
                }
                foreach (TMP_Text label in container.GetComponentsInChildren<TMP_Text>(true)) {
                    // IsChildOf also returns true for the row transform itself, so a label on the
                    // row object is skipped too.
                    if (Array.Exists(confession, row => row != null && label.transform.IsChildOf(row))) continue;
                    string key = (label.text ?? "").Replace("\\n", "\n").Trim();
                    if (ReportLabels.TryGetValue(key, out string translated)) label.text = translated;
                    else label.text = AdvancedFeaturesHudTranslations.Scope.Translate(key);
                }
            }

            /// <summary>
            /// The input and scroll transpilers are installed only when LCKP.LocalizationApi
            /// reports it has not patched them, so the same TerminalUtils method is not given the
            /// same rewrite twice. Every node type that has a GetNodeText(TerminalNode) gets the
            /// layout transpiler and the translation postfix. Priority 0 is Harmony's lowest, so
            /// that postfix runs after other postfixes.
            /// </summary>
            private void PatchTerminalUtils(Harmony harmony) {
                PatchRemovedStoreItems(harmony);
                Type parser = AccessTools.TypeByName("TerminalUtils.Patches.TerminalParsePlayerSentencePatch");
                if (parser != null && !LCKP.LocalizationApi.FormatterInputPatched) Patch(harmony, AccessTools.Method(parser, "GameMethodPatch"), "TerminalUtilsInputTranspiler");
                Type scroll = AccessTools.TypeByName("TerminalUtils.Patches.TerminalScrollMousePatch");
                if (scroll != null && !LCKP.LocalizationApi.FormatterScrollPatched) Patch(harmony, AccessTools.Method(scroll, "ScrollMouse_performed"), "TerminalUtilsScrollTranspiler");
                foreach (string nodeType in new[] {"MoonCatalogue", "StoreCatalogue", "Scan"}) {
                    Type node = AccessTools.TypeByName("TerminalUtils.Nodes." + nodeType);
                    MethodInfo render = node == null ? null : AccessTools.Method(node, "GetNodeText", new[] {typeof(TerminalNode)});
                    if (render == null) continue;
                    harmony.Patch(render,
                        transpiler: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(FormatterLayoutTranspiler)),
                        postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateTerminalUtilsNode)){priority=0});
                }
            }
            /// <summary>
            /// All four types must resolve, or nothing is patched. The FieldInfos are stored before
            /// the null check, but the postfix is attached only when every one of them and
            /// GetCurrentStoreItems were found. FilterRemovedStoreItems therefore never runs with a
            /// null field.
            /// </summary>
            private void PatchRemovedStoreItems(Harmony harmony) {
                Type manager = AccessTools.TypeByName("TerminalUtils.TerminalManager");
                Type buyable = AccessTools.TypeByName("MrovLib.ContentType.BuyableItem");
                Type items = AccessTools.TypeByName("LethalLib.Modules.Items");
                Type shopItem = AccessTools.TypeByName("LethalLib.Modules.Items+ShopItem");
                if (manager == null || buyable == null || items == null || shopItem == null) return;
                terminalStoreEntryItem = AccessTools.Field(buyable, "Item");
                terminalShopRegistrations = AccessTools.Field(items, "shopItems");
                terminalShopItem = AccessTools.Field(shopItem, "item");
                terminalShopWasRemoved = AccessTools.Field(shopItem, "wasRemoved");
                MethodInfo currentItems = AccessTools.Method(manager, "GetCurrentStoreItems");
                if (currentItems == null || terminalStoreEntryItem == null || terminalShopRegistrations == null ||
                    terminalShopItem == null || terminalShopWasRemoved == null) {
                    Logger.LogWarning("Terminal store compatibility: unsupported shop registration layout.");
                    return;
                }
                harmony.Patch(currentItems, postfix:
                    new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(FilterRemovedStoreItems)));
                Logger.LogInfo("Terminal store compatibility: hide explicitly removed LethalLib products.");
            }

            /// <summary>
            /// Collects every LethalLib registration item whose wasRemoved flag is set, then
            /// removes matching entries from the returned list in place, so the caller sees the
            /// shortened list. If __result is not an IList or the registrations are not enumerable,
            /// the list is left untouched. Entries that are not instances of the type declaring the
            /// Item field are always kept.
            /// </summary>
            private static void FilterRemovedStoreItems(object __result) {
                if (!(__result is IList storeItems) ||
                    !(terminalShopRegistrations.GetValue(null) is IEnumerable registrations)) return;
                HashSet<Item> removed = new HashSet<Item>();
                foreach (object registration in registrations) {
                    if (registration == null || !(bool)terminalShopWasRemoved.GetValue(registration)) continue;
                    if (terminalShopItem.GetValue(registration) is Item item) removed.Add(item);
                }
                // The loop walks backward so RemoveAt cannot shift entries that are still to be
                // visited: removing index 3 of 5 leaves index 2, the next one checked, where it
                // was.
                for (int index = storeItems.Count - 1; index >= 0; index--) {
                    object listedItem = storeItems[index];
                    if (listedItem != null && terminalStoreEntryItem.DeclaringType
                            .IsInstanceOfType(listedItem) &&
                        terminalStoreEntryItem.GetValue(listedItem) is Item item && removed.Contains(item))
                        storeItems.RemoveAt(index);
                }
            }

            /// <summary>
            /// Accepts Korean or English sort, filter and preview verbs. The lookahead requires
            /// whitespace or the end of input after the verb, so "sorted" is not matched. Korean
            /// verbs become their English command, and English verbs are returned in the case they
            /// were typed. Leading whitespace is dropped, because only the command and args are
            /// joined. Each TerminalUtilsOptions value is then replaced by its key, but only as a
            /// whole whitespace-separated token. For example, "  필터 V" becomes "filter K" when an
            /// option maps key K to value V.
            /// </summary>
            private static string TranslateTerminalUtilsInput(string input) {
                Match match = Regex.Match(input, "^\\s*(?<verb>정렬|필터|미리보기|sort|filter|preview)(?=\\s|$)(?<args>.*)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (!match.Success) return input;
                string verb = match.Groups["verb"].Value;
                string command = verb == "정렬" ? "sort" : verb == "필터" ? "filter" : verb == "미리보기" ? "preview" : verb;
                string args = match.Groups["args"].Value;
                foreach (var option in TerminalUtilsOptions) {
                    args = Regex.Replace(args, "(?<!\\S)" + Regex.Escape(option.Value) + "(?!\\S)", option.Key);
                }
                return command + args;
            }

            /// <summary>
            /// Turns TerminalUtils node class names into the page names LocalizeTerminalPage
            /// expects. Other names such as "Scan" pass through unchanged.
            /// </summary>
            private static string FormatterPageName(string name) =>
                name == "MoonCatalogue" ? "Moons" : name == "StoreCatalogue" ? "Store" : name;
            /// <summary>
            /// Postfix on GetNodeText, where __0 is the node passed to it. The Moons page first has
            /// its PREVIEW, SORT and FILTER header lines translated, and then every page goes
            /// through LocalizeTerminalPage.
            /// </summary>
            private static void TranslateTerminalUtilsNode(object __instance, TerminalNode __0, ref string __result) {
                if (string.IsNullOrEmpty(__result)) return;
                string screen = FormatterPageName(__instance.GetType().Name);
                if (screen == "Moons") __result = TranslateTerminalUtilsCatalogue(__result);
                __result = LocalizeTerminalPage(__result, __0, screen);
            }
            /// <summary>
            /// Breaks "; FILTER:" onto its own line so each detail is a separate line match. With
            /// (?m), ^ matches at every line start, and leading spaces or tabs are trimmed before
            /// translation. For example, "PREVIEW: X; FILTER: Y" becomes two lines, and each is
            /// passed to TranslateFormatterDetail separately.
            /// </summary>
            private static string TranslateTerminalUtilsCatalogue(string text) {
                text = text.Replace("; FILTER:", "\nFILTER:");
                return Regex.Replace(text, @"(?m)^[ \t]*(?:PREVIEW|SORT|FILTER):[^\r\n]*",
                    match => TranslateFormatterDetail(match.Value.TrimStart()));
            }

            /// <summary>
            /// The fixed English phrases are replaced first, and then the count sentence is
            /// rebuilt. For example, "Found 3 scrap items, worth about $120." becomes "스크랩 3개 발견 (약
            /// $120)."; "item" without an s and a sentence without "about" also match.
            /// </summary>
            private static string TranslateUtilsScan(string text) {
                text = text.Replace("Scanning all scrap:", "전체 스크랩을 스캔합니다.");
                text = text.Replace("Scanning scrap on the moon:", "위성의 스크랩을 스캔합니다.");
                text = text.Replace("Scanning scrap in the ship:", "함선의 스크랩을 스캔합니다.");
                text = text.Replace("SCANNING MOON", "위성 스캔 중");
                text = text.Replace("SCANNING SHIP", "함선 스캔 중");
                return Regex.Replace(text,
                    @"Found (\d+) scrap items?, worth (about )?(\$[\d,.]+)\.",
                    m => "스크랩 " + m.Groups[1].Value + "개 발견 (" +
                         (m.Groups[2].Success ? "약 " : "") + m.Groups[3].Value + ").");
            }

            /// <summary>
            /// Ordinal prefix test on the full type name, so any type in that namespace counts. A
            /// null application is rejected before GetType is called.
            /// </summary>
            private static bool IsLguApplication(object application) =>
                application != null &&
                application.GetType().FullName.StartsWith(
                    "MoreShipUpgrades.UI.Application.", StringComparison.Ordinal);

            /// <summary>
            /// Patches GetApplicationText on each of the four application types. The HashSet stops
            /// a method from being patched twice when two names resolve to the same method, and
            /// methods with open generic parameters are skipped. WrapText is patched only if at
            /// least one application method was, because its prefix acts only inside those renders.
            /// </summary>
            private void PatchLguTerminalLayout(Harmony harmony) {
                Type tools = AccessTools.TypeByName("InteractiveTerminalAPI.Util.Tools");
                MethodInfo wrap = tools == null ? null : AccessTools.Method(tools, "WrapText",
                    new[] {typeof(string), typeof(int), typeof(string), typeof(string), typeof(bool)});
                if (wrap == null) return;
                HashSet<MethodInfo> targets = new HashSet<MethodInfo>();
                foreach (string name in new[] {
                    "UpgradeStoreApplication", "ContractApplication",
                    "ConvertPlayerCreditApplication", "TradePlayerCreditsApplication"}) {
                    Type type = AccessTools.TypeByName("MoreShipUpgrades.UI.Application." + name);
                    MethodInfo text = type == null ? null : AccessTools.Method(type, "GetApplicationText");
                    if (text != null && !text.ContainsGenericParameters && targets.Add(text))
                        harmony.Patch(text,
                            prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(BeginLguTerminalLayout)),
                            postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(FormatLguApplicationText)),
                            finalizer: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(EndLguTerminalLayout)));
                }
                if (targets.Count == 0) return;
                harmony.Patch(wrap, prefix: new HarmonyMethod(
                    typeof(ScrapDisplayPlugin), nameof(WrapLguTerminalText)));
                Logger.LogInfo("LGU terminal layout: proportional-font columns and natural wrapping enabled.");
            }

            /// <summary>
            /// __state records whether this call raised the depth, so EndLguTerminalLayout lowers
            /// it exactly once. Nested LGU renders stack, for example to a depth of 2.
            /// </summary>
            private static void BeginLguTerminalLayout(object __instance, out bool __state) {
                __state = IsLguApplication(__instance);
                if (__state) lguTerminalRenderDepth++;
            }
            /// <summary>
            /// Runs as a finalizer, so it also runs when GetApplicationText throws, which keeps the
            /// counter from staying raised and disabling wrapping for good.
            /// </summary>
            private static void EndLguTerminalLayout(bool __state) {
                if (__state) lguTerminalRenderDepth--;
            }
            /// <summary>
            /// Outside an LGU render it returns true, so the original WrapText runs. Inside one it
            /// skips the original and returns the text unwrapped with a newline guaranteed at the
            /// end: "abc" gives "abc\n", "abc\n" is unchanged, and null gives "\n". Lines are then
            /// broken by the terminal's own wrapping.
            /// </summary>
            private static bool WrapLguTerminalText(string __0, ref string __result) {
                if (lguTerminalRenderDepth == 0) return true;
                string text = __0 ?? "";
                __result = text.EndsWith("\n", StringComparison.Ordinal) ? text : text + "\n";
                return false;
            }
            /// <summary>
            /// Upgrade detail screens get three blank lines at the top, and every other LGU screen
            /// gets two.
            /// </summary>
            private static void FormatLguApplicationText(object __instance, ref string __result) {
                if (IsLguApplication(__instance))
                    __result = FormatLguTerminalText(__result, IsLguUpgradeDetailScreen(__instance) ? 3 : 2);
            }
            /// <summary>
            /// True only for UpgradeStoreApplication when its currentScreen is not the same object
            /// as the page's GetCurrentScreen() result. Any missing field or method, or a null
            /// value, gives false, so that screen gets the two-line top margin.
            /// </summary>
            private static bool IsLguUpgradeDetailScreen(object application) {
                if (application == null ||
                    application.GetType().FullName != "MoreShipUpgrades.UI.Application.UpgradeStoreApplication") return false;
                Type type = application.GetType();
                FieldInfo screenField = AccessTools.Field(type, "currentScreen");
                FieldInfo pageField = AccessTools.Field(type, "currentPage");
                object screen = screenField == null ? null : screenField.GetValue(application);
                object page = pageField == null ? null : pageField.GetValue(application);
                if (screen == null || page == null) return false;
                MethodInfo rootScreen = AccessTools.Method(page.GetType(), "GetCurrentScreen");
                return rootScreen != null && !ReferenceEquals(screen, rootScreen.Invoke(page, null));
            }
            private static string FormatLguTerminalText(string text) =>
                FormatLguTerminalText(text, 2);
            /// <summary>
            /// Strips box-drawing characters (U+2500 to U+257F) and trims each line. Lines that are
            /// empty after LguLayoutTags is removed, or made only of -, +, =, | and spaces, count
            /// as separators. previousBlank starts true, so leading separators add nothing and a
            /// run of them collapses into one blank line. Menu rows are rebuilt with TextMeshPro
            /// &lt;pos&gt; tags at 2%, 56% and 72%, so columns line up in a proportional font. Lone
            /// Confirm or Abort lines become 확인 or 취소. The result is the top margin, then the body
            /// with outer line breaks trimmed, then one newline.
            /// </summary>
            private static string FormatLguTerminalText(string text, int topBlankLines) {
                if (string.IsNullOrEmpty(text)) return text;
                StringBuilder formatted = new StringBuilder();
                bool previousBlank = true;
                text = text.Replace("\r\n", "\n");
                foreach (string rawLine in text.Split('\n')) {
                    string rendered = Regex.Replace(rawLine, "[\\u2500-\\u257F]", "").Trim();
                    string visible = LguLayoutTags.Replace(rendered, "").Trim();
                    if (visible.Length == 0 || Regex.IsMatch(visible, "^[-+=| ]+$")) {
                        if (!previousBlank) formatted.AppendLine();
                        previousBlank = true;
                        continue;
                    }
                    Match columns = LguMenuColumns.Match(rendered);
                    if (columns.Success) {
                        // The discount label in the price column is rewritten to "(-N%)" using
                        // LguDiscountLabel's percent group.
                        formatted.Append("<pos=2%>").Append(columns.Groups["name"].Value)
                            .Append("<pos=56%>").Append(columns.Groups["levels"].Value)
                            .Append("<pos=72%>")
                            .Append(LguDiscountLabel.Replace(
                                columns.Groups["price"].Value, "(-${percent}%)"))
                            .AppendLine();
                    }
                    else {
                        // Only a line that is just Confirm or Abort, optionally after ">", is
                        // changed, so these words inside longer text stay in English.
                        if (Regex.IsMatch(visible, "^(?:>\\s*)?(?:Confirm|Abort)$", RegexOptions.IgnoreCase)) {
                            rendered = Regex.Replace(rendered, @"\b(?:Confirm|Abort)\b",
                                match => string.Equals(match.Value, "Confirm", StringComparison.OrdinalIgnoreCase) ? "확인" : "취소",
                                RegexOptions.IgnoreCase);
                        }
                        formatted.AppendLine(rendered);
                    }
                    previousBlank = false;
                }
                return new string('\n', topBlankLines) + formatted.ToString().Trim('\r', '\n') + "\n";
            }
            /// <summary>
            /// The input is trimmed and Unicode-normalized to Form C, so decomposed Hangul jamo
            /// still match the composed aliases. Only a field that is exactly one alias becomes
            /// "lgu". Any other input is returned as it was, untrimmed.
            /// </summary>
            private static string NormalizeLguTerminalCommand(string input) {
                if (string.IsNullOrEmpty(input)) return input;
                switch (input.Trim().Normalize()) {
                    case "업그레이드": case "업그": case "업글":
                        return "lgu";
                    default: return input;
                }
            }
            /// <summary>
            /// Keeps the captured indent and replaces the rest of each LguHelpHeading match with
            /// the Korean heading.
            /// </summary>
            private static string TranslateLguHelpHeading(string text) {
                return string.IsNullOrEmpty(text) ? text :
                    LguHelpHeading.Replace(text, match => match.Groups["indent"].Value + ">업그레이드 [LGU]");
            }
            /// <summary>
            /// Adds the alias prefix to both Terminal.OnSubmit and ParsePlayerSentence. Priority
            /// 800 is above Harmony's default of 400, so it runs before default-priority prefixes
            /// from other mods. A second call finds "lgu" already there and changes nothing.
            /// </summary>
            private void PatchLguTerminalCommands(Harmony harmony) {
                if (AccessTools.TypeByName("MoreShipUpgrades.UI.Application.UpgradeStoreApplication") == null) return;
                foreach (string fullParse in new[] {"OnSubmit", "ParsePlayerSentence"})
                    harmony.Patch(AccessTools.Method(typeof(Terminal), fullParse),
                        prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin),
                            nameof(NormalizeSubmittedLguInput)) { priority = 800 });
                Type help = AccessTools.TypeByName("MoreShipUpgrades.UI.TerminalNodes.HelpTerminalNode");
                MethodInfo setup = help == null ? null : AccessTools.Method(help, "SetupLGUHelpCommand");
                if (setup != null) harmony.Patch(setup, postfix:
                    new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateLguHelpRegistration)));
                Logger.LogInfo("LGU terminal commands: submitted input aliases enabled; help heading localized.");
            }
            private static void NormalizeSubmittedLguInput(Terminal __instance) {
                // Compare only Terminal's newly submitted field, so wrapped history cannot
                // rewrite an identical earlier 업그/업글/업그레이드.
                if (__instance == null || !__instance.terminalInUse || __instance.screenText == null ||
                    (__instance.currentNode != null && __instance.currentNode.acceptAnything)) return;
                string screen = __instance.screenText.text ?? "";
                // textAdded is the length of the typed field at the end of screenText. The range
                // check keeps Substring within the string.
                int added = __instance.textAdded;
                if (added <= 0 || added > screen.Length) return;
                int submittedStart = screen.Length - added;
                string submitted = screen.Substring(submittedStart);
                string normalizedField = NormalizeLguTerminalCommand(submitted);
                // An unchanged field means no alias matched, so the screen text, caret and
                // textAdded are left alone.
                if (normalizedField == submitted) return;
                string normalized = screen.Substring(0, submittedStart) + normalizedField;
                // textAdded and stringPosition are updated to match the new length, so later
                // parsing reads exactly "lgu" and the caret sits at the end. For example, a field
                // "업글" with textAdded 2 becomes "lgu" with textAdded 3.
                __instance.screenText.SetTextWithoutNotify(normalized);
                __instance.textAdded = normalizedField.Length;
                __instance.screenText.stringPosition = normalized.Length;
                if (!ReferenceEquals(instance, null))
                    instance.Logger.LogInfo("LGU terminal alias submitted: " + submitted.Trim() + " -> " + normalizedField);
            }
            /// <summary>
            /// Postfix on SetupLGUHelpCommand that rewrites the heading in the node passed as its
            /// first argument.
            /// </summary>
            private static void TranslateLguHelpRegistration(TerminalNode __0) {
                if (__0 != null) __0.displayText = TranslateLguHelpHeading(__0.displayText);
            }

            /// <summary>
            /// The prefix rewrites the item's toolTips array before the game uses it. The postfix,
            /// at priority 0 so it runs after other postfixes, rewrites the HUD control-tip lines
            /// themselves.
            /// </summary>
            private void PatchLethalSnapControls(Harmony harmony) {
                if (AccessTools.TypeByName("LethalSnapProject.Behaviour.PolaroidItem") == null) return;
                harmony.Patch(AccessTools.Method(typeof(GrabbableObject), "SetControlTipsForItem"),
                    prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateSnapItemTooltips)),
                    postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(TranslateSnapControlLines))
                        { priority = 0 });
                Logger.LogInfo("Lethal Snap controls: camera and printed picture tooltips localized.");
            }
            /// <summary>
            /// Walks up the base types, so subclasses of the polaroid or picture item also count.
            /// </summary>
            private static bool IsLethalSnapControlItem(GrabbableObject item) {
                if (item == null) return false;
                for (Type type = item.GetType(); type != null; type = type.BaseType)
                    if (type.FullName == "LethalSnapProject.Behaviour.PolaroidItem" ||
                        type.FullName == "LethalSnapProject.Behaviour.PictureItem") return true;
                return false;
            }
            /// <summary>
            /// Only the text before the first colon is looked up, after trimming. The colon and
            /// everything after it are kept. For example, "X : [Y]" with X mapped to L gives "L:
            /// [Y]". Text with no colon or no matching key is returned unchanged.
            /// </summary>
            private static string TranslateSnapControlText(string text) {
                if (string.IsNullOrEmpty(text)) return text;
                int split = text.IndexOf(':');
                if (split < 0 || !LethalSnapControlText.TryGetValue(text.Substring(0, split).Trim(), out string label))
                    return text;
                return label + text.Substring(split);
            }
            /// <summary>
            /// Writes the translated tips back into the itemProperties array itself, so every user
            /// of that array sees the change.
            /// </summary>
            private static void TranslateSnapItemTooltips(GrabbableObject __instance) {
                if (!IsLethalSnapControlItem(__instance) || __instance.itemProperties == null ||
                    __instance.itemProperties.toolTips == null) return;
                var tips = __instance.itemProperties.toolTips;
                for (int index = 0; index < tips.Length; index++) tips[index] = TranslateSnapControlText(tips[index]);
            }
            private static void TranslateSnapControlLines(GrabbableObject __instance) {
                if (!IsLethalSnapControlItem(__instance)) return;
                HUDManager hud = HUDManager.Instance;
                if (hud == null || hud.controlTipLines == null) return;
                foreach (TextMeshProUGUI line in hud.controlTipLines)
                    if (line != null) line.text = TranslateSnapControlText(line.text);
            }
            /// <summary>
            /// Installs the tip transpiler on the Net type's DisplayTipClientRpc and caches the UI
            /// type's letter and panelText fields for the callbacks. The Start postfix that fits
            /// the key letter needs only Start to be found. Panel text is handled only when
            /// panelText exists: it gets a refresh after Start, and the panel-text transpiler goes
            /// on private methods named with the "&lt;Start&gt;b__" prefix that take two
            /// FixedString4096Bytes parameters.
            /// </summary>
            private void PatchBrutalHudTypography(Harmony harmony) {
                PatchModHudMethods(harmony, "BrutalTipTranspiler", "BrutalCompanyMinus.Net",
                    new[] {"DisplayTipClientRpc"});
                Type ui = AccessTools.TypeByName("BrutalCompanyMinus.UI");
                MethodInfo start = ui == null ? null : AccessTools.Method(ui, "Start");
                brutalHudKeyLetter = ui == null ? null : AccessTools.Field(ui, "letter");
                brutalHudPanelText = ui == null ? null : AccessTools.Field(ui, "panelText");
                if (start == null) return;
                harmony.Patch(start, postfix:
                    new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(FitBrutalHudKeyLetter)));
                if (brutalHudPanelText != null) {
                    harmony.Patch(start, postfix:
                        new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(RefreshBrutalPanelText)));
                    foreach (MethodInfo candidate in ui.GetMethods(BindingFlags.Instance |
                            BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        ParameterInfo[] parameters = candidate.GetParameters();
                        if (candidate.Name.StartsWith("<Start>b__", StringComparison.Ordinal) &&
                            parameters.Length == 2 &&
                            parameters[0].ParameterType.FullName == "Unity.Collections.FixedString4096Bytes" &&
                            parameters[1].ParameterType == parameters[0].ParameterType)
                            Patch(harmony, candidate, "BrutalPanelTextTranspiler");
                    }
                }
                Logger.LogInfo("Brutal HUD typography: key indicator fitting installed.");
            }
            /// <summary>
            /// Translates only this exact title and body pair, and every other tip is passed to
            /// HUDManager.DisplayTip unchanged with the same flags and save key.
            /// </summary>
            private static void WriteBrutalTip(HUDManager hud, string title, string body,
                                               bool warning, bool useSave, string saveKey) {
                if (title == "BOMBARDMENT IN 15 SECONDS" && body == "TAKE COVER!!!") {
                    title = "15초 후 포격";
                    body = "엄폐하세요!!!";
                }
                hud.DisplayTip(title, body, warning, useSave, saveKey);
            }
            /// <summary>
            /// Replaces black color tags (#000000, with or without an ff alpha) with #FFB8B8.
            /// "Easy" wrapped directly in a color tag becomes 쉬움, and $1 and $2 keep the
            /// surrounding tags.
            /// </summary>
            private static string ReadableBrutalPanelText(string text) {
                if (string.IsNullOrEmpty(text)) return text;
                text = Regex.Replace(text, @"<color=#000000(?:ff)?>", "<color=#FFB8B8>", RegexOptions.IgnoreCase);
                return Regex.Replace(text, "(<color=#[0-9A-F]{6,8}>)Easy(</color>)", "$1쉬움$2",
                    RegexOptions.IgnoreCase);
            }
            /// <summary>
            /// Assigns only when the rewrite changed something, so an unchanged panel is not
            /// written back to TextMeshPro.
            /// </summary>
            private static void RefreshBrutalPanelText(object __instance) {
                TMP_Text panel = brutalHudPanelText.GetValue(__instance) as TMP_Text;
                if (panel != null) {
                    string readable = ReadableBrutalPanelText(panel.text);
                    if (readable != panel.text) panel.text = readable;
                }
            }
            /// <summary>
            /// Applies the same color and Easy rewrite to incoming text before it is set on the
            /// panel.
            /// </summary>
            private static void WriteBrutalPanelText(TMP_Text panel, string text) {
                panel.text = ReadableBrutalPanelText(text);
            }
        }
    }

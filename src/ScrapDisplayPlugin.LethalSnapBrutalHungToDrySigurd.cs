/*
 * Translates English text that other add-ons put on screen into Korean and adjusts some of their
 * HUD layout, all through Harmony patches installed by the Patch* methods. The add-ons' types,
 * methods and fields are looked up by name and kept in static fields. When a target is absent, the
 * patch step for it returns early, and its own part is simply not installed. The translate helpers
 * return the input unchanged, or null for scan nodes, when they have no match, so callers can keep
 * the original text. The terminal log list is rebuilt by collecting rows per rendered line and
 * then writing sorted titles back into the same line slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using BepInEx;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Walks the type and every base type, so subclasses of the two named item types also
        /// match; a null item never matches.
        /// </summary>
        private static bool IsLethalSnapControlItem(GrabbableObject item)
        {
            if (item == null) return false;
            for (Type type = item.GetType(); type != null; type = type.BaseType)
                if (type.FullName == "LethalSnapProject.Behaviour.PolaroidItem" ||
                    type.FullName == "LethalSnapProject.Behaviour.PictureItem") return true;
            return false;
        }

        /// <summary>
        /// Only the text before the first colon is used as the key, trimmed, and the colon and
        /// everything after it are kept. For "Zoom : [Q]" the key is "Zoom" and the result is the
        /// mapped text followed by ": [Q]". Text with no colon or no mapped key comes back
        /// unchanged.
        /// </summary>
        private static string TranslateSnapControlText(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            int separator = text.IndexOf(':');
            if (separator < 0) return text;
            string replacement;
            return LethalSnapControlText.TryGetValue(text.Substring(0, separator).Trim(), out replacement)
                ? replacement + text.Substring(separator) : text;
        }

        private static void TranslateSnapItemTooltips(GrabbableObject __instance)
        {
            if (!IsLethalSnapControlItem(__instance) || __instance.itemProperties == null || __instance.itemProperties.toolTips == null)
                return;
            // The array is rewritten in place, so every holder of this array reference sees the
            // translated tips.
            string[] tips = __instance.itemProperties.toolTips;
            for (int tip = 0; tip < tips.Length; tip++)
                tips[tip] = TranslateSnapControlText(tips[tip]);
        }

        private static void TranslateSnapControlLines(GrabbableObject __instance)
        {
            // Rewrites the HUD lines currently shown, unlike TranslateSnapItemTooltips, which
            // changes the item's tooltip array; null lines are skipped.
            if (!IsLethalSnapControlItem(__instance)) return;
            HUDManager hud = HUDManager.Instance;
            if (hud == null || hud.controlTipLines == null) return;
            foreach (TextMeshProUGUI line in hud.controlTipLines)
                if (line != null) line.text = TranslateSnapControlText(line.text);
        }

        /// <summary>
        /// The tip transpiler is installed first and does not depend on the UI type. The key-letter
        /// postfix needs the UI type's Start method, and the panel patches also need its panelText
        /// field.
        /// </summary>
        private void PatchBrutalHudTypography(Harmony harmony)
        {
            PatchModHudMethods(harmony, "BrutalTipTranspiler", "BrutalCompanyMinus.Net", new[] { "DisplayTipClientRpc" });
            Type ui = AccessTools.TypeByName("BrutalCompanyMinus.UI");
            MethodInfo start = ui == null ? null : AccessTools.Method(ui, "Start");
            // Kept in static fields because the static postfixes read the patched instance's
            // fields through them.
            brutalHudKeyLetter = ui == null ? null : AccessTools.Field(ui, "letter");
            brutalHudPanelText = ui == null ? null : AccessTools.Field(ui, "panelText");
            if (start == null) return;

            harmony.Patch(start, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), "FitBrutalHudKeyLetter"));
            if (brutalHudPanelText != null)
            {
                harmony.Patch(start, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), "RefreshBrutalPanelText"));
                // Only declared non-public instance methods whose names start with "<Start>b__"
                // and that take exactly two FixedString4096Bytes parameters get the panel-text
                // transpiler.
                foreach (MethodInfo panelRefresh in ui.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] parameters = panelRefresh.GetParameters();
                    if (!panelRefresh.Name.StartsWith("<Start>b__", StringComparison.Ordinal) || parameters.Length != 2 ||
                        parameters[0].ParameterType.FullName != "Unity.Collections.FixedString4096Bytes" ||
                        parameters[1].ParameterType != parameters[0].ParameterType) continue;
                    Patch(harmony, panelRefresh, "BrutalPanelTextTranspiler");
                }
            }
            Logger.LogInfo("Brutal HUD typography: key indicator fitting installed.");
        }

        private static void WriteBrutalTip(HUDManager hud, string title, string body, bool warning, bool useSave, string saveKey)
        {
            // Only this exact title and body pair is replaced; both strings must match, and any
            // other tip is shown in English as given.
            if (title == "BOMBARDMENT IN 15 SECONDS" && body == "TAKE COVER!!!")
            {
                title = "15초 후 포격";
                body = "엄폐하세요!!!";
            }
            hud.DisplayTip(title, body, warning, useSave, saveKey);
        }

        private static string ReadableBrutalPanelText(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Black color tags, with or without an ff alpha suffix, become #FFB8B8. Then the word
            // Easy wrapped directly in a six- to eight-digit color tag is replaced, with the tags
            // kept through $1 and $2.
            text = Regex.Replace(text, "<color=#000000(?:ff)?>", "<color=#FFB8B8>", RegexOptions.IgnoreCase);
            return Regex.Replace(text, @"(<color=#[0-9A-F]{6,8}>)Easy(</color>)", "$1쉬움$2", RegexOptions.IgnoreCase);
        }

        private static void RefreshBrutalPanelText(object __instance)
        {
            // Runs as a Start postfix; the panel text is reassigned only when the rewrite actually
            // changed something.
            TMP_Text panel = brutalHudPanelText.GetValue(__instance) as TMP_Text;
            if (panel != null)
            {
                string readable = ReadableBrutalPanelText(panel.text);
                if (readable != panel.text) panel.text = readable;
            }
        }

        private static void WriteBrutalPanelText(TMP_Text panel, string text)
        {
            // Same rewrite as RefreshBrutalPanelText, but it always assigns, even when the text is
            // unchanged.
            panel.text = ReadableBrutalPanelText(text);
        }

        private static void FitBrutalHudKeyLetter(object __instance)
        {
            TextMeshProUGUI letter = brutalHudKeyLetter == null ? null : brutalHudKeyLetter.GetValue(__instance) as TextMeshProUGUI;
            if (letter == null) return;

            // The anchors stretch the letter over its whole parent, inset by 2 units on every
            // side, so its rect size follows the box it sits in.
            RectTransform rect = letter.rectTransform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.offsetMin = new Vector2(2f, 2f);
            rect.offsetMax = new Vector2(-2f, -2f);

            float width = rect.rect.width, height = rect.rect.height;
            // The starting size is 80% of the shorter side, capped at 32 and floored at 12. A 40
            // by 30 rect gives 24, a 50 by 50 rect gives 32, and a 10 by 10 rect gives 8, raised
            // to 12. A zero or negative size falls back to 32.
            float authoredFontSize = width > 0f && height > 0f ? Mathf.Min(32f, Mathf.Min(width, height) * 0.8f) : 32f;
            authoredFontSize = Mathf.Max(12f, authoredFontSize);
            letter.margin = Vector4.zero;
            letter.enableWordWrapping = false;
            // Auto sizing may shrink the text down to 8 when it does not fit, and with wrapping
            // off a multi-character key stays on one line.
            letter.enableAutoSizing = true;
            letter.fontSizeMin = 8f;
            letter.fontSizeMax = authoredFontSize;
            letter.fontSize = authoredFontSize;
            letter.alignment = TextAlignmentOptions.Center;
            letter.overflowMode = TextOverflowModes.Overflow;
            letter.SetAllDirty();
            // ReferenceEquals bypasses Unity's overloaded null check, so this only tests whether
            // the static instance field was ever assigned.
            if (!ReferenceEquals(instance, null)) instance.Logger.LogInfo(
                "Brutal HUD typography: fitted key indicator '" + letter.text + "'.");
        }

        private void PatchShipInteractionUi(Harmony harmony)
        {
            // Either type is null when its add-on is not loaded, and the cursor and scan-node
            // translators then skip the matching branch.
            shipMedStationType = AccessTools.TypeByName("GeneralImprovements.Items.MedStationItem");
            shipWindowShutterType = AccessTools.TypeByName("ShipWindows.ShutterSwitch.ShutterSwitchBehavior");

            foreach (string name in new[] { "Start", "SetScreenDisplay" })
            {
                // The same postfix runs after both door methods, so the display is translated at
                // start and again each time the screen text is set.
                MethodInfo door = AccessTools.Method(typeof(HangarShipDoor), name);
                if (door != null) harmony.Patch(door, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), "TranslateDoorHydraulics"));
            }
        }

        /// <summary>
        /// Harmony fills the triple-underscore parameter from the door's hydraulicsDisplay field;
        /// inactive children are included, so hidden labels are translated too.
        /// </summary>
        private static void TranslateDoorHydraulics(GameObject ___hydraulicsDisplay)
        {
            if (___hydraulicsDisplay == null) return;
            foreach (TMP_Text label in ___hydraulicsDisplay.GetComponentsInChildren<TMP_Text>(true))
            {
                string translated = TranslateVanillaGameplayText(label.text);
                // Only labels whose text actually changed are rewritten, using the font from
                // GetWesleyHudFont.
                if (translated != label.text) SetWesleySceneText(label, translated, GetWesleyHudFont());
            }
        }

        private static string TranslateShipInteractionCursor(InteractTrigger trigger, string text)
        {
            if (trigger == null || string.IsNullOrEmpty(text)) return text;
            // The Contains checks run before the parent lookup, so prompts without these words
            // never search the hierarchy.
            if (shipMedStationType != null && (text.Contains("Health Full") || text.Contains("Heal")))
            {
                // The lookarounds reject letters on either side, so "Heal" inside "Healing" or
                // "Health" is left alone; "Heal : [E]" becomes "체력 회복 : [E]".
                if (trigger.GetComponentInParent(shipMedStationType) != null)
                    return Regex.Replace(text, @"(?<![A-Za-z])(?:Health Full|Heal)(?![A-Za-z])",
                        match => match.Value == "Health Full" ? "체력 가득 참" : "체력 회복");
            }
            // The shutter text is replaced only on triggers under the shutter switch, so the same
            // words elsewhere stay in English.
            if (shipWindowShutterType != null && text.Contains("Toggle shutter") &&
                trigger.GetComponentInParent(shipWindowShutterType) != null)
                return text.Replace("Toggle shutter", "셔터 열기/닫기");
            return text;
        }

        private static string TranslateShipScanNode(ScanNodeProperties node, bool header)
        {
            // Null means no translation, and the caller keeps the node's own text; header selects
            // headerText, otherwise subText.
            if (node == null) return null;
            string text = header ? node.headerText : node.subText;
            // Each string must equal the English text exactly and sit under the matching
            // component.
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
            // Every listed method gets the same literal transpiler, which rewrites string literals
            // through the shared HungToDryHudTranslations.Scope.
            PatchModHudMethods(harmony, "HungToDryHudLiteralTranspiler", "SpiderCocoon.Cocoon", new[] { "UpdateRescue", "TimeSuffix" });
            PatchModHudMethods(harmony, "HungToDryHudLiteralTranspiler", "SpiderCocoon.CocoonRunner", new[] { "OnGUI" });
            PatchModHudMethods(harmony, "HungToDryHudLiteralTranspiler", "SpiderCocoon.AbandonedCocoons", new[] { "Tick" });
            PatchModHudMethods(harmony, "HungToDryHudLiteralTranspiler", "SpiderCocoon.ConfigSync", new[] { "Apply" });
            PatchModHudMethods(harmony, "HungToDryHudLiteralTranspiler", "SpiderCocoon.SpiderPet", new[] { "LocalTick", "Label", "Rename", "Tick", "Died" });
            PatchModHudMethods(harmony, "HungToDryHudLiteralTranspiler", "SpiderCocoon.Stowaway", new[] { "ScanText", "PetBy" });
            PatchModHudMethods(harmony, "HungToDryHudLiteralTranspiler", "SpiderCocoon.SpiderFavourite", new[] { "Petted" });
            Type versionSyncType = AccessTools.TypeByName("SpiderCocoon.VersionCheck");
            MethodInfo versionTip = versionSyncType == null ? null : AccessTools.Method(versionSyncType, "Tip");
            // A prefix, so the message argument is rewritten before the original method uses it.
            if (versionTip != null)
                harmony.Patch(versionTip, prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin), "TranslateHungToDryVersionTip"));
        }

        private static IEnumerable<CodeInstruction> HungToDryHudLiteralTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            return TranslateScopedHudLiterals(instructions, HungToDryHudTranslations.Scope);
        }

        private static void TranslateHungToDryVersionTip(ref string __0)
        {
            // __0 binds the first argument by position, whatever that parameter is named.
            __0 = TranslateHungToDryVersionText(__0);
        }

        private static string TranslateHungToDryVersionText(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Version captures must start with a digit and may contain letters, dots, plus,
            // underscore and dash. \A and \z require the whole message to match, so any extra text
            // leaves it in English. Three forms are tried in order: host mismatch, named player
            // mismatch, and a player on a version older than 1.12.0.
            Match match = Regex.Match(text,
                @"\AThe host has Hung to Dry (?<theirs>[0-9][0-9A-Za-z.+_-]*) and you have (?<mine>[0-9][0-9A-Za-z.+_-]*)\. Everyone in the lobby needs the same version\.\z",
                RegexOptions.CultureInvariant);
            if (match.Success)
                return "호스트의 Hung to Dry는 " + match.Groups["theirs"].Value + ", 내 버전은 " + match.Groups["mine"].Value +
                    "입니다. 로비의 모든 플레이어가 같은 버전을 사용해야 합니다.";

            // [\s\S]+ lets the player name contain any character, including spaces and line
            // breaks; it is copied into the output unchanged.
            match = Regex.Match(text,
                @"\A(?<who>[\s\S]+) has Hung to Dry (?<theirs>[0-9][0-9A-Za-z.+_-]*), you have (?<mine>[0-9][0-9A-Za-z.+_-]*)\. Everyone in the lobby needs the same version\.\z",
                RegexOptions.CultureInvariant);
            if (match.Success)
                return match.Groups["who"].Value + " 님의 Hung to Dry는 " + match.Groups["theirs"].Value + ", 내 버전은 " + match.Groups["mine"].Value +
                    "입니다. 로비의 모든 플레이어가 같은 버전을 사용해야 합니다.";

            match = Regex.Match(text,
                @"\A(?<who>[\s\S]+) has an older Hung to Dry \(before 1\.12\.0\)\. Everyone in the lobby needs the same version\.\z",
                RegexOptions.CultureInvariant);
            // Text that matches none of the three forms is returned unchanged.
            if (!match.Success) return text;
            return match.Groups["who"].Value + " 님이 구형 Hung to Dry(1.12.0 이전)를 사용하고 있습니다. 로비의 모든 플레이어가 같은 버전을 사용해야 합니다.";
        }

        private static string TranslateHungToDryScanNode(ScanNodeProperties node, bool header)
        {
            // The header must read "Cocoon" for both header and subtext requests.
            if (node == null || node.headerText != "Cocoon") return null;
            // Walks from the node through every parent, stopping at the first transform named
            // HungToDry.AbandonedCocoon; nodes outside such a hierarchy return null.
            for (Transform current = node.transform; current != null; current = current.parent)
            {
                if (current.name != "HungToDry.AbandonedCocoon") continue;
                if (header) return "고치";
                string text = node.subText;
                string translation = HungToDryHudTranslations.Scope.Translate(text);
                // Null signals that the subtext had no translation, so the caller keeps the
                // original.
                return translation == text ? null : translation;
            }
            return null;
        }

        private void PatchSigurdList(Harmony harmony)
        {
            // Runs last, and after the named add-on's patches, so sorting sees the page as that
            // add-on left it.
            var terminal = new HarmonyMethod(typeof(ScrapDisplayPlugin), "SortSigurdPage");
            terminal.priority = Priority.Last;
            terminal.after = new[] { "Yorimor.CustomStoryLogs" };
            // TextPostProcess is looked up with explicit parameter types, which selects the
            // (string, TerminalNode) overload.
            harmony.Patch(AccessTools.Method(typeof(Terminal), "TextPostProcess", new[] { typeof(string), typeof(TerminalNode) }), postfix: terminal);
            Type custom = AccessTools.TypeByName("CustomStoryLogs.CustomStoryLogs"), data = AccessTools.TypeByName("CustomStoryLogs.CustomLogData");
            if (custom == null || data == null) return;
            sigurdUnlockedCustom = AccessTools.Method(custom, "GetUnlockedList", Type.EmptyTypes);
            sigurdCustomRegistry = AccessTools.Field(custom, "RegisteredLogs");
            sigurdCustomTitle = AccessTools.Field(data, "LogName");
            sigurdCustomHidden = AccessTools.Field(data, "Hidden");
            MethodInfo customReceive = AccessTools.Method(custom, "ReceiveUnlockMsgFromServer", new[] { typeof(int) });
            // New-log tracking is installed only when every reflected member was found. The sort
            // postfix above is installed regardless and skips the custom part while these fields
            // are null.
            if (sigurdUnlockedCustom == null || sigurdCustomRegistry == null || sigurdCustomTitle == null || sigurdCustomHidden == null || customReceive == null) return;
            harmony.Patch(customReceive, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), "MarkCustomSigurdLogNew"));

            // Installed under the same condition, since it only clears ids that
            // MarkCustomSigurdLogNew adds.
            harmony.Patch(AccessTools.Method(typeof(Terminal), "LoadNewNode", new[] { typeof(TerminalNode) }), postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin), "MarkCustomSigurdLogRead"));
        }

        private static void MarkCustomSigurdLogNew(int __0)
        {
            StartOfRound round = StartOfRound.Instance;
            // Ids are stored per StartOfRound instance, so a new instance starts with no new
            // custom logs; repeated ids collapse in the HashSet.
            if (round != null) NewCustomSigurdLogs.GetOrCreateValue(round).Add(__0);
        }

        private static void MarkCustomSigurdLogRead(Terminal __instance, TerminalNode __0)
        {
            StartOfRound round = StartOfRound.Instance; HashSet<int> newIds;
            // Clears the id only when the terminal actually switched to the loaded node and a set
            // exists for this round; the node's storyLogFileID is used as the custom log id.
            if (round != null && __0 != null && __instance.currentNode == __0 && NewCustomSigurdLogs.TryGetValue(round, out newIds))
                newIds.Remove(__0.storyLogFileID);
        }

        private static void AddSigurdRow(Dictionary<string, Queue<SigurdRow>> rows, string renderedName, string title, bool isNew, bool isCustom)
        {
            // Blank names or titles are dropped, and both are trimmed so they match trimmed page
            // lines.
            if (string.IsNullOrWhiteSpace(renderedName) || string.IsNullOrWhiteSpace(title)) return;
            Queue<SigurdRow> queue;
            // A queue per rendered name handles repeated lines: each page line with that text
            // takes the next row, in insertion order.
            if (!rows.TryGetValue(renderedName.Trim(), out queue)) rows.Add(renderedName.Trim(), queue = new Queue<SigurdRow>());
            queue.Enqueue(new SigurdRow(title.Trim(), isNew, isCustom));
        }

        private static void SortSigurdPage(Terminal __instance, TerminalNode __1, ref string __result)
        {
            // Only log hub pages are sorted; other pages and empty results pass through.
            if (__1 == null || !__1.name.Contains("LogsHub") || string.IsNullOrEmpty(__result)) return;
            var rows = new Dictionary<string, Queue<SigurdRow>>(StringComparer.Ordinal);
            foreach (int id in __instance.unlockedStoryLogs)
            {
                // Ids outside logEntryFiles, or pointing at a null entry, are skipped.
                if (id < 0 || id >= __instance.logEntryFiles.Count || __instance.logEntryFiles[id] == null) continue;
                string source = __instance.logEntryFiles[id].creatureName; bool isNew = __instance.newlyUnlockedStoryLogs.Contains(id);
                // The key is the exact line the page shows, with " (NEW)" for newly unlocked logs;
                // the title written back is the localized creature name.
                AddSigurdRow(rows, source + (isNew ? " (NEW)" : ""), LocalizeTerminalPageCore(source, __1, null), isNew, false);
            }

            if (sigurdUnlockedCustom != null && sigurdCustomRegistry != null && sigurdCustomTitle != null && sigurdCustomHidden != null &&
                sigurdUnlockedCustom.Invoke(null, null) is IEnumerable<int> customUnlocked)
            {
                IDictionary customRegistry = sigurdCustomRegistry.GetValue(null) as IDictionary;
                HashSet<int> newCustomIds = null;
                // If no set exists for this round, newCustomIds stays null and no custom log is
                // marked new.
                if (StartOfRound.Instance != null) NewCustomSigurdLogs.TryGetValue(StartOfRound.Instance, out newCustomIds);
                var seenCustom = new HashSet<string>(StringComparer.Ordinal);
                if (customRegistry != null)
                    foreach (int id in customUnlocked)
                    {
                        object entry = customRegistry[id];
                        if (entry is null) continue;
                        string title = sigurdCustomTitle.GetValue(entry) as string;
                        // The first unlocked entry with a given title wins; later duplicates and
                        // hidden entries are skipped. The translated title serves as both the key
                        // and the written title.
                        if (string.IsNullOrWhiteSpace(title) || !seenCustom.Add(title) || (bool)sigurdCustomHidden.GetValue(entry)) continue;
                        string visibleTitle = TranslateWesleyStoryLogTitle(title);
                        AddSigurdRow(rows, visibleTitle, visibleTitle, newCustomIds != null && newCustomIds.Contains(id), true);
                    }
            }
            __result = FormatSigurdRows(__result, rows);
        }

        private static string FormatSigurdRows(string page, Dictionary<string, Queue<SigurdRow>> rows)
        {
            // Lines are matched after trimming, so indentation and a trailing \r do not stop a
            // match; each matched line consumes one row from its queue.
            string[] lines = page.Split('\n');
            var core = new List<KeyValuePair<int, SigurdRow>>(); var custom = new List<KeyValuePair<int, SigurdRow>>();
            for (int i = 0; i < lines.Length; i++)
            {
                Queue<SigurdRow> queue;
                if (!rows.TryGetValue(lines[i].Trim(), out queue) || queue.Count == 0) continue;
                // Core and custom rows are gathered separately, each entry pairing the line index
                // with its row, in page order.
                SigurdRow row = queue.Dequeue(); (row.IsCustom ? custom : core).Add(new KeyValuePair<int, SigurdRow>(i, row));
            }
            // A page with no recognised lines is returned as the same string.
            if (core.Count == 0 && custom.Count == 0) return page;
            // Each group is sorted only within its own line slots, so core logs never move into
            // custom positions or back.
            WriteSortedSigurdGroup(lines, core); WriteSortedSigurdGroup(lines, custom);
            return string.Join("\n", lines);
        }

        private static void WriteSortedSigurdGroup(string[] lines, List<KeyValuePair<int, SigurdRow>> group)
        {
            var ordered = new List<KeyValuePair<int, SigurdRow>>(group);
            ordered.Sort((left, right) => {
                // Case-insensitive compare through SigurdOrder; equal titles keep their page order
                // by line index.
                int primary = SigurdOrder.Compare(left.Value.Title, right.Value.Title, CompareOptions.IgnoreCase);
                return primary == 0 ? left.Key.CompareTo(right.Key) : primary;
            });
            for (int i = 0; i < group.Count; i++)
            {
                KeyValuePair<int, SigurdRow> store = group[i], sorted = ordered[i];
                SigurdRow row = sorted.Value;
                // TrimStart with an empty array trims whitespace, so indent is the line's leading
                // whitespace, which is kept.
                string line = lines[store.Key], indent = line.Substring(0, line.Length - line.TrimStart(new char[0]).Length);
                // The new label follows the title, and a trailing \r is restored because
                // Split('\n') leaves it on the line.
                lines[store.Key] = indent + row.Title + (row.IsNew ? SigurdNewLabel : "") + (line.EndsWith("\r", StringComparison.Ordinal) ? "\r" : "");
            }
        }
    }
}

/*
 * Translates on-screen text from other mods through one recursive translator.
 * TranslateBaconRpgText checks exact labels, then a bounded cache, then regex templates
 * (BuildBaconRpgTemplates makes these from a label table such as ReadBaconRpgLabels returns). It
 * then splits the string by surrounding whitespace, lines, wrapping markup, middle dots and rich
 * text tags, and translates each piece. PatchBaconRpg scans the BaconRPG assembly and transpiles
 * every method whose body calls a TMP text write or DisplayTip; the Write methods translate the
 * text and then perform that same write. The other Patch methods attach transpilers, prefixes and
 * postfixes to named methods of other mods, found by type name, so a mod that is not loaded is
 * skipped. AfterUsualScrapRevive runs after a revive, removes the revived player's spectator box
 * and closes the gap it leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Harmony passes in the player that the paired prefix stored in __state, so a null here
        /// means the prefix recorded nobody and there is nothing to undo.
        /// </summary>
        private static void AfterUsualScrapRevive(PlayerControllerB __state)
        {
            if (__state == null)
            {
                return;
            }

            defibrillatorLog.LogInfo("[UsualScrap Defib] revive result dead=" + __state.isPlayerDead + ", controlled=" + __state.isPlayerControlled);
            // The box is only removed when the revive actually worked, meaning the player is alive
            // and controlled again; a failed revive leaves the spectator list as it was.
            if (__state.isPlayerDead || !__state.isPlayerControlled)
            {
                return;
            }

            var hud = HUDManager.Instance;
            // The three reflected HUDManager members are read and written by name, so if any of
            // them was not resolved the method gives up rather than adjusting only part of the
            // layout.
            if (hud == null || defibrillatorSpectateBoxes == null || defibrillatorSpectateOffset == null || defibrillatorSpectateCount == null)
            {
                return;
            }

            var boxes = defibrillatorSpectateBoxes.GetValue(hud) as Dictionary<Animator, PlayerControllerB>;
            if (boxes == null)
            {
                return;
            }

            Animator removedAnimator = null;
            // Finds the spectator box whose value is the revived player; the loop breaks at the
            // first match, so only one box is removed even if several map to the same player.
            foreach (var pair in boxes)
            {
                if (pair.Value == __state)
                {
                    removedAnimator = pair.Key;
                    break;
                }
            }
            // ReferenceEquals checks for no match at all, whereas the Unity == check further down
            // also treats a destroyed animator as null. A destroyed animator is therefore still
            // taken out of the dictionary, but its layout is left alone.
            if (ReferenceEquals(removedAnimator, null))
            {
                return;
            }

            boxes.Remove(removedAnimator);
            if (removedAnimator == null)
            {
                return;
            }

            // Only an active box takes up a slot, so the offset, the count and the other boxes are
            // adjusted only when it was visible.
            if (removedAnimator.gameObject.activeSelf)
            {
                RectTransform removedRect = removedAnimator.GetComponent<RectTransform>();
                if (removedRect != null)
                {
                    // Every active box below the removed one (smaller y) moves up by one 70-unit
                    // slot. For example, boxes at -70, -140 and -210 with the -140 box removed
                    // leave -70 in place and move -210 to -140.
                    foreach (Animator animator in boxes.Keys)
                    {
                        RectTransform rect = animator != null && animator.gameObject.activeSelf
                            ? animator.GetComponent<RectTransform>()
                            : null;
                        if (rect != null && rect.anchoredPosition.y < removedRect.anchoredPosition.y)
                        {
                            rect.anchoredPosition += Vector2.up * 70f;
                        }
                    }
                }
                // The HUD's running offset gets back one slot and the count drops by one, clamped
                // at zero, which keeps the HUD's own bookkeeping in step with the boxes moved
                // above.
                defibrillatorSpectateOffset.SetValue(hud, (float)defibrillatorSpectateOffset.GetValue(hud) + 70f);
                defibrillatorSpectateCount.SetValue(hud, Math.Max(
                    0,
                    (int)defibrillatorSpectateCount.GetValue(hud) - 1));
            }
            // The box is deactivated before Destroy because Destroy only takes effect at the end
            // of the frame, and the object should disappear at once.
            removedAnimator.gameObject.SetActive(false);
            UObject.Destroy(removedAnimator.gameObject);
        }

        /// <summary>
        /// Merges the two translation tables into one map. A key that appears in both with the same
        /// value is accepted, while a key with two different values throws and stops loading.
        /// </summary>
        private static Dictionary<string, string> ReadBaconRpgLabels()
        {
            var labels = ReadTerminalTable("BaconRpgText.tsv");
            foreach (var pair in ReadTerminalTable("BaconRpgTreeText.tsv"))
            {
                string existing;
                if (labels.TryGetValue(pair.Key, out existing) && existing != pair.Value)
                {
                    throw new InvalidOperationException("Conflicting BaconRPG text: " + pair.Key);
                }
                labels[pair.Key] = pair.Value;
            }

            // Adds an upper-case alias for every key unless that form already exists, so a text
            // shown in capitals still finds its label. ToArray takes a snapshot first, because
            // adding to a dictionary while enumerating it would throw.
            foreach (var pair in labels.ToArray())
            {
                var upper = pair.Key.ToUpperInvariant();
                if (!labels.ContainsKey(upper))
                {
                    labels.Add(upper, pair.Value);
                }
            }
            return labels;
        }

        /// <summary>
        /// Turns every label key that contains placeholders into an anchored regex that captures
        /// the placeholder values and fills them into the Korean text.
        /// </summary>
        private static List<BaconRpgTemplate> BuildBaconRpgTemplates(Dictionary<string, string> labels)
        {
            var templates = new List<BaconRpgTemplate>();
            // Templates are ordered longest key first, and TranslateBaconRpgTextCore uses the
            // first one that matches, so a longer, more specific key wins over a shorter one that
            // could also match.
            foreach (var pair in labels.OrderByDescending(p => p.Key.Length))
            {
                var fields = BaconRpgPlaceholder.Matches(pair.Key);
                // Keys without placeholders are skipped, and so are keys with fewer than two ASCII
                // letters outside them. A key such as "{0} {1}" would otherwise match almost any
                // text with a space.
                if (fields.Count == 0 || Regex.Matches(BaconRpgPlaceholder.Replace(pair.Key, ""), "[A-Za-z]").Count < 2)
                {
                    continue;
                }
                var pattern = new StringBuilder(@"\A");
                var names = new HashSet<string>();
                var position = 0;
                // The literal text between placeholders is escaped, and the first use of a field
                // becomes a lazy named group v0, v1 and so on. A later use of the same field
                // becomes a backreference, so both places must hold the same text. For example,
                // "LEVEL {0}" becomes \ALEVEL\ (?<v0>.*?)\z.
                foreach (Match field in fields)
                {
                    pattern.Append(Regex.Escape(pair.Key.Substring(position, field.Index - position)));
                    var name = "v" + field.Groups[1].Value;
                    pattern.Append(names.Add(name) ? "(?<" + name + ">.*?)" : @"\k<" + name + ">");
                    position = field.Index + field.Length;
                }
                pattern.Append(Regex.Escape(pair.Key.Substring(position)) + @"\z");
                // For keys that start with one of these forms, field 0 is upper-cased instead of
                // translated when the template is applied.
                var preserveFirstField = new[] {"{0}'S CAM", "{0}'S CLIP", "SAW {0} DIE",
                    "SHARED BY {0}", "YOU COMMENDED {0}"}.Any(
                    prefix => pair.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
                templates.Add(new BaconRpgTemplate
                {
                    Pattern = new Regex(pattern.ToString(), RegexOptions.Singleline),
                    Korean = pair.Value,
                    PreserveFirstField = preserveFirstField
                });
            }
            return templates;
        }

        /// <summary>
        /// Translates one piece of text, returning it unchanged when it is null, empty or exactly a
        /// current player's username, so names are never passed through the tables.
        /// </summary>
        private static string TranslateBaconRpgText(string text)
        {
            if (string.IsNullOrEmpty(text) || IsBaconRpgPlayerName(text))
            {
                return text;
            }

            string translated;
            // An exact label match is checked before the cache, so fixed labels never take cache
            // space.
            if (BaconRpgText.Labels.TryGetValue(text, out translated) ||
                BaconRpgText.Cache.TryGetValue(text, out translated))
            {
                return translated;
            }
            translated = TranslateBaconRpgTextCore(text);
            // The cache holds at most 1024 entries and is emptied all at once when full.
            // Untranslated results are stored as well, so a text that matches nothing is only
            // searched once until the next clear.
            if (BaconRpgText.Cache.Count >= 1024)
            {
                BaconRpgText.Cache.Clear();
            }
            BaconRpgText.Cache[text] = translated;
            return translated;
        }

        /// <summary>
        /// Tries the whole string against every template, then breaks the text into smaller pieces
        /// in a fixed order and translates each one. Every recursive call gets a strictly shorter
        /// string, because template literals hold at least two letters and every split drops
        /// something.
        /// </summary>
        private static string TranslateBaconRpgTextCore(string text)
        {
            foreach (var template in BaconRpgText.Templates)
            {
                var match = template.Pattern.Match(text);
                if (match.Success)
                {
                    // Rebuilds the Korean template, replacing each of its placeholders with the
                    // value captured under the same number. That value is itself translated,
                    // unless it is field 0 of a preserved template, in which case it is
                    // upper-cased.
                    return BaconRpgPlaceholder.Replace(template.Korean, value =>
                    {
                        var captured = match.Groups["v" + value.Groups[1].Value].Value;
                        return value.Groups[1].Value == "0" && template.PreserveFirstField
                            ? captured.ToUpperInvariant()
                            : TranslateBaconRpgText(captured);
                    });
                }
            }
            // Surrounding whitespace is kept as it was and only the inner text is translated. For
            // example, "  LEVEL 3 " keeps its two leading spaces and its trailing space around the
            // translated "LEVEL 3".
            var trimmed = text.Trim();
            if (trimmed.Length > 0 && trimmed != text)
            {
                var start = text.IndexOf(trimmed, StringComparison.Ordinal);
                return text.Substring(0, start) + TranslateBaconRpgText(trimmed) +
                    text.Substring(start + trimmed.Length);
            }
            if (text.IndexOf('\n') >= 0)
            {
                // Multi-line text is translated one line at a time and joined again with plain
                // line feeds.
                return string.Join("\n", text.Split('\n').Select(TranslateBaconRpgText).ToArray());
            }
            // Matches only when the whole string is wrapped by one opening and one closing tag of
            // the listed kinds. The body is greedy, so for "<b>A</b> <b>B</b>" the body is "A</b>
            // <b>B", and the tag split below handles that in the recursive call.
            var markup = Regex.Match(text,
                @"\A(?<open><(?:color|b|i|mark|size|indent)(?:=[^>]*)?>)(?<body>.*)(?<close></(?:color|b|i|mark|size|indent)>)\z",
                RegexOptions.Singleline);
            if (markup.Success)
            {
                return markup.Groups["open"].Value + TranslateBaconRpgText(markup.Groups["body"].Value) +
                    markup.Groups["close"].Value;
            }
            // Translate each segment around a middle dot and keep the
            // delimiters unchanged.
            if (text.IndexOf('·') >= 0)
            {
                return string.Join("·", text.Split('·').Select(TranslateBaconRpgText).ToArray());
            }
            // Translate only the visible text between rich text tags.
            if (Regex.IsMatch(text, @"</?(?:color|b|i|mark|size|indent)(?:=[^>]*)?>"))
            {
                // The capturing group in the split pattern keeps the tags in the result, so they
                // are put back in place unchanged while the text between them is translated.
                var parts = Regex.Split(text, @"(</?(?:color|b|i|mark|size|indent)(?:=[^>]*)?>)");
                return string.Concat(parts.Select(part => Regex.IsMatch(part,
                    @"\A</?(?:color|b|i|mark|size|indent)(?:=[^>]*)?>\z")
                    ? part : TranslateBaconRpgText(part)).ToArray());
            }
            return text;
        }

        /// <summary>
        /// Compares exactly, including case, against every player slot in the current round; with
        /// no round or no player array it reports false.
        /// </summary>
        private static bool IsBaconRpgPlayerName(string value)
        {
            StartOfRound start = StartOfRound.Instance;
            if (start == null || start.allPlayerScripts == null)
            {
                return false;
            }
            foreach (var player in start.allPlayerScripts)
            {
                if (player != null && player.playerUsername == value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps each text-writing method that a hooked method might call to a static method of this
        /// class. Each of these takes the instance as its first parameter, so the same stack layout
        /// serves both.
        /// </summary>
        private static Dictionary<MethodInfo, MethodInfo> BaconRpgTextWrites()
        {
            var writes = new Dictionary<MethodInfo, MethodInfo>();
            writes.Add(AccessTools.PropertySetter(typeof(TMP_Text), "text"),
                AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(WriteBaconRpgText)));
            foreach (var setter in new[]
            {
                new { Types = new[] { typeof(string), typeof(bool) }, Name = nameof(WriteBaconRpgTextString) },
                new { Types = new[] { typeof(string), typeof(float) }, Name = nameof(WriteBaconRpgTextOne) },
                new { Types = new[] { typeof(string), typeof(float), typeof(float) }, Name = nameof(WriteBaconRpgTextTwo) },
                new { Types = new[] { typeof(string), typeof(float), typeof(float), typeof(float) }, Name = nameof(WriteBaconRpgTextThree) }
            })
            {
                // SetText overloads are looked up by exact parameter types and added only if that
                // overload exists in the loaded TextMeshPro.
                var method = AccessTools.Method(typeof(TMP_Text), "SetText", setter.Types);
                if (method != null)
                {
                    writes.Add(method, AccessTools.Method(typeof(ScrapDisplayPlugin), setter.Name));
                }
            }
            writes.Add(AccessTools.Method(typeof(HUDManager), "DisplayTip"),
                AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(WriteBaconRpgTip)));
            return writes;
        }

        private void PatchBaconRpg(Harmony harmony)
        {
            // Finds the BaconRPG assembly by its simple name among those already loaded; if that
            // mod is not loaded nothing is patched.
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == "BaconRPG");
            if (assembly == null)
            {
                return;
            }

            var writes = BaconRpgTextWrites();
            var patched = 0;
            foreach (var type in assembly.GetTypes())
            {
                if (type.Namespace != "BaconRPG" && type.Namespace != "BaconShared")
                {
                    continue;
                }
                // Takes declared static and instance methods plus instance constructors. Static
                // constructors are not included, because GetConstructors is not passed the Static
                // flag.
                var methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Static |
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Cast<MethodBase>()
                    .Concat(type.GetConstructors(BindingFlags.Instance |
                        BindingFlags.Public | BindingFlags.NonPublic));
                foreach (var method in methods)
                {
                    try
                    {
                        // Open generic and bodyless methods cannot be patched.
                        if (method.ContainsGenericParameters || method.GetMethodBody() == null)
                        {
                            continue;
                        }
                        var instructions = PatchProcessor.ReadMethodBody(method);
                        // Reads the method's IL and patches it only if some instruction has one of
                        // the mapped write methods as its operand, which keeps the number of
                        // patched methods small.
                        if (!instructions.Any(i => i.Value is MethodInfo && writes.ContainsKey((MethodInfo)i.Value)))
                        {
                            continue;
                        }
                        harmony.Patch(method,
                            transpiler: new HarmonyMethod(typeof(ScrapDisplayPlugin),
                                nameof(BaconRpgTextWriteTranspiler)));
                        patched++;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning("BaconRPG Korean UI hook skipped: " + type.FullName + "." +
                            method.Name + " (" + ex.Message + ")");
                    }
                }
            }

            Logger.LogInfo("BaconRPG Korean UI: " + patched + " display-write methods patched; identifiers and saved data unchanged.");
        }

        /// <summary>
        /// The Write methods have the same parameters as the write they pair with after the label.
        /// Each translates the string first and then performs the same write, so the numeric
        /// SetText arguments and the sync flag pass through unchanged.
        /// </summary>
        private static void WriteBaconRpgText(TMP_Text label, string text)
        {
            var localized = TranslateBaconRpgText(text);
            label.text = localized;
        }
        private static void WriteBaconRpgTextString(TMP_Text label, string text, bool sync)
        {
            var localized = TranslateBaconRpgText(text);
            label.SetText(localized, sync);
        }
        private static void WriteBaconRpgTextOne(TMP_Text label, string text, float a)
        {
            var localized = TranslateBaconRpgText(text);
            label.SetText(localized, a);
        }
        private static void WriteBaconRpgTextTwo(TMP_Text label, string text, float a, float b)
        {
            var localized = TranslateBaconRpgText(text);
            label.SetText(localized, a, b);
        }
        private static void WriteBaconRpgTextThree(TMP_Text label, string text, float a, float b, float c)
        {
            var localized = TranslateBaconRpgText(text);
            label.SetText(localized, a, b, c);
        }
        /// <summary>
        /// The title and body are both translated, while the warning flag, save flag and key are
        /// passed through unchanged.
        /// </summary>
        private static void WriteBaconRpgTip(HUDManager hud, string title, string body,
            bool warning, bool save, string key)
        {
            var localizedTitle = TranslateBaconRpgText(title);
            var localizedBody = TranslateBaconRpgText(body);
            hud.DisplayTip(localizedTitle, localizedBody, warning, save, key);
        }

        /// <summary>
        /// The literal transpilers for each mod differ only in the translation scope handed to
        /// TranslateScopedHudLiterals.
        /// </summary>
        private static IEnumerable<CodeInstruction> PoltergeistHudLiteralTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            return TranslateScopedHudLiterals(instructions, PoltergeistHudTranslations.Scope);
        }

        /// <summary>
        /// Translates a ghost interaction tip in stages: first the whole trimmed text, then the
        /// lock timer form, then a prompt form that is rebuilt from its parts. When nothing
        /// matches, the original untrimmed text comes back.
        /// </summary>
        private static string TranslateGhostInteractionTip(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }
            var scope = PoltergeistHudTranslations.Scope;
            var trimmed = text.Trim();
            var translated = scope.Translate(trimmed);
            // The scope's Translate is treated as having no entry when it returns its input
            // unchanged; a translated result is returned in trimmed form.
            if (translated != trimmed)
            {
                return translated;
            }
            var lockTimer = GhostLockTimer.Match(trimmed);
            // Only the number captured by the timer pattern is kept; it is placed after the
            // translated "Picking lock" label and a Korean unit suffix.
            if (lockTimer.Success)
            {
                return scope.Translate("Picking lock") + ": " +
                    lockTimer.Groups[1].Value + "초 남음";
            }
            var prompt = GhostInteractionTip.Match(trimmed);
            if (!prompt.Success)
            {
                return text;
            }
            var label = prompt.Groups["label"].Value.TrimEnd();
            translated = scope.Translate(label);
            // The prompt is rebuilt only when its label has a translation. With an untranslated
            // label the original text is returned as a whole, so no half-translated prompt
            // appears.
            if (translated == label)
            {
                return text;
            }
            // The prompt is rebuilt as label, then ": " and the key if present, then a space and
            // the translated "(Hold)" if present, then the cost text exactly as captured.
            var key = prompt.Groups["key"];
            if (key.Success)
            {
                translated += ": " + key.Value;
            }
            if (prompt.Groups["hold"].Success)
            {
                translated += " " + scope.Translate("(Hold)");
            }
            return translated + prompt.Groups["cost"].Value;
        }

        private void PatchPoltergeistHud(Harmony harmony)
        {
            // Two different transpilers go on the same type: literal translation for the control
            // text and teleport methods, and the cursor transpiler for LateUpdate.
            PatchModHudMethods(harmony, nameof(PoltergeistHudLiteralTranspiler),
                "Poltergeist.SpectatorCamController",
                new[] { "UpdateControlText", "TeleportToPlayer" });
            PatchModHudMethods(harmony, nameof(PoltergeistCursorTranspiler),
                "Poltergeist.SpectatorCamController", new[] { "LateUpdate" });
        }

        private static IEnumerable<CodeInstruction> LethalHudLiteralTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            return TranslateScopedHudLiterals(instructions, LethalHudTranslations.Scope);
        }

        /// <summary>
        /// Each method is named by its type's full name, so a HUD type that is not loaded is simply
        /// not patched.
        /// </summary>
        private void PatchLethalHud(Harmony harmony)
        {
            PatchModHudMethods(harmony, nameof(LethalHudLiteralTranspiler), "LethalHUD.HUD.PlayerHPDisplay", new[] { "UpdateNumber" });
            PatchModHudMethods(harmony, nameof(LethalHudLiteralTranspiler), "LethalHUD.CustomHUD.Refs.LHHealthBarRefs", new[] { "UpdateHealthUI" });
            PatchModHudMethods(harmony, nameof(LethalHudLiteralTranspiler), "LethalHUD.HUD.ScrapValueDisplay", new[] { "UpdateInventoryTotal" });
            PatchModHudMethods(harmony, nameof(LethalHudLiteralTranspiler), "LethalHUD.HUD.ClockController", new[] { "TryOverrideClock" });
            PatchModHudMethods(harmony, nameof(LethalHudLiteralTranspiler), "LethalHUD.Misc.StatsDisplay", new[] { "UpdateStatsText" });
            // DisplayCoroutine is patched through PatchStateMachine rather than
            // PatchModHudMethods, and only after the type lookup confirms the class exists.
            var lootInfo = AccessTools.TypeByName("LethalHUD.Misc.LootInfoManager");
            if (lootInfo != null)
            {
                PatchStateMachine(harmony, lootInfo, "DisplayCoroutine", nameof(LethalHudLiteralTranspiler));
            }
        }

        private static IEnumerable<CodeInstruction> GeneralImprovementsHudLiteralTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            return TranslateScopedHudLiterals(instructions, GeneralImprovementsHudTranslations.Scope);
        }

        private void PatchGeneralImprovementsHud(Harmony harmony)
        {
            PatchModHudMethods(harmony, nameof(GeneralImprovementsHudLiteralTranspiler),
                "GeneralImprovements.Patches.HUDManagerPatch", new[] { "Update" });
            PatchModHudMethods(harmony, nameof(GeneralImprovementsHudLiteralTranspiler),
                "GeneralImprovements.Utilities.ObjectHelper", new[] { "GetEntityHealthDescription" });
        }

        private static IEnumerable<CodeInstruction> AdvancedFeaturesHudLiteralTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            return TranslateScopedHudLiterals(instructions, AdvancedFeaturesHudTranslations.Scope);
        }

        private void PatchAdvancedFeaturesHud(Harmony harmony)
        {
            var endscreen = AccessTools.TypeByName("AdvancedFeatures.Endscreen");
            if (endscreen == null)
            {
                return;
            }

            // Open gets both a transpiler and a postfix. The postfix uses Priority.Last, so it
            // runs after other postfixes on Open have changed the report.
            var open = AccessTools.Method(endscreen, "Open");
            Patch(harmony, open, nameof(AdvancedReportTranspiler));
            if (open != null)
            {
                harmony.Patch(open, postfix: new HarmonyMethod(typeof(ScrapDisplayPlugin),
                    nameof(TranslatePerformanceReport)) { priority = Priority.Last });
            }

            // The overload is picked by its exact ulong, string, string parameters, and the prefix
            // is only attached if that overload exists.
            var deathReason = AccessTools.Method(endscreen, "AddDeceasedNote",
                new[] { typeof(ulong), typeof(string), typeof(string) });
            if (deathReason != null)
            {
                harmony.Patch(deathReason,
                    prefix: new HarmonyMethod(typeof(ScrapDisplayPlugin),
                        nameof(TranslateAdvancedDeathReason)));
            }
            // AnimateMenu goes through PatchStateMachine with the Advanced Features literal scope.
            PatchStateMachine(harmony, endscreen, "AnimateMenu",
                nameof(AdvancedFeaturesHudLiteralTranspiler));
        }

        /// <summary>
        /// Turns a report notes text into the form with an English "Notes:" heading. A text that is
        /// only the Korean heading, with or without its colon, becomes exactly "Notes:".
        /// </summary>
        private static string PrepareAdvancedReportNotes(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            var trimmed = text.Trim();
            if (trimmed == "특이 사항" || trimmed == "특이 사항:")
            {
                return "Notes:";
            }
            // Other text is run through TranslateGameplayReport, and a leading Korean heading plus
            // colon in the result is replaced by "Notes:" with the rest kept. For example, the
            // heading followed by ": X" becomes "Notes: X".
            var translated = TranslateGameplayReport(text);
            return translated.StartsWith("특이 사항:", StringComparison.Ordinal)
                ? "Notes:" + translated.Substring("특이 사항:".Length) : translated;
        }

        /// <summary>
        /// Harmony binds __2 to the method's third argument, the second string of AddDeceasedNote.
        /// Assigning through ref changes the value the original method receives.
        /// </summary>
        private static void TranslateAdvancedDeathReason(ref string __2)
        {
            __2 = LocalizeAdvancedDeathReason(__2);
        }

        /// <summary>
        /// The lookup uses the trimmed reason, but on a miss the original untrimmed reason is
        /// returned, and null or blank reasons are returned unchanged.
        /// </summary>
        private static string LocalizeAdvancedDeathReason(string reason)
        {
            string translation;
            return string.IsNullOrWhiteSpace(reason) ||
                !DeathReasons.TryGetValue(reason.Trim(), out translation)
                ? reason : translation;
        }
    }
}

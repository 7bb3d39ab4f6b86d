/*
 * Adds Harmony hooks to other mods' code and to the game's interface text: trace logging for a
 * revive item's input, charge, body search and revive; Korean display text for an RPG add-on and a
 * ghost-mode overlay; and a camera transpiler for unfocused windows. Add-on text runs through
 * TranslateBaconRpgText, which uses the shared BaconRpgText labels, templates and cache.
 * BuildBaconRpgTemplates turns the labels from ReadBaconRpgLabels into templates. The revive
 * prefix hands the player to its postfix through Harmony's __state, and the postfix then edits the
 * HUD's spectator boxes through reflected fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using LethalLevelLoader;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LCKP;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Harmony injects __instance, the second argument as __1, and the private useLimit and
        /// ReadyingDefib fields. A true __1 is logged as a press and false as a release, and only
        /// the owning client logs.
        /// </summary>
        private static void TraceDefibrillatorInput(GrabbableObject __instance, bool __1, int ___useLimit, bool ___ReadyingDefib)
        {
            if (!__instance.IsOwner)
            {
                return;
            }

            defibrillatorLog.LogInfo("[UsualScrap Defib] " + (__1 ? "press" : "release") + " battery=" + DescribeDefibrillatorBattery(__instance) + ", uses=" + ___useLimit + ", readying=" + ___ReadyingDefib);
        }

        private static void TraceDefibrillatorCharge(GrabbableObject __instance)
        {
            defibrillatorLog.LogInfo("[UsualScrap Defib] charge sync battery=" + DescribeDefibrillatorBattery(__instance));
        }

        /// <summary>
        /// Without a battery this returns "none". Otherwise the charge is shown as a percentage
        /// with one decimal, so a charge of 0.456 prints as about 45.6 percent in the current
        /// culture's format.
        /// </summary>
        private static string DescribeDefibrillatorBattery(GrabbableObject defibrillator)
        {
            Battery battery = defibrillator.insertedBattery;
            return battery == null ? "none" : battery.charge.ToString("P1") + ", empty=" + battery.empty;
        }

        private static void TraceDefibrillatorReviveRequest()
        {
            defibrillatorLog.LogInfo("[UsualScrap Defib] sending revive request");
        }

        private static void BeforeDefibrillatorBodySearch(GrabbableObject __instance)
        {
            defibrillatorLog.LogInfo("[UsualScrap Defib] body search started, battery=" + DescribeDefibrillatorBattery(__instance));
        }

        /// <summary>
        /// Gives the same result and out value as TryGetComponent on the hit transform, and also
        /// logs each dead body found: its slot, whether that player is dead, whether they hold an
        /// item, and whether the head is detached.
        /// </summary>
        private static bool TraceDefibrillatorCandidate(Transform hit, out DeadBodyInfo body)
        {
            bool found = hit.TryGetComponent(out body);
            if (found)
            {
                var player = UsualScrapRevivePlayer(body.playerObjectId);
                defibrillatorLog.LogInfo("[UsualScrap Defib] candidate slot=" + body.playerObjectId + ", dead=" + (player != null && player.isPlayerDead) + ", heldObject=" + (player != null && player.currentlyHeldObject != null) + ", detachedHead=" + (body.detachedHead || body.detachedHeadObject != null));
            }

            return found;
        }

        /// <summary>
        /// Returns null when there is no round, no player array, or the index is out of range, so
        /// with four players an index of 4 or -1 gives null.
        /// </summary>
        private static PlayerControllerB UsualScrapRevivePlayer(int index)
        {
            var round = StartOfRound.Instance;
            var players = round == null ? null : round.allPlayerScripts;
            return players == null || index < 0 || index >= players.Length ? null : players[index];
        }

        /// <summary>
        /// __0 is the revived slot. __state keeps the player only if they were dead before the
        /// revive ran, so the postfix acts only on a real change from dead to alive.
        /// </summary>
        private static void BeforeUsualScrapRevive(int __0, out PlayerControllerB __state)
        {
            var player = UsualScrapRevivePlayer(__0);
            __state = player != null && player.isPlayerDead ? player : null;
            defibrillatorLog.LogInfo("[UsualScrap Defib] revive received slot=" + __0 + ", wasDead=" + (__state != null));
        }

        /// <summary>
        /// Runs after the revive and removes the revived player's spectator box from the HUD,
        /// closing the gap it leaves.
        /// </summary>
        private static void AfterUsualScrapRevive(PlayerControllerB __state)
        {
            if (__state == null)
            {
                return;
            }

            defibrillatorLog.LogInfo("[UsualScrap Defib] revive result dead=" + __state.isPlayerDead + ", controlled=" + __state.isPlayerControlled);
            // If the revive did not take, because the player is still dead or not controlled, the
            // spectator list is left as it is.
            if (__state.isPlayerDead || !__state.isPlayerControlled)
            {
                return;
            }

            var hud = HUDManager.Instance;
            // Any reflected HUD member may be null if it was not found, and then nothing is
            // changed.
            if (hud == null || defibrillatorSpectateBoxes == null || defibrillatorSpectateOffset == null || defibrillatorSpectateCount == null)
            {
                return;
            }

            if (!(defibrillatorSpectateBoxes.GetValue(hud) is Dictionary<Animator, PlayerControllerB> boxes))
            {
                return;
            }

            // Finds the first box whose value is the revived player.
            Animator target = null;
            foreach (KeyValuePair<Animator, PlayerControllerB> entry in boxes)
            {
                if (entry.Value == __state)
                {
                    target = entry.Key;
                    break;
                }
            }

            // ReferenceEquals tests for a real missing entry. Unity's == would also treat a
            // destroyed Animator as null, and such a key must still be removed from the dictionary
            // below.
            if (ReferenceEquals(target, null))
            {
                return;
            }

            boxes.Remove(target);
            // The Unity null check comes after removal, so a destroyed box leaves the dictionary
            // but is not touched further.
            if (target == null)
            {
                return;
            }

            // Only an active box takes a place in the stack. Each active box below it (lower y)
            // moves up 70 units, so with boxes at -70, -140 and -210, removing -140 moves -210 up
            // to -140.
            if (target.gameObject.activeSelf)
            {
                var targetOwner = target.GetComponent<RectTransform>();
                if (targetOwner != null)
                {
                    foreach (Animator key in boxes.Keys)
                    {
                        var rect = key != null && key.gameObject.activeSelf
                            ? key.GetComponent<RectTransform>()
                            : null;
                        if (rect != null && rect.anchoredPosition.y < targetOwner.anchoredPosition.y)
                        {
                            rect.anchoredPosition += Vector2.up * 70f;
                        }
                    }
                }

                // The next free position moves back up by 70, and the count drops by one but never
                // below zero.
                defibrillatorSpectateOffset.SetValue(hud, (float)defibrillatorSpectateOffset.GetValue(hud) + 70f);
                defibrillatorSpectateCount.SetValue(hud, Math.Max(0, (int)defibrillatorSpectateCount.GetValue(hud) - 1));
            }

            // The box is hidden first because Destroy takes effect only at the end of the frame.
            target.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(target.gameObject);
        }

        /// <summary>
        /// Merges two tables read through ReadTerminalTable. A key present in both with a different
        /// value throws, and an identical duplicate is accepted.
        /// </summary>
        private static Dictionary<string, string> ReadBaconRpgLabels()
        {
            Dictionary<string, string> labels = ReadTerminalTable("BaconRpgText.tsv");
            foreach (KeyValuePair<string, string> tree in ReadTerminalTable("BaconRpgTreeText.tsv"))
            {
                if (labels.TryGetValue(tree.Key, out string existing) && existing != tree.Value)
                {
                    throw new InvalidOperationException("Conflicting BaconRPG text: " + tree.Key);
                }

                labels[tree.Key] = tree.Value;
            }

            // Also register each label under its upper-case spelling.
            foreach (KeyValuePair<string, string> pair in labels.ToArray())
            {
                // ToArray takes a snapshot so keys can be added during the loop. An existing key
                // keeps its value, so an explicit upper-case entry is never overwritten.
                string normalized = pair.Key.ToUpperInvariant();
                if (!labels.ContainsKey(normalized))
                {
                    labels.Add(normalized, pair.Value);
                }
            }

            return labels;
        }

        /// <summary>
        /// Each label with placeholders becomes an anchored regex. Sorting by key length, longest
        /// first, makes TranslateBaconRpgTextCore try the more specific templates before shorter,
        /// looser ones.
        /// </summary>
        private static List<BaconRpgTemplate> BuildBaconRpgTemplates(Dictionary<string, string> labels)
        {
            var templates = new List<BaconRpgTemplate>();
            foreach (KeyValuePair<string, string> pair in labels.OrderByDescending(p => p.Key.Length))
            {
                // Skip labels without placeholders or with fewer than two literal letters;
                // they would match nearly anything.
                var tokens = BaconRpgPlaceholder.Matches(pair.Key);
                // Letters are counted after placeholders are removed, so a key such as "{0}: {1}"
                // has none and is skipped.
                if (tokens.Count == 0
                    || System.Text.RegularExpressions.Regex.Matches(BaconRpgPlaceholder.Replace(pair.Key, ""), "[A-Za-z]").Count < 2)
                {
                    continue;
                }

                var pattern = new System.Text.StringBuilder("\\A");
                var seenGroups = new HashSet<string>();
                // literalStart marks where the previous placeholder ended, and the text between
                // placeholders is escaped so it matches literally.
                int literalStart = 0;
                foreach (System.Text.RegularExpressions.Match token in tokens)
                {
                    pattern.Append(System.Text.RegularExpressions.Regex.Escape(pair.Key.Substring(literalStart, token.Index - literalStart)));
                    // A repeated placeholder must match the same text again.
                    string group = "v" + token.Groups[1].Value;
                    // Captures are lazy, but the \A and \z anchors still make each capture run up
                    // to the next literal text.
                    pattern.Append(seenGroups.Add(group)
                        ? "(?<" + group + ">.*?)"
                        : "\\k<" + group + ">");
                    literalStart = token.Index + token.Length;
                }
                pattern.Append(System.Text.RegularExpressions.Regex.Escape(pair.Key.Substring(literalStart))).Append("\\z");
                // The flag is set, ignoring case, for labels that begin with one of these phrases
                // and is stored on the template.
                bool preserveFirstField = new[] { "{0}'S CAM", "{0}'S CLIP", "SAW {0} DIE", "SHARED BY {0}", "YOU COMMENDED {0}" }
                    .Any(prefix => pair.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

                // Singleline lets captured values span newlines.
                templates.Add(new BaconRpgTemplate
                {
                    Pattern = new System.Text.RegularExpressions.Regex(pattern.ToString(), System.Text.RegularExpressions.RegexOptions.Singleline),
                    Korean = pair.Value,
                    PreserveFirstField = preserveFirstField
                });
            }

            return templates;
        }

        /// <summary>
        /// Order of lookup: empty input, player names, exact labels (including the upper-case
        /// copies), the cache, and then the template and splitting rules. Results from the rules
        /// are cached.
        /// </summary>
        private static string TranslateBaconRpgText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // Player names are never translated.
            if (IsBaconRpgPlayerName(text))
            {
                return text;
            }
            // An exact label match wins before any template or split is tried.
            if (BaconRpgText.Labels.TryGetValue(text, out var direct))
            {
                return direct;
            }
            if (BaconRpgText.Cache.TryGetValue(text, out direct))
            {
                return direct;
            }

            string translated = TranslateBaconRpgTextCore(text);
            // The whole cache is cleared when it reaches 1024 entries before the new one is added,
            // so it never holds more than 1024.
            if (BaconRpgText.Cache.Count >= 1024)
            {
                BaconRpgText.Cache.Clear();
            }

            BaconRpgText.Cache[text] = translated;
            return translated;
        }

        /// <summary>
        /// Tries in order: templates, surrounding whitespace, lines, one enclosing tag, the middle
        /// dot, and tag boundaries. The first rule that applies decides the result. Each piece goes
        /// back through TranslateBaconRpgText, so pieces also get the name check, labels and cache.
        /// </summary>
        private static string TranslateBaconRpgTextCore(string text)
        {
            foreach (BaconRpgTemplate template in BaconRpgText.Templates)
            {
                var match = template.Pattern.Match(text);
                if (!match.Success)
                {
                    continue;
                }

                // Inserts captured values into the Korean text by placeholder index, so the Korean
                // may order them differently. An index with no matching group inserts an empty
                // string.
                return BaconRpgPlaceholder.Replace(template.Korean, token => match.Groups["v" + token.Groups[1].Value].Value);
            }

            // Translate the trimmed text and keep the surrounding whitespace.
            string trimmed = text.Trim();
            // The text differs from its trimmed form only when it has outer whitespace. IndexOf
            // then finds the body right after the leading whitespace, so "  Level " keeps both
            // sides and translates "Level".
            if (trimmed.Length > 0 && trimmed != text)
            {
                int index = text.IndexOf(trimmed, StringComparison.Ordinal);
                return text.Substring(0, index)
                    + TranslateBaconRpgText(trimmed)
                    + text.Substring(index + trimmed.Length);
            }

            // Each line is translated on its own. A leading run of digits, dots and spaces stays
            // as it is, so "2. Strength" keeps "2. " and translates "Strength". A line made only
            // of such characters, or an empty line, is returned unchanged.
            if (text.IndexOf('\n') >= 0)
            {
                return string.Join("\n", text.Split('\n').Select(line =>
                {
                    string value = line;
                    if (value.Length > 0)
                    {
                        // Keep a leading list marker untranslated.
                        int markerEnd = 0;
                        while (markerEnd < value.Length
                            && ((value[markerEnd] >= '0' && value[markerEnd] <= '9') || value[markerEnd] == '.' || value[markerEnd] == ' '))
                        {
                            markerEnd++;
                        }

                        if (markerEnd < value.Length)
                        {
                            return value.Substring(0, markerEnd)
                                + TranslateBaconRpgText(value.Substring(markerEnd));
                        }
                    }
                    return value;
                }).ToArray());
            }

            // Translate the body inside a single enclosing rich-text tag.
            var markedBody = System.Text.RegularExpressions.Regex.Match(
                text,
                "\\A(?<open><(?:color|b|i|mark|size|indent)(?:=[^>]*)?>)(?<body>.*)(?<close></(?:color|b|i|mark|size|indent)>)\\z",
                System.Text.RegularExpressions.RegexOptions.Singleline);
            // The greedy body runs from the first opening tag to the final closing tag, and nested
            // tags inside it are handled by recursion.
            if (markedBody.Success)
            {
                return markedBody.Groups["open"].Value
                    + TranslateBaconRpgText(markedBody.Groups["body"].Value)
                    + markedBody.Groups["close"].Value;
            }

            // Translate each side of a '·' separator on its own.
            if (text.IndexOf('·') >= 0)
            {
                return string.Join("·", text.Split('·').Select(TranslateBaconRpgText).ToArray());
            }

            // Translate the text between rich-text tags.
            if (System.Text.RegularExpressions.Regex.IsMatch(
                text,
                "</?(?:color|b|i|mark|size|indent)(?:=[^>]*)?>"))
            {
                return string.Concat(System.Text.RegularExpressions.Regex.Split(
                    text,
                    "(</?(?:color|b|i|mark|size|indent)(?:=[^>]*)?>)").Select(TranslateBaconRpgPart).ToArray());
            }

            // When no rule applies the text is returned unchanged, and the caller caches that too.
            return text;
        }

        /// <summary>
        /// Compares the text exactly, including case, with every player's username. Outside a round
        /// no name can match.
        /// </summary>
        private static bool IsBaconRpgPlayerName(string value)
        {
            var round = StartOfRound.Instance;
            if (round == null || round.allPlayerScripts == null)
            {
                return false;
            }

            foreach (var player in round.allPlayerScripts)
            {
                if (player != null && player.playerUsername == value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps each text-writing API to its static replacement. The SetText overloads are added
        /// only when found by exact signature, while the text setter and DisplayTip are always
        /// added.
        /// </summary>
        private static Dictionary<MethodInfo, MethodInfo> BaconRpgTextWrites()
        {
            var writes = new Dictionary<MethodInfo, MethodInfo>();
            writes.Add(
                AccessTools.PropertySetter(typeof(TMP_Text), "text"),
                AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(WriteBaconRpgText)));

            foreach (var method in new[] {
                new { Types = new[] { typeof(string), typeof(bool) }, Name = nameof(WriteBaconRpgTextString) },
                new { Types = new[] { typeof(string), typeof(float) }, Name = nameof(WriteBaconRpgTextOne) },
                new { Types = new[] { typeof(string), typeof(float), typeof(float) }, Name = nameof(WriteBaconRpgTextTwo) },
                new { Types = new[] { typeof(string), typeof(float), typeof(float), typeof(float) }, Name = nameof(WriteBaconRpgTextThree) }
            })
            {
                var setText = AccessTools.Method(typeof(TMP_Text), "SetText", method.Types);
                if (setText != null)
                {
                    writes.Add(
                        setText,
                        AccessTools.Method(typeof(ScrapDisplayPlugin), method.Name));
                }
            }

            writes.Add(
                AccessTools.Method(typeof(HUDManager), "DisplayTip"),
                AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(WriteBaconRpgTip)));

            return writes;
        }

        /// <summary>
        /// Looks for the loaded assembly by simple name and does nothing if it is absent. Only
        /// methods declared in the two namespaces are checked. Each failure is logged and skipped,
        /// so one bad method does not stop the rest.
        /// </summary>
        private void PatchBaconRpg(Harmony harmony)
        {
            var bacon = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == "BaconRPG");
            if (bacon == null)
            {
                return;
            }

            var writes = BaconRpgTextWrites();
            int patched = 0;

            foreach (var type in bacon.GetTypes())
            {
                if (type.Namespace != "BaconRPG" && type.Namespace != "BaconShared")
                {
                    continue;
                }

                var members = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                    .Cast<MethodBase>()
                    .Concat(type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance));

                foreach (var method in members)
                {
                    try
                    {
                        // Open generic methods and methods with no IL body, such as abstract or
                        // extern ones, cannot be scanned or patched here.
                        if (method.ContainsGenericParameters || method.GetMethodBody() == null)
                        {
                            continue;
                        }

                        var instructions = PatchProcessor.ReadMethodBody(method);
                        // A method is patched only if its IL calls one of the map's keys.
                        if (!instructions.Any(i => i.Value is MethodInfo writer && writes.ContainsKey(writer)))
                        {
                            continue;
                        }

                        harmony.Patch(
                            original: method,
                            transpiler: new HarmonyMethod(typeof(ScrapDisplayPlugin), nameof(BaconRpgTextWriteTranspiler)));
                        patched++;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning("BaconRPG Korean UI hook skipped: " + type.FullName + "." + method.Name + " (" + ex.Message + ")");
                    }
                }
            }

            Logger.LogInfo("BaconRPG Korean UI: " + patched + " display-write methods patched; identifiers and saved data unchanged.");
        }

        /// <summary>
        /// The label comes first because an instance call has the target object on the stack below
        /// its arguments. That lets this static method take the call's place with the same stack
        /// layout.
        /// </summary>
        private static void WriteBaconRpgText(TMP_Text label, string text)
        {
            label.text = TranslateBaconRpgText(text);
        }

        private static void WriteBaconRpgTextString(TMP_Text label, string text, bool sync)
        {
            label.SetText(TranslateBaconRpgText(text), sync);
        }

        private static void WriteBaconRpgTextOne(TMP_Text label, string text, float a)
        {
            label.SetText(TranslateBaconRpgText(text), a);
        }

        private static void WriteBaconRpgTextTwo(TMP_Text label, string text, float a, float b)
        {
            label.SetText(TranslateBaconRpgText(text), a, b);
        }

        private static void WriteBaconRpgTextThree(TMP_Text label, string text, float a, float b, float c)
        {
            label.SetText(TranslateBaconRpgText(text), a, b, c);
        }

        /// <summary>
        /// Title and body are translated, and the flags and key pass through unchanged.
        /// </summary>
        private static void WriteBaconRpgTip(HUDManager hud, string title, string body, bool warning, bool save, string key)
        {
            hud.DisplayTip(TranslateBaconRpgText(title), TranslateBaconRpgText(body), warning, save, key);
        }

        /// <summary>
        /// Uses the shared scoped literal translation with the ghost overlay's table.
        /// </summary>
        private static IEnumerable<CodeInstruction> PoltergeistHudLiteralTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            return TranslateScopedHudLiterals(instructions, PoltergeistHudTranslations.Scope);
        }

        /// <summary>
        /// Tries the whole trimmed tip first, then the lock timer, then the label, key, hold and
        /// cost form. If none gives a translation, the original untrimmed text is returned.
        /// </summary>
        private static string TranslateGhostInteractionTip(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            var scope = PoltergeistHudTranslations.Scope;
            string value = text.Trim();
            string translated = scope.Translate(value);
            if (translated != value)
            {
                return translated;
            }

            var lockTimer = GhostLockTimer.Match(value);
            if (lockTimer.Success)
            {
                // Rebuilds a lock timer tip from the translated "Picking lock" label and the
                // captured seconds.
                return scope.Translate("Picking lock") + ": " + lockTimer.Groups[1].Value + "초 남음";
            }

            var match = GhostInteractionTip.Match(value);
            if (!match.Success)
            {
                return text;
            }

            string label = match.Groups["label"].Value.TrimEnd();
            translated = scope.Translate(label);
            // If the label is unknown the whole original tip is kept, rather than showing a tip
            // that is only half translated.
            if (translated == label)
            {
                return text;
            }

            var key = match.Groups["key"];
            if (key.Success)
            {
                translated += ": " + key.Value;
            }
            if (match.Groups["hold"].Success)
            {
                translated += " " + scope.Translate("(Hold)");
            }
            // When there is no cost group its value is empty, so nothing is appended.
            return translated + match.Groups["cost"].Value;
        }

        /// <summary>
        /// Patches the same controller type twice: literal translation for two methods, and the
        /// cursor transpiler for LateUpdate.
        /// </summary>
        private void PatchPoltergeistHud(Harmony harmony)
        {
            PatchModHudMethods(harmony, nameof(PoltergeistHudLiteralTranspiler),
                "Poltergeist.SpectatorCamController",
                new[] { "UpdateControlText", "TeleportToPlayer" });
            PatchModHudMethods(harmony, nameof(PoltergeistCursorTranspiler),
                "Poltergeist.SpectatorCamController",
                new[] { "LateUpdate" });
        }

        private void PatchAtmosphericOverhaulCamera(Harmony harmony)
        {
            // The standalone camera fix takes care of this when it is installed.
            if (Chainloader.PluginInfos.ContainsKey("dravatia.atmosphericcamerafix"))
            {
                return;
            }

            // The variable holds a type found by name. If that type is not loaded, nothing is
            // patched.
            var method = AccessTools.TypeByName("AtmosphericOverhaul.AtmosphereAndFX");
            if (method == null)
            {
                return;
            }

            // Targets only the overload that takes a HUDManager.
            Patch(harmony, AccessTools.Method(method, "ThrottleWhenUnfocused", new[] { typeof(HUDManager) }),
                nameof(KeepGameCameraOwnership));
        }

        /// <summary>
        /// Takes the place of setting gameplayCamera.enabled, and sets it only for a living player,
        /// so a dead player's camera is left alone.
        /// </summary>
        private static void RestoreGameplayCamera(PlayerControllerB player, bool enabled)
        {
            if (!player.isPlayerDead)
            {
                player.gameplayCamera.enabled = enabled;
            }
        }

        /// <summary>
        /// Looks for exactly one sequence: load gameplayCamera, push 1, then call the enabled
        /// setter. Starting at 2 keeps i-2 valid. Finding none, or more than one, throws, so the
        /// patch fails instead of changing the wrong place.
        /// </summary>
        private static IEnumerable<CodeInstruction> KeepGameCameraOwnership(IEnumerable<CodeInstruction> source)
        {
            var instructions = new List<CodeInstruction>(source);
            var set = AccessTools.PropertySetter(typeof(Behaviour), nameof(Behaviour.enabled));
            var keep = AccessTools.Method(typeof(ScrapDisplayPlugin), nameof(RestoreGameplayCamera));
            var field = AccessTools.Field(typeof(PlayerControllerB), nameof(PlayerControllerB.gameplayCamera));
            int restoreIndex = -1;
            for (int i = 2; i < instructions.Count; i++)
            {
                if ((instructions[i].opcode == OpCodes.Callvirt || instructions[i].opcode == OpCodes.Call)
                    && Equals(instructions[i].operand, set)
                    && instructions[i - 1].opcode == OpCodes.Ldc_I4_1
                    && instructions[i - 2].opcode == OpCodes.Ldfld
                    && Equals(instructions[i - 2].operand, field))
                {
                    if (restoreIndex >= 0)
                    {
                        throw new InvalidOperationException("Multiple gameplay camera restore calls found.");
                    }
                    restoreIndex = i;
                }
            }
            if (restoreIndex < 0)
            {
                throw new InvalidOperationException("Gameplay camera restore call not found.");
            }

            // Pass the player instead of its camera so dead players are skipped.
            instructions[restoreIndex - 2].opcode = OpCodes.Nop;
            // Turning the field load into a nop leaves the player on the stack, followed by true,
            // which matches RestoreGameplayCamera(player, enabled). The instruction is kept rather
            // than removed, so any labels on it stay valid.
            instructions[restoreIndex - 2].operand = null;
            // The replacement is static, so it is called with call rather than callvirt.
            instructions[restoreIndex].opcode = OpCodes.Call;
            instructions[restoreIndex].operand = keep;
            return instructions;
        }
    }
}

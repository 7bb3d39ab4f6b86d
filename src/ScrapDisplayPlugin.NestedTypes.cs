/*
 * Translates in-game text from several add-ons into Korean, using tables read from TSV files and
 * regex rules for phrases that contain numbers. Each nested static holder builds its tables and
 * patterns the first time one of its members is used, and the results are then shared by every
 * caller. ContractedCopy rewrites numbered objective phrases first and then swaps known words.
 * CctvCopy tries exact literals first, then translates known prefixes, then parses numbered status
 * lines. The transpilers change string literals inside patched game methods before those methods
 * run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BepInEx;
using HarmonyLib;
using TMPro;
using LethalLevelLoader;
using GameNetcodeStuff;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Field initializers run in textual order, so Labels is filled before
        /// BuildBaconRpgTemplates reads it. Moving Templates above Labels would pass it null.
        /// </summary>
        private static class BaconRpgText
        {
            internal static readonly Dictionary<string, string> Labels = ReadBaconRpgLabels();
            /// <summary>
            /// Ordinal string-to-string map that is filled elsewhere, so keys match only on exact
            /// characters and case.
            /// </summary>
            internal static readonly Dictionary<string, string> Cache = new Dictionary<string, string>(StringComparer.Ordinal);
            internal static readonly List<BaconRpgTemplate> Templates = BuildBaconRpgTemplates(Labels);
        }

        /// <summary>
        /// One regex-to-Korean rule built from the labels by BuildBaconRpgTemplates.
        /// </summary>
        private sealed class BaconRpgTemplate
        {
            internal Regex Pattern;
            internal string Korean;
            internal bool PreserveFirstField;
        }


        /// <summary>
        /// Each scope pairs an add-on's own table with VanillaGameplayLabels, and the table file is
        /// read on the first access to Scope.
        /// </summary>
        private static class PoltergeistHudTranslations
        {
            internal static readonly TranslationScope Scope = new TranslationScope(ReadTerminalTable("PoltergeistText.tsv"), VanillaGameplayLabels);
        }

        private static class LethalHudTranslations
        {
            internal static readonly TranslationScope Scope = new TranslationScope(ReadTerminalTable("LethalHudText.tsv"), VanillaGameplayLabels);
        }

        private static class GeneralImprovementsHudTranslations
        {
            internal static readonly TranslationScope Scope = new TranslationScope(ReadTerminalTable("GeneralImprovementsText.tsv"), VanillaGameplayLabels);
        }

        private static class AdvancedFeaturesHudTranslations
        {
            internal static readonly TranslationScope Scope = new TranslationScope(ReadTerminalTable("AdvancedFeaturesText.tsv"), VanillaGameplayLabels);
        }

        private static class HungToDryHudTranslations
        {
            /// <summary>
            /// Passes an empty dictionary where the other scopes pass VanillaGameplayLabels.
            /// </summary>
            internal static readonly TranslationScope Scope = new TranslationScope(ReadTerminalTable("HungToDryText.tsv"), new Dictionary<string, string>());
        }

        private sealed class SigurdRow
        {
            internal readonly string Title;
            internal readonly bool IsNew;
            internal readonly bool IsCustom;

            internal SigurdRow(string title, bool isNew, bool isCustom)
            {
                Title = title;
                IsNew = isNew;
                IsCustom = isCustom;
            }
        }

        private sealed class TerminalLoreEntry
        {
            internal readonly string Title;
            internal readonly string Text;

            internal TerminalLoreEntry(string title, string text)
            {
                Title = title;
                Text = text;
            }
        }

        private static class ContractedCopy
        {
            /// <summary>
            /// Copying into an OrdinalIgnoreCase dictionary lets matches from the IgnoreCase regex
            /// find their key in any casing. Two keys that differ only in case make the copy
            /// constructor throw, which fails this type's initialization.
            /// </summary>
            internal static readonly Dictionary<string, string> Labels = new Dictionary<string, string>(
                ScrapDisplayPlugin.ReadTerminalTable("ContractedText.tsv"),
                StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// The first alternative consumes whole markup tags, so words inside a tag are never
            /// translated on their own. Keys are sorted longest first because alternation takes the
            /// first alternative that fits. For example, "Scrap chamber" wins over "Scrap". The
            /// lookarounds stop a key from matching inside a longer word.
            /// </summary>
            private static readonly Regex Words = new Regex(
                @"<[^<>\r\n]+>|(?<![A-Za-z0-9_])(?:" + string.Join("|", Labels.Keys.OrderByDescending(key => key.Length).Select(Regex.Escape).ToArray()) + @")(?![A-Za-z0-9_])",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);
            private static readonly Regex Specimens = new Regex(@"\bTrap and contain (\d+) specimens\b", RegexOptions.IgnoreCase);
            private static readonly Regex Wave = new Regex(@"\bSurvive wave (\d+)\b", RegexOptions.IgnoreCase);
            private static readonly Regex Incinerator = new Regex(@"\bLoad (\$[\d,]+)/(\$[\d,]+) scrap into the chamber\b", RegexOptions.IgnoreCase);
            private static readonly Regex OptionalObjectives = new Regex(@"\bOptional objectives: (\d+) of (\d+) completed\b", RegexOptions.IgnoreCase);

            internal static string Translate(string value)
            {
                if (string.IsNullOrEmpty(value)) return value;
                // The numbered patterns run before the word pass while their English is still
                // intact. If the order were reversed, a label swap could break these phrases. For
                // example, "Survive wave 3" becomes "3차 공세에서 생존".
                value = Specimens.Replace(value, "개체 $1마리 포획 및 격리");
                value = Wave.Replace(value, "$1차 공세에서 생존");
                value = Incinerator.Replace(value, "소각로에 스크랩 투입 ($1/$2)");
                value = OptionalObjectives.Replace(value, "선택 목표 $1/$2 완료");
                // A tag or word with no table entry is put back unchanged.
                return Words.Replace(value, match => Labels.TryGetValue(match.Value, out var label) ? label : match.Value);
            }
        }

        private static class CctvCopy
        {
            /// <summary>
            /// Uses the default case-sensitive comparer, unlike ContractedCopy.
            /// </summary>
            internal static readonly Dictionary<string, string> Labels = ScrapDisplayPlugin.ReadTerminalTable("LethalCctvText.tsv");
            /// <summary>
            /// Group 1 keeps the closing noparse tag and its spacing. Only the rest of the line
            /// goes through Literal.
            /// </summary>
            private static readonly Regex ControlRows = new Regex(@"(</noparse>[ \t]+)([^\r\n]+)");
            private static readonly Regex Risk = new Regex(@"^RISK ([DCBAS?])$");
            private static readonly Regex Keypad = new Regex(@"^Press \[(\d|Enter)\]$");
            private static readonly Regex ResultNumber = new Regex(@"^(STASHES OPENED|TOTAL VALUE|VENTS SEALED|NEED) (\$?\d+(?:[.,]\d+)*)(?: +(MIN|MORE))?$");
            private static readonly string[] StatusPrefixes = { "SIGNAL LOST - ", "CAM ", "CREW / ", "RADAR MAP  ", "RADAR / ", "NO CODE AT ", "NOT ON SCREEN: " };
            private static readonly Regex CorrectLetters = new Regex(@"^(>.*?\s)(\d+/\d+) correct\.$");
            private static readonly Regex Marked = new Regex(@"^MARKED\s+([\d.,]+)s$");
            /// <summary>
            /// Matches a line holding only the already translated store heading, with optional
            /// trailing spaces.
            /// </summary>
            private static readonly Regex LocalizedStore = new Regex(@"(?m)^[ \t]*함선 설비:(?=[ \t]*\r?$)");
            private static readonly Regex LocalizedCctvPrice = new Regex(@"(?m)^([ \t]*(?:\*[ \t]+)?CCTV 단말기[ \t]+)가격:[ \t]*\$[\d,.]+[^\r\n]*");
            private static readonly Regex NumberedObjective = new Regex(@"^(BREAKER|SURVEY|SHADOW RAID CONTAINER|SHADOW RAID PLACEMENT) (\d+)$");

            /// <summary>
            /// Looks up the trimmed text, then splices the Korean in at the first occurrence so the
            /// surrounding whitespace survives. For example, if "Exit" were a key, "  Exit\n" would
            /// keep its two leading spaces and its newline. Text that is not in the table is
            /// returned as is.
            /// </summary>
            internal static string Literal(string text)
            {
                if (string.IsNullOrWhiteSpace(text)) return text;
                var source = text.Trim();
                if (!Labels.TryGetValue(source, out var korean)) return text;
                var start = text.IndexOf(source, StringComparison.Ordinal);
                return text.Substring(0, start) + korean + text.Substring(start + source.Length);
            }

            internal static string Controls(string text)
            {
                return string.IsNullOrEmpty(text) ? text : ControlRows.Replace(text, row => row.Groups[1].Value + Literal(row.Groups[2].Value));
            }

            /// <summary>
            /// Tries, in order, a whole-line literal, a known prefix, and then the numbered
            /// patterns. The first hit decides the result, and anything unmatched comes back
            /// unchanged.
            /// </summary>
            internal static string Status(string text)
            {
                if (string.IsNullOrEmpty(text)) return text;
                var translated = Literal(text);
                if (translated != text) return translated;
                Match match;
                foreach (var prefix in StatusPrefixes)
                    if (text.StartsWith(prefix, StringComparison.Ordinal))
                        return Literal(prefix) + text.Substring(prefix.Length);
                match = Risk.Match(text);
                if (match.Success) return "위험도 " + match.Groups[1].Value;
                match = Keypad.Match(text);
                if (match.Success) return "[" + match.Groups[1].Value + "] 누르기";
                match = CorrectLetters.Match(text);
                // Group 1 already ends with the whitespace. For example, "> ABC 3/5 correct."
                // becomes "> ABC 일치 3/5".
                if (match.Success) return match.Groups[1].Value + "일치 " + match.Groups[2].Value;
                match = Marked.Match(text);
                if (match.Success) return "표적 지정 " + match.Groups[1].Value + "초";
                match = ResultNumber.Match(text);
                // The optional MIN or MORE word is matched but not used in any of the outputs.
                if (!match.Success) return text;
                var amount = match.Groups[2].Value;
                switch (match.Groups[1].Value)
                {
                    case "STASHES OPENED": return "보관함 " + amount + "개 개방";
                    case "TOTAL VALUE": return "총 가치 " + amount;
                    case "VENTS SEALED": return "환기구 봉쇄 " + amount + "분";
                    // Only NEED reaches this case. For example, "NEED 2 MORE" becomes "2자리 더
                    // 입력하세요".
                    default: return amount + "자리 더 입력하세요";
                }
            }

            internal static string InstalledStore(string text, bool installed)
            {
                // Runs only when installed is true and the store text is already localized. It
                // swaps the CCTV price for the installed label, so "* CCTV 단말기  가격: $300" becomes
                // "* CCTV 단말기  설치됨".
                return installed && !string.IsNullOrEmpty(text) && LocalizedStore.IsMatch(text) ? LocalizedCctvPrice.Replace(text, "$1설치됨") : text;
            }

            internal static string Objective(string text)
            {
                if (string.IsNullOrEmpty(text)) return text;
                var match = NumberedObjective.Match(text);
                // Splits off a trailing number so only the label is looked up. For example,
                // "BREAKER 2" becomes Literal("BREAKER") plus " 2".
                return match.Success ? Literal(match.Groups[1].Value) + " " + match.Groups[2].Value : Literal(text);
            }
        }

        /// <summary>
        /// Replaces only the exact literal "Not on a moon!" and passes every other instruction
        /// through unchanged, one at a time.
        /// </summary>
        private static IEnumerable<CodeInstruction> PlacementStatusTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var instruction in instructions)
            {
                if (instruction.opcode == OpCodes.Ldstr && Equals(instruction.operand, "Not on a moon!"))
                    instruction.operand = PlacementOffMoonText;
                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> ButteryFixesPenaltyTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            // The patched code still supplies three format arguments, so the translation keeps
            // working only if the table entry keeps the {0}, {1} and {2} placeholders.
            const string penaltyText = "{0} casualties: -{1}%\n({2} bodies recovered)";
            foreach (var instruction in instructions)
            {
                if (instruction.opcode == OpCodes.Ldstr && (string)instruction.operand == penaltyText)
                    instruction.operand = TranslateVanillaGameplayText(penaltyText);
                yield return instruction;
            }
        }

        /// <summary>
        /// Every string literal in the patched method goes through the given scope. The caller
        /// picks the scope that matches the add-on being patched.
        /// </summary>
        private static IEnumerable<CodeInstruction> TranslateScopedHudLiterals(IEnumerable<CodeInstruction> instructions, TranslationScope scope)
        {
            foreach (var instruction in instructions)
            {
                if (instruction.opcode == OpCodes.Ldstr)
                    instruction.operand = scope.Translate((string)instruction.operand);
                yield return instruction;
            }
        }
    }
}

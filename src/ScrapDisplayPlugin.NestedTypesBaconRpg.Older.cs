/*
 * Translates hard-coded English text by two routes: nested static holder classes that build lookup
 * tables once, and Harmony transpilers that rewrite string literals in patched methods.
 * BaconRpgText combines labels, a per-string cache and regex templates made from those labels.
 * Each HUD holder pairs its own TSV table with a second dictionary. The transpilers pass every IL
 * instruction through and swap only exact matching literals.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace IXRARO
{
    public sealed partial class ScrapDisplayPlugin : BaseUnityPlugin
    {
        private static class BaconRpgText
        {
            internal static readonly Dictionary<string, string> Labels = ReadBaconRpgLabels();
            internal static readonly Dictionary<string, string> Cache =
                new Dictionary<string, string>(StringComparer.Ordinal);
            /// <summary>
            /// Field initializers run in textual order, so Labels is already filled when it is
            /// passed here; declaring Templates above Labels would hand the builder null.
            /// </summary>
            internal static readonly List<BaconRpgTemplate> Templates = BuildBaconRpgTemplates(Labels);
        }

        private sealed class BaconRpgTemplate
        {
            internal Regex Pattern;
            internal string Korean;
            internal bool PreserveFirstField;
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

        private static class PoltergeistHudTranslations
        {
            internal static readonly TranslationScope Scope =
                new TranslationScope(ReadTerminalTable("PoltergeistText.tsv"), VanillaGameplayLabels);
        }

        private static class LethalHudTranslations
        {
            internal static readonly TranslationScope Scope =
                new TranslationScope(ReadTerminalTable("LethalHudText.tsv"), VanillaGameplayLabels);
        }

        private static class GeneralImprovementsHudTranslations
        {
            internal static readonly TranslationScope Scope =
                new TranslationScope(ReadTerminalTable("GeneralImprovementsText.tsv"), VanillaGameplayLabels);
        }

        private static class AdvancedFeaturesHudTranslations
        {
            internal static readonly TranslationScope Scope =
                new TranslationScope(ReadTerminalTable("AdvancedFeaturesText.tsv"), VanillaGameplayLabels);
        }

        private static class HungToDryHudTranslations
        {
            /// <summary>
            /// Unlike the other scopes, this one gets an empty dictionary rather than
            /// VanillaGameplayLabels as its second table.
            /// </summary>
            internal static readonly TranslationScope Scope =
                new TranslationScope(ReadTerminalTable("HungToDryText.tsv"), new Dictionary<string, string>());
        }

        private static IEnumerable<CodeInstruction> PlacementStatusTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                // The static Equals(object, object) returns false for non-string or null operands
                // instead of throwing, so only this exact literal is replaced.
                if (instruction.opcode == OpCodes.Ldstr && Equals(instruction.operand, "Not on a moon!"))
                    instruction.operand = PlacementOffMoonText;
                // Every instruction is yielded, changed or not, so the method's IL keeps its
                // length and order.
                yield return instruction;
            }
        }

        private static IEnumerable<CodeInstruction> ButteryFixesPenaltyTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                // The replacement is computed once, when the patch is applied, and embedded as a
                // constant; the {0}, {1} and {2} placeholders must survive translation for the
                // later format call.
                if (instruction.opcode == OpCodes.Ldstr && (instruction.operand as string) == "{0} casualties: -{1}%\n({2} bodies recovered)")
                    instruction.operand = TranslateVanillaGameplayText("{0} casualties: -{1}%\n({2} bodies recovered)");
                yield return instruction;
            }
        }
    }
}
